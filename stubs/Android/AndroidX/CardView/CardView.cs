// Stands in for androidx.cardview (CardView: a frame whose elevation and corners are cosmetic).
using Android.Content;
using Android.Util;

namespace AndroidX.CardView.Widget
{
    public partial class CardView : Android.Widget.FrameLayout
    {
        public CardView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}
