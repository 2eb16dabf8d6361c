/*
 * Shows a web page in a WebView, taking its content from intent extras. The content is either a
 * URL, loaded with a bearer Authorization header built from the current identity's access token,
 * or raw HTML passed in the location extra. In URL mode, a custom client keeps navigation to the
 * first URL's host inside the view with the header attached, and can wipe storage, cookies and
 * cache on each navigation. A chrome client feeds load progress to the progress bar. Progress and
 * history are saved and restored, and back steps through the page history.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using Android.OS;
using Android.Webkit;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Java.Net;
using SolsaVia.Core;
using SolsaVia.Security;
using SolsaVia.MyGolf.Mobile.DroidConfiguration;

namespace SolsaVia.MyGolf.Mobile.UI
{
  [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
  [global::Android.App.Activity(Theme = "@style/Theme.MyGolf")]
  public class BrowseWebPageActivity : SubActivity
  {
    private const string ProgressBarProgressKey = "zallarix.progressBarProgress";
    private const string ProgressBarVisibilityKey = "zallarix.progressBarVisibility";

    private global::Android.Widget.ProgressBar _progressBar;
    private BrowseWebPageChromeWebClient _webChromeClient;
    private WebView _webView;

    public IAppContext AppContext { get; set; }
    public IDroidConfigurator DroidUIConfigurator { get; set; }
    private string LogoutURL { get; set; }

    protected override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);

      SetContentView(Resource.Layout.WebPageLayout);
      if (Intent.HasExtra("solsavia.screenTitle"))
      {
        Title = Intent.GetStringExtra("solsavia.screenTitle");
      }

      if (Intent.HasExtra("solsavia.logouturl"))
      {
        LogoutURL = Intent.GetStringExtra("solsavia.logouturl");
      }

      InitializeToolbar();

      // The URL is stored inside the Intent
      var presentationURL = Intent.GetStringExtra("solsavia.url");

      // Each step is null-conditional, so with no signed-in identity or token the header value is
      // just "Bearer " with nothing after it.
      var rawAccessToken = ((SecurityManager as ISecurityContext)?.User?.Identity as SolsaViaIdentity)?.AccessToken?.RawData;
      var accessToken = $"Bearer {rawAccessToken}";

      var headers = new System.Collections.Generic.Dictionary<string, string>
      {
        { "Authorization", accessToken }
      };

      // Find the view that will host our web page and configure it for display
      _progressBar = FindViewById<global::Android.Widget.ProgressBar>(Resource.Id.WebPageProgressBar);

      _webView = FindViewById<WebView>(Resource.Id.WebPage);
      _webView.Settings.JavaScriptEnabled = true;

      // The location extra switches to raw HTML mode. Only URL mode installs the same-host client,
      // so HTML content gets no header handling or cache clearing.
      if (!Intent.HasExtra("solsavia.location"))
      {
        bool cleanWebCache = false;
        if (Intent.HasExtra("solsavia.clearWebCache"))
        {
          cleanWebCache = Intent.GetBooleanExtra("solsavia.clearWebCache", false);
        }
        // Set the web page for display using our custom web view client
        _webView.SetWebViewClient(new BrowseWebPageWebViewClient(global::Android.Net.Uri.Parse(presentationURL), rawAccessToken, cleanWebCache));
      }
      else
      {
        _webView.LoadData(Intent.GetStringExtra("solsavia.location"), "text/html", "UTF-8");
      }

      // Set the web chrome client to be used for progress bar usage
      _webChromeClient = new BrowseWebPageChromeWebClient();
      _webChromeClient.ProgressChanged += OnWebChromeClientProgressChanged;
      _webView.SetWebChromeClient(_webChromeClient);

      // Content is loaded only on a fresh start. On recreation, RestoreState brings back the
      // WebView's page and history instead, together with the saved progress bar state.
      if (savedInstanceState == null)
      {
        // Pass in the URL to be displayed
        if (Intent.HasExtra("solsavia.location"))
        {
          _webView.LoadData(Intent.GetStringExtra("solsavia.location"), null, null);
        }
        else
        {
          _webView.LoadUrl(presentationURL, headers);
        }
      }
      else
      {
        _progressBar.Progress = savedInstanceState.GetInt(ProgressBarProgressKey, 0);
        _progressBar.Visibility = (global::Android.Views.ViewStates)savedInstanceState.GetInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);

        _webView.RestoreState(savedInstanceState);
      }
    }

    protected override void OnStop()
    {
      base.OnStop();
      // Any exception from loading the logout URL is swallowed, and stopping continues.
      if (LogoutURL != null)
      {
        try
        {
          _webView.LoadUrl(LogoutURL);
        }
        catch (Exception)
        {
        }
      }
    }

    public override void OnBackPressed()
    {
      // Back moves through the WebView's history first and leaves the activity only when there is
      // nothing left to go back to.
      if (_webView != null && _webView.CanGoBack())
      {
        _webView.GoBack();
      }
      else
      {
        base.OnBackPressed();
      }
    }

    protected override void OnSaveInstanceState(Bundle outState)
    {
      base.OnSaveInstanceState(outState);

      outState.PutInt(ProgressBarProgressKey, _progressBar.Progress);
      outState.PutInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);

      _webView.SaveState(outState);
    }

    private void OnWebChromeClientProgressChanged(object sender, BrowseWebPageChromeWebClient.ProgressEventArgs e)
    {
      // The animated SetProgress overload needs API 24, so older devices set Progress directly.
      if ((int)Android.OS.Build.VERSION.SdkInt < 24)
      {
        _progressBar.Progress = e.Progress;
      }
      else
      {
        _progressBar.SetProgress(e.Progress, true);
      }

      // At 100 the bar is hidden after a 500 ms delay, so the full bar stays visible briefly. The
      // handler also unsubscribes, so later page loads no longer update the bar.
      if (e.Progress == 100)
      {
        RunOnUiThread(async () =>
        {
          await System.Threading.Tasks.Task.Delay(500);

          _progressBar.Visibility = global::Android.Views.ViewStates.Gone;
        });

        _webChromeClient.ProgressChanged -= OnWebChromeClientProgressChanged;
      }
    }

    private class BrowseWebPageChromeWebClient : WebChromeClient
    {
      public override void OnProgressChanged(WebView view, int newProgress)
      {
        base.OnProgressChanged(view, newProgress);

        ProgressChanged?.Invoke(this, new ProgressEventArgs(newProgress));
      }

      public event EventHandler<ProgressEventArgs> ProgressChanged;

      public class ProgressEventArgs : EventArgs
      {
        public ProgressEventArgs(int progress)
        {
          Progress = progress;
        }

        public int Progress { get; }
      }
    }

    private class BrowseWebPageWebViewClient : WebViewClient
    {
      private readonly global::Android.Net.Uri _url;
      private readonly string _accessToken;
      private bool _clearCache;

      public BrowseWebPageWebViewClient(global::Android.Net.Uri url, string accessToken, bool clearCache = false)
      {
        _url = url;
        _accessToken = accessToken;
        _clearCache = clearCache;
      }

      /// <summary>
      /// Returning true means this client loads the URL itself with the Authorization header.
      /// Returning false lets the WebView load other hosts on its own, without the header. For
      /// example, with a first URL on host A, a link to another page on host A is reloaded with the
      /// header, while a link to host B loads normally.
      /// </summary>
      public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
      {
        var result = ShouldOverrideUrlLoading(request.Url);
        // Clearing runs on every navigation attempt, before the result is acted on and whatever
        // the host.
        if(_clearCache)
        {
          ClearCache(view);
        }
        if (result)
        {
          view.LoadUrl(request.Url.ToString(), Headers);
        }
        return result;
      }

      public override bool ShouldOverrideUrlLoading(WebView view, string url)
      {
        var result = ShouldOverrideUrlLoading(global::Android.Net.Uri.Parse(url));
        if (_clearCache)
        {
          ClearCache(view);
        }
        if (result)
        {
          view.LoadUrl(url, Headers);
        }
        return result;
      }

      private bool ShouldOverrideUrlLoading(global::Android.Net.Uri url)
      {
        // Only hosts are compared, so scheme, port and path are ignored. The comparison is exact,
        // so a subdomain counts as a different host.
        return url.Host == _url.Host;
      }

      private void ClearCache(WebView view)
      {
        WebStorage.Instance?.DeleteAllData();
        var cm = CookieManager.Instance;
        cm?.RemoveAllCookie();
        cm?.RemoveSessionCookie();
        cm?.Flush();
        view.Settings.SetAppCacheEnabled(false);
        view.Settings.CacheMode = CacheModes.NoCache;
        view.ClearHistory();
        view.ClearCache(true);
      }

      /// <summary>
      /// A new dictionary is built on each read. It holds the same bearer value as the header
      /// OnCreate sends with the first load.
      /// </summary>
      public System.Collections.Generic.Dictionary<string, string> Headers
      {
        get
        {
          // Build a bearer authentication string
          var authenticationString = "Bearer " + _accessToken;
          // Return the headers to be passed to the web site
          return new System.Collections.Generic.Dictionary<string, string>
          {
            { "Authorization", authenticationString }
          };
        }
      }
    }
  }
}
