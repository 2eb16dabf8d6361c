/*
 * Shows the about page in a web view under a toolbar, with a progress bar that follows page
 * loading. A private WebChromeClient subclass turns the platform progress callback into a
 * ProgressChanged event. The activity's handler moves the bar, and at 100 it hides the bar after
 * half a second and unsubscribes. On recreation, the bar's progress and visibility and the web
 * view's state come back from the bundle written in OnSaveInstanceState.
 */
namespace SolsaVia.MyGolf.Mobile.UI
{
    using Android.App;
    using Android.OS;
    using Android.Views;
    using Android.Webkit;
    using Android.Widget;
    using Autofac;
    using SolsaVia.Core;
    using SolsaVia.MobileAnalytics;
    using SolsaVia.MyGolf.Mobile.DroidConfiguration;
    using System;

    [Activity(Theme = "@style/Theme.MyGolf")]
    public class AboutActivity : SubActivity
    {
        /// <summary>
        /// Bundle keys; OnCreate reads exactly what OnSaveInstanceState writes under these names.
        /// </summary>
        const string ProgressBarProgressKey = "zallarix.progressBarProgress";
        const string ProgressBarVisibilityKey = "zallarix.progressBarVisibility";
        ProgressBar _progressBar;
        AboutWebChromeClient _webChromeClient;
        WebView _webView;

        public IAppContext AppContext { get; set; }
        public IDroidConfigurator DroidUIConfigurator { get; set; }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_about);
            Title = GetString(Resource.String.about_title, BaseApp.Profile.TermUnionName);
            InitializeToolbar();

            _progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            _webChromeClient = new AboutWebChromeClient();
            _webChromeClient.ProgressChanged += OnWebChromeClientProgressChanged;

            _webView = FindViewById<WebView>(Resource.Id.webView);
            _webView.Settings.JavaScriptEnabled = true;
            _webView.SetWebChromeClient(_webChromeClient);

            // A null bundle means a fresh start, so the page is fetched; otherwise the saved web
            // view state is restored instead of reloading.
            if (savedInstanceState == null)
            {
                Uri.EscapeDataString(this.AppContext.Version);
                _webView.LoadUrl(this.DroidUIConfigurator.Profile.AboutLink);
            }
            else
            {
                _progressBar.Progress = savedInstanceState.GetInt(ProgressBarProgressKey, 0);
                // Visibility is stored as the int value of ViewStates; if the key is absent, the
                // bar keeps its current visibility.
                _progressBar.Visibility = (ViewStates)savedInstanceState.GetInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
                _webView.RestoreState(savedInstanceState);
            }
        }
        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            outState.PutInt(ProgressBarProgressKey, _progressBar.Progress);
            outState.PutInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
            _webView.SaveState(outState);
        }
        /// <summary>
        /// Runs on every resume, so returning to this screen logs another screen view.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            ((App)Application).ComponentContext.Resolve<IMobileAnalytics>().LogScreenView("about", nameof(AboutActivity), null);
        }
        private void OnWebChromeClientProgressChanged(object sender, AboutWebChromeClient.ProgressEventArgs e)
        {
            // The two-argument animated SetProgress exists only from API 24, so older devices set
            // the property directly.
            if ((int)Build.VERSION.SdkInt < 24)
            {
                _progressBar.Progress = e.Progress;
            }
            else
            {
                _progressBar.SetProgress(e.Progress, true);
            }

            // Once loading completes the handler detaches, so later progress reports no longer
            // touch the hidden bar.
            if (e.Progress == 100)
            {
                RunOnUiThread(async () =>
                {
                    // The short wait lets the bar show as full before it disappears.
                    await System.Threading.Tasks.Task.Delay(500);
                    _progressBar.Visibility = ViewStates.Gone;
                });

                _webChromeClient.ProgressChanged -= OnWebChromeClientProgressChanged;
            }
        }
        private class AboutWebChromeClient : WebChromeClient
        {
            public event EventHandler<ProgressEventArgs> ProgressChanged;
            public override void OnProgressChanged(WebView view, int newProgress)
            {
                base.OnProgressChanged(view, newProgress);
                // Raised after the base call; with no subscriber, as after the activity detaches
                // at 100, nothing happens.
                ProgressChanged?.Invoke(this, new ProgressEventArgs(newProgress));
            }

            public class ProgressEventArgs : EventArgs
            {
                public ProgressEventArgs(int progress)
                {
                    Progress = progress;
                }
                public int Progress { get; }
            }
        }
    }
}
