/*
 * Drives swipe-to-delete on the scorecard dashboard list. The RecyclerView's ItemTouchHelper asks
 * GetSwipeDirs whether a row may be swiped. On each frame it calls OnChildDraw, which paints a red
 * strip and a tinted delete icon behind the sliding row. When a swipe completes, OnSwiped raises
 * ScorecardItemSwiped with the row's adapter position. OnMove turns dragging off, and the shared
 * scorecard list is only read here, to check that a row maps to a real scorecard.
 */
using System;
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using AndroidX.Core.Content;
using AndroidX.Core.Graphics.Drawable;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.MyGolf.Mobile.Utils;
using ItemTouchHelper = AndroidX.RecyclerView.Widget.ItemTouchHelper;

namespace SolsaVia.MyGolf.Mobile.UI.Scorecards
{
    public class ScorecardDashboardItemTouchHelperCallback : ItemTouchHelper.SimpleCallback
    {
        private readonly System.Collections.Generic.IList<Scorecard> _scorecards;

        public ScorecardDashboardItemTouchHelperCallback(System.Collections.Generic.IList<Scorecard> scorecard, int dragDirs, int swipeDirs) : base(dragDirs, swipeDirs)
        {
            _scorecards = scorecard;
        }

        /// <summary>
        /// Paints after base has moved the row, so each frame the strip covers only the gap between
        /// the row edge and the current offset. The icon is centred vertically: with Top 200,
        /// Bottom 320 and an icon 24 high, (200+320-24)/2 = 248, so it spans 248 to 272, centred at
        /// 260. When dX is 0, neither SetBounds call runs.
        /// </summary>
        public override void OnChildDraw(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
        {
            base.OnChildDraw(c, recyclerView, viewHolder, dX, dY, actionState, isCurrentlyActive);
            var itemView = viewHolder.ItemView;
            var color = new ColorDrawable(new Android.Graphics.Color(ContextCompat.GetColor(itemView.Context, Resource.Color.solsavia_theme_red)));
            var icon = DrawableCompat.Wrap(ContextCompat.GetDrawable(itemView.Context, Resource.Drawable.ic_scorecard_delete_bulleted));
            int iconTop = (itemView.Top + itemView.Bottom - icon.IntrinsicHeight) / 2;
            DrawableCompat.SetTint(icon, StyleUtil.GetStyleAttributeColor(itemView.Context, Android.Resource.Attribute.TextColorPrimaryInverse));
            if (dX > 0)
            {
                int iconMargin = StyleUtil.GetStyleAttributeDimensionPixelSize(itemView.Context, Android.Resource.Attribute.ListPreferredItemPaddingStart);
                int iconLeft = itemView.Left + iconMargin;
                // Swiping right, the strip grows from the left edge by dX. For example, Left 0 and
                // dX 120 give 0 to 120, and the icon sits one start padding in from the left edge.
                color.SetBounds(itemView.Left, itemView.Top, itemView.Left + (int)dX, itemView.Bottom);
                icon.SetBounds(iconLeft, iconTop, iconLeft + icon.IntrinsicWidth, iconTop + icon.IntrinsicHeight);
            }
            else if (dX < 0)
            {
                int iconMargin = StyleUtil.GetStyleAttributeDimensionPixelSize(itemView.Context, Android.Resource.Attribute.ListPreferredItemPaddingEnd);
                int iconRight = itemView.Right - iconMargin;
                // Swiping left makes dX negative, so Right + dX lies left of Right. For example,
                // Right 1080 and dX -120 give 960 to 1080, and the icon's right edge sits one end
                // padding in from Right.
                color.SetBounds(itemView.Right + (int)dX, itemView.Top, itemView.Right, itemView.Bottom);
                icon.SetBounds(iconRight - icon.IntrinsicWidth, iconTop, iconRight, iconTop + icon.IntrinsicHeight);
            }
            color.Draw(c);
            icon.Draw(c);
        }

        /// <summary>
        /// Only section 0 rows that map to a scorecard can be swiped. Position 0 is the header, so
        /// posn - 1 is the list index. The header (index -1) and the footer (past the end) both
        /// make ElementAtOrDefault return null, which gives 0 and turns swiping off.
        /// </summary>
        public override int GetSwipeDirs(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
        {
            var (posn, section) = ((ScorecardsDashboardAdapter)recyclerView.GetAdapter()).GetPositionInSection(viewHolder.AdapterPosition);
            if (section != 0)
                return 0;
            return _scorecards.ElementAtOrDefault(posn - 1) != null ? base.GetSwipeDirs(recyclerView, viewHolder) : 0;
        }

        /// <summary>
        /// Returning false means a drag never reorders rows.
        /// </summary>
        public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
        {
            return false;
        }

        /// <summary>
        /// OnSwiped fills in only AdapterPosition, and ScorecardId stays 0 unless a handler sets
        /// it.
        /// </summary>
        public class ScorecardItemSwipedArgs : EventArgs
        {
            public ScorecardItemSwipedArgs(int adapterPosition)
            {
                AdapterPosition = adapterPosition;
            }

            public int AdapterPosition { get; }
            public int ScorecardId { get; set; }
        }

        /// <summary>
        /// Reports the position at the moment of the swipe. Neither the list nor the adapter is
        /// changed here.
        /// </summary>
        public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
        {
            ScorecardItemSwiped?.Invoke(this, new ScorecardItemSwipedArgs(viewHolder.AdapterPosition));
        }

        public event EventHandler<ScorecardItemSwipedArgs> ScorecardItemSwiped;
    }
}
