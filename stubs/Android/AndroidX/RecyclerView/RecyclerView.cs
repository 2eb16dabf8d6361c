// Stands in for androidx.recyclerview.widget: a RecyclerView that asks its adapter for every row (view type, create, bind) whenever the adapter is set or notifies a change.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
    public partial class RecyclerView : ViewGroup, IRows
    {
        private readonly List<ViewHolder> _holders = new List<ViewHolder>();
        private readonly List<OnScrollListener> _scrollListeners = new List<OnScrollListener>();
        private Adapter _adapter;
        private LayoutManager _layoutManager;
        private bool _layoutPending;

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public const int ScrollStateIdle = 0;
        public const int ScrollStateDragging = 1;
        public const int NoPosition = -1;

        /// <summary>Nothing scrolls on this phone: every row is on screen.</summary>
        public int ScrollState => ScrollStateIdle;

        /// <summary>The ItemTouchHelper attached, which takes swipes on rows.</summary>
        internal ItemTouchHelper TouchHelper { get; set; }

        public void GetDecoratedBoundsWithMargins(View view, Android.Graphics.Rect outBounds) => outBounds.Set(view.Left, view.Top, view.Right, view.Bottom);

        public Adapter GetAdapter() => _adapter;

        public void SetAdapter(Adapter adapter)
        {
            if (_adapter != null)
                _adapter.Owners.Remove(this);
            _adapter = adapter;
            adapter?.Owners.Add(this);
            // Holders of another adapter are not reused.
            _holders.Clear();
            Layout();
        }

        public LayoutManager GetLayoutManager() => _layoutManager;

        public void SetLayoutManager(LayoutManager layout)
        {
            _layoutManager = layout;
            if (layout != null)
                layout.Owner = this;
        }

        // Decorations only draw.
        public void AddItemDecoration(ItemDecoration decor) { }

        public void AddOnScrollListener(OnScrollListener listener) => _scrollListeners.Add(listener);

        public void ScrollToPosition(int position) { }

        IReadOnlyList<View> IRows.Rows => _holders.Select(h => h.ItemView).ToList();

        void IRows.PerformRowClick(int position) => _holders[position].ItemView.PerformClick();

        public ViewHolder FindViewHolderForAdapterPosition(int position) => _holders.FirstOrDefault(h => h.AdapterPosition == position);

        public int GetChildAdapterPosition(View child) => _holders.FirstOrDefault(h => h.ItemView == child)?.AdapterPosition ?? -1;

        /// <summary>Lays the rows out again on the UI loop, once however many changes were notified.</summary>
        internal void Layout()
        {
            if (_layoutPending)
                return;
            _layoutPending = true;
            Looper.MainLooper.Post(() =>
            {
                _layoutPending = false;
                Rebind();
            });
        }

        /// <summary>Every row is on screen here: each position gets a holder of its view type, bound to it. As on Android, the holders already made are reused for rows of their view type.</summary>
        private void Rebind()
        {
            RemoveAllViews();
            var pool = _holders.ToList();
            foreach (var old in _holders)
                old.AdapterPosition = -1;
            _holders.Clear();
            if (_adapter == null)
                return;
            for (var position = 0; position < _adapter.ItemCount; position++)
            {
                var type = _adapter.GetItemViewType(position);
                var holder = pool.FirstOrDefault(h => h.ItemViewType == type) ?? _adapter.OnCreateViewHolder(this, type);
                pool.Remove(holder);
                holder.ItemViewType = type;
                holder.AdapterPosition = position;
                _holders.Add(holder);
                AddView(holder.ItemView);
                _adapter.OnBindViewHolder(holder, position);
            }
            // Android tells scroll listeners of a layout that changed the visible range, with no scroll; a list not on screen is not laid out.
            if (IsShown)
                foreach (var listener in _scrollListeners.ToArray())
                    listener.OnScrolled(this, 0, 0);
        }

        public abstract partial class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Owners = new List<RecyclerView>();

            public abstract int ItemCount { get; }

            public virtual int GetItemViewType(int position) => 0;

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            private void Changed()
            {
                foreach (var owner in Owners)
                    owner.Layout();
            }

            public void NotifyDataSetChanged() => Changed();
            public void NotifyItemChanged(int position) => Changed();
            public void NotifyItemChanged(int position, Java.Lang.Object payload) => Changed();
            public void NotifyItemRemoved(int position) => Changed();
            public void NotifyItemRangeChanged(int positionStart, int itemCount) => Changed();
        }

        public abstract partial class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView; }

            public View ItemView { get; }

            public int AdapterPosition { get; internal set; } = -1;

            public int ItemViewType { get; internal set; }
        }

        public abstract partial class LayoutManager : Java.Lang.Object
        {
            protected LayoutManager() { }

            protected LayoutManager(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

            internal RecyclerView Owner { get; set; }

            /// <summary>A row's layout parameters (RecyclerView.LayoutParams in Java; the app names them from its layout manager).</summary>
            public partial class LayoutParams : ViewGroup.MarginLayoutParams
            {
                public LayoutParams(int width, int height) : base(width, height) { }
            }

            public int Width => Owner?.Width ?? 0;

            public int PaddingStart => Owner?.PaddingStart ?? 0;

            public int PaddingEnd => Owner?.PaddingEnd ?? 0;

            public virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

            public virtual LayoutParams GenerateLayoutParams(Context c, IAttributeSet attrs) => GenerateDefaultLayoutParams();

            public virtual LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams lp) => new LayoutParams(lp.Width, lp.Height);

            public int ItemCount => Owner?.GetAdapter()?.ItemCount ?? 0;
        }

        /// <summary>Decorations only draw and pad rows: asked nothing here.</summary>
        public abstract partial class ItemDecoration : Java.Lang.Object
        {
            public virtual void GetItemOffsets(Android.Graphics.Rect outRect, View view, RecyclerView parent, State state) { }

            public virtual void OnDraw(Android.Graphics.Canvas c, RecyclerView parent, State state) { }
        }

        public partial class State : Java.Lang.Object { }


        public abstract partial class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }
        }
    }

    /// <summary>All rows are laid out, so all are visible.</summary>
    public partial class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        protected LinearLayoutManager(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public LinearLayoutManager(Context context) : this(context, Vertical, false) { }

        public LinearLayoutManager(Context context, int orientation, bool reverseLayout) { Orientation = orientation; }

        public int Orientation { get; set; }

        public int FindFirstVisibleItemPosition() => ItemCount > 0 ? 0 : -1;

        public int FindFirstCompletelyVisibleItemPosition() => FindFirstVisibleItemPosition();

        public int FindLastVisibleItemPosition() => ItemCount - 1;
    }

    public partial class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : base(context) { SpanCount = spanCount; }

        public int SpanCount { get; set; }
    }

    /// <summary>A divider between rows (drawing is cosmetic).</summary>
    public partial class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        public const int Vertical = 1;

        public DividerItemDecoration(Context context, int orientation) { }
    }

    /// <summary>Swipes and drags on rows: a swipe on a row asks the callback whether that direction is allowed, then tells it.</summary>
    public partial class ItemTouchHelper : RecyclerView.ItemDecoration
    {
        public const int Start = 16;
        public const int End = 32;

        private readonly Callback _callback;

        public ItemTouchHelper(Callback callback) { _callback = callback; }

        private RecyclerView _recyclerView;

        /// <summary>Attaches to a list, after leaving the one it was on; null only detaches.</summary>
        public void AttachToRecyclerView(RecyclerView recyclerView)
        {
            if (_recyclerView?.TouchHelper == this)
                _recyclerView.TouchHelper = null;
            _recyclerView = recyclerView;
            if (recyclerView != null)
                recyclerView.TouchHelper = this;
        }

        /// <summary>A swipe on the row's holder in a direction (Start, End, Left or Right); false when the callback does not allow it.</summary>
        internal bool Swipe(RecyclerView recyclerView, RecyclerView.ViewHolder holder, int direction)
        {
            var swipeFlags = (_callback.GetMovementFlags(recyclerView, holder) >> 8) & 0xff;
            if ((swipeFlags & direction) == 0)
                return false;
            _callback.OnSwiped(holder, direction);
            return true;
        }

        public abstract partial class Callback : Java.Lang.Object
        {
            public static int MakeMovementFlags(int dragFlags, int swipeFlags) => (swipeFlags << 8) | dragFlags;

            public abstract int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder);

            public abstract bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target);

            public abstract void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction);

            // Drawing while a row moves is cosmetic.
            public virtual void OnChildDraw(Android.Graphics.Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive) { }
        }

        public abstract partial class SimpleCallback : Callback
        {
            private readonly int _dragDirs;
            private readonly int _swipeDirs;

            protected SimpleCallback(int dragDirs, int swipeDirs)
            {
                _dragDirs = dragDirs;
                _swipeDirs = swipeDirs;
            }

            public virtual int GetSwipeDirs(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) => _swipeDirs;

            public virtual int GetDragDirs(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) => _dragDirs;

            public override int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) =>
                MakeMovementFlags(GetDragDirs(recyclerView, viewHolder), GetSwipeDirs(recyclerView, viewHolder));
        }
    }
}
