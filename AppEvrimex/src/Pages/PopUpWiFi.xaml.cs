/*
 * Shows a popup whose label displays the caller's text, and closes the topmost popup when OK is
 * pressed.
 */
using System;

using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppEvrimex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpWiFi
    {
        public PopUpWiFi(string Wifi_texto)
        {
            InitializeComponent();
            // Set only after InitializeComponent, which creates Label_wifi from the XAML.
            Label_wifi.Text = Wifi_texto;
        }

        public async void OK_btn(object sender, EventArgs e)
        {
            // Pops only when a popup is open, so repeated taps do nothing once the stack is empty.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAsync(true);
            }
        }
    }
}
