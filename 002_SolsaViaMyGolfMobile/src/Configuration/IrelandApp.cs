/*
 * Supplies the Ireland build's configuration: App Center key, handicap label, Ireland icons,
 * member-card colours and store link. Both ApplyBrandingFor overloads return their view untouched,
 * whatever theme or casual-golfer flag is passed, so the views keep the styling they already have.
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
    /// Ireland Application Settings.
    /// </summary>
    public class IrelandApp : BaseApp, IDroidConfigurator, IUIConfigurator
    {
        public override string AppCenterKey => "<app-center-secret-ireland>";

        public IrelandApp(IConfigurationProfile profile) : base(profile) { }

        public IConfigurationProfile Profile => _profile;


        /// <summary>
        /// A new ResourceStrings on each read, set to the same handicap string id that EnglandApp
        /// uses.
        /// </summary>
        public ResourceStrings Strings => new ResourceStrings()
        {
            PlayingHandicap = Resource.String.playingHandicapEngland
        };
        /// <summary>
        /// SplashBackground is set explicitly to DRAWABLE_UNDEFINED (-1), the same as its default,
        /// so any splash lookup gets -1 for this build.
        /// </summary>
        public ResourceDrawables Drawables => new ResourceDrawables()
        {
            AppLogo = Resource.Drawable.ie_appIcon,
            LauncherBackground = Resource.Drawable.ic_launcher_background_ie,
            SplashBackground = ResourceDrawables.DRAWABLE_UNDEFINED,
            NotificationSmallIcon = Resource.Drawable.ic_stat_ie_notification
        };

        public int DigitalMemberCardBackgroundColor { get; } = Android.Resource.Color.White;
        /// <summary>
        /// Card colours are resource ids; only the top bar differs from England, using the Ireland
        /// primary colour.
        /// </summary>
        public int DigitalMemberCardTopBarColor { get; } = Resource.Color.colorPrimaryIreland;
        public int DigitalMemberCardPrimaryTextColor { get; } = Android.Resource.Color.Black;

        public string AppStoreLink => "https://play.google.com/store/apps/details?id=com.example.app.first";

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
