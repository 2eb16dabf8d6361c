/*
 * Loads one interstitial ad and holds it until it is shown once. CreateInterstitialAd starts the
 * load with this object as the callback. A successful load stores the ad, a failure clears it, and
 * CanPresentAd reports whether one is ready.
 */
namespace SolsaVia.MyGolf.Mobile.UI.GoogleAds
{
    using Android.App;
    using Android.Gms.Ads;
    using Android.Gms.Ads.Hack;
    using Android.Gms.Ads.Interstitial;
    using InterstitialAd = Android.Gms.Ads.Interstitial.InterstitialAd;

    public class AdmobInterstitial : InterstitialAdLoadCallback
    {
        private InterstitialAd _adInterstitial;

        public void CreateInterstitialAd(string adUnit)
        {
            // A null ad unit skips loading and leaves any ad already held in place.
            if (adUnit == null)
                return;

            var builder = GetRequest();

            Android.Gms.Ads.Hack.InterstitialAd.Load(Application.Context, adUnit, builder.Build(), this);
        }

        public static AdRequest.Builder GetRequest()
        {
            return new AdRequest.Builder();
        }

        public bool CanPresentAd => _adInterstitial != null;

        public void ShowInterstitial(Activity activity)
        {
            if (_adInterstitial != null)
            {
                _adInterstitial.Show(activity);
                // The reference is dropped after showing, so each loaded ad is shown at most once
                // and another load is needed.
                _adInterstitial = null;
            }
        }

        public override void OnInterstitialAdLoaded(InterstitialAd interstitialAd)
        {
            base.OnInterstitialAdLoaded(interstitialAd);
            _adInterstitial = interstitialAd;
            _adInterstitial.FullScreenContentCallback = new MyFullScreenContentCallback(true);
        }

        public override void OnAdFailedToLoad(LoadAdError error)
        {
            base.OnAdFailedToLoad(error);
            _adInterstitial = null;
        }
    }
}
