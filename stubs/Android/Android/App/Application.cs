// Stands in for android.app.Application (the app-wide context, activity lifecycle callbacks) and the manifest attributes ([Application], [Activity], [Service], [IntentFilter], [MetaData]).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.StandIn;

namespace Android.App
{
    public partial class Application : ContextWrapper
    {
        private readonly List<IActivityLifecycleCallbacks> _callbacks = new List<IActivityLifecycleCallbacks>();

        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>The application context of the running app.</summary>
        public static Context Context => Host.Application;

        public virtual void OnCreate() { }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => _callbacks.Add(callback);

        internal void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            foreach (var callback in _callbacks.ToArray())
                call(callback);
        }

        public partial interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public string Theme { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Android.Views.SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed partial class IntentFilterAttribute : Attribute
    {
        /// <summary>
        /// The actions are dropped in this stub. In Xamarin.Android they go into the manifest's
        /// intent filter.
        /// </summary>
        public IntentFilterAttribute(string[] actions) { }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }
}
