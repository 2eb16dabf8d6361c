// Stands in for androidx.appcompat.app (AppCompatActivity with its support action bar, ActionBar, AppCompatDialog, AppCompatDialogFragment, AlertDialog).
using Android.Content;
using Android.Graphics.Drawables;
using Android.StandIn;

namespace AndroidX.AppCompat.App
{
    public partial class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        public AppCompatActivity() { }

        public ActionBar SupportActionBar { get; private set; }

        /// <summary>The toolbar becomes the action bar and shows the activity's title unless it has its own.</summary>
        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar)
        {
            SupportActionBar = toolbar == null ? null : new ActionBar(toolbar);
            if (toolbar != null && toolbar.Title == null)
                toolbar.Title = Title;
        }

        internal override void OnTitleChanged()
        {
            if (SupportActionBar != null)
                SupportActionBar.Title = Title;
        }

        /// <summary>Starts the contextual action bar (the one running is finished first); null when the callback declines it.</summary>
        public AndroidX.AppCompat.View.ActionMode StartSupportActionMode(AndroidX.AppCompat.View.ActionMode.ICallback callback)
        {
            CurrentActionMode?.Finish();
            var mode = new AndroidX.AppCompat.View.ActionMode(this, callback);
            if (!mode.Start())
                return null;
            return CurrentActionMode = mode;
        }
    }

    /// <summary>The action bar a toolbar provides; its title and home button are what the screen shows.</summary>
    public partial class ActionBar : Java.Lang.Object
    {
        internal ActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) { Toolbar = toolbar; }

        internal AndroidX.AppCompat.Widget.Toolbar Toolbar { get; }

        public Context ThemedContext => Toolbar.Context;

        public bool HomeAsUp { get; private set; }

        public string Title
        {
            get => Toolbar.Title;
            set => Toolbar.Title = value;
        }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeAsUp = showHomeAsUp;

        public void SetDisplayShowHomeEnabled(bool showHome) { }

        public void SetHomeAsUpIndicator(Drawable indicator) { }
    }

    public partial class AppCompatDialog : Android.App.Dialog
    {
        public AppCompatDialog(Context context) : base(context) { }
    }

    public partial class AppCompatDialogFragment : AndroidX.Fragment.App.DialogFragment
    {
        public override Android.App.Dialog OnCreateDialog(Android.OS.Bundle savedInstanceState) => new AppCompatDialog(Activity);
    }

    public partial class AlertDialog : Android.App.AlertDialog
    {
        private AlertDialog(Context context) : base(context) { }

        public new partial class Builder : AlertDialogBuilder<Builder, AlertDialog>
        {
            public Builder(Context context) : base(context, c => new AlertDialog(c)) { }
        }
    }
}

namespace AndroidX.AppCompat.Content
{
    /// <summary>AppCompat's resource helpers (the app imports the namespace).</summary>
    public static partial class AppCompatResources { }
}
