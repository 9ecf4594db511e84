/*
 * Receives Firebase Cloud Messaging callbacks for the Android app. A refreshed registration token
 * goes to the running Xamarin.Forms application through MessagingCenter under the MSG_FCM_TOKEN
 * key; when no Forms application exists yet, the token is only logged. Each incoming message
 * becomes a local notification whose tap opens MainActivity, with the message's data entries
 * passed as extras. The notification posts on the channel that MainActivity creates in OnCreate.
 * It also reuses MainActivity's notification id, so a newer message replaces the one still shown.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using Firebase.Messaging;
using PelriMex.util;
using Html = AndroidX.Core.Text.HtmlCompat;

namespace PelriMex.Droid
{
    /// <summary>
    /// The service is exported with the messaging-event filter so the Firebase library can deliver
    /// token and message callbacks to it.
    /// </summary>
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class AFirebaseService : FirebaseMessagingService
    {
        public override void OnNewToken(string refreshedToken)
        {
            base.OnNewToken(refreshedToken);
            // TokenÇ™çXêVÇ≥ÇÍÇÈíÜÇ≈ÇÃèàóù
            ALog.Info("Refreshed token: " + refreshedToken);

            // Application.Current stays null until MainActivity has loaded the Forms app, for
            // example when the token refreshes while only this service is running. In that case
            // the token is logged but not delivered to any subscriber.
            if (Xamarin.Forms.Application.Current is not null)
            {
                // ForegroundÇÃèÍçáÅAè¡ÇﬂÇÈÇ±Ç∆ÅB
                Xamarin.Forms.MessagingCenter.Send<Xamarin.Forms.Application, string>(Xamarin.Forms.Application.Current, @"MSG_FCM_TOKEN", refreshedToken);
            }
            else
            {
                ALog.Warning(@"Application.Current is null.");
            }
        }

        // Builds a local notification from the message's notification part (a data-only message
        // has none) and hands every data entry to MainActivity as intent extras.
        public override void OnMessageReceived(RemoteMessage p0)
        {
            base.OnMessageReceived(p0);
            ALog.Info(@"from:" + p0.From);
            ALog.Info(@"body:" + p0.GetNotification()?.Body);

            // Notificationï[æèéûÇÃèàóù
            SendNotification(p0.GetNotification()?.Title, p0.GetNotification()?.Body, p0.Data);
        }

        // title and messageBody are null for a data-only message; the notification is still
        // posted, just without that text.
        private void SendNotification(string title, string messageBody, System.Collections.Generic.IDictionary<string, string> data)
        {
            var intent = new Intent(this, typeof(MainActivity));
            // With ClearTop, if MainActivity is already in the task, the activities above it are
            // closed and the existing instance receives this intent, instead of a second copy
            // stacking up.
            intent.AddFlags(ActivityFlags.ClearTop);
            // Every data pair becomes a string extra on the launch intent. For example, data
            // {"id":"7"} gives the extra id="7" when the notification is tapped.
            foreach (string key in data.Keys)
            {
                intent.PutExtra(key, data[key]);
            }

            NotificationManagerCompat notificationManager = NotificationManagerCompat.From(this);
            // API 31 and above require an explicit mutability flag, and Immutable is given. The
            // API 26–30 branch builds the same notification with the same flags; both use the
            // channel-aware builder because channels exist from API 26.
            if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.S)
            {
                // OneShot lets the pending intent fire once. UpdateCurrent replaces the extras of
                // an earlier pending intent with the same request code, so a tap opens the latest
                // message's data.
                PendingIntent pendingIntent = PendingIntent.GetActivity(this, MainActivity.NOTIFICATION_ID, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
                var notificationBuilder = new Notification.Builder(this, MainActivity.CHANNEL_ID)
                                                          .SetSmallIcon(Resource.Drawable.Icon)
                                                          .SetContentTitle(title)
                                                          .SetContentText(messageBody)
                                                          .SetAutoCancel(true)
                                                          .SetContentIntent(pendingIntent);

                // A fixed id means at most one message notification is visible at a time, because
                // each Notify overwrites the previous one.
                notificationManager.Notify(MainActivity.NOTIFICATION_ID, notificationBuilder.Build());
            }
            else if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.O)
            {
                PendingIntent pendingIntent = PendingIntent.GetActivity(this, MainActivity.NOTIFICATION_ID, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
                var notificationBuilder = new Notification.Builder(this, MainActivity.CHANNEL_ID)
                                                          .SetSmallIcon(Resource.Drawable.Icon)
                                                          .SetContentTitle(title)
                                                          .SetContentText(messageBody)
                                                          .SetAutoCancel(true)
                                                          .SetContentIntent(pendingIntent);

                notificationManager.Notify(MainActivity.NOTIFICATION_ID, notificationBuilder.Build());
            }
            else
            {
                // Below API 26 there are no channels, so the compat builder is created without a
                // channel id and the pending intent carries no mutability flag.
                PendingIntent pendingIntent = PendingIntent.GetActivity(this, MainActivity.NOTIFICATION_ID, intent, PendingIntentFlags.OneShot);
                var notificationBuilder = new NotificationCompat.Builder(this)
                                                          .SetSmallIcon(Resource.Drawable.Icon)
                                                          .SetContentTitle(title)
                                                          .SetContentText(messageBody)
                                                          .SetAutoCancel(true)
                                                          .SetContentIntent(pendingIntent);

                notificationManager.Notify(MainActivity.NOTIFICATION_ID, notificationBuilder.Build());
            }
        }
    }
}
