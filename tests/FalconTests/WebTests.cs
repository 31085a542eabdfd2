using Xunit;

namespace FalconTests
{
    public class WebTests
    {
        [Fact]
        public void YouTabSignsInThroughTheLoginPageOpensItsPagesAndSignsOut()
        {
            var data = DeviceRun.NewData();
            var first = DeviceRun.Run(data, "back", "tap You", "tap Log In",
                "type Email sam@cards.test", "type Password nope", "tap Sign In",
                "type Email sam@cards.test", "type Password sellerpass", "tap Sign In",
                "tap Account", "back", "tap Store Credit", "back", "tap Sam's Card Corner", "back",
                "tap Leave Feedback", "back", "tap Get Help", "quit");
            Assert.Contains("Invalid email or password.", first);
            Assert.Contains("# Welcome, sam@cards.test!\n      - Account\n      - Store Credit: $12.50\n      - Sam's Card Corner: Level 3 Seller\n      - Sign Out", first);
            Assert.Contains("Sam Seller (sam@cards.test)", first);
            Assert.Contains("Your store credit balance is $12.50.", first);
            Assert.Contains("Seller Portal: Sam's Card Corner", first);
            Assert.Contains("Submit a Request", first);
            Assert.Contains("[other app] browser opened https://help.elrefen.com/", first);

            // The next start signs in with the stored key; signing out leaves the Log In button.
            var second = DeviceRun.Run(data, "tap You", "tap Sign Out", "tap Sign Out", "quit");
            Assert.Contains("- Store Credit: $12.50", second);
            Assert.Contains("GET /home/logout", second);
            Assert.Contains("# Log In\n      # Options", second.Substring(second.LastIndexOf("> tap Sign Out")));
        }
    }
}
