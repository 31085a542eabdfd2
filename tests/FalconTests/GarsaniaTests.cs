using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FalconUI.Utils;
using Garsania.Services;
using Garsania.UI.Controls;
using SolnoLin;
using Xamarin.Forms;
using Xunit;
using TabBar = Garsania.UI.Controls.TabBar;

namespace FalconTests
{
    public class GarsaniaTests
    {
        class TestSettings : ISignInSettings
        {
            public string UserAuthKey { get; set; } = "";
            public string SignInUsername { get; set; } = "";
            public bool RestrictToProAccounts => false;
        }

        /// <summary>An API with one user, key "key-ann", owning live store "S1"; other keys are refused at the token.</summary>
        class TestApi : ISignInServiceApiHandler
        {
            string authKey;
            bool userToken;

            public Task SetAuthKey(string key) { authKey = key; return Task.CompletedTask; }

            public Task RefreshAccessToken(bool force = false)
            {
                if (!string.IsNullOrEmpty(authKey) && authKey != "key-ann")
                    throw new MelrorenApiException { StatusCode = System.Net.HttpStatusCode.Unauthorized };
                userToken = authKey == "key-ann";
                return Task.CompletedTask;
            }

            public Task<MelrorenResponse<MelrorenUserInfo>> FetchUserInfo() => Task.FromResult(userToken
                ? new MelrorenResponse<MelrorenUserInfo> { success = true, results = new[] { new MelrorenUserInfo { firstName = "Ann", storeKey = "S1" } } }
                : new MelrorenResponse<MelrorenUserInfo> { errors = new[] { "Not signed in" } });

            public Task<MelrorenResponse<string>> StoreLogin() => Task.FromResult(
                new MelrorenResponse<string> { success = userToken, results = userToken ? new[] { "S1" } : new string[0] });

            public Task<MelrorenResponse<MelrorenStoreInfo>> FetchStoreInfo(string storeKey = null, bool forceRefresh = true) => Task.FromResult(
                new MelrorenResponse<MelrorenStoreInfo> { success = userToken, results = new[] { new MelrorenStoreInfo { storeKey = "S1", name = "Ann's Cards", status = "Live" } } });
        }

        static TestSettings StartSignIn(string storedKey = "")
        {
            var settings = new TestSettings { UserAuthKey = storedKey };
            SignInService.Initialize(settings);
            SignInService.ApiHandler = new TestApi();
            MessageService.PopFlag(MessageService.Events.UserSignInChanged);
            MessageService.PopFlag(MessageService.Events.StoreInfoChanged);
            return settings;
        }

        [Fact]
        public async Task SignInWithAcceptedKeyLoadsUserAndStore()
        {
            var settings = StartSignIn();

            Assert.Null(await SignInService.UserSignIn("ann@example.com", "key-ann"));

            Assert.True(SignInService.IsSignedIn);
            Assert.Equal("key-ann", settings.UserAuthKey);
            Assert.Equal("ann@example.com", settings.SignInUsername);
            Assert.Equal("Ann", SignInService.UserInfo.firstName);
            Assert.Equal("Ann's Cards", SignInService.StoreInfo.name);
            Assert.True(SignInService.IsLiveSeller);
            Assert.True(MessageService.PopFlag(MessageService.Events.UserSignInChanged));
        }

        [Fact]
        public async Task SignInWithWrongPasswordIsRefused()
        {
            var settings = StartSignIn();

            Assert.Equal("Authentication failed", await SignInService.UserSignIn("ann@example.com", "wrong-password"));

            Assert.False(SignInService.IsSignedIn);
            Assert.Equal("", settings.UserAuthKey);
            Assert.False(SignInService.UserIsSigningIn);
        }

        [Fact]
        public async Task InitialLoginCompletesFalseWhenStoredKeyIsRefused()
        {
            StartSignIn("revoked-key");

            await SignInService.InitialLogin();

            Assert.True(SignInService.IsSignedIn);
            Assert.False(await SignInService.InitialLoginComplete.Task);
        }

        [Fact]
        public async Task SignOutForgetsUserAndStore()
        {
            var settings = StartSignIn("key-ann");
            await SignInService.InitialLogin();
            Assert.True(await SignInService.InitialLoginComplete.Task);

            Assert.Null(await SignInService.UserSignOut());

            Assert.False(SignInService.IsSignedIn);
            Assert.Null(SignInService.UserInfo);
            Assert.Null(SignInService.StoreInfo);
            Assert.Equal("", settings.SignInUsername);
        }

        [Fact]
        public void UnhandledFlagStaysPendingUntilPopped()
        {
            MessageService.PopFlag(MessageService.Events.DatabaseUpToDate);
            var seen = new List<MessageService.Events>();
            Action<MessageService.Events, MessageService.FlagRaisedEventArgs> listener = (flag, e) => seen.Add(flag);
            MessageService.OnFlagRaised += listener;
            try
            {
                MessageService.PostFlag(MessageService.Events.DatabaseUpToDate);
            }
            finally
            {
                MessageService.OnFlagRaised -= listener;
            }

            Assert.Contains(MessageService.Events.DatabaseUpToDate, seen);
            Assert.True(MessageService.PopFlag(MessageService.Events.DatabaseUpToDate));
            Assert.False(MessageService.PopFlag(MessageService.Events.DatabaseUpToDate));
        }

        [Fact]
        public void HandledFlagStopsAtItsHandlerAndIsNotPending()
        {
            MessageService.PopFlag(MessageService.Events.AppUpdateRequired);
            int later = 0;
            Action<MessageService.Events, MessageService.FlagRaisedEventArgs> handler = (flag, e) => e.Handled |= flag == MessageService.Events.AppUpdateRequired;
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

            Assert.Equal(0, later);
            Assert.False(MessageService.PopFlag(MessageService.Events.AppUpdateRequired));
        }

        static TabBar NewTabBar(List<int> changed, List<int> reselected)
        {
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
            var cell = (View)bar.ActiveTabs[tab].Parent;
            ((TapGestureRecognizer)cell.GestureRecognizers[0]).SendTapped(cell);
        }

        [Fact]
        public void TappingAnotherTabMakesItActiveAndRaisesTabChangedOnce()
        {
            var changed = new List<int>();
            var reselected = new List<int>();
            var bar = NewTabBar(changed, reselected);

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

            bar.ActiveTab = 1;
            bar.ActiveTab = 1;
            Tap(bar, 1);

            Assert.Empty(changed);
            Assert.Equal(new[] { 1 }, reselected);
            Assert.True(bar.InactiveTabs[0].IsVisible);
        }
    }
}
