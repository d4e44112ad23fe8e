/*
 * Shows a popup with a title, a message and one or two buttons, and reports which button closed it
 * through a task. OnAppearing creates a new completion source each time the popup appears, so
 * PopupClosedTask should only be read after that. Each button handler completes the task before
 * popping the popup.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppEvrimex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpAlert : PopupPage
    {
        private TaskCompletionSource<bool> taskCompletionSource;

        public Task<bool> PopupClosedTask => taskCompletionSource.Task;

        /// <summary>
        /// A null Title or text_Accept keeps the label's text from the XAML, while a null
        /// text_Cancel hides the cancel button.
        /// </summary>
        public PopUpAlert(string Title, string Message, string text_Cancel, string text_Accept, bool CloseClikedBackground)
        {
            InitializeComponent();

            // Validate Data
            if (Title != null)
                lb_Title.Text = Title;

            lb_Message.Text = Message;

            if (text_Accept != null)
                btn_OK.Text = text_Accept;

            if (text_Cancel != null)
                btn_Cancel.Text = text_Cancel;
            else
                btn_Cancel.IsVisible = false;

            PopUp_Alert.CloseWhenBackgroundIsClicked = CloseClikedBackground;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            taskCompletionSource = new TaskCompletionSource<bool>();
        }

        // Event For Cancel PopPage
        private async void btn_Cancel_Clicked(object sender, System.EventArgs e)
        {
            // TrySetResult, unlike SetResult, does not throw if a quick second tap finds the
            // result already set.
            taskCompletionSource.TrySetResult(false);
            await PopupNavigation.Instance.PopAsync();
        }

        // Event For Accept PopPage
        private async void btn_OK_Clicked(object sender, System.EventArgs e)
        {
            taskCompletionSource.TrySetResult(true);
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
