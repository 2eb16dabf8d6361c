// Stands in for android.app's Service and PendingIntent: services are plain contexts here (nothing starts them but a test); a pending intent keeps the intent it will start.
using System;
using Android.Content;
using Android.StandIn;

namespace Android.App
{
    public partial class Service : ContextWrapper
    {
        public Application Application => Host.Application;

        public virtual void OnCreate() { }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 134217728,
        Immutable = 67108864
    }

    public sealed partial class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Intent intent) { Intent = intent; }

        internal Intent Intent { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(new Intent(intent));

        /// <summary>Starts the intent as the system does for a tapped notification.</summary>
        public void Send() => Host.StartActivity(new Intent(Intent).AddFlags(ActivityFlags.NewTask), null, -1, null);
    }
}
