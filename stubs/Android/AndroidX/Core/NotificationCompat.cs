// Stands in for androidx.core.app.NotificationCompat: the builder keeps what the notification says and the intent it opens.
using Android.App;
using Android.Content;

namespace AndroidX.Core.App
{
    public partial class NotificationCompat : Java.Lang.Object
    {
        public partial class Builder : Java.Lang.Object
        {
            private readonly Notification _notification;

            public Builder(Context context, string channelId) { _notification = new Notification { ChannelId = channelId }; }

            /// <summary>
            /// Auto-cancel, colour, icon, defaults, lights and priority are dropped here, whereas
            /// the AndroidX builder records each on the notification it builds.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel) => this;

            public Builder SetColor(int argb) => this;

            public Builder SetSmallIcon(int icon) => this;

            public Builder SetDefaults(int defaults) => this;

            public Builder SetLights(int argb, int onMs, int offMs) => this;

            public Builder SetPriority(int pri) => this;

            public Builder SetContentIntent(PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                _notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Text = text;
                return this;
            }

            public Notification Build() => _notification;
        }
    }
}
