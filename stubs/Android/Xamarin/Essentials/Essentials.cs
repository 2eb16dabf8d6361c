// Stands in for Xamarin.Essentials (the served build throws off Android): Preferences in the app's shared preferences, Connectivity always online.
using Android.StandIn;

namespace Xamarin.Essentials
{
    public static partial class Preferences
    {
        // Xamarin.Essentials keeps its values in the shared preferences named after the package.
        private static Android.Content.ISharedPreferences Store => Host.GetSharedPreferences(Host.Manifest.Package + ".xamarinessentials");

        public static string Get(string key, string defaultValue) => Store.GetString(key, defaultValue);

        public static void Set(string key, string value) => Store.Edit().PutString(key, value).Apply();

        public static bool ContainsKey(string key) => Store.Contains(key);

        public static void Remove(string key) => Store.Edit().Remove(key).Apply();
    }

    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public static partial class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }
}
