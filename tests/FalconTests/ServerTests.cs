using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace FalconTests
{
    public class ServerTests
    {
        [Fact]
        public void SignInOutlastsARestartOnTheSameDataFolder()
        {
            var data = DeviceRun.NewData();
            DeviceRun.Run(data, "back", "tap You", "tap Log In", "type Email sam@cards.test", "type Password sellerpass", "tap Sign In", "quit");
            var second = DeviceRun.Run(data, "tap You", "tap Sell", "quit");
            Assert.Contains("GET /v1.39.0/stores/5a3c9e1f -> 200", second);
            Assert.Contains("# Welcome, sam@cards.test!\n      - Account\n      - Store Credit: $12.50\n      - Sam's Card Corner: Level 3 Seller", second);
            Assert.DoesNotContain("Error logging in", second);
        }

        [Fact]
        public async Task APublishedCatalogVersionIsServedAfterARestartAndAFreshFolderStartsClean()
        {
            var data = DeviceRun.NewData();
            int published;
            using (var first = Server.Host.Start(0, data))
                published = first.Publish();
            using (var again = Server.Host.Start(0, data))
            {
                Assert.Equal(published, again.Version);
                Assert.Contains("\"Version\":" + published, await new HttpClient().GetStringAsync(again.BaseUrl + "/latest.json"));
            }
            using (var fresh = Server.Host.Start(0, DeviceRun.NewData()))
                Assert.Equal(published - 1, fresh.Version);
            Assert.True(File.Exists(Path.Combine(data, published + ".sqlite")));
        }
    }
}
