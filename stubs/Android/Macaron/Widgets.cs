// Stands in for Macaron.Widgets (sectioned and selectable RecyclerView adapters, a divider that skips the last row), written from the app's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace Macaron.Widgets
{
    /// <summary>An adapter whose rows are grouped in sections; a row is known by its section and its position in it.</summary>
    public abstract partial class SectionedAdapter : RecyclerView.Adapter
    {
        protected SectionedAdapter() { }

        public abstract int SectionCount { get; }

        public abstract int GetItemCountInSection(int section);

        public virtual int GetItemViewType(int section, int positionInSection) => 0;

        public override int ItemCount => Enumerable.Range(0, SectionCount).Sum(GetItemCountInSection);

        public override int GetItemViewType(int position)
        {
            var (positionInSection, section) = GetPositionInSection(position);
            return GetItemViewType(section, positionInSection);
        }

        /// <summary>The position in its section and the section of an adapter position; (-1, -1) when no section holds it.</summary>
        public (int RelativePosition, int SectionNum) GetPositionInSection(int position)
        {
            if (position < 0)
                return (-1, -1);
            for (var section = 0; section < SectionCount; section++)
            {
                var count = GetItemCountInSection(section);
                if (position < count)
                    return (position, section);
                position -= count;
            }
            return (-1, -1);
        }

        public int GetSection(int position) => GetPositionInSection(position).SectionNum;

        /// <summary>The adapter position of a row given by its section and position in the section.</summary>
        public int GetGlobalPosition(int section, int positionInSection)
        {
            var position = positionInSection;
            for (var i = 0; i < section; i++)
                position += GetItemCountInSection(i);
            return position;
        }

        public void NotifySectionChanged(int section) => NotifyItemRangeChanged(GetGlobalPosition(section, 0), GetItemCountInSection(section));
    }

    /// <summary>An adapter with one selected row (the app selects by long press); rows read SelectedPositions when bound.</summary>
    public abstract partial class SelectableAdapter : RecyclerView.Adapter
    {
        private readonly SortedSet<int> _selected = new SortedSet<int>();

        public ICollection<int> SelectedPositions => _selected;

        public event EventHandler<SelectedPositionChangedEventArgs> SelectedPositionChanged;

        /// <summary>Selects the row at the position, or none for a negative one; listeners hear of a selected row.</summary>
        public void SelectItem(int position)
        {
            _selected.Clear();
            if (position >= 0)
                _selected.Add(position);
            NotifyDataSetChanged();
            if (_selected.Count > 0)
                SelectedPositionChanged?.Invoke(this, new SelectedPositionChangedEventArgs(_selected.ToList()));
        }

        protected virtual void OnItemSelected(int position) => SelectItem(position);

        public partial class SelectedPositionChangedEventArgs : EventArgs
        {
            public SelectedPositionChangedEventArgs(IEnumerable<int> selectedPositions) { SelectedPositions = selectedPositions; }

            public IEnumerable<int> SelectedPositions { get; }
        }
    }

    /// <summary>A divider between rows but not after the last (drawing is cosmetic).</summary>
    public partial class SkippingLastDividerItemDecoration : RecyclerView.ItemDecoration
    {
        public SkippingLastDividerItemDecoration(Context context, Orientation orientation) { }

        public SkippingLastDividerItemDecoration(Context context, int orientation) : this(context, (Orientation)orientation) { }
    }
}
