/*
 * Drives the Sell tab through scripted device runs, starting the first run of each test with the
 * same sign-in touches, and checks the printed screen text. The first test covers the dashboard,
 * the drawer and the web views. The second covers a whole listing, from picking a card through
 * photos, price checks, publishing and sharing. Unit tests check Listo's price and photo
 * validation, and that ProgressableStreamContent fails when the target accepts only part of the
 * body and sends the whole body again on a second copy. SellListingTests signs in through
 * GarsaniaTests' helpers against that class's shared server, hence its Catalog collection.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Garsania.Services;
using FalconUI.ViewModel;
using SolnoLin;
using Xamarin.Essentials;
using Xunit;
using static FalconTests.DeviceRun;

namespace FalconTests
{
    public class SellTests
    {
        /// <summary>
        /// Signs in as the seed seller; Touches puts these touches before a test's own.
        /// </summary>
        static readonly string[] signIn = { "back", "tap Sell", "back", "tap Log In", "type Email sam@cards.test", "type Password sellerpass", "tap Sign In" };

        /// <summary>
        /// Copies the sign-in touches first, then the given ones, so three extra touches give ten
        /// entries in all.
        /// </summary>
        static string[] Touches(params string[] more)
        {
            var all = new string[signIn.Length + more.Length];
            signIn.CopyTo(all, 0);
            more.CopyTo(all, signIn.Length);
            return all;
        }

        [Fact]
        public void SellTabInvitesToSignInThenShowsTheSellersDashboardDrawerAndWebViews()
        {
            var data = DeviceRun.NewData();
            var screen = DeviceRun.Run(data, Touches("tap sellButtonHamburger", "tap Seller Portal", "tap sellButtonClose",
                "tap View", "tap sellButtonViewActiveListings", "tap sellButtonHamburger", "tap Seller Dashboard", "quit"));
            Assert.Contains("Creating a listing to sell? Start here!", screen);
            Assert.Contains("Log in to be able to sell cards, supplies, and more!", screen);
            Assert.Contains("GET /login -> 200", screen);
            // Two orders of the seed are ready to ship and the store holds two products.
            Assert.Contains("Marketplace Overview\n          2\n          2\n          Ready to Ship\n          Active Listings", screen);
            Assert.Contains("  Sell\n    Seller Dashboard\n  Help & More\n    Marketplace Seller Resources\n    Seller Portal", screen);
            Assert.Contains("Seller Portal: Sam's Card Corner", screen);
            Assert.Contains("5A3C9E1F-8D21B0-A1C07 - Ready to ship", screen);
            Assert.Contains("Ember Drake (Normal, Near Mint, English) - $4.75 x 3", screen);
            Assert.Contains("GET /v1.39.0/stores/self -> 200", screen);

            // The sell coach, once dismissed, stays away.
            Assert.DoesNotContain("SellCoach", DeviceRun.Run(data, "tap Shop", "tap Sell", "quit"));
        }

        [Fact]
        public void SellAnItemPublishesAListingWithPhotosAndOpensItInTheShop()
        {
            var data = DeviceRun.NewData();
            // The data folder is created before the run so the files the picker is given can live
            // in it.
            Directory.CreateDirectory(data);
            var photo = Path.Combine(data, "photo.jpg");
            var text = Path.Combine(data, "note.jpg");
            // photo.jpg is the file the picker later accepts as a photo; note.jpg holds plain text
            // under a .jpg name and is refused.
            File.WriteAllBytes(photo, Convert.FromHexString("ffd8ffe000104a46494600010100000100010000ffdb00430001010101010101010101010101010101010101010101010101010101010101010101010101010101010101010101010101010101010101010101010101010101ffc0000b080008000801011100ffc40026000100000000000000000000000000000000100100000000000000000000000000000000ffda0008010100003f003fffd9"));
            File.WriteAllText(text, "not a photo");
            // The script tries a scan and a search and sets the card's details. It then adds
            // photos, including the refused text file and one that is deleted, and tries a price
            // over the limit before a valid one. After that it publishes, copies and opens the
            // link, and starts a second listing that it abandons.
            var screen = DeviceRun.Run(data, Touches("tap Sell an item", "back", "camera 1001", "tap verifydetailsButtonSetSelection", "tap Tides of Frost",
                "camera nocard", "tap wizardButtonBack", "tap Search", "type Enter a card name Ember", "tap Dawn of Embers",
                "tap Confirm", "tap English", "tap Normal", "tap Lightly Played",
                "tap Add Photos", "tap Main Photo", "tap Choose From Library", "back", "tap Main Photo", "tap Choose From Library", "pick " + photo,
                "tap Back View", "tap Take Photo", "pick " + text, "back",
                "tap Back View", "tap Take Photo", "pick " + photo, "tap addphotosLabelDelete1", "tap Delete",
                "tap photoListoImage", "tap Retake", "pick " + photo, "tap Done",
                "tap Title", "type editorpopupEntryText Ember Drake, LP", "tap Description", "type editorpopupEntryText Clean corners.",
                "type Market 300", "tap Publish Your Listing", "back", "type Market 12.50", "tap Publish Your Listing",
                "tap Copy Link", "back", "paste", "tap View in Shop", "back", "tap Sell",
                "tap Sell an item", "camera 1002", "wait 1000", "tap Confirm", "tap Near Mint", "tap sellButtonClose", "back", "back", "back", "quit"));
            Assert.Contains("Tides of Frost, Mythic Rare\n    - Confirm", screen);
            Assert.Contains("- Ember Drake | Arcane: Dawn of Embers\n      - Ember Drake | Arcane: Tides of Frost", screen);
            Assert.Contains("SELECT YOUR LANGUAGE", screen);
            Assert.Contains("GET /v1.39.0/pricing/sku/5002 -> 200", screen);
            // Backing out of the picker leaves the listing's photos as they were, with no alert.
            Assert.Contains("0 / 5", After(screen, "back", 1, screen.IndexOf("> tap Choose From Library")));
            Assert.DoesNotContain("Could Not", screen);
            Assert.Contains("Your image is not the correct format. Please use JPEG format only.", screen);
            Assert.Contains("2 / 5", screen);
            // Each accepted pick uploads once: the main photo, the back view that is later
            // deleted, and the retake.
            Assert.Equal(3, Regex.Matches(screen, @"PUT /uploads/\w+\.jpg -> 200").Count);
            // 300 is refused as over the $250 limit; 12.50 then publishes.
            Assert.Contains("There's an issue with your Price: Limit of $250 exceeded", screen);
            Assert.Contains("POST /v1.39.0/stores/5a3c9e1f/inventory/customListing -> 200", screen);
            Assert.Contains("Success!", screen);
            Assert.Contains("\n    Ember Drake, LP\n    $12.50\n    Clean corners.\n", screen);
            Assert.Contains("A link to this item has been copied to the clipboard.", screen);
            // Reads the listing link from the clipboard output; the web view must then show that
            // same page with the listing's title.
            var link = Regex.Match(screen, @"\[clipboard\] (http://127\.0\.0\.1:\d+/listing/\w+)\n").Groups[1].Value;
            Assert.Contains("Web " + link + "\n        Ember Drake, LP\n", screen);
            Assert.Contains("$12.50, 1 available, sold by Sam's Card Corner", screen);
            // The store now holds a third product.
            var dashboard = After(screen, "tap Sell", 2);
            // Cuts the text at its last Ready to Ship label so that EndsWith checks the two counts
            // just above it: 2 orders and now 3 listings.
            Assert.EndsWith("Marketplace Overview\n          2\n          3\n", dashboard.Substring(0, dashboard.LastIndexOf("          Ready to Ship")));
            // A new listing's own x asks before abandoning it; back closes it to the dashboard, and back again closes the app.
            int closing = screen.IndexOf("> tap sellButtonClose");
            Assert.Contains("<< Abandon Listing >>", After(screen, "tap sellButtonClose"));
            Assert.Contains("New Photo Listing", After(screen, "back", 1, closing));
            var closed = After(screen, "back", 2, closing);
            Assert.Contains("Marketplace Overview", closed);
            Assert.DoesNotContain("New Photo Listing", closed);
            Assert.DoesNotContain("[launcher]", closed);
            Assert.Contains("[launcher] the app closed", After(screen, "back", 3, closing));
        }

        [Fact]
        public void PriceAndPhotosAreCheckedBeforePublishing()
        {
            var listo = new Listo();
            Assert.Equal("Price required", listo.UpdatePriceValidation(""));
            // A comma and a letter make the text fail to parse as a number.
            Assert.Equal("Must be a real number", listo.UpdatePriceValidation("12,5x"));
            // 0.004 is positive, yet it still fails the greater-than-zero check.
            Assert.Equal("Must be greater than zero", listo.UpdatePriceValidation("0.004"));
            Assert.Equal("Maximum price exceeded", listo.UpdatePriceValidation("214748.37"));

            // Setting only index 1 leaves the main photo at index 0 missing. Once index 0 is set,
            // photos that are not yet uploaded report Uploading.
            listo.SetPhotoAtIndex(1, new ListoPhoto());
            Assert.Equal("Main photo required", listo.PhotosValidation);
            listo.SetPhotoAtIndex(0, new ListoPhoto());
            Assert.Equal("Uploading...", listo.PhotosValidation);
        }

        [Fact]
        public async Task APhotoUploadBodyThatCannotBeSentInFullFails()
        {
            // A MemoryStream over a fixed array cannot grow, so a write past its 5000 bytes throws
            // NotSupportedException, which must reach the caller.
            var body = new ProgressableStreamContent(new MemoryStream(new byte[10000]), null, null, null);
            // The request stream takes 5000 bytes and then refuses more.
            await Assert.ThrowsAsync<NotSupportedException>(() => body.CopyToAsync(new MemoryStream(new byte[5000])));
        }

        [Fact]
        public async Task APhotoUploadBodySentAgainSendsTheWholePhotoAgain()
        {
            // As when the request is sent again after a redirect.
            var body = new ProgressableStreamContent(new MemoryStream(new byte[10000]), null, null, null);
            await body.CopyToAsync(new MemoryStream());
            var again = new MemoryStream();
            // The second copy must start again from the beginning of the source, so its target
            // gets all 10000 bytes rather than the nothing left after the first copy.
            await body.CopyToAsync(again);
            Assert.Equal(10000, again.Length);
        }
    }

    [Collection("Catalog")]
    public class SellListingTests
    {
        /// <summary>
        /// Starts the pick before handing the file to the picker, and the assertion requires the
        /// picker to accept the path. Each call yields its own CapturedImage, even from the same
        /// file.
        /// </summary>
        static async Task<CapturedImage> Photo(string path)
        {
            var picking = CapturedImage.AcquirePhotoAsync(false);
            Assert.True(MediaPicker.Choose(path));
            return await picking;
        }

        [Fact]
        public async Task APhotoReplacedWhileTheOldOneUploadsIsNotMarkedUploaded()
        {
            // Signs in as the seller and loads the store, so the upload runs as a signed-in
            // seller.
            GarsaniaTests.StartSignIn(await GarsaniaTests.LoginPageAuthKey("sam@cards.test", "sellerpass"));
            await SignInService.InitialLogin();
            var path = Path.GetTempFileName();
            // Writes a four-byte file for both picks to use.
            File.WriteAllBytes(path, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            CapturedImage first = await Photo(path), second = await Photo(path);

            var photo = new ListoPhoto { File = first };
            // Swaps the file while the first upload is still running, so that upload's completion
            // belongs to the old file and must leave the photo uninitialized with no key.
            var uploading = photo.Upload();
            photo.File = second;
            await uploading;
            // The upload's callbacks run after it returns.
            await Task.Delay(300);
            Assert.Equal(ListoPhoto.ListoPhotoUploadStatus.Uninitialized, photo.UploadStatus);
            Assert.Null(photo.UploadKey);
        }

        [Fact]
        public async Task AListingThatCouldNotBeSentIsNotReportedPublished()
        {
            var listo = new Listo();
            listo.SetPhotoAtIndex(0, new ListoPhoto());
            // Publish returns a message string on failure. A listing holding only an empty main
            // photo cannot be sent, so the result must be that message and not success.
            Assert.Equal("Unable to publish listing", await listo.Publish());
        }
    }
}
