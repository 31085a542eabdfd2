/*
 * Receives Firebase Cloud Messaging callbacks and turns each message that carries a notification
 * payload into a local system notification; messages without that payload are logged and dropped.
 * Tapping the notification opens SplashActivity. From API 26 on, RegisterOreoNotificationChannel
 * has to run before notifications posted on CHANNEL_ID can show, because Android does not display
 * notifications for a channel that doesn't exist.
 */
using Android.App;
using Android.Content;
using Android.Util;
using Android.Graphics;
using Android.OS;

using AndroidX.Core.App;

using Firebase.Messaging;


namespace FalconAndroid
{
    [Service(Exported = true), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FcmMessageService : FirebaseMessagingService
    {
        private const string TAG = "FcmMessageService";
        private const string CHANNEL_ID = "ElreFen";
        // Every notification uses this one id, so a new message replaces the previous one if it is
        // still shown instead of stacking.
        private const int NOTIFICATION_ID = 1100;


        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);
            Log.Debug(TAG, "Refreshed token");
        }


        public override void OnMessageReceived(RemoteMessage message)
        {
            base.OnMessageReceived(message);
            RemoteMessage.Notification notification = message.GetNotification();

            Log.Debug(TAG, "From: " + message.From);
            if (notification == null)
            {
                return;
            }
            Log.Debug(TAG, "Notification Message Title: " + notification.Title);
            Log.Debug(TAG, "Notification Message Body: " + notification.Body);

            ShowNotification(notification.Title, notification.Body);
        }


        public static void RegisterOreoNotificationChannel(Context context)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // The channel id is also used as its user-visible name; Public visibility shows
                // the full content on the lock screen.
                var channel = new NotificationChannel(CHANNEL_ID, CHANNEL_ID, NotificationImportance.Default);
                channel.LockscreenVisibility = NotificationVisibility.Public;

                var notificationManager = (NotificationManager) context.GetSystemService(NotificationService);
                notificationManager.CreateNotificationChannel(channel);
            }
        }


        private void ShowNotification(string title, string body)
        {
            Intent intent = new Intent(this, typeof(SplashActivity));
            intent.AddFlags(ActivityFlags.ClearTop);

            const int pendingIntentId = 0;
            // With a fixed request code and an identical intent, the same PendingIntent is reused
            // for every notification; recent Android versions require the mutability flag to be
            // given.
            var pendingIntent = PendingIntent.GetActivity(this, pendingIntentId, intent, PendingIntentFlags.Immutable);

            // SetAutoCancel removes the notification once it is tapped.
            var notificationBuilder = new AndroidX.Core.App.NotificationCompat.Builder(this, CHANNEL_ID)
                .SetContentIntent(pendingIntent)
                .SetSmallIcon(Resource.Drawable.ic_launcher2)
                .SetLargeIcon(BitmapFactory.DecodeResource(Resources, Resource.Drawable.ic_launcher4))
                .SetContentTitle(title)
                .SetContentText(body)
                .SetAutoCancel(true);

            var notificationManager = (NotificationManager) GetSystemService(NotificationService);
            notificationManager.Notify(NOTIFICATION_ID, notificationBuilder.Build());
        }
    }
}
