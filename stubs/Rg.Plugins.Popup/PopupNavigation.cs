// Stand-in for the Rg.Plugins.Popup package (not served here): a stack of popup pages shown over the app.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationImplementation();
    }

    // Works on the caller's thread: pushing shows the page at once, popping hides the top one.
    public class PopupNavigationImplementation : IPopupNavigation
    {
        readonly List<PopupPage> stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => stack.AsReadOnly();

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            stack.Add(page);
            page.Parent = Application.Current;
            page.IsPlatformEnabled = true;
            page.SendAppearing();
            Console.WriteLine("[popup] " + page.GetType().Name);
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            var page = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            page.SendDisappearing();
            page.Parent = null;
            return Task.CompletedTask;
        }
    }
}
