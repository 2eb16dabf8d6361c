/*
 * Runs the sign-in screen: it takes credentials, or restores an existing session or stored token,
 * then fetches the user profile. It may then show a partner banner and an interstitial ad, and
 * finally opens the main screen or hands a result back to an account-authenticator caller.
 * Long-running work lives in a nested retained fragment that owns the ad, login, auto-login and
 * profile tasks with their cancellation sources, so the tasks outlive activity recreation. The
 * fragment reports back through the activity's Starting, Error, Completed and Result callbacks.
 * OnStart awaits the ad list before it picks the logout wait, profile fetch or auto-login path.
 * Dialogs raised after state is saved are parked in the fragment and shown on resume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Android.Accounts;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Browser.CustomTabs;
using AndroidX.Fragment.App;
using Autofac;
using Bumptech.Glide;
using Bumptech.Glide.Load.Engine;
using SolsaVia.Ads;
using SolsaVia.Core;
using SolsaVia.Core.Entities;
using SolsaVia.Environment.Configuration;
using SolsaVia.MobileAnalytics;
using SolsaVia.MyGolf.Mobile.DroidConfiguration;
using SolsaVia.MyGolf.Mobile.UI.GoogleAds;
using SolsaVia.MyGolf.Mobile.Utils;
using SolsaVia.Security;
using SolsaVia.Services;
using Firebase.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Application = Android.App.Application;
using Environment = Android.OS.Environment;
using Task = System.Threading.Tasks.Task;
using URI = System.Uri;

namespace SolsaVia.MyGolf.Mobile.UI.Login
{
    /// <summary>
    /// Orientation is locked to portrait, yet OnCreate still checks for landscape when it sets the
    /// keyboard flags. AdjustPan pans the window so the focused field stays visible instead of
    /// resizing the layout.
    /// </summary>
    [Activity (Theme = "@style/Theme.MyGolf.Login", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustPan)]
    public class LoginActivity : BaseActivity
    {
        /// <summary>
        /// Key under which auto-login failures are reported to the crash tracker, paired with the
        /// exception message.
        /// </summary>
        private const string AutoLoginExceptionTag = "solsavia.AutoLoginException";
        /// <summary>
        /// One tag is shared by every alert, so a newer alert reuses the tag of an older one.
        /// </summary>
        private const string AlertDialogTag = "solsavia.loginAlert";
        private AdmobInterstitial _adUnit;
        private bool _adsLoaded;
        private AccountAuthenticatorResponse _accountAuthenticatorResponse;
        private ImageButton _adButton;
        private bool _isLaunching;
        private bool _isLoggingOut;
        private Button _loginButton;
        private ViewGroup _loginLayout;
        private Button _passwordButton;
        private EditText _passwordField;
        private ProgressBar _progressBar;
        /// <summary>
        /// Stays null unless a login succeeds for an account-authenticator caller; Finish treats
        /// null as a cancellation.
        /// </summary>
        private Bundle _resultBundle;
        private Button _signUpButton;
        private Button _signUpCasualGolfer;
        private Button _signUpFlexiButton;
        private EditText _userNameField;
        private ImageView _appLogo;
        /// <summary>
        /// Set when a session starts from a stored identity, a successful auto-login or a login
        /// tap, and cleared once the ads have been shown, so only the first profile result after
        /// that plays ads.
        /// </summary>
        private bool _shouldShowPartnersBannerAd = false;
        /// <summary>
        /// Delays in milliseconds. MinDelay is used when the matched ad has no positive duration,
        /// and MaxDelay caps any duration and is the default when no ad matches.
        /// </summary>
        private const int MinDelay = 3 * 1000;
        private const int MaxDelay = 5 * 1000;

        /// <summary>
        /// Bundle key used to carry the progress state across recreation, so an in-flight operation
        /// keeps the spinner up after rotation.
        /// </summary>
        private const string ProgressBarVisibilityKey = "solsavia.progressBarVisibility";
        /// <summary>
        /// Tag used to find the retained fragment again after recreation, so a second worker is not
        /// added.
        /// </summary>
        private const string WorkerTag = "WorkerFragment";
        private WorkerFragment _workerFragment;
        private RequestManager _glideRequestManager;

        /// <summary>
        /// When started by an account authenticator, the pending response must be answered exactly
        /// once. A null result bundle is reported as a cancellation and only this activity closes.
        /// A result bundle is delivered and FinishAffinity closes the whole task stack. The
        /// response is nulled in both branches, so a second Finish call falls through to a plain
        /// finish.
        /// </summary>
        public override void Finish()
        {
            if (_accountAuthenticatorResponse == null)
            {
                base.Finish();
            }
            else
            {
                if (_resultBundle == null)
                {
                    _accountAuthenticatorResponse.OnError(ErrorCode.Canceled, "canceled");
                    _accountAuthenticatorResponse = null;
                    base.Finish();
                    return;
                } 
                _accountAuthenticatorResponse.OnResult(_resultBundle);
                _accountAuthenticatorResponse = null;
                FinishAffinity();
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Present only when the account framework launched this screen; every later branch on
            // it separates that caller from a normal app launch.
            _accountAuthenticatorResponse = Intent.GetParcelableExtra("accountAuthenticatorResponse") as AccountAuthenticatorResponse;

            if (_accountAuthenticatorResponse != null)
            {
                // Tells the waiting authenticator that the request is still being handled, which
                // keeps it from timing out while the user types.
                _accountAuthenticatorResponse.OnRequestContinued();

                // If a token already exists, there is nothing to sign in. _resultBundle stays
                // null, so Finish answers the caller with a cancellation.
                if (((SolsaViaIdentity) SecurityManager.User.Identity).AccessToken != null)
                {
                    Toast.MakeText(ApplicationContext, Resource.String.login_message_logged, ToastLength.Short).Show();

                    _resultBundle = null;
                    Finish();
                    return;
                }
            }

            // Defaults to true: without the extra, a successful sign-in starts the main screen,
            // and the password and sign-up buttons are shown. False means the screen was opened on
            // top of the app and should simply close afterwards.
            _isLaunching = Intent.GetBooleanExtra("solsavia.launch", true);
            _isLoggingOut = Intent.GetBooleanExtra("solsavia.logout", false);

            // The fragment is retained, so after rotation the existing instance and its running
            // tasks are reused; a new one is added only on first creation.
            _workerFragment = SupportFragmentManager.FindFragmentByTag(WorkerTag) as WorkerFragment;

            if (_workerFragment == null)
            {
                _workerFragment = new WorkerFragment();
                SupportFragmentManager.BeginTransaction().Add(_workerFragment, WorkerTag).Commit();
            }

            SetContentView(Resource.Layout.activity_login);

            _adUnit = new AdmobInterstitial();
            _loginButton = FindViewById<Button>(Resource.Id.loginButton);
            _loginButton.Click += OnLoginButtonClick;

            _loginLayout = FindViewById<ViewGroup>(Resource.Id.loginLayout);

            _passwordButton = FindViewById<Button>(Resource.Id.passwordButton);
            _passwordButton.Visibility = _isLaunching ? ViewStates.Visible : ViewStates.Gone;
            _passwordButton.Click += OnPasswordButtonClick;

            _passwordField = FindViewById<EditText>(Resource.Id.passwordField);
            _passwordField.EditorAction += OnPasswordFieldEditorAction;

            _progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);

            _signUpButton = FindViewById<Button>(Resource.Id.signUpButton);
            _signUpButton.Visibility = _isLaunching ? ViewStates.Visible : ViewStates.Gone;
            _signUpButton.Click += OnSignUpButtonClick;

            _signUpCasualGolfer = FindViewById<Button>(Resource.Id.signUpCasualGolfer);
            // Shown only at launch when the casual-golfer feature is enabled; OnStart recomputes
            // it from the feature flag and the link.
            _signUpCasualGolfer.Visibility = BaseApp.Features.EnableCasualGolfers && _isLaunching ? ViewStates.Visible : ViewStates.Gone;
            _signUpCasualGolfer.Click += OnSignUpCasualGolferButtonClick;

            _userNameField = FindViewById<EditText>(Resource.Id.userNameField);

            { 
                _appLogo =
                    FindViewById<ImageView>(Resource.Id.iconImageView);
            }

            // Prefills the last known user name, except for authenticator requests, which may be
            // for a different account.
            if (_accountAuthenticatorResponse == null)
                _userNameField.Text = SecurityManager.User.Identity.Name;

            // In landscape the full-screen extract editor is allowed; in portrait NoExtractUi
            // keeps editing inline.
            if (Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape)
            {
                RemoveImeFlags(_userNameField, ImeFlags.NoExtractUi);
                RemoveImeFlags(_passwordField, ImeFlags.NoExtractUi);
            }
            else
            {
                AddImeFlags(_userNameField, ImeFlags.NoExtractUi);
                AddImeFlags(_passwordField, ImeFlags.NoExtractUi);
            }

            // Restores the spinner from the saved visibility; when the key is missing, the current
            // visibility is used, so nothing changes.
            if (savedInstanceState != null)
            {
                var visibility = (ViewStates)savedInstanceState.GetInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
                SetProgressBarVisibilityInternal(visibility == ViewStates.Visible);
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            var mobileAnalytics = ((App) Application).ComponentContext.Resolve<IMobileAnalytics>();

            mobileAnalytics.LogScreenView("login", "LoginActivity");

            // Shows a dialog that ShowDialog parked while state was saved, now that fragment
            // transactions are allowed again.
            _workerFragment.ShowPendingDialogIfAny();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            outState.PutInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
        }

        /// <summary>
        /// The session logic runs only on a first run and not for authenticator callers. Ads are
        /// awaited first so that the ad list is filled before any profile result looks up the
        /// partner ad.
        /// </summary>
        protected override async void OnStart()
        {
            base.OnStart();

            // The click handler is attached on every start and detached in OnPause, which keeps
            // exactly one subscription while the screen is visible.
            if ((_workerFragment.DroidUIConfigurator.Profile.Features as MyGolfAppFeatures).EnableFlexiClubSignUpLink)
            {
                if (_signUpFlexiButton == null)
                { 
                    _signUpFlexiButton = FindViewById<Button>(Resource.Id.signUpFlexiButton);
                }
                _signUpFlexiButton.Visibility = _isLaunching ? ViewStates.Visible : ViewStates.Gone;
                _signUpFlexiButton.Click += OnSignUpFlexiButtonClick;
            }

            // Hidden whenever the feature is off or the link is null or empty, otherwise visible;
            // _isLaunching is not considered here.
            _signUpCasualGolfer.Visibility = (!BaseApp.Features.EnableCasualGolfers ||
                                              string.IsNullOrEmpty(BaseApp.Profile.SignupCasualGolferLink))
               ? ViewStates.Gone
               : ViewStates.Visible;

           
            await _workerFragment.GetAdsAsync();
            if (!IsFirstRun || _accountAuthenticatorResponse != null)
                return;

            // On logout the screen waits behind the spinner until the security manager raises
            // Unauthenticated, whose handler hides the spinner and unsubscribes.
            if (_isLoggingOut)
            {
                SecurityManager.Unauthenticated += OnSecurityManagerUnauthenticated;
                SetProgressBarVisibilityInternal(true);
            }
            else
            {
                var identity = (SolsaViaIdentity) SecurityManager.User.Identity;

                // A live session skips the form: the security manager is started and the profile
                // is fetched. A stored token without a live session triggers auto-login instead.
                // With neither, the form stays up.
                if (identity.IsAuthenticated)
                {
                    _shouldShowPartnersBannerAd = true;
                    SecurityManager.Start();
                    await _workerFragment.GetUserProfileAsync();
                }
                else if (identity.AccessToken != null)
                {
                    await _workerFragment.AutoLoginAsync();
                }
            }
        }

        protected override void OnPause()
        {
            base.OnPause();

            if ((_workerFragment.DroidUIConfigurator.Profile.Features as MyGolfAppFeatures).EnableFlexiClubSignUpLink && _signUpFlexiButton != null)
                _signUpFlexiButton.Click -= OnSignUpFlexiButtonClick;
        }
            

        #region Methods
        #region Private

        /// <summary>
        /// ImeOptions carries both the action and the flag bits, so flags are OR-ed in through int
        /// casts.
        /// </summary>
        private static void AddImeFlags(EditText editText, ImeFlags flags)
        {
            editText.ImeOptions = (ImeAction)((int)editText.ImeOptions | (int)flags);
        }

        /// <summary>
        /// Any logout failure is swallowed, so the callers that follow it can still hide the
        /// spinner.
        /// </summary>
        private async Task LogoutAsync()
        {
            try
            {
                await SecurityManager.LogoutAsync();
            }
            catch (Exception) { }
        }

        private void OnAdButtonClick(object sender, EventArgs e)
        {
            AdHelper.Open(this, GetString(Resource.String.login_ad_click_url), () =>
            {
                var mobileAnalytics = ((App) Application).ComponentContext.Resolve<IMobileAnalytics>();

                mobileAnalytics.LogAdView("login", "bottom_ad");
            });
        }

        /// <summary>
        /// The keyboard is hidden before validation. Empty fields make the method return without
        /// any message. _isLaunching is forced to true, so a successful login later opens the main
        /// screen through StartUp.
        /// </summary>
        private async void OnLoginButtonClick(object sender, EventArgs e)
        {
            using (var manager = InputMethodManager.FromContext(this))
            {
                manager.HideSoftInputFromWindow(_passwordField.WindowToken, HideSoftInputFlags.NotAlways);
            }

            if (string.IsNullOrEmpty(_userNameField.Text) || string.IsNullOrEmpty(_passwordField.Text))
                return; 

            _shouldShowPartnersBannerAd = true;
            _isLaunching = true;
            await _workerFragment.LoginAsync(_userNameField.Text, _passwordField.Text);
        }

        private void OnPasswordButtonClick(object sender, EventArgs e)
        {
            OpenUrl(_workerFragment.DroidUIConfigurator.Profile.ForgotPasswordLink);
        }

        private void OnPasswordFieldEditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            // Pressing Done on the password keyboard behaves like tapping the login button.
            if (e.ActionId == ImeAction.Done)
            {
                OnLoginButtonClick(_loginButton, EventArgs.Empty);
            }
        }

        private void OnSecurityManagerUnauthenticated(object sender, EventArgs e)
        {
            // A one-shot handler: it unsubscribes first so later Unauthenticated events do not
            // reset the form.
            SecurityManager.Unauthenticated -= OnSecurityManagerUnauthenticated;

            SetProgressBarVisibilityInternal(false);

            _userNameField.Text = null;
            _isLoggingOut = false;
        }

        private void OnSignUpButtonClick(object sender, EventArgs e)
        {
            OpenUrl(_workerFragment.DroidUIConfigurator.Profile.SignupLink);
        }

        private void OnSignUpCasualGolferButtonClick(object sender, EventArgs e)
        {
            OpenUrl(_workerFragment.DroidUIConfigurator.Profile.SignupCasualGolferLink);
        }

        private void OnSignUpFlexiButtonClick(object sender, EventArgs e)
        {
            OpenUrl(_workerFragment.DroidUIConfigurator.Profile.SignupFlexiLink);
        }

        /// <summary>
        /// Opens the link in a Custom Tab. Wrapping this activity in the base theme lets
        /// colorPrimary resolve from that theme, and the result colors the tab's toolbar.
        /// </summary>
        private void OpenUrl(string url)
        {
            var style = Resource.Style.Base_Theme_MyGolf;
            var context = new ContextThemeWrapper(this, style);
            var builder = new CustomTabsIntent.Builder();

            builder.SetShowTitle(true);
            builder.SetToolbarColor(StyleUtil.GetStyleAttributeColor(context, Resource.Attribute.colorPrimary));

            var intent = builder.Build();

            intent.LaunchUrl(this, Android.Net.Uri.Parse(url));
        }

        private static void RemoveImeFlags(EditText editText, ImeFlags flags)
        {
            // Clears the given bits by AND-ing with their complement and leaves the action bits
            // intact. For example, options 0x10000006 with flag 0x10000000 gives 0x00000006.
            editText.ImeOptions = editText.ImeOptions & (ImeAction)~(int)flags;
        }

        /// <summary>
        /// true hides the form and shows the spinner; false does the reverse. The form uses
        /// Invisible rather than Gone, so the layout keeps its size while the spinner shows.
        /// </summary>
        private void SetProgressBarVisibilityInternal(bool visible)
        {
            _loginLayout.Visibility =
            _loginButton.Visibility = visible ? ViewStates.Invisible : ViewStates.Visible;

            // Buttons already set to Gone stay Gone, so a button that the launch mode or a feature
            // flag hid is never revealed by this toggle.
            if (_passwordButton.Visibility != ViewStates.Gone)
                _passwordButton.Visibility = _loginButton.Visibility;
            if (_signUpButton.Visibility != ViewStates.Gone)
                _signUpButton.Visibility = _loginButton.Visibility;
            if ( _signUpFlexiButton != null && _signUpFlexiButton?.Visibility != ViewStates.Gone)
                _signUpFlexiButton.Visibility = _loginButton.Visibility;

            // With the casual-golfer feature off, that button is forced to Gone regardless of its
            // current state.
            if (BaseApp.Features.EnableCasualGolfers)
            {
                if (_signUpCasualGolfer != null && _signUpCasualGolfer?.Visibility != ViewStates.Gone)
                    _signUpCasualGolfer.Visibility = _loginButton.Visibility;
            }
            else
                _signUpCasualGolfer.Visibility = ViewStates.Gone;

            _progressBar.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            // The logo and the spinner are shown alternately, never together.
            _appLogo.Visibility = _progressBar.Visibility == ViewStates.Visible ? ViewStates.Gone : ViewStates.Visible;

            var droidConfigurator = BaseApp.GetInstance() as IDroidConfigurator;
            var splashDrawable = droidConfigurator.Drawables.SplashBackground;
            // Without a splash drawable the window background is left as it is; otherwise it shows
            // the splash while busy and the launcher background when idle.
            if (splashDrawable == ResourceDrawables.DRAWABLE_UNDEFINED)
                return;

            var drawableResId = _progressBar.Visibility == ViewStates.Visible ? splashDrawable : droidConfigurator.Drawables.LauncherBackground;
            Window.SetBackgroundDrawable(GetDrawable(drawableResId));
        }

        /// <summary>
        /// Once the activity has saved its state, showing a dialog fragment would fail, so the
        /// dialog is handed to the worker, which shows it in OnResume.
        /// </summary>
        private void ShowDialog(BaseDialogFragment dialog, string tag)
        {
            if (HasSavedInstanceState)
                _workerFragment.SetPendingDialog(dialog, tag);
            else
                dialog.Show(SupportFragmentManager, tag);
        }

        private void StartUp()
        {
            if (_isLaunching)
            {
                // NewTask with ClearTask drops the login screen and everything under it, so Back
                // from the main screen does not return here.
                var intent = new Intent(this, typeof(MainActivity))
                    .SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);

                StartActivity(intent);

            }
            else
            {
                Finish();
            }
        }

        private void OnAdsTaskResult()
        {

        }

        /// <summary>
        /// Runs in the fragment's finally block before the result callback. It hides the spinner
        /// only if not signed in, so a successful auto-login keeps it up for the profile fetch that
        /// follows.
        /// </summary>
        private void OnAutoLoginTaskCompleted()
        {
            if (!SecurityManager.User.Identity.IsAuthenticated)
                SetProgressBarVisibilityInternal(false);
        }

        /// <summary>
        /// Only an unreachable service gets a dialog: its message says timeout when a connection
        /// exists and offline when not. Retry runs auto-login again; Cancel logs out and restores
        /// the form. Every error, with or without a dialog, is sent to the crash tracker with the
        /// member number, the typed user name and app details.
        /// </summary>
        private void OnAutoLoginTaskError(Exception ex)
        {
            var dialog = new AlertDialogFragment().SetTitle(Resource.String.shared_text_error);

            if (ex is ServiceUnreachableException)
            {
                dialog
                    .SetMessage(IsConnected ? Resource.String.login_message_timeout : Resource.String.login_message_offline)
                    .SetNegativeButton(Android.Resource.String.Cancel)
                    .SetPositiveButton(Resource.String.shared_text_retry)
                    .SetHandler(async (sender, e) =>
                    {
                        if (e.Which == (int) DialogButtonType.Positive)
                        {
                            await _workerFragment.AutoLoginAsync();
                        }
                        else
                        {
                            await LogoutAsync();
                            SetProgressBarVisibilityInternal(false);
                        }
                    });

                ShowDialog(dialog, AlertDialogTag);
            }

            var ctx = _workerFragment.AppContext;
            Crashes.TrackError(ex, new Dictionary<string, string>
            {
                { "solsavia:membernumber", SecurityManager?.User?.UserName },
                { "UserNameTextField", _userNameField?.Text },
                { "UserAgent" , $"{ctx?.Name} {ctx?.Version} {ctx?.UniqueId} {ctx?.Version}" }
            });
        }

        /// <summary>
        /// On failure, the user name stays and only the password is cleared, ready for a manual
        /// attempt.
        /// </summary>
        private async void OnAutoLoginTaskResult()
        {
            if (SecurityManager.User.Identity.IsAuthenticated)
            {
                _shouldShowPartnersBannerAd = true; 
                await _workerFragment.GetUserProfileAsync();
            }
            else
            {
                _passwordField.Text = null;
            }
        }

        private void OnAutoLoginTaskStarting()
        {
            SetProgressBarVisibilityInternal(true);
        }

        private void OnLoginTaskCompleted()
        {
            SetProgressBarVisibilityInternal(false);
        }

        /// <summary>
        /// Only an unreachable service produces a dialog. If that exception is also an
        /// ApiServiceException, its own message replaces the timeout or offline text. All errors
        /// are reported to the crash tracker.
        /// </summary>
        private void OnLoginTaskError(Exception ex)
        {
            if (ex is ServiceUnreachableException)
            {
                var messageResId = IsConnected ? Resource.String.login_message_timeout : Resource.String.login_message_offline;
                var dialog = new AlertDialogFragment()
                    .SetTitle(Resource.String.shared_text_error)
                    .SetMessage(messageResId)
                    .SetPositiveButton(Android.Resource.String.Ok);
                if (ex is ApiServiceException)
                {
                    dialog.SetMessage(ex.Message);
                }
                else
                {
                    dialog.SetMessage(messageResId);
                }
                ShowDialog(dialog, AlertDialogTag);
            }
            

            var ctx = _workerFragment.AppContext;
            Crashes.TrackError(ex, new Dictionary<string, string>
            {
                { "solsavia:membernumber", SecurityManager?.User?.UserName },
                { "UserNameTextField", _userNameField?.Text },
                { "UserAgent" , $"{ctx?.Name} {ctx?.Version} {ctx?.UniqueId} {ctx?.Version}" }
            });
        }

        /// <summary>
        /// On success, a normal launch goes on to the profile fetch, while an authenticator caller
        /// gets an empty result bundle. Finish then answers with that bundle and closes the task.
        /// On failure, invalid credentials and forbidden get their own dialogs, any other value,
        /// null included, shows nothing, and the password is cleared in every failure case.
        /// </summary>
        private async void OnLoginTaskResult(LoginResult? result)
        {
            if (result == LoginResult.Success)
            {
                if (_accountAuthenticatorResponse == null)
                {
                    await _workerFragment.GetUserProfileAsync();
                }
                else
                {
                    _resultBundle = new Bundle();
                    Finish();
                }
            }
            else
            {
                var dialog = new AlertDialogFragment().SetPositiveButton(Android.Resource.String.Ok);

                if (result == LoginResult.InvalidCredentials)
                {
                    dialog.SetTitle(Resource.String.login_dialog_invalid_credentials);
                    ShowDialog(dialog, AlertDialogTag);
                }
                else if (result == LoginResult.Forbidden)
                {
                    dialog
                        .SetTitle(Resource.String.login_dialog_forbidden_title)
                        .SetMessage(Resource.String.login_dialog_forbidden_message);

                    ShowDialog(dialog, AlertDialogTag);
                }

                _passwordField.Text = null;
            }
        }

        private void OnLoginTaskStarting()
        {
            SetProgressBarVisibilityInternal(true);
        }

        private void OnUserProfileTaskCompleted()
        {
        }

        /// <summary>
        /// An unreachable service offers Retry, which fetches the profile again, or Cancel, which
        /// logs out. Those errors are not reported. Any other error logs out at once, restores the
        /// form and is reported to the crash tracker.
        /// </summary>
        private async void OnUserProfileTaskError(Exception ex)
        {
            var dialog = new AlertDialogFragment().SetTitle(Resource.String.shared_text_error);

            if (ex is ServiceUnreachableException)
            {
                dialog
                    .SetMessage(IsConnected ? Resource.String.login_message_timeout : Resource.String.login_message_offline)
                    .SetNegativeButton(Android.Resource.String.Cancel)
                    .SetPositiveButton(Resource.String.shared_text_retry)
                    .SetHandler(async (sender, e) =>
                    {
                        if (e.Which == (int) DialogButtonType.Positive)
                        {
                            await _workerFragment.GetUserProfileAsync();
                        }
                        else
                        {
                            await LogoutAsync();
                            SetProgressBarVisibilityInternal(false);
                        }
                    }); 
                ShowDialog(dialog, AlertDialogTag);
            }
            else
            {
                await LogoutAsync();
                SetProgressBarVisibilityInternal(false);

                var ctx = _workerFragment.AppContext;
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    { "solsavia:membernumber", SecurityManager?.User?.UserName },
                    { "UserNameTextField", _userNameField?.Text },
                    { "UserAgent" , $"{ctx?.Name} {ctx?.Version} {ctx?.UniqueId} {ctx?.Version}" }
                });
            }
        }

        /// <summary>
        /// Stores the profile on the user and persists it as JSON in private shared preferences. It
        /// prepares the interstitial and the banner unit, optionally plays the partner ads, tags
        /// analytics with the user id and finally calls StartUp. Any await here delays navigation.
        /// </summary>
        private async void OnUserProfileTaskResult(UserProfile profile)
        {
            SecurityManager.User.Profile = profile;

            var sharedPreferencesName = GetString(Resource.String.preferences_group_identity);

            using (var sharedPreferences = GetSharedPreferences(sharedPreferencesName, FileCreationMode.Private))
            using (var editor = sharedPreferences.Edit())
            {
                var serializedProfileKey = GetString(Resource.String.preferences_key_serialized_profile);

                // Apply writes the change asynchronously, so the UI thread is not blocked.
                editor.PutString(serializedProfileKey, JsonConvert.SerializeObject(profile)).Apply();
            }

            // The theme name is lowercased and appended to the fixed prefix. A null profile or
            // theme leaves the suffix empty, which then matches an ad only if one has exactly the
            // bare prefix as its id.
            var appUITheme = profile?.AppUITheme?.ToString().ToLower();

            var adIdPrefix = $"mygolf-login-interstitial-phone-{appUITheme}"; 

            // Ids are compared exactly, so only an ad whose id equals the built string is chosen;
            // a null ad list yields no ad.
            var ad = _workerFragment.Ads?.Where(info => info.Id == adIdPrefix).FirstOrDefault();
            
            if (profile != null)
            {
                _adUnit.CreateInterstitialAd(profile.AdvertisingUnitId);

                Preferences.Set("BannerAdvertisingUnitId", profile.BannerAdvertisingUnitId);
            }
            if (_shouldShowPartnersBannerAd && profile != null)
            {
                var delayMs = MaxDelay;
                if (ad != null)
                {
                    // Worked values: a duration of 4 gives 4000 ms; 8 gives 8000, capped to 5000;
                    // 0 or null gives MinDelay, 3000.
                    var number = (ad?.Duration ?? 0) <= 0 ? MinDelay : ad.Duration.Value * 1000;
                    delayMs = number > MaxDelay ? MaxDelay : number;


                    // Glide reports through a callback target, so a TaskCompletionSource turns
                    // that callback into an awaitable bitmap. The disk cache is bypassed, so each
                    // load fetches the banner again.
                    var tcimage = new TaskCompletionSource<Bitmap>();

                    Glide.With(ApplicationContext)
                        .AsBitmap()
                        .SetDiskCacheStrategy(DiskCacheStrategy.None)
                        .Load(ad.BannerUrl)
                        .Into(new BannerAdTarget(b => { tcimage.SetResult(b); }));
                    // The partner banner becomes the window background and stays there for 2.5
                    // seconds before the interstitial step.
                    Window.SetBackgroundDrawable(new BitmapDrawable(Resources, await tcimage.Task));

                    await Task.Delay(2500);
                }


                // Polls readiness up to four times: count is checked at 1, 2, 3 and 4, and each
                // check below 5 waits one second. The loop gives up after about four seconds, and
                // does not wait at all if the ad is already ready.
                var count = 1;
                while (!_adUnit.CanPresentAd && count++ < 5)
                {
                    await Task.Delay(1000);
                }

                if (_adUnit.CanPresentAd)
                {
                    _adUnit.ShowInterstitial(this);
                    _adsLoaded = true;
                    // Waits the derived delay after showing the interstitial before moving on to
                    // StartUp.
                    await Task.Delay(delayMs);
                }

                _shouldShowPartnersBannerAd = false;
            }

            var firebaseAnalytics = FirebaseAnalytics.GetInstance(this);

            firebaseAnalytics.SetUserProperty("UserId", $"UserId_{SecurityManager.User.Identity.Name}");

            StartUp();
        }

        private void OnUserProfileTaskStarting()
        {
            SetProgressBarVisibilityInternal(true);
        }

        #endregion
        #endregion

        #region Nested Types

        /// <summary>
        /// Retained across configuration changes, so the tasks and cancellation sources stored here
        /// survive rotation. Activity resolves to whichever activity currently hosts it, and the
        /// null-conditional calls drop callbacks while it is detached. Login, auto-login and
        /// profile run in this order: Starting, then Error from the catch block, then Completed
        /// from finally, then Result after finally. A cancellation fires only Completed.
        /// </summary>
        private class WorkerFragment : BaseFragment
        {
            private CancellationTokenSource _adTaskCancellation;
            private Task<bool> _autoLoginTask;
            private CancellationTokenSource _autoLoginTaskCancellation;
            private Task<LoginResult> _loginTask;
            private CancellationTokenSource _loginTaskCancellation;
            private Task<UserProfile> _userProfileTask;
            private CancellationTokenSource _userProfileTaskCancellation;

            private LoginActivity Activity => base.Activity as LoginActivity;

            public long LoadTimestamp { get; private set; }

            public IList<AdInfo> Ads { get; private set; }

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);

                // Keeps this instance alive when the activity is recreated, which is what lets a
                // running task finish into the new activity.
                RetainInstance = true;

                LoadTimestamp = DateTime.UtcNow.Ticks;
            }

            /// <summary>
            /// With the instance retained, this runs only when the host is destroyed for good, so
            /// cancelling here stops the pending login, auto-login and profile work rather than
            /// work that a rotation should keep.
            /// </summary>
            public override void OnDestroy()
            {
                base.OnDestroy();

                _autoLoginTaskCancellation?.Cancel();
                _loginTaskCancellation?.Cancel();
                _userProfileTaskCancellation?.Cancel();
            }

            /// <summary>
            /// A call made while the previous auto-login is still running is ignored and raises no
            /// callbacks.
            /// </summary>
            public async Task AutoLoginAsync()
            {
                if (_autoLoginTask != null && !_autoLoginTask.IsCompleted)
                    return;

                _autoLoginTaskCancellation = new CancellationTokenSource();
                // The source is captured locally: if a later call replaces the field, finally
                // clears the field only when it still holds this call's source, but always
                // disposes this source.
                var cts = _autoLoginTaskCancellation;

                Activity?.OnAutoLoginTaskStarting();

                try
                {
                    _autoLoginTask = SecurityManager.AutoLoginAsync(cts.Token);

                    await _autoLoginTask;
                }
                catch (OperationCanceledException oce)
                {
                    // Cancellation is reported too, then the method returns without an error
                    // callback; finally still runs, so OnAutoLoginTaskCompleted fires.
                    Crashes.TrackError((Exception)oce,new Dictionary<string, string>
                    {
                        { LoginActivity.AutoLoginExceptionTag, oce.Message },
                        { "passportId", SecurityManager?.User?.UserId },
                        { "solsavia:membernumber", SecurityManager?.User?.UserName },

                        { "UserAgent" , $"{AppContext?.Name} {AppContext?.Version} {AppContext?.UniqueId} {AppContext?.Version}" }
                    });
                    return;
                }
                catch (Exception ae)
                {
                    Crashes.TrackError(ae, new Dictionary<string, string>
                    {
                        { LoginActivity.AutoLoginExceptionTag, ae.Message },
                        { "passportId", SecurityManager?.User?.UserId },
                        { "solsavia:membernumber", SecurityManager?.User?.UserName },

                        { "UserAgent" , $"{AppContext?.Name} {AppContext?.Version} {AppContext?.UniqueId} {AppContext?.Version}" }
                    });

                    Activity?.OnAutoLoginTaskError(ae);
                    return;
                }
                finally
                {
                    if (cts == _autoLoginTaskCancellation)
                        _autoLoginTaskCancellation = null;

                    cts.Dispose();

                    Activity?.OnAutoLoginTaskCompleted();
                }

                Activity?.OnAutoLoginTaskResult();
            }
            
            /// <summary>
            /// Unlike the other operations, this one has no guard against overlapping calls. Every
            /// failure is swallowed and leaves Ads at its previous value, null on the first run, so
            /// the profile step then finds no partner ad.
            /// </summary>
            public async Task GetAdsAsync()
            {
                var cts = _adTaskCancellation = new CancellationTokenSource();
                
                try
                {
                    // Task.Run moves the repository call off the UI thread; no ad filter is
                    // passed.
                    Ads = await Task.Run(() => AdRepository.GetAdsAsync(null, cts.Token));
                }
                catch (OperationCanceledException)
                {
                    // the task was cancelled
                    return;
                }
                catch (Services.UnauthorizedAccessException)
                {
                    // we aren't authorized to retrieve a user profile to determine the necessary ad properties
                    return;
                }
                catch (Exception)
                {
                    // error, but ignore it for now
                    return;
                }
                finally
                {
                    if (cts == _adTaskCancellation)
                        _adTaskCancellation = null;

                    cts.Dispose();
                }

                // The result callback is moved onto the UI thread, because the awaited work ran on
                // a background thread.
                Activity?.RunOnUiThread(() =>
                {
                    Activity?.OnAdsTaskResult();
                });

            }
            /// <summary>
            /// Same pattern as auto-login: overlapping calls are ignored, a cancellation ends
            /// without an error or result callback, and the source field is cleared only when it
            /// still belongs to this call.
            /// </summary>
            public async Task LoginAsync(string userName, string password)
            {
                if (_loginTask != null && !_loginTask.IsCompleted)
                    return;

                _loginTaskCancellation = new CancellationTokenSource();
                var cts = _loginTaskCancellation;

                Activity?.OnLoginTaskStarting();

                LoginResult? result;

                try
                {
                    _loginTask = SecurityManager.LoginAsync(userName, password, cts.Token);

                    result = await _loginTask;
                }
                catch (OperationCanceledException)
                {
                    // This happens naturally when the user presses the back button.
                    return;
                }
                catch (Exception e)
                {
                    Activity?.OnLoginTaskError(e);
                    return;
                }
                finally
                {
                    if (cts == _loginTaskCancellation)
                        _loginTaskCancellation = null;

                    cts.Dispose();

                    Activity?.OnLoginTaskCompleted();
                }

                Activity?.OnLoginTaskResult(result);
            }

            /// <summary>
            /// Sends the raw access token of the current identity, or null if there is none, to the
            /// user service on a background thread. A call made while a fetch is still running is
            /// ignored.
            /// </summary>
            public async Task GetUserProfileAsync()
            {
                if (_userProfileTask != null && !_userProfileTask.IsCompleted)
                    return;

                _userProfileTaskCancellation = new CancellationTokenSource();

                var cts = _userProfileTaskCancellation;

                Activity?.OnUserProfileTaskStarting();

                var identity = SecurityManager.User.Identity as SolsaViaIdentity;

                UserProfile profile;

                try
                {
                    _userProfileTask = Task.Run(() => UsrService.GetUserProfileAsync(identity?.AccessToken?.RawData, cts.Token));

                    profile = await _userProfileTask;
                }
                catch (OperationCanceledException)
                {
                    // This happens naturally when the user presses the back button.
                    return;
                }
                catch (Exception e)
                {
                    Activity?.OnUserProfileTaskError(e);
                    return;
                }
                finally
                {

                    if (cts == _userProfileTaskCancellation)
                        _userProfileTaskCancellation = null;

                    cts.Dispose();

                    Activity?.OnUserProfileTaskCompleted();
                }

                Activity?.OnUserProfileTaskResult(profile);
            }
            /// <summary>
            /// These dependencies have public setters and are only read, never assigned, in this
            /// class; each operation needs them set before it runs.
            /// </summary>
            public IAdRepository AdRepository { get; set; }

            public IUserService UsrService { get; set; }

            public IDroidConfigurator DroidUIConfigurator { get; set; }

            public IAppContext AppContext { get; set; }
        }

        #endregion
    }
}
