using System;
using System.IO;
using DeviceStandIn;
using Xunit;

namespace FalconTests
{
    // The device sets HOME and runs the app's one UI thread: nothing else runs beside it.
    [CollectionDefinition("Device", DisableParallelization = true)]
    public class DeviceCollection { }

    [Collection("Device")]
    public class DeviceTests
    {
        [Fact]
        public void AppStartsThroughTheDeviceDownloadsTheCatalogAndScansACard()
        {
            var data = Path.Combine(Path.GetTempPath(), "device-" + Guid.NewGuid().ToString("N"));
            var screen = Phone.Run(data, "tap To scan", "camera 1001", "wait 1500", "camera nocard", "tap Great", "tap No such button");

            int loader = screen.IndexOf("== AppLoaderPage ==");
            Assert.True(loader >= 0, screen);
            Assert.True(screen.IndexOf("Ready to scan!") > loader, screen);
            // The card seen by the camera is matched against the downloaded catalog.
            Assert.Contains("x | Ember Drake | Dawn of Embers (EN) | NM | Rare | $", screen);
            Assert.EndsWith("nothing to tap: No such button\n", screen.Replace("\r", ""));
        }
    }
}
