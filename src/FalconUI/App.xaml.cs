using System.Diagnostics;
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FalconUI.UI;
using Firebase.Messaging;
using Microsoft.AppCenter;
using FalconUI.Utils;
using Microsoft.AppCenter.Crashes;

namespace FalconUI
{
    public partial class App : Application
    {
        public App(Stopwatch appStartupStopwatch)
        {
            Garsania.Utils.Logging.Init();
            LogManager.GetCurrentClassLogger().Debug($"App constructor running after {appStartupStopwatch.ElapsedMilliseconds}ms.");

            StartAppCenter();
            Analytics.LogEventWithTiming(Analytics.Event.XamarinFormsLoaded, (int)appStartupStopwatch.ElapsedMilliseconds);

            EnableNotifications();

            InitializeComponent();

            MainPage = new AppLoaderPage(false, 0, appStartupStopwatch);
        }

        private void StartAppCenter()
        {
            string appCenterKeySet = "ios=<APPCENTER_IOS_APP_SECRET>;android=<APPCENTER_ANDROID_APP_SECRET>";
#if DEBUG
            appCenterKeySet = "ios=<APPCENTER_IOS_DEBUG_APP_SECRET>;android=<APPCENTER_ANDROID_DEBUG_APP_SECRET>";
#endif
            AppCenter.Start(appCenterKeySet,
                typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Crashes));
        }

        private void EnableNotifications()
        {
        }

        public void NotificationClicked()
        {
            Settings.MainViewTab = UI.MainView.ViewTab.Shop;
            Analytics.LogEvent(Analytics.Event.PushNotificationClicked);
        }
    }
}
