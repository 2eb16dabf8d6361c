/*
 * Supplies the England build's configuration: App Center key, handicap label string, icon and
 * background drawables, member-card colours and store link, plus toolbar and bottom navigation
 * styling. Profile exposes the configuration profile passed to the BaseApp constructor. Both
 * ApplyBrandingFor overloads restyle the view passed in and return that same instance, so callers
 * can reassign or chain it.
 */
using Android.Content;
using Android.Graphics;
using AndroidX.AppCompat.Content;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using SolsaVia.Environment.Configuration;
using SolsaVia.MyGolf.Mobile.DroidConfiguration;
using Google.Android.Material.BottomNavigation;

namespace SolsaVia.MyGolf.Mobile.Configuration
{
    /// <summary>
    /// England Application Settings.
    /// </summary>
    public class EnglandApp : BaseApp, IDroidConfigurator, IUIConfigurator
    {
        public override string AppCenterKey => "<app-center-secret-england>";

        public EnglandApp(IConfigurationProfile profile) : base(profile) { }

        public IConfigurationProfile Profile => _profile;

        /// <summary>
        /// Builds a new ResourceStrings on each read, replacing the default playingHandicap id with
        /// the England text.
        /// </summary>
        public ResourceStrings Strings => new ResourceStrings()
        {
            PlayingHandicap = Resource.String.playingHandicapEngland
        };

        /// <summary>
        /// Built fresh on each read; all four ids are set here, so none is left at
        /// DRAWABLE_UNDEFINED.
        /// </summary>
        public ResourceDrawables Drawables => new ResourceDrawables()
        {
            AppLogo = Resource.Drawable.en_appIcon,
            LauncherBackground = Resource.Drawable.ic_launcher_background_en,
            SplashBackground = Resource.Drawable.splash_background,
            NotificationSmallIcon = Resource.Drawable.ic_notification_en
        };

        /// <summary>
        /// These three hold colour resource ids, not ARGB values, so they must be resolved through
        /// a context before use.
        /// </summary>
        public int DigitalMemberCardBackgroundColor { get; } = Android.Resource.Color.White;
        public int DigitalMemberCardTopBarColor { get; } = Resource.Color.colorPrimaryEngland;
        public int DigitalMemberCardPrimaryTextColor { get; } = Android.Resource.Color.Black;

        public string AppStoreLink => "https://play.google.com/store/apps/details?id=com.example.app.second";

        /// <summary>
        /// The two checks are independent: when the iGolf theme and a casual golfer are both true,
        /// the casual-golfer theme and green background are applied last and win. When neither
        /// holds, the toolbar comes back unchanged.
        /// </summary>
        public Toolbar ApplyBrandingFor(string appUITheme, bool isCasualGolfer, Toolbar toolbar)
        {
            if (appUITheme == AppUIThemes.iGolf)
            {
                toolbar.Context.SetTheme(Resource.Style.ActionBarEngland);
                // ContextCompat.GetColor turns the resource id into an ARGB int before it is
                // wrapped in a Color.
                toolbar.SetBackgroundColor(new Color(ContextCompat.GetColor(toolbar.Context, Resource.Color.colorPrimary)));
            }

            if (isCasualGolfer)
            {
                toolbar.Context.SetTheme(Resource.Style.ActionBarEnglandCasualGolfers);
                toolbar.SetBackgroundResource(Resource.Color.qp_green);
            }

            return toolbar;
        }

        public BottomNavigationView ApplyBrandingFor(string appUITheme, bool isCasualGolfer, BottomNavigationView bottomNavigationView, Context context)
        {
            if (appUITheme == AppUIThemes.iGolf)
            {
                bottomNavigationView.SetBackgroundColor(new Color(ContextCompat.GetColor(context, Resource.Color.colorPrimary)));
                bottomNavigationView.ItemBackgroundResource = (int) new Color(Resource.Color.colorPrimary);
                bottomNavigationView.ItemTextColor = context.GetColorStateList(Resource.Drawable.nav_white_yellow);
                bottomNavigationView.ItemIconTintList = context.GetColorStateList(Resource.Drawable.nav_white_yellow);
            }

            // Only text colour and icon tint are overridden here, so a background set by the iGolf
            // branch above stays in place.
            if (isCasualGolfer)
            {
                bottomNavigationView.ItemTextColor = context.GetColorStateList(Resource.Drawable.nav_black_yellow);
                bottomNavigationView.ItemIconTintList = context.GetColorStateList(Resource.Drawable.nav_black_yellow);
            }

            return bottomNavigationView;
        }
    }
}
