/*
 * Drives the app through DeviceRun scripts to test the Shop web tab, sign-in on the You tab, the
 * You tab's header templates and push notifications. Each script is a list of commands run against
 * a data folder from NewData. A test can reuse that folder for a second run to see what a restart
 * keeps. Assertions search the returned output text, often only the part After a given command.
 * One test reaches a non-public nested section type by reflection to feed the header selector
 * directly.
 */
using System;
using System.Reflection;
using FalconUI.UI.MainView;
using Xunit;
using static FalconTests.DeviceRun;

namespace FalconTests
{
    public class WebTests
    {
        [Fact]
        public void ShopTabFollowsEmbeddedActionsCopiesTheLinkAndGoesHome()
        {
            // Opening Frost Warden leads to /product/1002. That is the page the copied link must
            // point to and the page webButtonBack returns to.
            var output = DeviceRun.Run(DeviceRun.NewData(), "back", "tap Shop", "tap Your collection", "tap Shop",
                "tap App settings", "back", "tap Frost Warden", "tap webButtonEllipsis", "tap Copy Link", "tap OK", "paste",
                "tap Scan another card", "camera 1001", "wait 3000", "tap webButtonBack", "tap webButtonForward",
                "tap webButtonEllipsis", "tap Back to Home", "quit");
            Assert.Contains("Create New List", After(output, "tap Your collection"));
            Assert.Contains("== Settings ==", After(output, "tap App settings"));
            Assert.Contains("A link to the current page has been copied to the clipboard.", After(output, "tap Copy Link"));
            // Any run of port digits is accepted, so the check holds whatever port the local
            // server listens on.
            Assert.Matches(@"\[clipboard\] http://127\.0\.0\.1:\d+/product/1002\n", After(output, "paste"));
            Assert.Contains("Card Store", After(output, "tap Back to Home"));
            // The page's links still work after a popup was over it.
            var scanned = After(output, "camera 1001") + After(output, "wait 3000");
            Assert.Contains("Searching for Ember Drake...", scanned);
            Assert.Contains("GET /product/1001 -> 200", scanned);
            Assert.Contains("Ember Drake\n        Dawn of Embers, Arcane Clash\n        Market prices:", scanned);
            // Back and forward walk the pages seen.
            Assert.Contains("/product/1002\n        Frost Warden\n", After(output, "tap webButtonBack"));
            Assert.Contains("/product/1001\n        Ember Drake\n", After(output, "tap webButtonForward"));
        }

        [Fact]
        public void ShopScanOfACardWithSeveralPrintingsSearchesItsNameOverHttps()
        {
            // The newer catalog gives Ember Drake two scannable printings; the shop is on the stand-in's host.
            var output = DeviceRun.Run(DeviceRun.NewData(), "back", "server publish update CardPrinting set PO63 = 1 where Id = 1007",
                "tap You", "tap Settings", "tap Check for Database Update", "tap Restart", "tap OK", "tap Shop",
                "tap Scan a card to find it", "camera 1001", "wait 3000", "quit");
            // The expected address uses https and carries the card name with a plus in place of
            // the space.
            Assert.Contains("Web https://127.0.0.1/search/all/product?q=Ember+Drake\n        Search: Ember Drake\n", After(output, "wait 3000"));
        }

        [Fact]
        public void YouTabHeadersKeepOneTemplateForEachLook()
        {
            // YouViewItemsList is not public, so the type is found by reflection and its two flags
            // are set through its properties.
            var sectionType = typeof(YouView).GetNestedType("YouViewItemsList", BindingFlags.NonPublic);
            // Each call builds a new instance, so the Assert.Same checks below compare templates
            // for distinct objects with equal flags.
            object Section(bool login, bool showButton)
            {
                var section = Activator.CreateInstance(sectionType);
                sectionType.GetProperty("IsLoginHeader").SetValue(section, login);
                sectionType.GetProperty("ShowLoginButton").SetValue(section, showButton);
                return section;
            }
            // SelectTemplate gets a null container throughout, so only the section's flags can
            // decide the result.
            var selector = new YouView.HeaderTemplateSelector();
            // Each rebuild of the list makes new sections: a look seen before takes its template again.
            Assert.Same(selector.SelectTemplate(Section(true, true), null), selector.SelectTemplate(Section(true, true), null));
            Assert.Same(selector.SelectTemplate(Section(false, false), null), selector.SelectTemplate(Section(false, false), null));
            // Same login flag but a different button flag must yield a different template, so both
            // properties count toward a look.
            Assert.NotSame(selector.SelectTemplate(Section(true, true), null), selector.SelectTemplate(Section(true, false), null));
        }

        [Fact]
        public void YouTabSignsInThroughTheLoginPageOpensItsPagesAndSignsOut()
        {
            var data = DeviceRun.NewData();
            // A wrong password comes first, so the script also shows the form still accepts the
            // correct one typed after the error.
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

            // The next start signs in with the stored key and the web view keeps its cookie; signing out leaves the Log In button.
            var second = DeviceRun.Run(data, "tap You", "tap Account", "back", "tap Sign Out", "tap Sign Out", "quit");
            Assert.Contains("- Store Credit: $12.50", second);
            Assert.Contains("Sam Seller (sam@cards.test)", After(second, "tap Account"));
            Assert.Contains("GET /home/logout", second);
            // Sign Out is tapped twice, and only the output after the last tap is searched for the
            // Log In header followed by Options.
            Assert.Contains("# Log In\n      # Options", second.Substring(second.LastIndexOf("> tap Sign Out")));
        }

        [Fact]
        public void PushNotificationTappedOpensTheShopTab()
        {
            // The quotes in the second push make its title the two words Big Sale, which the later
            // tap and assertion use.
            var output = DeviceRun.Run(DeviceRun.NewData(), "back", "tap Collection", "push Hello Cards are on sale", "tap Hello",
                "home", "push \"Big Sale\" New cards in the shop", "tap Big Sale", "quit");
            // In front, the app's own notification relaunches it on the tab it was on.
            Assert.Contains("(notification) Hello: Cards are on sale", After(output, "push Hello Cards are on sale"));
            Assert.Contains("Create New List", After(output, "tap Hello"));
            // In the background, Firebase's notification carries the message id: the app opens on the Shop tab.
            Assert.Contains("(notification) Big Sale: New cards in the shop\n== Home screen ==", output);
            Assert.Contains("Card Store", After(output, "tap Big Sale"));
        }
    }
}
