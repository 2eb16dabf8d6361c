/*
 * Configuration for one app variant. It supplies fixed Android resource ids for member-card
 * colours, strings and drawables, plus a store link and an App Center key, on top of BaseApp's
 * profile handling. Both ApplyBrandingFor overloads return the control they receive unchanged.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using Autofac;
using Autofac.Builder;
using Autofac.Features.ResolveAnything;
using SolsaVia.Ads;
using SolsaVia.Environment.Configuration;
using SolsaVia.MyGolf.Mobile.Ads;
using SolsaVia.MyGolf.Mobile.DroidConfiguration;
using SolsaVia.MyGolf.Mobile.Notifications;
using SolsaVia.MyGolf.Mobile.UI;
using SolsaVia.MyGolf.Mobile.UI.Scorecards;
using SolsaVia.MyGolf.Mobile.Utils;
using SolsaVia.Services;
using SolsaVia.Utils;


namespace SolsaVia.MyGolf.Mobile.Configuration
{
    public class WalesApp : BaseApp, IDroidConfigurator
    {
        public int DigitalMemberCardBackgroundColor { get; } = Android.Resource.Color.White;
        /// <summary>
        /// Given as a fixed integer rather than an Android.Resource constant like its neighbours,
        /// so it must match the resource table of the built app.
        /// </summary>
        public int DigitalMemberCardTopBarColor { get; } = 2131099686;
        public int DigitalMemberCardPrimaryTextColor { get; } = Android.Resource.Color.Black;

        public WalesApp(IConfigurationProfile profile)
            : base(profile)
        {
           
        }

        /// <summary>
        /// Exposes BaseApp's protected profile, as passed to the constructor.
        /// </summary>
        public IConfigurationProfile Profile => _profile;

        public override string AppCenterKey => "00000000-0000-0000-0000-000000000000";
        

        #region IDroidConfigurator

        /// <summary>
        /// Builds a new ResourceStrings on every read, so callers never share or alter one
        /// instance.
        /// </summary>
        public ResourceStrings Strings => new ResourceStrings
        {
            PlayingHandicap = 2131820777
        };

        /// <summary>
        /// Also rebuilt on every read. SplashBackground uses DRAWABLE_UNDEFINED, so this variant
        /// supplies no splash drawable.
        /// </summary>
        public ResourceDrawables Drawables => new ResourceDrawables
        {
            AppLogo = 2131230995,
            LauncherBackground = 2131230943,
            SplashBackground = ResourceDrawables.DRAWABLE_UNDEFINED,
            NotificationSmallIcon = 2131230933
        };

        public string AppStoreLink => "https://play.google.com/store/apps/details?id=org.calnomex.mygolf";

        /// <summary>
        /// Applies no branding; the theme and casual-golfer flag are ignored.
        /// </summary>
        public AndroidX.AppCompat.Widget.Toolbar ApplyBrandingFor(string appUITheme, bool isCasualGolfer, AndroidX.AppCompat.Widget.Toolbar toolbar)
        {
            return toolbar;
        }

        public Google.Android.Material.BottomNavigation.BottomNavigationView ApplyBrandingFor(string appUITheme, bool isCasualGolfer, Google.Android.Material.BottomNavigation.BottomNavigationView bottomNavigationView, Context context)
        {
            return bottomNavigationView;
        }

        #endregion IDroidConfigurator
    }

}
