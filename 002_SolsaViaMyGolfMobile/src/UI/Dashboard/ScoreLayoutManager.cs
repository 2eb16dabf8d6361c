/*
 * Lays items out horizontally and gives every item the same width, so all of them share the list's
 * inner width. Each way of creating layout params goes through AdjustWidth, which overwrites the
 * width with the padded width divided by the item count.
 */
using Android.Content;
using Android.Runtime;
using AndroidX.RecyclerView.Widget;
using System;

namespace SolsaVia.MyGolf.Mobile.UI.Dashboard {
    public class ScoreLayoutManager : LinearLayoutManager {
        /// <summary>
        /// This is the constructor the Xamarin runtime calls when it wraps an existing Java object.
        /// </summary>
        protected ScoreLayoutManager(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer) {
        }

        public ScoreLayoutManager(Context context) : base(context, Horizontal, false) {
        }
        
        public override LayoutParams GenerateDefaultLayoutParams() {
            return AdjustWidth(base.GenerateDefaultLayoutParams());
        }

        public override LayoutParams GenerateLayoutParams(Context c, Android.Util.IAttributeSet attrs) {
            return AdjustWidth( base.GenerateLayoutParams(c, attrs) );

        }

        public override LayoutParams GenerateLayoutParams(Android.Views.ViewGroup.LayoutParams lp) {
            return AdjustWidth( base.GenerateLayoutParams(lp));
        }
        

        private LayoutParams AdjustWidth(LayoutParams lp) {
            // For example, width 1000 with padding 20 on each side and 8 items gives 960 / 8 =
            // 120. The value comes from the size and item count at the moment the params are
            // created.
            lp.Width = (int) Math.Round((float) (Width - PaddingStart - PaddingEnd) / ItemCount);
            return lp;
        }
    }
}
