using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// The device runs share two cores: one at a time keeps each run's timing as a person's.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FalconTests
{
    /// <summary>
    /// Runs the app through the device stand-in in a process of its own (the start command's
    /// program), on a data folder of its own, with typed touches; gives what the screen showed.
    /// </summary>
    public static class DeviceRun
    {
        public static string NewData() => Path.Combine(Path.GetTempPath(), "falcon-device-" + Guid.NewGuid().ToString("N"));

        public static string Run(string data, params string[] touches)
        {
            var script = data + ".touches";
            File.WriteAllLines(script, touches);
            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Device.dll")}\" --data \"{data}\" --port 0 \"{script}\"")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using var process = Process.Start(start);
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(120000), "the device did not quit");
            return output + error.Result;
        }
        // What the screen showed after the n-th use of the touch (from 1; 0: its last use) at or
        // after the index from, up to the next touch.
        public static string After(string output, string touch, int n = 1, int from = 0)
        {
            int at = n == 0 ? output.LastIndexOf("> " + touch + "\n", StringComparison.Ordinal) : from - 1;
            for (int i = 0; i < n && (i == 0 || at >= 0); i++) at = output.IndexOf("> " + touch + "\n", at + 1, StringComparison.Ordinal);
            Assert.True(at >= 0, "no touch " + touch);
            int end = output.IndexOf("\n> ", at + 1, StringComparison.Ordinal);
            return output.Substring(at, (end < 0 ? output.Length : end) - at);
        }
    }

    public class DeviceTests
    {
        [Fact]
        public void StartDownloadsTheCatalogThenTheNextStartLoadsIt()
        {
            var data = DeviceRun.NewData();
            var first = DeviceRun.Run(data, "back", "tap Collection", "tap No such button", "quit");
            Assert.Contains("GET /20261201.sqlite -> 200", first);
            Assert.Contains("Ready to scan!", first);
            foreach (var tab in new[] { "Shop", "Scan", "Collection", "Sell", "You" })
                Assert.Contains("    " + tab + "\n", first);
            Assert.Contains("Create New List", first);
            Assert.Contains("> tap No such button\nnothing to tap: No such button\n> quit", first);

            var second = DeviceRun.Run(data, "quit");
            Assert.DoesNotContain(".sqlite -> 200", second);
            // The app comes back on the tab it was left on.
            Assert.Contains("== ElreFen ==\n      Collection\n        [collectionButtonEllipsis]\n", second);
        }
    }
}
