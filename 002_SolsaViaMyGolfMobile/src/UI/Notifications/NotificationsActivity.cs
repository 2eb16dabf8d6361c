using Android.App;
using Android.OS;

namespace SolsaVia.MyGolf.Mobile.UI.Notifications
{
    /// <summary>
    /// The member's messages and friend requests (NotificationsFragment) on a screen of their own.
    /// </summary>
    [Activity(Theme = "@style/Theme.MyGolf")]
    public class NotificationsActivity : SecondaryActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            Intent.PutExtra("ContentFragment", typeof(NotificationsFragment).FullName);
            base.OnCreate(savedInstanceState);
        }
    }
}
