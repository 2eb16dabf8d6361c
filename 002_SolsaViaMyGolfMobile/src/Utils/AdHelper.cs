using System;
using Android.Content;

namespace SolsaVia.MyGolf.Mobile.Utils
{
    /// <summary>
    /// Opens the page behind a tapped ad.
    /// </summary>
    public static class AdHelper
    {
        /// <summary>
        /// Opens the ad's link in the browser, outside the app, then runs onOpened (for example to
        /// log the ad view). onOpened may be null.
        /// </summary>
        public static void Open(Context context, string adLink, Action onOpened)
        {
            context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(adLink)));
            onOpened?.Invoke();
        }
    }
}
