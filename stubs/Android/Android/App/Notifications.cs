// Stands in for android.app's notification service (NotificationManager, NotificationChannel, Notification): channels and posted notifications are kept; what they look like is cosmetic.
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
    public enum NotificationImportance
    {
        Default = 3
    }

    public partial class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public int LightColor { get; set; }

        public void EnableLights(bool lights) { }

        public void EnableVibration(bool vibration) { }
    }

    public partial class NotificationManager : Java.Lang.Object
    {
        private static readonly NotificationManager Instance = new NotificationManager();
        private readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();

        public static NotificationManager FromContext(Context context) => Instance;

        /// <summary>Creating a channel with an existing id keeps the first one, as Android does.</summary>
        public void CreateNotificationChannel(NotificationChannel channel) => _channels.TryAdd(channel.Id, channel);

        public NotificationChannel GetNotificationChannel(string channelId) => _channels.GetValueOrDefault(channelId);

        /// <summary>The notifications on show, by id (a new one with the same id replaces it).</summary>
        public IDictionary<int, Notification> Notifications { get; } = new Dictionary<int, Notification>();

        public void Notify(int id, Notification notification) => Notifications[id] = notification;
    }

    public partial class Notification : Java.Lang.Object
    {
        public string ChannelId { get; internal set; }

        public string Title { get; internal set; }

        public string Text { get; internal set; }

        public PendingIntent ContentIntent { get; internal set; }
    }

    [System.Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2
    }

    public enum NotificationPriority
    {
        Default = 0
    }
}
