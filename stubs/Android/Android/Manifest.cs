// Stands in for Android.Manifest (permission names) and the permission checks: this phone grants what the manifest requests.
namespace Android
{
    public static partial class Manifest
    {
        public static partial class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
        }
    }
}

namespace Android.OS
{
    /// <summary>Android's storage locations (the app imports the name).</summary>
    public static partial class Environment { }
}
