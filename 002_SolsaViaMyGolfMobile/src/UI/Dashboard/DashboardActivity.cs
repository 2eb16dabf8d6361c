/*
 * Shows the dashboard screen by running the shared base-activity setup, inflating the dashboard
 * layout and then setting up the toolbar on it.
 */
using Android.App;
using Android.OS;
using SolsaVia.MyGolf.Mobile.UI.Dashboard.Fragments;

namespace SolsaVia.MyGolf.Mobile.UI.Dashboard {
    [Activity(Theme = "@style/Theme.MyGolf")]
    public class DashboardActivity : SubActivity {
        protected override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_dashboard);
            InitializeToolbar();
        }
    }
}
