/*
 * Turns incoming push data messages into system notifications. OnCreate caches the
 * NotificationManager that OnMessageReceived later uses. A message needs both a body and a title;
 * its type value then picks the activity opened on tap and the notification id. A missing type, or
 * verifyScoreResult, falls back to opening the app's launch screen, and only while the app is in
 * the background. Messages whose required id is missing or not an integer are dropped without a
 * notification.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;

using AndroidX.Core.App;
using AndroidX.Core.Content;

using Firebase.Messaging;

namespace SolsaVia.MyGolf.Mobile.Notifications
{
    /// <summary>
    /// This <see cref="FirebaseMessagingService"/> implementation handles incoming push notifications received by
    /// the Application.
    /// </summary>
    [Service(Exported = true), IntentFilter(new[] {"com.google.firebase.MESSAGING_EVENT"})]
    public class FirebaseMessagingService : Firebase.Messaging.FirebaseMessagingService
    {
        /// <summary>
        /// Handles <see cref="NotificationManager"/> instance.
        /// </summary>
        private NotificationManager _notificationManager;

        /// <inheritdoc />
        public override void OnCreate()
        {
            base.OnCreate();

            // Obtained here so it exists before any message is handled; OnMessageReceived uses it
            // without a null check.
            _notificationManager = NotificationManager.FromContext(this);
        }

        /// <inheritdoc />
        public override void OnMessageReceived(RemoteMessage message)
        {
            base.OnMessageReceived(message);

            // Unless both body and title are present, no notification is built at all.
            if (!message.Data.TryGetValue("body", out var messageBody) ||
                !message.Data.TryGetValue("title", out var messageTitle))
                return;

            // From Android 12 (S) a PendingIntent must state its mutability, so Immutable is added
            // there; older versions get UpdateCurrent alone.
            var pendingIntentFlags = Build.VERSION.SdkInt < BuildVersionCodes.S
                                         ? PendingIntentFlags.UpdateCurrent
                                         : PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable;
            // All four app configurations shown implement IDroidConfigurator. Their Drawables
            // supply the small icon, which falls back to ic_stat_notification where a build sets
            // none, as New Zealand does.
            var platformConfigurationInstance = BaseApp.GetInstance() as DroidConfiguration.IDroidConfigurator;
            // Stays 0 unless a typed branch sets it; Notify with an id already on screen replaces
            // that notification, so each id-0 notification replaces the previous one.
            var receivedNotificationId = 0;
            var notificationBuilder = new NotificationCompat.Builder(this, GetString(Resource.String.channel_id))
                .SetAutoCancel(true)
                .SetColor(ContextCompat.GetColor(this, Resource.Color.colorPrimary))
                .SetSmallIcon(platformConfigurationInstance.Drawables.NotificationSmallIcon);

            // Devices with Android 8 and above use channel system to configure notification parameters.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Sound, vibration, a 500 ms on / 500 ms off light and priority are set on each
                // notification only before Android 8; later versions take them from the channel
                // named above.
                notificationBuilder
                    .SetDefaults((int)(NotificationDefaults.Sound | NotificationDefaults.Vibrate))
                    .SetLights(ContextCompat.GetColor(this, Resource.Color.notification_light_color), 500, 500)
                    .SetPriority((int)NotificationPriority.Default);
            }

            // A type value that matches none of the branches below still gets title and body, but
            // no tap action is set for it inside this block.
            if (message.Data.TryGetValue("type", out var notificationType) &&
                notificationType != "verifyScoreResult")
            {
                if (notificationType == "score")
                {
                    // A missing or non-numeric scoreId drops the message.
                    if (!message.Data.TryGetValue("scoreId", out var scoreId) ||
                        !int.TryParse(scoreId, out var scoreIdValue))
                        return;

                    var intent = new Intent(this, typeof(SolsaVia.MyGolf.Mobile.UI.Scores.ScorecardActivity));
                    intent.PutExtra("solsavia.scoreId", scoreIdValue);
                    
                    // The score id is the request code, so each score keeps its own pending intent
                    // and UpdateCurrent only refreshes the extras of an earlier notification for
                    // the same score.
                    notificationBuilder.SetContentIntent(PendingIntent.GetActivity(this, scoreIdValue, intent, pendingIntentFlags));
                    // With the score id as notification id, a second push for the same score
                    // replaces the first; two pushes with scoreId 42 show one notification.
                    receivedNotificationId = scoreIdValue;
                }
                else if (notificationType == "friend")
                {
                    if (!message.Data.TryGetValue("friendId", out var friendId) ||
                        !int.TryParse(friendId, out var friendIdValue))
                        return;

                    var intent = new Intent(this, typeof(SolsaVia.MyGolf.Mobile.UI.Dashboard.DashboardActivity));
                    intent.PutExtra("solsavia.isFriend", true);
                    // Tapping opens the dashboard for that friend's user id.
                    intent.PutExtra("solsavia.userId", friendIdValue);

                    notificationBuilder.SetContentIntent(PendingIntent.GetActivity(this, friendIdValue, intent, pendingIntentFlags));
                    receivedNotificationId = friendIdValue;
                }
                else if (notificationType == "verifyScoreRequest")
                {
                    if (!message.Data.TryGetValue("scorecardId", out var scorecardId) ||
                        !int.TryParse(scorecardId, out var scorecardIdValue))
                        return;

                    message.Data.TryGetValue("messageId", out _);

                    var intent = new Intent(ApplicationContext, typeof(SolsaVia.MyGolf.Mobile.UI.SecondaryActivity))
                        .PutExtra("ContentFragment", typeof(SolsaVia.MyGolf.Mobile.UI.Notifications.NotificationsFragment).FullName);

                    // The request code here is 0, so this pending intent is not tied to the
                    // scorecard id, although the notification id is.
                    notificationBuilder.SetContentIntent(PendingIntent.GetActivity(this, 0, intent, pendingIntentFlags));
                    receivedNotificationId = scorecardIdValue;
                }
                else if (notificationType == "scorecardCreated")
                {
                    if (!message.Data.TryGetValue("scorecardId", out var scorecardId) || !int.TryParse(scorecardId, out var scorecardIdValue))
                        return;

                    // Opens the scorecards dashboard with the scorecard id as an extra; the same
                    // id serves as the request code and the notification id.
                    var intent = new Intent(this, typeof(SolsaVia.MyGolf.Mobile.UI.SecondaryActivity))
                        .PutExtra("ContentFragment", typeof(SolsaVia.MyGolf.Mobile.UI.Scorecards.ScorecardsDashboardFragment).FullName)
                        .PutExtra("solsavia.scorecardId", scorecardIdValue);
                    
                    notificationBuilder.SetContentIntent(PendingIntent.GetActivity(this, scorecardIdValue, intent, pendingIntentFlags));
                    receivedNotificationId = scorecardIdValue;
                }
                else if (notificationType == "survey")
                {
                    if (!message.Data.TryGetValue("scoreId", out var scorecardId) ||
                        !int.TryParse(scorecardId, out var scoreIdValue))
                        return;
                }

                notificationBuilder
                    .SetContentText(messageBody)
                    .SetContentTitle(messageTitle);
            }
            else
            {
                // A message with no type, or with verifyScoreResult, is shown only while the app
                // is in the background.
                if (Application.IsInForeground)
                {
                    return;
                }

                // ClearTop on the launch intent brings back an existing instance of the launch
                // activity instead of stacking another copy when one is already in the task.
                var intent = PackageManager.GetLaunchIntentForPackage(PackageName)
                    .AddFlags(ActivityFlags.ClearTop);

                notificationBuilder.SetContentIntent(PendingIntent.GetActivity(this, 0, intent, pendingIntentFlags));

                notificationBuilder
                    .SetContentText(messageBody)
                    .SetContentTitle(messageTitle);
            }

            _notificationManager.Notify(receivedNotificationId, notificationBuilder.Build());
        }

        /// <summary>
        /// Gets the current application instance.
        /// </summary>
        public App Application => base.Application as App;
    }
}
