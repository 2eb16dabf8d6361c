// Stands in for androidx.drawerlayout: a layout with a start drawer that opens and closes (its views stay in the tree) and tells its listeners.
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;

namespace AndroidX.DrawerLayout.Widget
{
    public partial class DrawerLayout : ViewGroup
    {
        private readonly List<IDrawerListener> _listeners = new List<IDrawerListener>();
        private bool _open;

        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public void AddDrawerListener(IDrawerListener listener) => _listeners.Add(listener);

        /// <summary>
        /// Gravity is ignored here, one flag standing for every drawer, whereas DrawerLayout checks
        /// the drawer at that gravity.
        /// </summary>
        public bool IsDrawerOpen(int gravity) => _open;

        public void OpenDrawer(int gravity) => SetOpen(true);

        public void CloseDrawer(int gravity) => SetOpen(false);

        public void CloseDrawers() => SetOpen(false);

        private void SetOpen(bool open)
        {
            if (_open == open)
                return;
            _open = open;
            foreach (var listener in _listeners.ToArray())
            {
                if (open)
                    listener.OnDrawerOpened(this);
                else
                    listener.OnDrawerClosed(this);
            }
        }

        public partial interface IDrawerListener
        {
            void OnDrawerOpened(View drawerView);
            void OnDrawerClosed(View drawerView);
        }
    }
}
