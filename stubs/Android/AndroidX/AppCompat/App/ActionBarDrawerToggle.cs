// Stands in for androidx.appcompat.app.ActionBarDrawerToggle: the action bar's home button opens and closes the drawer.
using Android.App;
using Android.Content.Res;
using Android.Views;

namespace AndroidX.AppCompat.App
{
    public partial class ActionBarDrawerToggle : Java.Lang.Object, AndroidX.DrawerLayout.Widget.DrawerLayout.IDrawerListener
    {
        private readonly AndroidX.DrawerLayout.Widget.DrawerLayout _drawerLayout;

        public ActionBarDrawerToggle(Activity activity, AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
            _drawerLayout = drawerLayout;
        }

        public bool DrawerSlideAnimationEnabled { get; set; }

        public bool DrawerIndicatorEnabled { get; set; } = true;

        public void SyncState() { }

        public void OnConfigurationChanged(Configuration newConfig) { }

        /// <summary>The home button toggles the drawer.</summary>
        public bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item == null || item.ItemId != Android.Resource.Id.Home || !DrawerIndicatorEnabled)
                return false;
            if (_drawerLayout.IsDrawerOpen((int)GravityFlags.Start))
                _drawerLayout.CloseDrawer((int)GravityFlags.Start);
            else
                _drawerLayout.OpenDrawer((int)GravityFlags.Start);
            return true;
        }

        public virtual void OnDrawerOpened(Android.Views.View drawerView) { }

        public virtual void OnDrawerClosed(Android.Views.View drawerView) { }
    }
}
