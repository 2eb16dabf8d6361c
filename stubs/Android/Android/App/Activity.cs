// Stands in for android.app.Activity: lifecycle driven by the stand-in's activity stack, content view, results, options menu, UI thread.
using System;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
    public partial class Activity : ContextThemeWrapper
    {
        // 0 new, 1 created, 2 started, 3 resumed; back to 1 when stopped.
        internal int State;
        internal Activity ResultTo;
        internal int ResultRequestCode = -1;
        internal AndroidX.Fragment.App.Fragment ResultFragment;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal Bundle SavedState;
        private Window _window;
        private Menu _optionsMenu;

        /// <summary>The contextual action bar on show: its menu stands in the options menu's place.</summary>
        internal AndroidX.AppCompat.View.ActionMode CurrentActionMode;

        public Activity() { }

        public Application Application => Host.Application;

        public Intent Intent { get; set; }

        public Window Window => _window ??= new Window(this);

        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        public MenuInflater MenuInflater => new MenuInflater(this);

        public bool IsFinishing { get; internal set; }

        private string _title;

        /// <summary>The window's title (an AppCompat action bar shows it).</summary>
        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnTitleChanged();
            }
        }

        internal virtual void OnTitleChanged() { }

        public void SetTitle(int titleId) => Title = GetString(titleId);

        protected virtual void OnCreate(Bundle savedInstanceState) => Application?.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));

        protected virtual void OnRestart() { }

        protected virtual void OnStart() => Application?.Dispatch(c => c.OnActivityStarted(this));

        protected virtual void OnPostCreate(Bundle savedInstanceState) { }

        protected virtual void OnResume() => Application?.Dispatch(c => c.OnActivityResumed(this));

        protected virtual void OnPause() => Application?.Dispatch(c => c.OnActivityPaused(this));

        protected virtual void OnStop() => Application?.Dispatch(c => c.OnActivityStopped(this));

        protected virtual void OnDestroy() => Application?.Dispatch(c => c.OnActivityDestroyed(this));

        protected virtual void OnSaveInstanceState(Bundle outState) => Application?.Dispatch(c => c.OnActivitySaveInstanceState(this, outState));

        protected virtual void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data) { }

        protected virtual void OnNewIntent(Intent intent) { }

        public virtual void OnBackPressed() => Finish();

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void Finish() => Host.Finish(this);

        public void FinishAffinity() => Host.FinishAffinity(this);

        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public override void StartActivity(Intent intent) => Host.StartActivity(intent, this, -1, null);

        public void StartActivityForResult(Intent intent, int requestCode) => Host.StartActivity(intent, this, requestCode, null);

        public virtual void SetContentView(int layoutResID)
        {
            Window.Content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, Window.Content, true);
        }

        /// <summary>The view that has the focus in this window, or null.</summary>
        public View CurrentFocus => Window.DecorView.Focused;

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }

        public View FindViewById(int id) => Window.DecorView.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
                action();
            else
                Looper.MainLooper.Post(action);
        }

        /// <summary>
        /// No permission prompt is shown here, unlike Android, which asks the user. The callback
        /// comes on the next turn of the UI loop with each permission's current state from
        /// CheckSelfPermission.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) =>
            Looper.MainLooper.Post(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(CheckSelfPermission).ToArray()));

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults) { }

        /// <summary>As on Android, a shown activity builds its menu again on the UI loop.</summary>
        public void InvalidateOptionsMenu()
        {
            _optionsMenu = null;
            Looper.MainLooper.Post(() => { if (State == 3 && _optionsMenu == null) _ = OptionsMenu; });
        }

        /// <summary>The options menu, built when first needed after each invalidation.</summary>
        internal Menu OptionsMenu
        {
            get
            {
                if (CurrentActionMode != null)
                    return (Menu)CurrentActionMode.Menu;
                if (_optionsMenu != null)
                    return _optionsMenu;
                var menu = new Menu(this);
                OnCreateOptionsMenu(menu);
                OnCreateFragmentMenus(menu);
                OnPrepareOptionsMenu(menu);
                OnPrepareFragmentMenus(menu);
                return _optionsMenu = menu;
            }
        }

        internal virtual void OnCreateFragmentMenus(IMenu menu) { }

        internal virtual void OnPrepareFragmentMenus(IMenu menu) { }

        internal virtual bool OnFragmentItemSelected(IMenuItem item) => false;

        internal void PerformOptionsItemSelected(IMenuItem item)
        {
            if (CurrentActionMode != null && item.ItemId != Android.Resource.Id.Home)
                CurrentActionMode.Click(item);
            else if (!OnOptionsItemSelected(item))
                OnFragmentItemSelected(item);
        }

        // Lifecycle steps the stand-in's activity stack runs; fragments follow their activity.
        internal virtual void MoveFragments(int state) { }

        internal void PerformCreate(Bundle saved)
        {
            OnCreate(saved);
            State = 1;
            MoveFragments(2);
            OnPostCreate(saved);
        }

        internal void PerformStart(bool restart)
        {
            if (restart)
                OnRestart();
            OnStart();
            State = 2;
            MoveFragments(3);
        }

        internal void PerformResume()
        {
            OnResume();
            State = 3;
            MoveFragments(4);
            InvalidateOptionsMenu();
        }

        internal void PerformPause()
        {
            MoveFragments(3);
            OnPause();
            State = 2;
        }

        internal void PerformStop()
        {
            MoveFragments(2);
            OnStop();
            State = 1;
            if (!IsFinishing)
                OnSaveInstanceState(SavedState = new Bundle());
        }

        internal void PerformDestroy()
        {
            MoveFragments(0);
            OnDestroy();
            State = 0;
        }

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
    }
}
