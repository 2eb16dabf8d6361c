// Stands in for androidx.viewpager's FragmentPagerAdapter: only the current page's fragment shows its options menu.
using Android.Views;

namespace AndroidX.ViewPager.Widget
{
    public abstract partial class PagerAdapter
    {
        public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object) { }
    }
}

namespace AndroidX.Fragment.App
{
    public abstract partial class FragmentPagerAdapter
    {
        public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            var prefix = $"android:switcher:{container.Id}:";
            foreach (var fragment in _manager.ActiveFragments)
                if (fragment.Tag?.StartsWith(prefix) == true)
                    fragment.SetMenuVisibility(fragment.Tag == prefix + position);
            (container.Context as Android.App.Activity)?.InvalidateOptionsMenu();
        }
    }

    public partial class Fragment
    {
        public bool IsMenuVisible { get; private set; } = true;

        /// <summary>
        /// Only stores the flag; AndroidX also invalidates the host's options menu for a shown
        /// fragment with a menu.
        /// </summary>
        public virtual void SetMenuVisibility(bool menuVisible) => IsMenuVisible = menuVisible;
    }
}
