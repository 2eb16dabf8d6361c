/*
 * Shows the friend requests screen: after the base activity setup, it sets the title, inflates the
 * friend requests layout and then sets up the toolbar.
 */
using Android.App;
using Android.OS;

namespace SolsaVia.MyGolf.Mobile.UI.Friends {
    [Activity(Theme = "@style/Theme.MyGolf")]
    public class FriendRequestsActivity : SubActivity {
        protected override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
            SetTitle(Resource.String.friend_requests);
            SetContentView(Resource.Layout.activity_friend_requests);

            InitializeToolbar();
        }
    }
}
