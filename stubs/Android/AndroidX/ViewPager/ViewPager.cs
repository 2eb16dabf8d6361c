// Stands in for androidx.viewpager (ViewPager, PagerAdapter) and FragmentPagerAdapter: the pager asks its adapter for every page whenever it is set or notified; fragment pages are added to the given fragment manager.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace AndroidX.ViewPager.Widget
{
    public partial class ViewPager : ViewGroup, IRows
    {
        private readonly List<View> _pages = new List<View>();
        private PagerAdapter _adapter;
        private int _currentItem;
        private bool _layoutPending;

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter = value;
                _currentItem = 0;
                Layout();
            }
        }

        /// <summary>Only the current page is visible.</summary>
        public int CurrentItem
        {
            get => _currentItem;
            set
            {
                if (_currentItem == value)
                    return;
                // Not clamped to the page range, unlike AndroidX, which moves an out-of-range item
                // to the first or last page and ignores the call when there are no pages.
                _currentItem = value;
                ShowCurrent();
                PageSelected?.Invoke(this, new PageSelectedEventArgs(value));
            }
        }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public void SetCurrentItem(int item, bool smoothScroll) => CurrentItem = item;

        IReadOnlyList<View> IRows.Rows => _pages;

        void IRows.PerformRowClick(int position) => CurrentItem = position;

        internal void Layout()
        {
            if (_layoutPending)
                return;
            _layoutPending = true;
            Looper.MainLooper.Post(() =>
            {
                _layoutPending = false;
                foreach (var page in _pages.Where(p => p.Parent == this))
                    RemoveView(page);
                _pages.Clear();
                var count = _adapter?.Count ?? 0;
                // Every page is made here, unlike AndroidX's ViewPager, which keeps only the
                // current page and one on each side, its default offscreen limit.
                for (var position = 0; position < count; position++)
                {
                    var page = _adapter.InstantiateItem(this, position);
                    _pages.Add(page as View ?? (page as AndroidX.Fragment.App.Fragment)?.View ?? new View(Context));
                }
                _adapter?.FinishUpdate(this);
                if (_currentItem >= count)
                    _currentItem = Math.Max(0, count - 1);
                ShowCurrent();
            });
        }

        private void ShowCurrent()
        {
            for (var i = 0; i < _pages.Count; i++)
                _pages[i].Visibility = i == _currentItem ? ViewStates.Visible : ViewStates.Gone;
            if (_currentItem < _pages.Count)
                _adapter?.SetPrimaryItem(this, _currentItem, _pages[_currentItem]);
        }

        public partial class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position) { Position = position; }

            public int Position { get; }
        }
    }

    public abstract partial class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => throw new NotSupportedException("Required method instantiateItem was not overridden");

        public virtual void FinishUpdate(ViewGroup container) { }

        public const int PositionUnchanged = -1;

        /// <summary>Every page is made again when notified, so the answer changes nothing here.</summary>
        public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;
    }
}

namespace AndroidX.Fragment.App
{
    /// <summary>Each page is the adapter's fragment, added to the fragment manager with the pager as container.</summary>
    public abstract partial class FragmentPagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
    {
        private readonly FragmentManager _manager;
        private readonly Dictionary<int, View> _pages = new Dictionary<int, View>();

        protected FragmentPagerAdapter(FragmentManager fm) { _manager = fm; }

        public abstract Fragment GetItem(int position);

        /// <summary>The page frame holding the position's fragment; the fragment is made once.</summary>
        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            if (_pages.TryGetValue(position, out var page))
            {
                if (page.Parent == null)
                    container.AddView(page);
                return page;
            }
            _pages[position] = page = new Android.Widget.FrameLayout(container.Context) { Id = View.GenerateViewId() };
            container.AddView(page);
            // Committed at once here, whereas AndroidX collects the page transactions and commits
            // them in FinishUpdate.
            _manager.BeginTransaction().Add(page.Id, GetItem(position), $"android:switcher:{container.Id}:{position}").CommitNow();
            return page;
        }
    }

    /// <summary>Pages like FragmentPagerAdapter's (pages that go are not saved here: every page stays).</summary>
    public abstract partial class FragmentStatePagerAdapter : FragmentPagerAdapter
    {
        protected FragmentStatePagerAdapter(FragmentManager fm) : base(fm) { }
    }
}
