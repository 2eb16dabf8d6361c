// Stands in for Material's navigation drawer view (com.google.android.material.navigation): its header layout and menu (app:headerLayout, app:menu, InflateMenu); a tap on an item raises NavigationItemSelected.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace Google.Android.Material.Navigation
{
    public partial class NavigationView : global::Android.Widget.FrameLayout, IMenuView
    {
        private readonly List<View> _headers = new List<View>();

        public NavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Menu = new Menu(context);
            var header = (attrs as XmlAttributeSet)?.GetValue("headerLayout");
            if (header != null)
            {
                var view = LayoutInflater.From(context).Inflate(Host.ResourceTable.IdOfReference(header), this, false);
                _headers.Add(view);
                AddView(view);
            }
            InflateMenuAttribute(context, attrs, Menu);
        }

        /// <summary>The menu an app:menu attribute names, inflated into the view's menu.</summary>
        internal static void InflateMenuAttribute(Context context, IAttributeSet attrs, IMenu menu)
        {
            var menuRes = (attrs as XmlAttributeSet)?.GetValue("menu");
            if (menuRes != null)
                new MenuInflater(context).Inflate(Host.ResourceTable.IdOfReference(menuRes), menu);
        }

        public IMenu Menu { get; }

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        public void InflateMenu(int resId) => new MenuInflater(Context).Inflate(resId, Menu);

        /// <summary>
        /// An index past the headers throws here, whereas Material's view returns null.
        /// </summary>
        public View GetHeaderView(int index) => _headers[index];

        /// <summary>
        /// The item is not checked here, unlike Material, which checks a checkable item whose
        /// selection was handled.
        /// </summary>
        void IMenuView.Select(IMenuItem item) => NavigationItemSelected?.Invoke(this, new NavigationItemSelectedEventArgs(true, item));

        public partial class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem menuItem)
            {
                Handled = handled;
                MenuItem = menuItem;
            }

            public bool Handled { get; set; }

            public IMenuItem MenuItem { get; }
        }
    }
}
