/*
 * Checks that a sign-in outlasts a restart. Two runs share one data folder: the first signs in and
 * quits, and the second opens the You tab and Sell. Its store request and welcome header must show
 * the account with no login error.
 */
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
    }
}
