/*
 * Supplies the New Zealand build's configuration, relying mostly on defaults: strings and
 * drawables keep their class defaults, and both ApplyBrandingFor overloads return their view
 * unchanged. The member card uses the reverse colours of the other builds.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using AndroidX.AppCompat.Content;
using AndroidX.AppCompat.Widget;
using SolsaVia.Environment.Configuration;
using SolsaVia.MyGolf.Mobile.DroidConfiguration;
using Google.Android.Material.BottomNavigation;

namespace SolsaVia.MyGolf.Mobile.Configuration
{
    /// <summary>
    /// New Zealand Application Settings.
    /// </summary>
    public class NewZealandApp : BaseApp, IDroidConfigurator, IUIConfigurator
    {
        /// <summary>
        /// Created once at construction and shared across reads, unlike the per-read instances in
        /// the other builds; it keeps the default playingHandicap id.
        /// </summary>
        public ResourceStrings Strings { get; } = new ResourceStrings();
        public override string AppCenterKey => "<app-center-secret-new-zealand>";

        public NewZealandApp(IConfigurationProfile profile) : base(profile) { }

        public IConfigurationProfile Profile => _profile;

        /// <summary>
        /// Black background with white text, the reverse of the England, Ireland and Scotland
        /// cards.
        /// </summary>
        public int DigitalMemberCardBackgroundColor { get; } = Android.Resource.Color.Black;
        public int DigitalMemberCardTopBarColor { get; } = Resource.Color.colorPrimaryNewZealand;
        public int DigitalMemberCardPrimaryTextColor { get; } = Android.Resource.Color.White;

        public string AppStoreLink => "https://play.google.com/store/apps/details?id=com.example.app.third";

        /// <summary>
        /// All defaults: logo, launcher and splash are DRAWABLE_UNDEFINED (-1) and the notification
        /// icon is ic_stat_notification.
        /// </summary>
        public ResourceDrawables Drawables => new ResourceDrawables();

        public void ApplyBranding() {}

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
