// Stands in for androidx.coordinatorlayout (CoordinatorLayout: a frame whose children's behaviours, such as a bottom sheet, are kept by those behaviours).
using Android.Content;
using Android.Util;

namespace AndroidX.CoordinatorLayout.Widget
{
    public partial class CoordinatorLayout : Android.Widget.FrameLayout
    {
        public CoordinatorLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}
