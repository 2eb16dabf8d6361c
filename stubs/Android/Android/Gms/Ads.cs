// Stands in for Google Mobile Ads (Android.Gms.Ads, .Interstitial; like the binding, without a typed interstitial load callback): requests are accepted and always answered with no ad.
using System;
using Android.Content;
using Android.OS;

namespace Android.Gms.Ads
{
    public partial class AdSize : Java.Lang.Object
    {
        public static readonly AdSize SmartBanner = new AdSize();
        public static readonly AdSize Fluid = new AdSize();
    }

    public partial class AdRequest : Java.Lang.Object
    {
        private AdRequest() { }

        public partial class Builder : Java.Lang.Object
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public partial class AdError : Java.Lang.Object
    {
        public AdError(int code, string message)
        {
            Code = code;
            Message = message;
        }

        public int Code { get; }
        public string Message { get; }
    }

    public partial class LoadAdError : AdError
    {
        public const int ErrorCodeNoFill = 3;

        public LoadAdError(int code, string message) : base(code, message) { }
    }

    public abstract partial class AdListener : Java.Lang.Object
    {
        public virtual void OnAdFailedToLoad(LoadAdError error) { }
    }

    public abstract partial class AdLoadCallback : Java.Lang.Object
    {
        public virtual void OnAdLoaded(Java.Lang.Object ad) { }
        public virtual void OnAdFailedToLoad(LoadAdError error) { }
    }

    public abstract partial class FullScreenContentCallback : Java.Lang.Object
    {
        public virtual void OnAdDismissedFullScreenContent() { }
        public virtual void OnAdFailedToShowFullScreenContent(AdError error) { }
    }

    /// <summary>A banner that never fills: its listener hears "no fill".</summary>
    public partial class AdView : Android.Widget.FrameLayout
    {
        public AdView(Context context) : base(context) { }

        public AdSize AdSize { get; set; }

        public string AdUnitId { get; set; }

        public AdListener AdListener { get; set; }

        /// <summary>
        /// Unlike the SDK, which throws when AdSize or AdUnitId is unset, this loads with neither.
        /// The listener read now hears no fill later on the main looper, even if AdListener is
        /// replaced in the meantime.
        /// </summary>
        public void LoadAd(AdRequest request)
        {
            var listener = AdListener;
            if (listener != null)
                new Handler(Looper.MainLooper).Post(() => listener.OnAdFailedToLoad(new LoadAdError(LoadAdError.ErrorCodeNoFill, "No fill.")));
        }
    }
}

namespace Android.Gms.Ads.Interstitial
{
    /// <summary>No interstitial is ever loaded: every load is answered "no fill".</summary>
    public abstract partial class InterstitialAd : Java.Lang.Object
    {
        public FullScreenContentCallback FullScreenContentCallback { get; set; }

        public abstract void Show(Android.App.Activity activity);

        public static void Load(Context context, string adUnitId, AdRequest request, AdLoadCallback callback) =>
            new Handler(Looper.MainLooper).Post(() => callback.OnAdFailedToLoad(new LoadAdError(LoadAdError.ErrorCodeNoFill, "No fill.")));
    }
}
