using Android.Content;
using Android.Graphics;

using AndroidX.AppCompat.Widget;

using Google.Android.Material.BottomNavigation;

namespace SolsaVia.MyGolf.Mobile.DroidConfiguration
{
    /// <summary>
    /// Container for platform specific string resource identifiers.
    /// </summary>
    /// <remarks>
    /// <c>public int ResourceKey { get; } = Resource.String.ResourceKey;</c>
    /// </remarks>
    public class ResourceStrings
    {
        /// <summary>
        /// Gets resource identifier for "Playing Handicap" text.
        /// </summary>
        public int PlayingHandicap { get; set; } = Resource.String.playingHandicap;
    }

    /// <summary>
    /// Container for platform specific drawable resource identifiers.
    /// </summary>
    public class ResourceDrawables
    {
        /// <summary>
        /// An Int value to be used when none was defined.
        /// </summary>
        public static readonly int DRAWABLE_UNDEFINED = -1;

        /// <summary>
        /// Gets resource identifier for application logo image.
        /// </summary>
        public int AppLogo { get; set; } = DRAWABLE_UNDEFINED;

        /// <summary>
        /// Gets resource identifier for launcher background image.
        /// </summary>
        public int LauncherBackground { get; set; } = DRAWABLE_UNDEFINED;

        /// <summary>
        /// Gets resource identifier for splash-screen background image.
        /// </summary>
        public int SplashBackground { get; set; } = DRAWABLE_UNDEFINED;

        /// <summary>
        /// Gets resource identifier for notification icon image.
        /// </summary>
        public int NotificationSmallIcon { get; set; } = Resource.Drawable.ic_stat_notification;
    }
}
