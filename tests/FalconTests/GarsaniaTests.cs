/*
 * Tests the sign-in service, the flag message bus, the tab bar control, cropped image sources, the
 * native browser launcher and the large-file downloader. All of them run against one local server
 * that starts lazily and is shared by these tests and by the helpers other classes call. Sign-in
 * tests first fetch an auth key from the server's login page. They then call StartSignIn, which
 * points the API at that server, installs fresh settings and clears the pending sign-in flag, and
 * only then drive UserSignIn, InitialLogin or UserSignOut. The service and the bus are static, so
 * each flag test pops its flag first and removes its handlers in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using FalconUI.Services;
using FalconUI.Utils;
using Garsania.Android.Platform;
using Garsania.Services;
using Garsania.UI.Controls;
using Garsania.UI.Platform;
using SolnoLin;
using Xamarin.Forms;
using Xunit;
using TabBar = Garsania.UI.Controls.TabBar;

namespace FalconTests
{
    // In the data layer's collection, as both point the shared MelrorenApi.Instance at their server.
    [Collection("Catalog")]
    public class GarsaniaTests
    {
        /// <summary>
        /// Receives the key and username that SignInService writes after a sign-in and clears on
        /// sign-out, so tests can read them back; pro accounts are never required.
        /// </summary>
        internal class TestSettings : ISignInSettings
        {
            public string UserAuthKey { get; set; } = "";
            public string SignInUsername { get; set; } = "";
            public bool RestrictToProAccounts => false;
        }

        /// <summary>
        /// The server starts on the first read of server.Value and is shared after that. Its data
        /// goes in a new folder under the temp path, made unique by a GUID, so runs do not see each
        /// other's files.
        /// </summary>
        static readonly Lazy<Server.Host> server = new Lazy<Server.Host>(() =>
            Server.Host.Start(0, Path.Combine(Path.GetTempPath(), $"garsania-server-{Guid.NewGuid():N}")));

        /// <summary>The auth key that the stand-in's login page hands the app for a seed user's email and password.</summary>
        internal static async Task<string> LoginPageAuthKey(string email, string password)
        {
            using var http = new HttpClient();
            string page = await http.GetStringAsync($"{server.Value.BaseUrl}/login?user={Uri.EscapeDataString(email)}&password={password}");
            // Takes the key from an "Authkey":"..." field in the page text; if the page has no
            // such field, Groups[1].Value is an empty string, not an exception.
            return Regex.Match(page, "\"Authkey\":\"([^\"]+)\"").Groups[1].Value;
        }

        /// <summary>
        /// Resets the static sign-in state before each test. The MelrorenApi built here is not
        /// kept: it is built for its effect of pointing the shared API at this class's server.
        /// </summary>
        internal static TestSettings StartSignIn(string storedKey = "")
        {
            new MelrorenApi("YOUR_MELROREN_API_ACCESS_KEY", "YOUR_MELROREN_API_SECRET_KEY", null, server.Value.BaseUrl);
            var settings = new TestSettings { UserAuthKey = storedKey };
            SignInService.Initialize(settings);
            // Replaces whatever handler an earlier test left on the static service.
            SignInService.ApiHandler = new StaticSignInServiceApiHandler();
            // Clears a sign-in flag left pending by an earlier test, so a later PopFlag that
            // returns true proves this test's own sign-in posted it.
            MessageService.PopFlag(MessageService.Events.UserSignInChanged);
            return settings;
        }

        [Fact]
        public async Task SignInWithLoginPageKeyLoadsUserAndStore()
        {
            var settings = StartSignIn();
            string key = await LoginPageAuthKey("sam@cards.test", "sellerpass");

            // UserSignIn returns null on success and an error message on failure, as the
            // wrong-password test shows.
            Assert.Null(await SignInService.UserSignIn("sam@cards.test", key));

            Assert.True(SignInService.IsSignedIn);
            Assert.Equal(key, settings.UserAuthKey);
            Assert.Equal("sam@cards.test", settings.SignInUsername);
            // Store credit and store name come from the server's seed data for this seller, so
            // they show the user and the store were both loaded.
            Assert.Equal(12.50m, SignInService.UserInfo.storeCreditBalance);
            Assert.Equal("Sam's Card Corner", SignInService.StoreInfo.name);
            Assert.True(SignInService.IsLiveSeller);
            Assert.True(MessageService.PopFlag(MessageService.Events.UserSignInChanged));
        }

        [Fact]
        public async Task SignInWithWrongPasswordIsRefused()
        {
            var settings = StartSignIn();

            // A plain wrong password in place of a login-page key makes the call return the
            // failure text instead of null.
            Assert.Equal("Authentication failed", await SignInService.UserSignIn("sam@cards.test", "wrongpass"));

            Assert.False(SignInService.IsSignedIn);
            // A refused sign-in stores no key and ends with the in-progress state cleared.
            Assert.Equal("", settings.UserAuthKey);
            Assert.False(SignInService.UserIsSigningIn);
        }

        [Fact]
        public async Task InitialLoginOfUserWithoutStoreSucceedsWithNoStore()
        {
            // The key goes into settings before startup, so InitialLogin signs in from the stored
            // key instead of from a password.
            StartSignIn(await LoginPageAuthKey("bea@cards.test", "buyerpass"));

            await SignInService.InitialLogin();

            // InitialLoginComplete is a task completed with the outcome, and true means the user
            // info was loaded.
            Assert.True(await SignInService.InitialLoginComplete.Task);
            Assert.Equal("Bea", SignInService.UserInfo.firstName);
            // A buyer without a store has a null StoreInfo and does not count as a seller of
            // either kind.
            Assert.Null(SignInService.StoreInfo);
            Assert.False(SignInService.IsLiveOrUserHoldSeller);
        }

        [Fact]
        public async Task InitialLoginCompletesFalseWhenStoredKeyIsRefused()
        {
            // A key that the login page never handed out.
            StartSignIn("never-issued-key");

            await SignInService.InitialLogin();

            // A stored key counts as signed in even when the server refuses it; the refusal shows
            // only as a false completion result.
            Assert.True(SignInService.IsSignedIn);
            Assert.False(await SignInService.InitialLoginComplete.Task);
        }

        [Fact]
        public async Task SignOutForgetsUserAndStore()
        {
            var settings = StartSignIn(await LoginPageAuthKey("sam@cards.test", "sellerpass"));
            await SignInService.InitialLogin();
            // Makes sure there is a loaded store for the sign-out to forget.
            Assert.NotNull(SignInService.StoreInfo);

            // A null result means the sign-out succeeded.
            Assert.Null(await SignInService.UserSignOut());

            Assert.False(SignInService.IsSignedIn);
            Assert.Null(SignInService.UserInfo);
            Assert.Null(SignInService.StoreInfo);
            Assert.Equal("", settings.SignInUsername);
        }

        [Fact]
        public void UnhandledFlagStaysPendingUntilPopped()
        {
            // Pops the flag first, so a copy left pending by another test cannot decide the pops
            // below.
            MessageService.PopFlag(MessageService.Events.DatabaseUpToDate);
            var seen = new List<MessageService.Events>();
            Action<MessageService.Events, MessageService.FlagRaisedEventArgs> listener = (flag, e) => seen.Add(flag);
            MessageService.OnFlagRaised += listener;
            try
            {
                // The listener records the flag but does not set Handled, so the flag stays
                // pending after it.
                MessageService.PostFlag(MessageService.Events.DatabaseUpToDate);
            }
            finally
            {
                MessageService.OnFlagRaised -= listener;
            }

            Assert.Contains(MessageService.Events.DatabaseUpToDate, seen);
            // The first pop returns true and clears the flag, so the second pop finds nothing.
            Assert.True(MessageService.PopFlag(MessageService.Events.DatabaseUpToDate));
            Assert.False(MessageService.PopFlag(MessageService.Events.DatabaseUpToDate));
        }

        [Fact]
        public void HandledFlagStopsAtItsHandlerAndIsNotPending()
        {
            MessageService.PopFlag(MessageService.Events.AppUpdateRequired);
            int later = 0;
            // Sets Handled only for this flag; the |= keeps it true if an earlier handler has
            // already set it.
            Action<MessageService.Events, MessageService.FlagRaisedEventArgs> handler = (flag, e) => e.Handled |= flag == MessageService.Events.AppUpdateRequired;
            // Counts calls for this flag. It is added after the handler, so it runs only if the
            // bus goes on after a flag is handled.
            Action<MessageService.Events, MessageService.FlagRaisedEventArgs> next = (flag, e) => later += flag == MessageService.Events.AppUpdateRequired ? 1 : 0;
            MessageService.OnFlagRaised += handler;
            MessageService.OnFlagRaised += next;
            try
            {
                MessageService.PostFlag(MessageService.Events.AppUpdateRequired);
            }
            finally
            {
                MessageService.OnFlagRaised -= handler;
                MessageService.OnFlagRaised -= next;
            }

            // Zero calls show the bus stopped at the handler that set Handled, and the false pop
            // shows a handled flag is not left pending.
            Assert.Equal(0, later);
            Assert.False(MessageService.PopFlag(MessageService.Events.AppUpdateRequired));
        }

        /// <summary>
        /// Builds a bar of three tabs, each with an active and an inactive view, after Forms.Init.
        /// It appends the tab index carried by each TabChanged and each ActiveTabReselected event
        /// to the given lists.
        /// </summary>
        static TabBar NewTabBar(List<int> changed, List<int> reselected)
        {
            Xamarin.Forms.Forms.Init(new Android.App.Activity(), null);
            var bar = new TabBar
            {
                ActiveTabs = new List<View> { new BoxView(), new BoxView(), new BoxView() },
                InactiveTabs = new List<View> { new BoxView(), new BoxView(), new BoxView() }
            };
            bar.TabChanged += (s, e) => changed.Add(e.Value);
            bar.ActiveTabReselected += (s, e) => reselected.Add(e.Value);
            return bar;
        }

        static void Tap(TabBar bar, int tab)
        {
            // A tab's active view sits inside a cell whose first gesture recognizer is its tap
            // recognizer; sending a tap there does what a touch on the tab would do.
            var cell = (View)bar.ActiveTabs[tab].Parent;
            ((TapGestureRecognizer)cell.GestureRecognizers[0]).SendTapped(cell);
        }

        [Fact]
        public void TappingAnotherTabMakesItActiveAndRaisesTabChangedOnce()
        {
            var changed = new List<int>();
            var reselected = new List<int>();
            var bar = NewTabBar(changed, reselected);

            // A single tap on tab 2 should raise exactly one TabChanged with index 2, show tab 2's
            // active view, hide its inactive view and hide tab 0's active view.
            Tap(bar, 2);

            Assert.Equal(new[] { 2 }, changed);
            Assert.Empty(reselected);
            Assert.Equal(2, bar.ActiveTab);
            Assert.True(bar.ActiveTabs[2].IsVisible);
            Assert.False(bar.InactiveTabs[2].IsVisible);
            Assert.False(bar.ActiveTabs[0].IsVisible);
        }

        [Fact]
        public void SettingActiveTabFromCodeRaisesNothingAndTappingItReselects()
        {
            var changed = new List<int>();
            var reselected = new List<int>();
            var bar = NewTabBar(changed, reselected);

            // Setting ActiveTab in code, even twice to the same value, raises no TabChanged. A tap
            // on the tab that is already active raises ActiveTabReselected instead.
            bar.ActiveTab = 1;
            bar.ActiveTab = 1;
            Tap(bar, 1);

            Assert.Empty(changed);
            Assert.Equal(new[] { 1 }, reselected);
            // Once tab 1 is active, tab 0 shows its inactive view.
            Assert.True(bar.InactiveTabs[0].IsVisible);
        }

        [Fact]
        public void CroppedImagesOnScreenTogetherKeepTheirOwnCrop()
        {
            Xamarin.Forms.Forms.Init(new Android.App.Activity(), null);
            // FallbackImage resolves the crop transformation through the dependency service, so
            // the transformation is registered before the images are built.
            DependencyService.Register<ICropPercentTransformation, CropPercentTransformation>();
            var first = new FallbackImage { ImageSources = new List<ImageSource> { new CroppedImageSource("file:///art/1001.png", 0.1, 0.2) } };
            var second = new FallbackImage { ImageSources = new List<ImageSource> { new CroppedImageSource("file:///art/1002.png", 0.3, 0.4) } };

            // Each image gets its own transformation holding its own source's left and top
            // percents; if the two images shared one, the second image's 0.3 would show here.
            var crop = (ICropPercentTransformation)first.Transformations[0];
            Assert.Equal((0.1, 0.2), (crop.LeftPercent, crop.TopPercent));
            Assert.Equal(0.3, ((ICropPercentTransformation)second.Transformations[0]).LeftPercent);
        }

        [Fact]
        public void NativeBrowserStartsTheBrowserInANewTask()
        {
            Android.Content.Intent started = null;
            Action<Android.Content.Intent> listener = intent => started = intent;
            // Context raises OtherAppStarted for each intent handed to another app, and the
            // listener keeps the last one.
            Android.Content.Context.OtherAppStarted += listener;
            try
            {
                new NativeBrowser().Open("https://help.sellerhub.example/");
            }
            finally
            {
                Android.Content.Context.OtherAppStarted -= listener;
            }

            Assert.Equal("https://help.sellerhub.example/", started.Data.ToString());
            // Android needs the NewTask flag when an activity is started from outside an activity.
            Assert.True(started.Flags.HasFlag(Android.Content.ActivityFlags.NewTask));
        }

        [Fact]
        public async Task DownloadThatCannotBeMovedIntoPlaceReportsAnError()
        {
            // Completes with null from the success callback and with the exception from the error
            // callback; TrySetResult keeps whichever fires first.
            var failed = new TaskCompletionSource<Exception>();
            // The destination's folder does not exist, so moving the finished download there fails.
            new Downloader().DownloadLargeFile($"{server.Value.BaseUrl}/latest.json", "no-such-folder/latest.json",
                name => { failed.TrySetResult(null); return Task.CompletedTask; },
                (name, e) => { failed.TrySetResult(e); return Task.CompletedTask; });

            // Waits at most 20 seconds. If neither callback fires, WhenAny returns the delay task
            // and the Same check fails instead of hanging.
            Assert.Same(failed.Task, await Task.WhenAny(failed.Task, Task.Delay(20000)));
            // A null result here would mean the success callback ran.
            Assert.NotNull(await failed.Task);
        }
    }
}
