/*
 * Base popup page that wraps the Rg.Plugins.Popup navigation stack with show, close and close-all
 * operations that honor the system animation setting. Each operation is queued onto the main
 * thread and returns an already-completed task. Callers that must wait for the popup to go away
 * should await PopupClosedTask, which Show creates and OnDisappearing completes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using NLog;
using Rg.Plugins.Popup.Services;

namespace Garsania.UI.Popup
{
	public class CloseablePopup : Rg.Plugins.Popup.Pages.PopupPage
	{
        TaskCompletionSource<bool> taskCompletionSource;
		/// <summary>
		/// Null until Show is first called; after that it completes the next time the page
		/// disappears.
		/// </summary>
		public Task PopupClosedTask => taskCompletionSource?.Task;
        private bool shouldAnimate = true;

		private static Logger Log = LogManager.GetCurrentClassLogger();

		public CloseablePopup()
		{
            // Read once at construction, so later changes to the system setting do not affect this
            // instance.
            this.shouldAnimate = ShouldAnimate();
		}

		/// <summary>
		/// Because Rg.Plugins.Popup plugin could not override animation disabled by user in Settings, this function added to workaround it.
		/// </summary>
		/// <returns>True if animation should be enabled, otherwise False when Showing/Disappearing</returns>
		public static bool ShouldAnimate()
		{
			// Kept as the default when the setting cannot be read, which leaves animation on.
			float animatorDuration = 1.0f;
			try
			{
				var cr = Forms.Context.ContentResolver;
                if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBeanMr1)
                {
                    animatorDuration = global::Android.Provider.Settings.Global.GetFloat(cr, global::Android.Provider.Settings.Global.AnimatorDurationScale);
                }
                else
                {
                    animatorDuration = global::Android.Provider.Settings.System.GetFloat(cr, global::Android.Provider.Settings.System.AnimatorDurationScale);
                }
			}
			catch (Exception e)
			{
				Log.Error($"Exception getting AnimatorDuration setting: {e}");
			}

			// Only a scale of zero counts as off.
			return (animatorDuration != 0);
		}

		public static Task CloseAll()
		{
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (PopupNavigation.Instance?.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAllAsync(ShouldAnimate());
                }
            });

            return Task.CompletedTask;
		}

		public virtual Task Show()
		{
			taskCompletionSource = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The Contains check turns a repeated Show on an already displayed popup into a
                // no-op instead of pushing it twice.
                if (!PopupNavigation.Instance.PopupStack.Contains(this))
                {
                    await PopupNavigation.Instance.PushAsync(this, shouldAnimate);
                }
            });

            return Task.CompletedTask;
		}

		public Task Close(bool withAnimation = true)
		{
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (PopupNavigation.Instance.PopupStack.Contains(this))
                {
                    // The removal is animated only if both the caller and the system setting allow
                    // it.
                    await PopupNavigation.Instance.RemovePageAsync(this, withAnimation && shouldAnimate);
                }
            });

            return Task.CompletedTask;
		}

		protected override void OnDisappearing()
		{
            base.OnDisappearing();
            taskCompletionSource?.TrySetResult(true);
		}
	}
}
