/*
 * Draws a horizontal divider under each child of a vertical RecyclerView except the last attached
 * one. By default it uses the theme's listDivider. When the isTopDivider predicate returns true
 * for the child's adapter position, it uses the score_divider drawable instead. GetItemOffsets
 * reserves the listDivider's height below every item, and OnDraw paints into that space. Without a
 * theme divider, nothing is reserved or drawn.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using System;
using System.Diagnostics;

namespace SolsaVia.MyGolf.Mobile.UI.Dashboard {
    public class ScoreDividerItemDecoration : RecyclerView.ItemDecoration {
        private static readonly int[] Attrs = { Android.Resource.Attribute.ListDivider };

        private readonly Drawable _divider;
        /// <summary>
        /// This is given the child's adapter position and chooses which drawable is drawn under
        /// that child.
        /// </summary>
        private readonly Func<int, bool> _isTopDivider;
        private readonly Drawable _topDivider;
        private readonly Rect _bounds = new Rect();

        public ScoreDividerItemDecoration(Android.Content.Context context, Func<int, bool> isTopDivider) {
            using (var a = context.ObtainStyledAttributes(Attrs)) {
                _divider = a.GetDrawable(0);
                if (_divider == null) {
                    // This only writes a trace; with no divider the decoration does nothing.
                    Trace.WriteLine(@"@android:attr/listDivider was not set in the theme used for this ScoreDividerItemDecoration.
                        Please set that attribute all call SetDrawable()");
                }

                a.Recycle();
            }

            _isTopDivider = isTopDivider;
            // The drawable is sized with the regular divider's intrinsic height, not its own.
            _topDivider = ContextCompat.GetDrawable(context, Resource.Drawable.score_divider);
        }

        public override void GetItemOffsets(Rect outRect, Android.Views.View view, RecyclerView parent, RecyclerView.State state) {
            if (_divider == null) {
                outRect.SetEmpty();
                return;
            }
            
            // The space reserved under every item, including the last, is the regular divider's
            // height.
            outRect.Set(0, 0, 0, _divider.IntrinsicHeight);
        }

        public override void OnDraw(Canvas c, RecyclerView parent, RecyclerView.State state) {
            if (parent.GetLayoutManager() == null || _divider == null) return;
            DrawVertical(c, parent);
        }

        private void DrawVertical(Canvas canvas, RecyclerView parent) {
            // Save and Restore undo the clip so it does not affect other drawing on the canvas.
            canvas.Save();
            int left;
            int right;

            // When the list clips to its padding, the dividers span and are clipped to the padded
            // area; otherwise they run the full width.
            if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop || parent.ClipToPadding) {
                left = parent.PaddingLeft;
                right = parent.Width - parent.PaddingRight;
                canvas.ClipRect(left, parent.PaddingTop, right,
                             parent.Height - parent.PaddingBottom);
            } else {
                left = 0;
                right = parent.Width;
            }

            var childCount = parent.ChildCount;
            // The loop stops one short of the last attached child: with 5 children, dividers are
            // drawn under indices 0 to 3.
            for (int i = 0, n = childCount - 1; i < n; i++) {
                var child = parent.GetChildAt(i);
                parent.GetDecoratedBoundsWithMargins(child, _bounds);
                // TranslationY is added so dividers move with children during animations.
                var bottom = _bounds.Bottom + (int)Math.Round(child.TranslationY);
                // For example, a bottom of 200 with an intrinsic height of 2 gives a divider from
                // 198 to 200.
                var top = bottom - _divider.IntrinsicHeight;

                // A child that is being removed can report NoPosition, and that value goes to the
                // predicate as is.
                var childAdapterPosition = parent.GetChildAdapterPosition(child);
                var divider = _isTopDivider(childAdapterPosition) ? _topDivider : _divider;
                divider.SetBounds(left, top, right, bottom);
                divider.Draw(canvas);
            }

            canvas.Restore();
        }
    }
}
