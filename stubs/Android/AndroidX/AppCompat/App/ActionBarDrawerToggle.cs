// Stands in for androidx.appcompat.app.ActionBarDrawerToggle.
using Android.App;
using Android.Content.Res;

namespace AndroidX.AppCompat.App
{
    public partial class ActionBarDrawerToggle : Java.Lang.Object, AndroidX.DrawerLayout.Widget.DrawerLayout.IDrawerListener
    {
        public ActionBarDrawerToggle(Activity activity, AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
        }

        public bool DrawerSlideAnimationEnabled { get; set; }

        /// <summary>
        /// Does nothing here, while Android redraws the drawer indicator icon.
        /// </summary>
        public void SyncState() { }

        public void OnConfigurationChanged(Configuration newConfig) { }

        public virtual void OnDrawerOpened(Android.Views.View drawerView) { }

        public virtual void OnDrawerClosed(Android.Views.View drawerView) { }
    }
}
