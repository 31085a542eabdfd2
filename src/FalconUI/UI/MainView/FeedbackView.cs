/*
 * Shows feedback as a web screen that opens the configured feedback URL when first loaded and
 * ignores every embedded action.
 */
using System.Threading.Tasks;

using FalconUI.Utils;
using static FalconUI.Utils.Analytics;

using Xamarin.Forms;

namespace FalconUI.UI.MainView
{
    public class FeedbackView : WebViewBase
    {
        public FeedbackView(MainPage parent)
            : base(parent, Screen.Feedback, false)
        { }

        public override void LoadInitialPage()
        {
            Open(Settings.UrlFeedback);
        }

        /// <summary>
        /// Returns an already completed task, so callers that await it continue at once.
        /// </summary>
        public override Task PerformEmbeddedAction(string action)
        {
            return Task.CompletedTask;
        }
    }
}
