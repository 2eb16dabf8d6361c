// Stands in for Material's bottom navigation (com.google.android.material.bottomnavigation): the menu of its app:menu attribute; a tap on an item raises NavigationItemSelected and checks it when handled; tint and background are cosmetic.
using System;
using Android.Content;
using Android.Content.Res;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace Google.Android.Material.BottomNavigation
{
    public partial class BottomNavigationView : global::Android.Widget.FrameLayout, IMenuView
    {
        public BottomNavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Menu = new Menu(context);
            // No item limit here; Material's view throws when its menu gets more than five items.
            Navigation.NavigationView.InflateMenuAttribute(context, attrs, Menu);
        }

        public IMenu Menu { get; }

        public int ItemBackgroundResource { get; set; }

        public ColorStateList ItemTextColor { get; set; }

        public ColorStateList ItemIconTintList { get; set; }

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        void IMenuView.Select(IMenuItem item)
        {
            var args = new NavigationItemSelectedEventArgs(true, item);
            NavigationItemSelected?.Invoke(this, args);
            if (args.Handled)
                for (var i = 0; i < Menu.Size(); i++)
                    Menu.GetItem(i).SetChecked(Menu.GetItem(i) == item);
        }

        public partial class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem item)
            {
                Handled = handled;
                Item = item;
            }

            public bool Handled { get; set; }

            public IMenuItem Item { get; }
        }
    }
}
