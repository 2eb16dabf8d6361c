// Stands in for androidx.fragment.app.DialogFragment and FragmentActivity (the activity that hosts fragments and passes Back to their back stack).
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public partial class DialogFragment : Fragment, IDialogInterfaceOnDismissListener, IDialogInterfaceOnCancelListener
    {
        private bool _dismissed;

        public DialogFragment() { }

        public Dialog Dialog { get; private set; }

        public bool Cancelable { get; set; } = true;

        public bool ShowsDialog { get; set; } = true;

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        public virtual void Show(FragmentManager manager, string tag)
        {
            _dismissed = false;
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public virtual void Dismiss()
        {
            if (_dismissed)
                return;
            _dismissed = true;
            Dialog?.Dismiss();
            if (Manager != null)
                Manager.BeginTransaction().Remove(this).Commit();
        }

        public virtual void OnDismiss(IDialogInterface dialog)
        {
            if (!_dismissed)
                Dismiss();
        }

        public virtual void OnCancel(IDialogInterface dialog) { }

        internal override void CreateView(Bundle saved)
        {
            if (ShowsDialog)
            {
                Dialog = OnCreateDialog(saved);
                Dialog.Owner = this;
                Dialog.SetCancelable(Cancelable);
            }
            base.CreateView(saved);
            // A view that already sits in a container stays there and the dialog gets no content,
            // whereas AndroidX throws, saying a DialogFragment can not be attached to a container
            // view.
            if (Dialog != null && View != null && View.Parent == null)
                Dialog.SetContentView(View);
        }

        internal override void StartStep()
        {
            base.StartStep();
            Dialog?.Show();
        }

        internal override void StopStep()
        {
            Dialog?.Hide();
            base.StopStep();
        }

        internal override void DestroyView()
        {
            base.DestroyView();
            if (Dialog != null)
            {
                Dialog.Owner = null;
                Dialog.Dismiss();
                Dialog = null;
            }
        }
    }

    public partial class FragmentActivity : Activity
    {
        private FragmentManager _manager;

        public FragmentActivity() { }

        public FragmentManager SupportFragmentManager => _manager ??= new FragmentManager(this);

        internal override void MoveFragments(int state) => SupportFragmentManager.MoveTo(state);

        public override void OnBackPressed()
        {
            if (!SupportFragmentManager.PopBackStackImmediate())
                base.OnBackPressed();
        }

        internal override void OnCreateFragmentMenus(IMenu menu)
        {
            // Only this manager's own fragments are asked here, whereas AndroidX also passes the
            // menu on to each fragment's child fragments.
            foreach (var fragment in SupportFragmentManager.ActiveFragments.Where(f => f.HasOptionsMenu && f.IsMenuVisible))
                fragment.OnCreateOptionsMenu(menu, MenuInflater);
        }

        internal override void OnPrepareFragmentMenus(IMenu menu)
        {
            foreach (var fragment in SupportFragmentManager.ActiveFragments.Where(f => f.HasOptionsMenu && f.IsMenuVisible))
                fragment.OnPrepareOptionsMenu(menu);
        }

        internal override bool OnFragmentItemSelected(IMenuItem item) =>
            SupportFragmentManager.ActiveFragments.Where(f => f.HasOptionsMenu && f.IsMenuVisible).Any(f => f.OnOptionsItemSelected(item));
    }
}

namespace Android.Content
{
    public partial interface IDialogInterfaceOnDismissListener
    {
        void OnDismiss(IDialogInterface dialog);
    }

    public partial interface IDialogInterfaceOnCancelListener
    {
        void OnCancel(IDialogInterface dialog);
    }
}
