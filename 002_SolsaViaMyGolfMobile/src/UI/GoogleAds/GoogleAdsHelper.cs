/*
 * Builds a fresh AdRequest builder with no options set, for callers to configure.
 */
namespace SolsaVia.MyGolf.Mobile.UI.GoogleAds
{
    using Android.Gms.Ads;

    public class GoogleAdsHelper
    {
        public static AdRequest.Builder GetRequest()
        {
            return new AdRequest.Builder();
        }
    }
}
