// Stand-in machinery: the phone's system side: one app process (UI thread, manifest, resources, data folder), the activity stack, open dialogs, toasts and snackbars.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.StandIn
{
    public static partial class Host
    {
        private static readonly Dictionary<string, SharedPreferences> Preferences = new Dictionary<string, SharedPreferences>();

        public static Application Application { get; private set; }
        public static Manifest Manifest { get; private set; }
        public static Android.Content.Res.Resources Resources { get; private set; }
        public static string DataDir { get; private set; }

        /// <summary>The app's resource names and values.</summary>
        public static ResourceTable ResourceTable => Resources.Table;

        /// <summary>The activity back stack, bottom first.</summary>
        public static List<Activity> Activities { get; } = new List<Activity>();

        /// <summary>Dialogs on screen, the top one last.</summary>
        public static List<Dialog> Dialogs { get; } = new List<Dialog>();

        /// <summary>Intents no activity of this app handles (web pages, other apps, the store), in the order sent.</summary>
        public static List<Intent> ExternalIntents { get; } = new List<Intent>();

        public static string Toast { get; set; }
        public static string Snackbar { get; set; }

        /// <summary>Exceptions that escaped to the UI thread (on a phone, the app would have crashed).</summary>
        public static List<Exception> Crashes { get; } = new List<Exception>();

        public static Activity TopActivity => Activities.LastOrDefault();

        /// <summary>Starts a new app process: a new UI thread, the installed manifest and resources, the data folder.</summary>
        public static void Start(string manifestPath, string resourceDir, string dataDir, Type resourceClass)
        {
            Looper.StartMain(e => { lock (Crashes) Crashes.Add(e); });
            Application = null;
            Activities.Clear();
            Dialogs.Clear();
            ExternalIntents.Clear();
            Crashes.Clear();
            Preferences.Clear();
            Toast = Snackbar = null;
            Google.Android.Material.Snackbar.Snackbar.Current = null;
            Manifest = Manifest.Load(manifestPath);
            Resources = new Android.Content.Res.Resources(new ResourceTable(resourceDir, resourceClass));
            DataDir = dataDir;
            Directory.CreateDirectory(dataDir);
        }

        /// <summary>Makes the created application object the process's application context.</summary>
        public static void Attach(Application application) => Application = application;

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public static void Run(Action action) => Looper.MainLooper.Invoke(action);

        /// <summary>Waits until the UI thread and the app's async work are quiet.</summary>
        public static bool WaitIdle(TimeSpan timeout) => Looper.MainLooper.WaitIdle(TimeSpan.FromMilliseconds(100), timeout);

        /// <summary>The activity's options menu (built on first use, as when the action bar appears).</summary>
        public static Android.Views.IMenu OptionsMenu(Activity activity) => activity.OptionsMenu;

        /// <summary>A tap on an options menu item, or on the action bar's home button (item null).</summary>
        public static void SelectOptionsItem(Activity activity, Android.Views.IMenuItem item) =>
            activity.PerformOptionsItemSelected(item ?? new Android.Views.MenuItem(activity, Android.Resource.Id.Home, null));

        /// <summary>The activity whose window shows the snackbar on show, or null.</summary>
        public static Activity SnackbarActivity => Google.Android.Material.Snackbar.Snackbar.Current?.ShownOn;

        /// <summary>The action button of the snackbar on show ("Undo"), or null.</summary>
        public static string SnackbarAction => Google.Android.Material.Snackbar.Snackbar.Current?.ActionText;

        /// <summary>A tap on the snackbar's action button.</summary>
        public static void TapSnackbarAction() =>
            (Google.Android.Material.Snackbar.Snackbar.Current ?? throw new InvalidOperationException("no snackbar on screen")).PerformAction();

        /// <summary>A swipe on a list row in a direction (ItemTouchHelper's Start, End, Left, Right); false when the list takes no such swipe.</summary>
        public static bool SwipeRow(Android.Views.View list, int position, int direction) =>
            list is AndroidX.RecyclerView.Widget.RecyclerView recycler && recycler.TouchHelper != null
            && recycler.FindViewHolderForAdapterPosition(position) is var holder && holder != null
            && recycler.TouchHelper.Swipe(recycler, holder, direction);

        internal static ISharedPreferences GetSharedPreferences(string name)
        {
            lock (Preferences)
            {
                if (!Preferences.TryGetValue(name, out var preferences))
                    Preferences[name] = preferences = new SharedPreferences(Path.Combine(DataDir, "shared_prefs", name + ".xml"));
                return preferences;
            }
        }

        /// <summary>Back key: the top dialog is cancelled, else a contextual action bar is closed, else the top activity handles it.</summary>
        public static void Back()
        {
            if (Dialogs.Count == 0 && TopActivity?.CurrentActionMode != null)
            {
                TopActivity.CurrentActionMode.Finish();
                return;
            }
            var dialog = Dialogs.LastOrDefault();
            if (dialog != null)
            {
                if (dialog.Cancelable)
                    dialog.Cancel();
                return;
            }
            TopActivity?.OnBackPressed();
        }

        internal static void StartActivity(Intent intent, Activity source, int requestCode, AndroidX.Fragment.App.Fragment resultFragment)
        {
            if (intent.ComponentType == null)
            {
                ExternalIntents.Add(intent);
                return;
            }
            Looper.MainLooper.Post(() => Launch(intent, source, requestCode, resultFragment));
        }

        private static void Launch(Intent intent, Activity source, int requestCode, AndroidX.Fragment.App.Fragment resultFragment)
        {
            var previous = TopActivity;
            if (intent.Flags.HasFlag(ActivityFlags.NewTask) && intent.Flags.HasFlag(ActivityFlags.ClearTask))
            {
                foreach (var activity in Activities.ToArray())
                    Remove(activity, false);
                previous = null;
            }
            else if (intent.Flags.HasFlag(ActivityFlags.ClearTop) && Activities.Any(a => a.GetType() == intent.ComponentType))
            {
                var existing = Activities.Last(a => a.GetType() == intent.ComponentType);
                foreach (var above in Activities.Skip(Activities.IndexOf(existing) + 1).Reverse().ToArray())
                    Remove(above, false);
                if (intent.Flags.HasFlag(ActivityFlags.SingleTop))
                {
                    existing.PerformNewIntent(intent);
                    if (existing.State < 3)
                        Resume(existing);
                    return;
                }
                Remove(existing, false);
                previous = null;
            }
            if (previous?.State == 3)
                previous.PerformPause();

            var created = (Activity)Activator.CreateInstance(intent.ComponentType);
            created.Intent = intent;
            created.ResultTo = requestCode >= 0 ? source : null;
            created.ResultRequestCode = requestCode;
            created.ResultFragment = resultFragment;
            Activities.Add(created);
            created.PerformCreate(null);
            if (!created.IsFinishing)
            {
                created.PerformStart(false);
                created.PerformResume();
            }
            if (previous != null && Activities.Contains(previous) && previous.State > 1 && TopActivity != previous)
            {
                previous.PerformStop();
                if (IsNoHistory(previous))
                    Remove(previous, false);
            }
        }

        private static bool IsNoHistory(Activity activity) =>
            activity.GetType().GetCustomAttributes(typeof(ActivityAttribute), true).OfType<ActivityAttribute>().Any(a => a.NoHistory);

        internal static void Finish(Activity activity)
        {
            if (activity.IsFinishing)
                return;
            activity.IsFinishing = true;
            Looper.MainLooper.Post(() => Remove(activity, true));
        }

        internal static void FinishAffinity(Activity activity)
        {
            foreach (var below in Activities.Take(Activities.IndexOf(activity) + 1).ToArray())
                Finish(below);
        }

        /// <summary>Destroys the activity; when it was on top, its result goes to the caller and the one below resumes.</summary>
        private static void Remove(Activity activity, bool resumeNext)
        {
            if (!Activities.Contains(activity))
                return;
            activity.IsFinishing = true;
            var wasTop = activity == TopActivity;
            if (activity.State == 3)
                activity.PerformPause();
            Activities.Remove(activity);
            // As on Android, the caller is started again before it gets the result, and resumed after.
            if (wasTop && resumeNext && TopActivity != null && TopActivity.State < 2)
                TopActivity.PerformStart(true);
            if (activity.ResultTo != null && Activities.Contains(activity.ResultTo))
            {
                if (activity.ResultFragment != null)
                    activity.ResultFragment.OnActivityResult(activity.ResultRequestCode, (int)activity.ResultCode, activity.ResultData);
                else
                    activity.ResultTo.PerformActivityResult(activity.ResultRequestCode, activity.ResultCode, activity.ResultData);
            }
            if (wasTop && resumeNext && TopActivity != null)
                Resume(TopActivity);
            if (activity.State == 2)
                activity.PerformStop();
            activity.PerformDestroy();
        }

        private static void Resume(Activity activity)
        {
            if (activity.State < 2)
                activity.PerformStart(true);
            activity.PerformResume();
        }
    }
}
