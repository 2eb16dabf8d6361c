// Stands in for androidx.fragment.app.FragmentManager and FragmentTransaction: add/replace/show/hide/remove, the back stack, child managers; fragments follow their host's lifecycle.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public partial class FragmentManager : Java.Lang.Object
    {
        private readonly List<Fragment> _fragments = new List<Fragment>();
        private readonly List<FragmentTransaction> _pending = new List<FragmentTransaction>();
        private readonly List<FragmentTransaction> _backStack = new List<FragmentTransaction>();
        private int _state;

        internal FragmentManager(FragmentActivity activity) { _activity = activity; }

        internal FragmentManager(Fragment parent)
        {
            ParentFragment = parent;
            _state = parent.State;
        }

        internal FragmentActivity HostActivity => ParentFragment?.Activity ?? _activity;

        private readonly FragmentActivity _activity;

        internal Fragment ParentFragment { get; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentByTag(string tag) => _fragments.LastOrDefault(f => f.Tag == tag);

        public Fragment FindFragmentById(int id) => _fragments.LastOrDefault(f => f.ContainerId == id);

        public bool ExecutePendingTransactions()
        {
            var any = false;
            while (_pending.Count > 0)
            {
                var transaction = _pending[0];
                _pending.RemoveAt(0);
                Run(transaction, false);
                any = true;
            }
            return any;
        }

        public bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            if (_backStack.Count == 0)
                return false;
            var last = _backStack[_backStack.Count - 1];
            _backStack.RemoveAt(_backStack.Count - 1);
            Run(last, true);
            return true;
        }

        internal void Enqueue(FragmentTransaction transaction)
        {
            _pending.Add(transaction);
            Looper.MainLooper.Post(() => ExecutePendingTransactions());
        }

        internal void RunNow(FragmentTransaction transaction) => Run(transaction, false);

        private void Run(FragmentTransaction transaction, bool reverse)
        {
            if (!reverse && transaction.AddToBackStackName != null)
                _backStack.Add(transaction);
            var ops = reverse ? transaction.Ops.AsEnumerable().Reverse() : transaction.Ops;
            foreach (var op in ops)
            {
                var kind = op.Kind;
                if (reverse)
                    kind = kind switch { OpKind.Add => OpKind.Remove, OpKind.Remove => OpKind.Add, OpKind.Show => OpKind.Hide, OpKind.Hide => OpKind.Show, var k => k };
                switch (kind)
                {
                    case OpKind.Add:
                        // When Back undoes a Remove, it arrives here with the op's container id,
                        // which Remove ops leave at 0, so the fragment comes back with no
                        // container, whereas AndroidX puts it back in the container it left.
                        Add(op.Fragment, op.ContainerId, op.Tag ?? op.Fragment.Tag);
                        break;
                    case OpKind.Replace when reverse:
                        Remove(op.Fragment);
                        foreach (var old in op.Replaced)
                            Add(old, op.ContainerId, old.Tag);
                        break;
                    case OpKind.Replace:
                        op.Replaced = _fragments.Where(f => f.ContainerId == op.ContainerId && op.ContainerId != 0).ToList();
                        foreach (var old in op.Replaced)
                            Remove(old);
                        Add(op.Fragment, op.ContainerId, op.Tag);
                        break;
                    case OpKind.Remove:
                        Remove(op.Fragment);
                        break;
                    case OpKind.Show:
                    case OpKind.Hide:
                        SetHidden(op.Fragment, kind == OpKind.Hide);
                        break;
                }
            }
            // As on Android, a fragment with options that comes or goes rebuilds the activity's menu.
            if (transaction.Ops.Any(op => op.Fragment.HasOptionsMenu))
                HostActivity?.InvalidateOptionsMenu();
        }

        private void Add(Fragment fragment, int containerId, string tag)
        {
            if (_fragments.Contains(fragment))
                throw new InvalidOperationException($"Fragment already added: {fragment}");
            fragment.Manager = this;
            fragment.Tag = tag;
            fragment.ContainerId = containerId;
            fragment.IsRemoving = false;
            fragment.Container = containerId == 0 ? null : FindContainer(containerId);
            _fragments.Add(fragment);
            Move(fragment, _state);
        }

        /// <summary>A &lt;fragment&gt; of a layout: created in place, its view made at once.</summary>
        internal void AddFromLayout(Type type, ViewGroup container, string tag)
        {
            var fragment = (Fragment)Activator.CreateInstance(type);
            fragment.Manager = this;
            fragment.Tag = tag;
            fragment.ContainerId = container.Id;
            fragment.Container = container;
            _fragments.Add(fragment);
            Move(fragment, Math.Max(_state, 2));
        }

        private ViewGroup FindContainer(int id) =>
            (ParentFragment?.View?.FindViewById(id) ?? HostActivity.FindViewById(id)) as ViewGroup
            ?? throw new ArgumentException($"No view found for id 0x{id:x} ({Android.StandIn.Host.Resources.Table.NameOf(id)}) for fragment");

        private void Remove(Fragment fragment)
        {
            if (!_fragments.Contains(fragment))
                return;
            fragment.IsRemoving = true;
            // Every removal here takes the fragment down through OnDestroy and OnDetach, whereas
            // AndroidX stops a fragment removed in a back-stack transaction at onDestroyView and
            // keeps it created, so popping makes only its view again.
            Move(fragment, 0);
            _fragments.Remove(fragment);
            fragment.Manager = null;
        }

        private void SetHidden(Fragment fragment, bool hidden)
        {
            if (fragment.IsHidden == hidden)
                return;
            fragment.IsHidden = hidden;
            if (fragment.View != null)
                fragment.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
            fragment.OnHiddenChanged(hidden);
        }

        /// <summary>The host moved to a lifecycle state: pending transactions run, then every fragment follows.</summary>
        internal void MoveTo(int state)
        {
            _state = state;
            if (state >= 2)
                ExecutePendingTransactions();
            foreach (var fragment in _fragments.ToArray())
                Move(fragment, state);
            if (state == 0)
                _fragments.Clear();
        }

        private static void Move(Fragment f, int target)
        {
            while (f.State < target)
            {
                switch (f.State)
                {
                    case 0:
                        f.OnAttach(f.Activity);
                        f.OnCreate(null);
                        break;
                    case 1:
                        f.CreateView(null);
                        break;
                    case 2:
                        f.StartStep();
                        break;
                    case 3:
                        f.OnResume();
                        break;
                }
                f.State++;
                f.ChildManagerIfAny?.MoveTo(f.State);
            }
            while (f.State > target)
            {
                f.ChildManagerIfAny?.MoveTo(f.State - 1);
                switch (f.State)
                {
                    case 4:
                        f.OnPause();
                        break;
                    case 3:
                        f.StopStep();
                        break;
                    case 2:
                        f.DestroyView();
                        break;
                    case 1:
                        f.OnDestroy();
                        f.OnDetach();
                        break;
                }
                f.State--;
            }
        }

        internal IEnumerable<Fragment> ActiveFragments => _fragments.Where(f => !f.IsHidden);
    }

    public partial class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager _manager;
        private bool _committed;

        internal FragmentTransaction(FragmentManager manager) { _manager = manager; }

        internal List<Op> Ops { get; } = new List<Op>();

        internal string AddToBackStackName { get; private set; }

        private FragmentTransaction With(OpKind kind, Fragment fragment, int containerId = 0, string tag = null)
        {
            Ops.Add(new Op { Kind = kind, Fragment = fragment, ContainerId = containerId, Tag = tag });
            return this;
        }

        public FragmentTransaction Add(Fragment fragment, string tag) => With(OpKind.Add, fragment, 0, tag);
        public FragmentTransaction Add(int containerViewId, Fragment fragment) => With(OpKind.Add, fragment, containerViewId);
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => With(OpKind.Add, fragment, containerViewId, tag);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => With(OpKind.Replace, fragment, containerViewId);
        public FragmentTransaction Remove(Fragment fragment) => With(OpKind.Remove, fragment);
        public FragmentTransaction Show(Fragment fragment) => With(OpKind.Show, fragment);
        public FragmentTransaction Hide(Fragment fragment) => With(OpKind.Hide, fragment);

        public FragmentTransaction AddToBackStack(string name)
        {
            AddToBackStackName = name ?? "";
            return this;
        }

        // Animations and transitions are cosmetic.
        public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit) => this;

        public int Commit()
        {
            if (_committed)
                throw new InvalidOperationException("commit already called");
            _committed = true;
            _manager.Enqueue(this);
            // Always 0 here, whereas AndroidX returns the back stack entry's id, or a negative
            // number when the transaction is not added to the back stack.
            return 0;
        }

        public int CommitAllowingStateLoss() => Commit();

        /// <summary>
        /// Neither an earlier commit nor a back-stack name is checked here, whereas AndroidX's
        /// commitNow throws IllegalStateException for either.
        /// </summary>
        public void CommitNow()
        {
            _committed = true;
            _manager.RunNow(this);
        }
    }

    internal enum OpKind { Add, Replace, Remove, Show, Hide }

    internal sealed class Op
    {
        public OpKind Kind;
        public Fragment Fragment;
        public int ContainerId;
        public string Tag;
        public List<Fragment> Replaced = new List<Fragment>();
    }
}
