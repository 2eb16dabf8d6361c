// Stand-in machinery: what the phone needs from list views (their rows) and from views that hold a menu (navigation views).
using System.Collections.Generic;
using Android.Views;

namespace Android.StandIn
{
    /// <summary>A view that shows its adapter's rows.</summary>
    public interface IRows
    {
        /// <summary>The row views, in position order, as the adapter made them.</summary>
        IReadOnlyList<View> Rows { get; }

        /// <summary>A tap on the row at the position.</summary>
        void PerformRowClick(int position);
    }

    /// <summary>A view that shows a menu (drawer, bottom navigation).</summary>
    public interface IMenuView
    {
        IMenu Menu { get; }

        /// <summary>A tap on the item.</summary>
        void Select(IMenuItem item);
    }
}
