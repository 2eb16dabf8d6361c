/*
 * Hosts a Google Mobile Ads banner inside a FrameLayout. Every public constructor calls
 * Initialize, which reads the banner unit id from Xamarin.Essentials preferences. When no id is
 * stored, the view hides itself and never creates the inner ad view. Otherwise it builds a
 * smart-banner ad view, requests an ad through GetRequest and adds the banner to fill this layout.
 * Pause cancels the shared cancellation source, and disposing calls Pause after the base dispose.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Gms.Ads;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using SolsaVia.Core.Entities;
using AndroidX.Browser.CustomTabs;

namespace SolsaVia.MyGolf.Mobile.UI
{
  public class AdView : FrameLayout
  {
    public class BannerClickedEventArgs : EventArgs
    {
      public BannerClickedEventArgs(string adLink)
      {
        AdLink = adLink;
      }

      public string AdLink { get; }
      public int AdRow { get; set; }
    }

    private IList<AdInfo> _ads;
    private CancellationTokenSource _cancellation;
    private int _currentAdIndex;
    private Android.Gms.Ads.AdView _adView;

    public event EventHandler<BannerClickedEventArgs> BannerClicked;
    
    /// <summary>
    /// The Xamarin runtime uses this constructor when wrapping an existing Java peer; it skips
    /// Initialize, so no banner is created on this path.
    /// </summary>
    protected AdView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

    public AdView(Context context): base(context)
    {
      Initialize();
    }

    public AdView(Context context, IAttributeSet attrs): base(context, attrs)
    {
      Initialize();
    }

    public AdView(Context context, IAttributeSet attrs, int defStyleAttr): base(context, attrs, defStyleAttr)
    {
      Initialize();
    }

    public AdView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes): base(context, attrs, defStyleAttr, defStyleRes)
    {
      Initialize();
    }

    private void Initialize()
    {
      // A missing or empty preference leaves _adView null. Both LoadAds and AddView run only after
      // this check, so neither sees the null.
      string bannerId = Xamarin.Essentials.Preferences.Get("BannerAdvertisingUnitId", string.Empty);
      if (string.IsNullOrEmpty(bannerId))
      {
        Visibility = ViewStates.Gone;
        return;
      }
      _adView = new Android.Gms.Ads.AdView(Context)
      {
        AdSize = AdSize.SmartBanner,
        AdUnitId = bannerId,
        LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent),
      };
      var adView = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
      
      LoadAds();
      this.AddView(_adView, adView);
    }

    private void LoadAds()
    {    
      Android.Gms.Ads.AdRequest.Builder builder = GetRequest();
      _adView.LoadAd(builder.Build());
    }

    /// <summary>
    /// Returns a fresh builder with no extras set; LoadAds calls Build on it to get the request.
    /// </summary>
    public static AdRequest.Builder GetRequest()
    {
      var request = new AdRequest.Builder();
      return request;
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
      if (disposing)
      {
        // Pause uses a null-conditional call, so disposing works even when _cancellation was never
        // assigned.
        Pause();
      }
    }

    public void Pause()
    {
      _cancellation?.Cancel();
    }

    public void Play()
    {

    }

    public void Play(IList<AdInfo> ads)
    {
      
    }

    private async Task RotateAds()
    {
      await Task.CompletedTask;
    }
  }
}
