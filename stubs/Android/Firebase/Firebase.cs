// Stands in for Firebase (app, Analytics, Crashlytics, Messaging): calls are accepted; analytics and crash keys are ignored; the messaging token is this install's own.
using Android.Content;
using Android.OS;

namespace Firebase
{
    public partial class FirebaseApp : Java.Lang.Object
    {
        private static readonly FirebaseApp Instance = new FirebaseApp();

        public static FirebaseApp InitializeApp(Context context) => Instance;
    }
}

namespace Firebase.Analytics
{
    public sealed partial class FirebaseAnalytics : Java.Lang.Object
    {
        private static readonly FirebaseAnalytics Instance = new FirebaseAnalytics();

        public static FirebaseAnalytics GetInstance(Context context) => Instance;

        public void SetAnalyticsCollectionEnabled(bool enabled) { }

        public void SetUserProperty(string name, string value) { }

        public void LogEvent(string name, Bundle parameters) { }
    }
}

namespace Firebase.Crashlytics
{
    public partial class FirebaseCrashlytics : Java.Lang.Object
    {
        public static FirebaseCrashlytics Instance { get; } = new FirebaseCrashlytics();

        public void SetCustomKey(string key, string value) { }
    }
}

namespace Firebase.Messaging
{
    public partial class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        /// <summary>The push token of this install (derived from its instance id).</summary>
        public Android.Gms.Tasks.Task GetToken() =>
            Android.Gms.Tasks.Task.FromResult(new Java.Lang.String("fcm-" + Android.Gms.Iid.InstanceID.GetInstance(null).Id));
    }
}
