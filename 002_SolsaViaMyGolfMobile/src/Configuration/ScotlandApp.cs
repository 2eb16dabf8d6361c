/*
 * Supplies the Scotland build's configuration: App Center key, handicap label, Scotland icons,
 * member-card colours and store link. The branding hooks leave the toolbar and bottom navigation
 * exactly as passed in, so no theme or casual-golfer styling is applied.
 */
using Android.Content;
using Android.Graphics;
using AndroidX.AppCompat.Content;
using AndroidX.AppCompat.Widget;
using SolsaVia.Environment.Configuration;
using SolsaVia.MyGolf.Mobile.DroidConfiguration;
using Google.Android.Material.BottomNavigation;

namespace SolsaVia.MyGolf.Mobile.Configuration
{
    /// <summary>
    /// Scotland Application Settings.
    /// </summary>
    public class ScotlandApp : BaseApp, IDroidConfigurator, IUIConfigurator
    {
        public override string AppCenterKey => "<app-center-secret-scotland>";

        public ScotlandApp(IConfigurationProfile profile) : base(profile) { }

        public IConfigurationProfile Profile => _profile;

        public ResourceStrings Strings => new ResourceStrings()
        {
            PlayingHandicap = Resource.String.playingHandicapEngland
        };
        /// <summary>
        /// Each read builds new drawables; SplashBackground is DRAWABLE_UNDEFINED (-1), so this
        /// build has no splash image id.
        /// </summary>
        public ResourceDrawables Drawables => new ResourceDrawables()
        {
            AppLogo = Resource.Drawable.scot_appIcon,
            LauncherBackground = Resource.Drawable.ic_launcher_background_scot,
            SplashBackground = ResourceDrawables.DRAWABLE_UNDEFINED,
            NotificationSmallIcon = Resource.Drawable.ic_stat_scot
        };

        public int DigitalMemberCardBackgroundColor { get; } = Android.Resource.Color.White;
        /// <summary>
        /// Colour resource ids; only the top bar is Scotland-specific.
        /// </summary>
        public int DigitalMemberCardTopBarColor { get; } = Resource.Color.colorPrimaryScotland;
        public int DigitalMemberCardPrimaryTextColor { get; } = Android.Resource.Color.Black;

        /// <summary>
        /// Same store link value as EnglandApp.
        /// </summary>
        public string AppStoreLink => "https://play.google.com/store/apps/details?id=com.example.app.second";

        /// <summary>
        /// Ignores both flags and returns the toolbar it was given.
        /// </summary>
        public Toolbar ApplyBrandingFor(string appUITheme, bool isCasualGolfer, Toolbar toolbar)
        {
            return toolbar;
        }

        public BottomNavigationView ApplyBrandingFor(string appUITheme, bool isCasualGolfer, BottomNavigationView bottomNavigationView, Context context)
        {
            return bottomNavigationView;
        }
    }
}
