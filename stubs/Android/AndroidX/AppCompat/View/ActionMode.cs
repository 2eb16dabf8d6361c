// Stands in for androidx.appcompat.view.ActionMode: the contextual action bar; while it is on, its menu takes the place of the options menu.
using Android.Content;
using Android.Views;

namespace AndroidX.AppCompat.View
{
    public partial class ActionMode : Java.Lang.Object
    {
        private readonly Android.App.Activity _activity;
        private readonly ICallback _callback;

        internal ActionMode(Android.App.Activity activity, ICallback callback)
        {
            _activity = activity;
            _callback = callback;
            Menu = new Android.Views.Menu(activity);
        }

        public IMenu Menu { get; }

        /// <summary>Starts the mode: it shows when the callback agrees to create it.</summary>
        internal bool Start()
        {
            if (!_callback.OnCreateActionMode(this, Menu))
                return false;
            _callback.OnPrepareActionMode(this, Menu);
            return true;
        }

        public void Invalidate() => _callback.OnPrepareActionMode(this, Menu);

        public void Finish()
        {
            if (_activity.CurrentActionMode != this)
                return;
            _activity.CurrentActionMode = null;
            _callback.OnDestroyActionMode(this);
        }

        internal void Click(IMenuItem item) => _callback.OnActionItemClicked(this, item);

        public partial interface ICallback
        {
            bool OnCreateActionMode(ActionMode mode, IMenu menu);
            bool OnPrepareActionMode(ActionMode mode, IMenu menu);
            bool OnActionItemClicked(ActionMode mode, IMenuItem item);
            void OnDestroyActionMode(ActionMode mode);
        }
    }
}

namespace AndroidX.AppCompat.View.Menu
{
    /// <summary>AppCompat's menu implementation (the app imports the namespace).</summary>
    internal sealed class MenuBuilder { }
}
