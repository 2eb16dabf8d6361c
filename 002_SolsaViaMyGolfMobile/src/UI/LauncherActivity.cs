/*
 * Start-up entry point that immediately hands control to the login screen.
 */
using System;

using Android.App;
using Android.Content;

using SolsaVia.MyGolf.Mobile.Security;
using SolsaVia.MyGolf.Mobile.UI.Login;
using SolsaVia.MyGolf.Mobile.UI.Friends;
using Uri = Android.Net.Uri;
using SolsaVia.MyGolf.Mobile.UI.Notifications;
using SolsaVia.MyGolf.Mobile.UI.Dashboard;

namespace SolsaVia.MyGolf.Mobile.UI {
    /// <summary>
    /// NoHistory keeps this activity off the back stack, so backing out of login does not return
    /// here.
    /// </summary>
    [Activity(MainLauncher = true, NoHistory = true, Theme = "@style/Theme.MyGolf.Launcher")]
    public class LauncherActivity : Activity {

        protected override void OnCreate(Android.OS.Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
            StartActivity(typeof(LoginActivity));
        }
    }

}
