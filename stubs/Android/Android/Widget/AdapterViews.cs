// Stands in for android.widget's adapter views (ListView, Spinner) and adapters (BaseAdapter, ArrayAdapter): the view asks its adapter for every row whenever it is set or notified.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public partial interface IAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract partial class BaseAdapter : Java.Lang.Object, IAdapter
    {
        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);

        public virtual bool IsEnabled(int position) => true;
    }

    /// <summary>Xamarin's typed adapter: rows are items of T.</summary>
    public abstract partial class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position) => Java.Lang.Object.Box(this[position]);
    }

    /// <summary>Rows are the items' texts in the layout's text view (android:id/text1, or the layout's root).</summary>
    public partial class ArrayAdapter<T> : BaseAdapter<T>
    {
        private readonly Context _context;
        private readonly int _resource;
        private readonly List<T> _items;

        public ArrayAdapter(Context context, int resource, IList<T> objects)
        {
            _context = context;
            _resource = resource;
            _items = objects.ToList();
        }

        public override int Count => _items.Count;

        public override T this[int position] => _items[position];

        public override long GetItemId(int position) => position;

        /// <summary>
        /// Ignored here, so a spinner's drop-down rows go through GetDropDownView with the main row
        /// layout. Android's ArrayAdapter inflates the layout given here for drop-down rows
        /// instead.
        /// </summary>
        public void SetDropDownViewResource(int resource) { }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Framework row layouts hold just a text view; the app's own are inflated.
            var view = Host.ResourceTable.Lookup(_resource)?.Name.StartsWith("android:") == true
                ? new TextView(_context) { Id = Android.Resource.Id.Text1 }
                : LayoutInflater.From(_context).Inflate(_resource, parent, false);
            // This looks for android:id/text1 first and falls back to the root, and a row with no
            // text view stays blank. Android's ArrayAdapter, given only a layout, takes the root
            // as its text view and throws if it is not one.
            if ((view.FindViewById(Android.Resource.Id.Text1) ?? view) is TextView text)
                text.Text = _items[position]?.ToString();
            return view;
        }
    }

    /// <summary>Xamarin's untyped adapter: the items are wrapped as Java objects.</summary>
    public partial class ArrayAdapter : ArrayAdapter<Java.Lang.Object>
    {
        public ArrayAdapter(Context context, int resource, System.Collections.IList objects)
            : base(context, resource, objects.Cast<object>().Select(Java.Lang.Object.Box).ToList()) { }
    }

    public abstract partial class AdapterView : ViewGroup, IRows
    {
        private readonly List<View> _rows = new List<View>();
        private bool _layoutPending;

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal abstract IAdapter RawAdapter { get; }

        IReadOnlyList<View> IRows.Rows => _rows;

        void IRows.PerformRowClick(int position) => OnRowClick(position);

        internal abstract void OnRowClick(int position);

        public int Count => RawAdapter?.Count ?? 0;

        internal void Layout()
        {
            if (_layoutPending)
                return;
            _layoutPending = true;
            Looper.MainLooper.Post(() =>
            {
                _layoutPending = false;
                _rows.Clear();
                for (var position = 0; position < Count; position++)
                    _rows.Add(RawAdapter.GetView(position, null, this));
                OnLaidOut();
            });
        }

        internal virtual void OnLaidOut() { }

        public partial class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public partial class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { }
        }
    }

    public partial class ListView : AdapterView
    {
        private IListAdapter _adapter;

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public IListAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter = value;
                Layout();
            }
        }

        internal override IAdapter RawAdapter => _adapter;

        public event EventHandler<ItemClickEventArgs> ItemClick;

        internal override void OnRowClick(int position) =>
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, ((IRows)this).Rows[position], position, _adapter.GetItemId(position)));
    }

    public partial interface IListAdapter : IAdapter { }

    public partial interface ISpinnerAdapter : IAdapter { }

    public abstract partial class BaseAdapter : IListAdapter, ISpinnerAdapter { }

    /// <summary>A spinner selects its first row when it gets rows, and raises ItemSelected on each change (as Android does on layout).</summary>
    public partial class Spinner : AdapterView
    {
        private ISpinnerAdapter _adapter;
        private int _selected = -1;
        private int _reported = -1;

        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public ISpinnerAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter = value;
                _selected = value != null && value.Count > 0 ? 0 : -1;
                Layout();
            }
        }

        internal override IAdapter RawAdapter => _adapter;

        public int SelectedItemPosition => _selected;

        public Java.Lang.Object SelectedItem => _selected >= 0 ? _adapter.GetItem(_selected) : null;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public void SetSelection(int position)
        {
            _selected = position;
            Layout();
        }

        internal override void OnRowClick(int position) => SetSelection(position);

        internal override void OnLaidOut()
        {
            if (_selected >= Count)
                _selected = Count - 1;
            if (_selected < 0 && Count > 0)
                _selected = 0;
            for (var i = 0; i < Count; i++)
                ((IRows)this).Rows[i].Selected = i == _selected;
            if (_selected != _reported && _selected >= 0)
            {
                _reported = _selected;
                ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, ((IRows)this).Rows[_selected], _selected, _adapter.GetItemId(_selected)));
            }
        }
    }
}
