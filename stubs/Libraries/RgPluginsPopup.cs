// Stands in for Rg.Plugins.Popup (no registry serves it here): popup pages, their animation
// settings, and the popup stack. Its Android part (Popup.Init, Popup.SendBackPressed) belongs to the
// phone stand-in (stubs/Android). Animations are not played: a push or pop completes at once.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations.Base;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }
}

namespace Rg.Plugins.Popup.Interfaces.Animations
{
    public interface IPopupAnimation { }
}

namespace Rg.Plugins.Popup.Animations.Base
{
    public abstract class BaseAnimation : IPopupAnimation
    {
        public uint DurationIn { get; set; } = 200;
        public uint DurationOut { get; set; } = 200;
        public Easing EasingIn { get; set; } = Easing.Linear;
        public Easing EasingOut { get; set; } = Easing.Linear;
    }
}

namespace Rg.Plugins.Popup.Animations
{
    public class ScaleAnimation : BaseAnimation
    {
        public double ScaleIn { get; set; } = 0.8;
        public double ScaleOut { get; set; } = 0.8;
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }

        public ScaleAnimation() { }

        public ScaleAnimation(MoveAnimationOptions positionIn, MoveAnimationOptions positionOut)
        {
            PositionIn = positionIn;
            PositionOut = positionOut;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    /// <summary>Only its namespace is imported.</summary>
    internal static class NavigationExtensions { }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public bool HasSystemPadding { get; set; } = true;
        public bool HasKeyboardOffset { get; set; } = true;
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
        /// <summary>Taps on the background go through to the page below.</summary>
        public bool BackgroundInputTransparent { get; set; }
        public IPopupAnimation Animation { get; set; } = new Animations.ScaleAnimation();

        protected virtual void OnAppearingAnimationEnd() { }
        protected virtual Task OnAppearingAnimationEndAsync() => Task.CompletedTask;
        protected virtual void OnDisappearingAnimationBegin() { }

        internal async Task Shown()
        {
            SendAppearing();
            OnAppearingAnimationEnd();
            await OnAppearingAnimationEndAsync();
        }

        internal void Hiding() => OnDisappearingAnimationBegin();
    }
}

namespace Rg.Plugins.Popup.Services
{
    /// <summary>The popups shown over the app's pages, bottom first.</summary>
    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        readonly List<PopupPage> stack = new List<PopupPage>();
        public IReadOnlyList<PopupPage> PopupStack => stack;

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (Application.Current != null)
                page.Parent = Application.Current;
            // A page already on the stack is added a second time here, where the library throws
            // InvalidOperationException.
            stack.Add(page);
            return page.Shown();
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            page.Hiding();
            // A page not on the stack still gets Hiding and SendDisappearing here, where the
            // library throws InvalidOperationException.
            stack.Remove(page);
            page.SendDisappearing();
            return Task.CompletedTask;
        }

        public async Task PopAllAsync(bool animate = true)
        {
            foreach (var page in Enumerable.Reverse(stack.ToList()))
                await RemovePageAsync(page, animate);
        }
    }
}
