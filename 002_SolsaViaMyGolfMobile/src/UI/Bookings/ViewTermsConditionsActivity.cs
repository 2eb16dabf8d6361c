using Android.App;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Google.Android.Material.Snackbar;
using System;

namespace SolsaVia.MyGolf.Mobile.UI.Bookings
{
    [Activity(Theme = "@style/Theme.MyGolf")]
    public class ViewTermsConditionsActivity : SecondaryActivity
    {
        private const string ProgressBarVisibilityKey = "solsavia.progressBarVisibility";
        private Snackbar _errorSnackbar;
        private ViewGroup _mainLayout;
        private ProgressBar _progressBar;
        private WebView _webView;
        private ViewTermsConditionsWebClient _webViewClient;

        /// <summary>
        /// Called when the activity is starting
        /// </summary>
        /// <param name="savedInstanceState">If the activity is being re-initialized after previously being shut down then this Bundle contains the data it most recently supplied in OnSaveInstanceState(Bundle)</param>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetTitle(Resource.String.viewTermsConditions_title);
            SetContentView(Resource.Layout.ViewTermsConditions);
            InitializeToolbar();

            _mainLayout = FindViewById<ViewGroup>(Resource.Id.main_layout);
            _progressBar = FindViewById<ProgressBar>(Resource.Id.progress_bar);

            // initialize the web view
            _webViewClient = new ViewTermsConditionsWebClient();
            // Subscribe before the client is attached and before any load starts, so no
            // page-finished notification is missed.
            _webViewClient.PageFinished += OnWebViewClientPageFinished;

            _webView = FindViewById<WebView>(Resource.Id.webview);
            _webView.Settings.JavaScriptEnabled = true;
            _webView.SetWebViewClient(_webViewClient);

            if (savedInstanceState != null)
            {
                // if we're restoring the activity
                var visibility = (ViewStates)savedInstanceState.GetInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
                // A missing key falls back to the indicator's current visibility, so restoring
                // leaves the layout's state unchanged in that case.
                SetProgressBarVisibilityInternal(visibility == ViewStates.Visible);

                // This brings back the page and its navigation history saved in
                // OnSaveInstanceState; if no history was saved, the page is loaded again.
                if (_webView.RestoreState(savedInstanceState) == null)
                {
                    SetProgressBarVisibilityInternal(true);
                    _webView.LoadUrl(GetString(Resource.String.clubTermsAndConditionsUrl));
                }
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // The visibility is stored as its integer value and cast back to ViewStates in
            // OnCreate.
            outState.PutInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
            _webView.SaveState(outState);
        }

        protected override void OnStart()
        {
            base.OnStart();
            // The page is loaded only on the first run. On recreation it comes from the state
            // restored in OnCreate, which avoids a second network load.
            if (IsFirstRun)
            {
                // load the terms and conditions page
                SetProgressBarVisibilityInternal(true);
                _webView.LoadUrl(GetString(Resource.String.clubTermsAndConditionsUrl));
            }
        }

        private void OnWebViewClientPageFinished(object sender, NavigationEventArgs e)
        {
            SetProgressBarVisibilityInternal(false);
        }

        private void SetProgressBarVisibilityInternal(bool visible)
        {
            // The web view and the progress bar are always shown exclusively: when the indicator
            // is visible the page is hidden, and the other way round.
            _webView.Visibility = visible ? ViewStates.Gone : ViewStates.Visible;
            _progressBar.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Receives notifications when the web client has finished processing a URL navigation
        /// </summary>
        private class ViewTermsConditionsWebClient : WebViewClient
        {
            public event EventHandler<NavigationEventArgs> PageFinished;

            public override void OnPageFinished(WebView view, string url)
            {
                base.OnPageFinished(view, url);
                // This is raised for every finished page, including links followed inside the
                // view, and each one hides the indicator.
                PageFinished?.Invoke(this, new NavigationEventArgs(url));
            }

            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                view.LoadUrl(url);
                return ShouldOverrideUrlLoading(Android.Net.Uri.Parse(url));
            }

            private bool ShouldOverrideUrlLoading(Android.Net.Uri url)
            {
                return false;
            }
        }

        /// <summary>
        /// Holds information regarding a navigation
        /// </summary>
        private class NavigationEventArgs : EventArgs
        {
            public NavigationEventArgs(string url)
            {
                Url = url;
            }

            public string Url { get; }
        }
    }
}
