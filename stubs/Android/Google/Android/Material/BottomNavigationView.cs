// Stands in for Material's bottom navigation (com.google.android.material.bottomnavigation): a view whose tint and background are cosmetic.
using Android.Content;
using Android.Content.Res;
using Android.Util;

namespace Google.Android.Material.BottomNavigation
{
    public partial class BottomNavigationView : global::Android.Widget.FrameLayout
    {
        public BottomNavigationView(Context context) : base(context) { }

        public BottomNavigationView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int ItemBackgroundResource { get; set; }

        public ColorStateList ItemTextColor { get; set; }

        public ColorStateList ItemIconTintList { get; set; }
    }
}
