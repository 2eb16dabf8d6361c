// Stands in for Xamarin.Essentials (the served build throws off Android): Preferences in the app's shared preferences, Connectivity always online, Browser opening links outside the app, MainThread on the UI loop.
using System;
using System.Threading.Tasks;
using Android.StandIn;

namespace Xamarin.Essentials
{
    public static partial class Preferences
    {
        // Xamarin.Essentials keeps its values in the shared preferences named after the package.
        private static Android.Content.ISharedPreferences Store => Host.GetSharedPreferences(Host.Manifest.Package + ".xamarinessentials");

        public static string Get(string key, string defaultValue) => Store.GetString(key, defaultValue);

        public static void Set(string key, string value) => Store.Edit().PutString(key, value).Apply();
    }

    public enum NetworkAccess
    {
        Internet = 4
    }

    public static partial class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }

    public static partial class Platform
    {
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle) { }
    }

    public static partial class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => Android.OS.Looper.MainLooper.Post(action);
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred = 0
    }

    public enum BrowserTitleMode
    {
        Show = 1
    }

    public partial class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }

        public BrowserTitleMode TitleMode { get; set; }
    }

    /// <summary>Links open in the phone's browser, outside the app.</summary>
    public static partial class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(uri, new BrowserLaunchOptions());

        public static Task OpenAsync(string uri, BrowserLaunchOptions options)
        {
            Host.ExternalIntents.Add(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(uri)));
            return Task.CompletedTask;
        }
    }
}
