using Android.Gms.Ads;

namespace SolsaVia.MyGolf.Mobile.UI.GoogleAds
{
    /// <summary>
    /// Reports what became of a full-screen ad; isInterstitial names the kind in the report.
    /// </summary>
    public class MyFullScreenContentCallback : FullScreenContentCallback
    {
        private readonly string _kind;

        public MyFullScreenContentCallback(bool isInterstitial)
        {
            _kind = isInterstitial ? "Interstitial" : "Full-screen";
        }

        public override void OnAdDismissedFullScreenContent()
        {
            System.Diagnostics.Debug.WriteLine($"{_kind} ad dismissed.");
        }

        public override void OnAdFailedToShowFullScreenContent(AdError error)
        {
            System.Diagnostics.Debug.WriteLine($"{_kind} ad failed to show: {error?.Message}");
        }
    }
}
