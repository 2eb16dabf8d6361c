// Stands in for android.webkit: a WebView that fetches its pages over HTTP from this machine (other hosts are not reachable), asks its client about each redirect and keeps its history; script and drawing are not run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Android.Content;
using Android.OS;
using Android.Util;

namespace Android.Webkit
{
    public partial class WebView : Android.Views.ViewGroup
    {
        private static readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        private readonly List<string> _history = new List<string>();
        private WebViewClient _client = new WebViewClient();
        private WebChromeClient _chromeClient = new WebChromeClient();
        private int _load;

        public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public WebSettings Settings { get; } = new WebSettings();

        public string Url => _history.LastOrDefault();

        /// <summary>The text of the page on show.</summary>
        public string PageText { get; private set; }

        public void SetWebViewClient(WebViewClient client) => _client = client ?? new WebViewClient();

        public void SetWebChromeClient(WebChromeClient client) => _chromeClient = client ?? new WebChromeClient();

        public void LoadUrl(string url) => LoadUrl(url, null);

        /// <summary>Fetches the page; each redirect is offered to the client, which may take it over.</summary>
        public void LoadUrl(string url, IDictionary<string, string> additionalHttpHeaders)
        {
            var load = ++_load;
            var looper = Looper.MainLooper;
            looper.OperationStarted();
            System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    var current = url;
                    for (var hops = 0; hops < 10; hops++)
                    {
                        string text = null, next = null;
                        try
                        {
                            // This phone reaches only the servers on this machine.
                            if (!System.Uri.TryCreate(current, System.UriKind.Absolute, out var target) || !target.IsLoopback)
                                throw new HttpRequestException($"net::ERR_NAME_NOT_RESOLVED ({current})");
                            using var request = new HttpRequestMessage(HttpMethod.Get, current);
                            foreach (var header in additionalHttpHeaders ?? new Dictionary<string, string>())
                                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                            using var response = await Http.SendAsync(request);
                            if ((int)response.StatusCode / 100 == 3 && response.Headers.Location != null)
                                next = new System.Uri(new System.Uri(current), response.Headers.Location).ToString();
                            else
                                text = await response.Content.ReadAsStringAsync();
                        }
                        catch (Exception e) when (e is HttpRequestException || e is InvalidOperationException)
                        {
                            text = "Webpage not available: " + e.Message;
                        }
                        var overridden = false;
                        var page = current;
                        looper.Invoke(() =>
                        {
                            if (load != _load)
                                overridden = true;
                            else if (next != null)
                                overridden = _client.ShouldOverrideUrlLoading(this, new WebResourceRequest(Android.Net.Uri.Parse(next)));
                            else
                                Show(page, text);
                        });
                        if (overridden || next == null)
                            return;
                        current = next;
                    }
                }
                finally
                {
                    looper.OperationCompleted();
                }
            });
        }

        /// <summary>
        /// The mimeType and encoding are ignored, and the data is shown as plain page text.
        /// </summary>
        public void LoadData(string data, string mimeType, string encoding) => Looper.MainLooper.Post(() => Show("about:blank", data));

        /// <summary>
        /// Only progress 100 and OnPageFinished reach the clients, even for a failed load, while
        /// Android also calls OnPageStarted, reports intermediate progress and calls
        /// OnReceivedError.
        /// </summary>
        private void Show(string url, string text)
        {
            _history.Add(url);
            PageText = text;
            _chromeClient.OnProgressChanged(this, 100);
            _client.OnPageFinished(this, url);
        }

        public bool CanGoBack() => _history.Count > 1;

        public void GoBack()
        {
            if (!CanGoBack())
                return;
            // The current entry is dropped and the previous page is fetched again, so no forward
            // history is kept as Android keeps it.
            _history.RemoveAt(_history.Count - 1);
            var previous = _history[_history.Count - 1];
            _history.RemoveAt(_history.Count - 1);
            LoadUrl(previous);
        }

        public void ClearHistory() => _history.RemoveRange(0, Math.Max(0, _history.Count - 1));

        public void ClearCache(bool includeDiskFiles) { }

        public WebBackForwardList SaveState(Bundle outState)
        {
            outState.PutStringArrayList("android:webview:history", _history.ToList());
            // The list returned is empty, while Android's list holds the saved entries.
            return new WebBackForwardList();
        }

        public WebBackForwardList RestoreState(Bundle inState)
        {
            var history = inState.GetStringArrayList("android:webview:history");
            if (history == null || history.Count == 0)
                return null;
            _history.Clear();
            _history.AddRange(history.Take(history.Count - 1));
            LoadUrl(history[history.Count - 1]);
            return new WebBackForwardList();
        }
    }

    public partial class WebBackForwardList : Java.Lang.Object { }

    public enum CacheModes
    {
        Default = -1,
        NoCache = 2
    }

    /// <summary>Settings are kept; this WebView runs no script either way.</summary>
    public partial class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }

        public CacheModes CacheMode { get; set; } = CacheModes.Default;

        public void SetAppCacheEnabled(bool flag) { }
    }

    public partial interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    internal sealed class WebResourceRequest : Java.Lang.Object, IWebResourceRequest
    {
        public WebResourceRequest(Android.Net.Uri url) { Url = url; }

        public Android.Net.Uri Url { get; }
    }

    public partial class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => ShouldOverrideUrlLoading(view, request.Url.ToString());

        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;

        public virtual void OnPageFinished(WebView view, string url) { }
    }

    public partial class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnProgressChanged(WebView view, int newProgress) { }
    }

    /// <summary>This WebView keeps no storage or cookies between pages.</summary>
    public partial class WebStorage : Java.Lang.Object
    {
        public static WebStorage Instance { get; } = new WebStorage();

        public void DeleteAllData() { }
    }

    public partial class CookieManager : Java.Lang.Object
    {
        public static CookieManager Instance { get; } = new CookieManager();

        public void RemoveAllCookie() { }

        public void RemoveSessionCookie() { }

        public void Flush() { }
    }
}
