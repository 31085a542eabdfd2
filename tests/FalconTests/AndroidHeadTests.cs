using System;
using System.IO;
using Xunit;

namespace FalconTests
{
    public class AndroidHeadTests
    {
        /// <summary>The Scan tab's card list shows its cards as the native rows of CardListViewRenderer's swipe
        /// adapter; a swipe opens a row's buttons and each button changes the card's quantity.</summary>
        [Fact]
        public void ScanTabCardListRowsAndSwipeButtons()
        {
            var data = Path.Combine(Path.GetTempPath(), "head-" + Guid.NewGuid().ToString("N"));
            // Coach popups ("Great! ...", "Looks like a valuable card! ...") are tapped away when they show.
            var screen = DeviceRun.Run(data, "tap To scan", "tap Scan", "camera 1001", "wait 1500", "tap Great",
                "swipe Ember Drake right", "tap +1", "tap Looks", "wait 100", "tap +4", "tap Looks", "wait 101",
                "swipe Ember Drake left", "tap -1", "tap Looks", "wait 102");

            // The screen printed after a touch, up to the next touch.
            string After(string touch)
            {
                int start = screen.IndexOf("> " + touch + "\n", StringComparison.Ordinal) + 1, end = screen.IndexOf("\n> ", start, StringComparison.Ordinal);
                return screen.Substring(start, (end < 0 ? screen.Length : end) - start);
            }
            Assert.Contains("- 1x | Ember Drake | Dawn of Embers (EN) | NM | Rare", screen);
            Assert.Contains("- 1x | Ember Drake | Dawn of Embers (EN) | NM | Rare | $4.50 | <+1> | <+4>", After("swipe Ember Drake right"));
            Assert.Contains("- 2x | Ember Drake", After("wait 100"));
            // +4 rounds up to the next multiple of four.
            Assert.Contains("- 4x | Ember Drake", After("wait 101"));
            Assert.Contains("| <-1>", After("swipe Ember Drake left"));
            Assert.Contains("- 3x | Ember Drake", After("wait 102"));
        }
    }
}
