using System;
using System.Diagnostics;
using System.IO;
using Xunit;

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
