// Stands in for androidx.fragment.app.Fragment: the fragment lifecycle its FragmentManager drives, views, arguments, results, menus.
using Android.App;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Views;
using Looper = Android.OS.Looper;

namespace AndroidX.Fragment.App
{
    public partial class Fragment : Java.Lang.Object
    {
        // 0 none, 1 created, 2 view created, 3 started, 4 resumed (as the FragmentManager moves it).
        internal int State;
        internal FragmentManager Manager;
        internal int ContainerId;
        internal ViewGroup Container;
        private FragmentManager _childManager;

        public Fragment() { }

        public Bundle Arguments { get; set; }

        public string Tag { get; internal set; }

        public FragmentActivity Activity => Manager?.HostActivity;

        public Context Context => Activity;

        public View View { get; internal set; }

        public bool RetainInstance { get; set; }

        private bool _hasOptionsMenu;

        /// <summary>A fragment on show that gets or gives up a menu makes the activity build its options menu again (transactions do it for fragments that come and go).</summary>
        public bool HasOptionsMenu
        {
            get => _hasOptionsMenu;
            set
            {
                _hasOptionsMenu = value;
                if (IsAdded && !IsHidden)
                    Activity?.InvalidateOptionsMenu();
            }
        }

        // Transitions are cosmetic.
        public Java.Lang.Object EnterTransition { get; set; }

        public Java.Lang.Object ExitTransition { get; set; }

        public bool IsAdded => Manager != null && !IsRemoving;

        public bool IsRemoving { get; internal set; }

        public bool IsHidden { get; internal set; }

        /// <summary>
        /// True here for any fragment without a manager, such as one removed or never added,
        /// whereas AndroidX's isDetached is true only after a detach transaction.
        /// </summary>
        public bool IsDetached => Manager == null;

        public bool IsVisible => IsAdded && !IsHidden && View != null && View.Parent != null && View.Visibility == ViewStates.Visible;

        public FragmentManager FragmentManager => Manager;

        public FragmentManager ChildFragmentManager => _childManager ??= new FragmentManager(this);

        internal FragmentManager ChildManagerIfAny => _childManager;

        public Fragment ParentFragment => Manager?.ParentFragment;

        /// <summary>
        /// A fragment with no activity gives a NullReferenceException here, whereas AndroidX's
        /// getResources, getString and startActivity throw IllegalStateException, saying the
        /// fragment is not attached.
        /// </summary>
        public Android.Content.Res.Resources Resources => Context.Resources;

        public LayoutInflater LayoutInflater => new LayoutInflater(Context, this);

        public string GetString(int resId) => Context.GetString(resId);

        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Context.GetString(resId, formatArgs);

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);

        public void StartActivityForResult(Intent intent, int requestCode) => Host.StartActivity(intent, Activity, requestCode, this);

        public virtual void OnAttach(Context context) { }

        public virtual void OnCreate(Bundle savedInstanceState) { }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }

        public virtual void OnActivityCreated(Bundle savedInstanceState) { }

        public virtual void OnStart() { }

        public virtual void OnResume() { }

        public virtual void OnPause() { }

        public virtual void OnStop() { }

        public virtual void OnDestroyView() { }

        public virtual void OnDestroy() { }

        public virtual void OnDetach() { }

        public virtual void OnSaveInstanceState(Bundle outState) { }

        public virtual void OnHiddenChanged(bool hidden) { }

        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }

        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }

        public virtual void OnPrepareOptionsMenu(IMenu menu) { }

        public virtual void OnViewStateRestored(Bundle savedInstanceState) { }

        /// <summary>This phone grants the permissions the manifest requests, and never asks twice.</summary>
        public void RequestPermissions(string[] permissions, int requestCode) =>
            Looper.MainLooper.Post(() => OnRequestPermissionsResult(requestCode, permissions, System.Array.ConvertAll(permissions, p => Activity.CheckSelfPermission(p))));

        /// <summary>
        /// Always false here, whereas Android returns true once the user has denied the permission
        /// without asking not to be asked again.
        /// </summary>
        public bool ShouldShowRequestPermissionRationale(string permission) => false;

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults) { }

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        internal virtual void CreateView(Bundle saved)
        {
            var view = OnCreateView(LayoutInflater, Container, saved);
            if (view != null)
            {
                View = view;
                Container?.AddView(view);
                if (IsHidden)
                    view.Visibility = ViewStates.Gone;
                OnViewCreated(view, saved);
            }
            OnActivityCreated(saved);
            if (view != null)
                OnViewStateRestored(saved);
        }

        internal virtual void StartStep() => OnStart();

        internal virtual void StopStep() => OnStop();

        internal virtual void DestroyView()
        {
            OnDestroyView();
            if (View != null)
                (View.Parent as ViewGroup)?.RemoveView(View);
            View = null;
        }
    }
}
