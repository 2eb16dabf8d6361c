/*
 * Android-side configuration contract that extends IUIConfigurator with resource ids for strings,
 * drawables and member-card colours, and with hooks that brand a toolbar or bottom navigation
 * view.
 */
using Android.Content;
using Android.Graphics;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using SolsaVia.Ads;
using SolsaVia.Environment.Configuration;

namespace SolsaVia.MyGolf.Mobile.DroidConfiguration
{
    public interface IDroidConfigurator : IUIConfigurator
    {
        ResourceStrings Strings { get; }

        ResourceDrawables Drawables { get; }

        int DigitalMemberCardBackgroundColor { get; }
        int DigitalMemberCardTopBarColor { get; }
        int DigitalMemberCardPrimaryTextColor { get; }

        /// <summary>
        /// Implementations return the toolbar to use, which may simply be the argument.
        /// </summary>
        Toolbar ApplyBrandingFor(string appUITheme, bool isCasualGolfer, Toolbar toolbar);

        Google.Android.Material.BottomNavigation.BottomNavigationView ApplyBrandingFor(string appUITheme, bool isCasualGolfer, Google.Android.Material.BottomNavigation.BottomNavigationView bottomNavigationView, Context context);

    }
}
