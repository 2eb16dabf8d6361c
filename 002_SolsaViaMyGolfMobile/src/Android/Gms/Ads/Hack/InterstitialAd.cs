using Android.Content;

namespace Android.Gms.Ads.Hack
{
    /// <summary>
    /// The binding's load callback hands the ad over as a plain Java object; this one hands it
    /// over typed.
    /// </summary>
    public abstract class InterstitialAdLoadCallback : AdLoadCallback
    {
        public override void OnAdLoaded(Java.Lang.Object ad)
        {
            OnInterstitialAdLoaded((Android.Gms.Ads.Interstitial.InterstitialAd)ad);
        }

        public virtual void OnInterstitialAdLoaded(Android.Gms.Ads.Interstitial.InterstitialAd interstitialAd)
        {
        }
    }

    /// <summary>
    /// Loads an interstitial into the typed callback above.
    /// </summary>
    public static class InterstitialAd
    {
        public static void Load(Context context, string adUnitId, AdRequest request, InterstitialAdLoadCallback callback)
        {
            Android.Gms.Ads.Interstitial.InterstitialAd.Load(context, adUnitId, request, callback);
        }
    }
}
