// Stand-in for Rg.Plugins.Popup: only the members the app calls. A popup is a page laid over
// the current one; the phone screen of the Android stand-in shows the top of PopupStack.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Init only sets IsInitialized and ignores the context, which the library's Android Init
        /// uses to set itself up.
        /// </summary>
        public static void Init(object context) => IsInitialized = true;
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        /// <summary>A tap outside the popup closes it only where CloseWhenBackgroundIsClicked allows.</summary>
        public async void SendBackgroundClick()
        {
            if (CloseWhenBackgroundIsClicked && Services.PopupNavigation.Instance.PopupStack.Contains(this))
                await Services.PopupNavigation.Instance.RemovePageAsync(this);
        }
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        readonly List<PopupPage> stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get { lock (stack) return stack.ToArray(); }
        }

        /// <summary>Raised after every push or pop, so the screen can show the change.</summary>
        public event EventHandler Changed;

        static Task OnMainThread(Action action)
        {
            if (!Device.IsInvokeRequired)
            {
                action();
                return Task.CompletedTask;
            }
            return Device.InvokeOnMainThreadAsync(action);
        }

        /// <summary>The popup gets OnAppearing before the returned task completes.</summary>
        public Task PushAsync(PopupPage page, bool animate = true) => OnMainThread(() =>
        {
            lock (stack) stack.Add(page);
            page.Parent = Application.Current;
            page.SendAppearing();
            Changed?.Invoke(this, EventArgs.Empty);
        });

        /// <summary>
        /// animate is ignored by every method here; the library animates the popup when it is true.
        /// </summary>
        public Task PopAsync(bool animate = true)
        {
            PopupPage top;
            lock (stack)
            {
                if (stack.Count == 0) throw new InvalidOperationException("No Page in PopupStack");
                top = stack[stack.Count - 1];
            }
            return RemovePageAsync(top, animate);
        }

        public Task PopAllAsync(bool animate = true)
        {
            PopupPage[] all;
            lock (stack)
            {
                if (stack.Count == 0) throw new InvalidOperationException("No Page in PopupStack");
                all = stack.ToArray();
            }
            return OnMainThread(() => { for (int i = all.Length - 1; i >= 0; i--) Remove(all[i]); });
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true) => OnMainThread(() => Remove(page));

        void Remove(PopupPage page)
        {
            bool removed;
            lock (stack) removed = stack.Remove(page);
            if (!removed) return;
            page.SendDisappearing();
            page.Parent = null;
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
