/*
 * Runs the card-payment step for a booking, green fee, event registration or account top-up,
 * chosen by an int intent extra. A retained headless WorkerFragment deserialises the matching
 * state from the intent, calls a service to get a payment gateway URI and signature, and calls
 * back into this activity, which loads that URI in a WebView. PaymentWebViewClient watches
 * navigations. When one targets localhost or the API host, it raises PaymentCompleted, and the
 * activity returns the signature and that URL with Result.Ok and finishes. The fragment must be
 * added in OnCreate before OnStart starts work. The progress bar and WebView are always toggled
 * together.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Res;
using AndroidX.Fragment.App;
using SolsaVia.Core;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Competitions;
using SolsaVia.Core.Entities.MemberAccounts;
using SolsaVia.Services;
using Google.Android.Material.Snackbar;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaVia.MyGolf.Mobile.UI.Bookings
{
    /// <summary>
    /// Callers put the fee type and the matching JSON state into the intent extras. They get the
    /// signature and the intercepted URL back through the activity result.
    /// </summary>
    [Activity(Theme = "@style/Theme.MyGolf")]
    public class NewPaymentMethodActivity : SecondaryActivity
    {
        /// <summary>
        /// Bundle key for the progress bar's visibility, so a recreated activity shows either the
        /// spinner or the WebView, as before.
        /// </summary>
        private const string ProgressBarVisibilityKey = "solsavia.progressBarVisibility";
        /// <summary>
        /// Tag used to find the retained WorkerFragment after recreation. OnCreate adds a new
        /// fragment only when this lookup returns null.
        /// </summary>
        private const string WorkerTag = "WorkerFragment";

        private Snackbar _errorSnackbar;
        private ViewGroup _mainLayout;
        private ProgressBar _progressBar;
        private WebView _webView;
        private PaymentWebViewClient _webViewClient;
        /// <summary>
        /// Survives activity recreation because the fragment sets RetainInstance. It holds the
        /// state objects and any running save task.
        /// </summary>
        private WorkerFragment _workerFragment;
        /// <summary>
        /// Decides which state object, service call and result branch are used throughout the
        /// activity.
        /// </summary>
        private FeePaymentType _feePaymentType;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // A missing extra falls back to Booking. WorkerFragment.OnCreate reads the same extra
            // on its own.
            _feePaymentType = (FeePaymentType)Intent.GetIntExtra("solsavia.feePaymentType", (int)FeePaymentType.Booking);

            // Find the retained worker fragment.
            _workerFragment = SupportFragmentManager.FindFragmentByTag(WorkerTag) as WorkerFragment;
            // After a configuration change the lookup returns the retained instance. A save it is
            // running keeps going, and its state is not read from the intent again.
            if (_workerFragment == null)
            {
                _workerFragment = new WorkerFragment();
                // Added with a tag and no container, so the fragment holds only state and tasks,
                // never a view.
                SupportFragmentManager
                    .BeginTransaction()
                    .Add(_workerFragment, WorkerTag)
                    .Commit();
            }

            SetTitle(Resource.String.booking_title_new_card);
            SetContentView(Resource.Layout.activity_new_payment_method);

            InitializeToolbar();

            _mainLayout = FindViewById<ViewGroup>(Resource.Id.main_layout);
            _progressBar = FindViewById<ProgressBar>(Resource.Id.progress_bar);

            // PageFinished fires for every page that finishes loading. PaymentCompleted fires only
            // for navigations to a response host.
            _webViewClient = new PaymentWebViewClient();
            _webViewClient.PageFinished += OnWebViewClientPageFinished;
            _webViewClient.PaymentCompleted += OnWebViewClientPaymentCompleted;

            _webView = FindViewById<WebView>(Resource.Id.web_view);
            _webView.Settings.JavaScriptEnabled = true;
            _webView.SetWebViewClient(_webViewClient);

            // Only on recreation: restores the spinner state and the WebView's saved state. The
            // GetInt default is the current visibility, so a missing key leaves the views as the
            // layout set them.
            if (savedInstanceState != null)
            {
                var visibility = (ViewStates)savedInstanceState.GetInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
                // Restoring the bar also sets the WebView to the opposite visibility.
                SetProgressBarVisibilityInternal(visibility == ViewStates.Visible);
                _webView.RestoreState(savedInstanceState);
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Stored as the enum's int value; OnCreate casts it back to ViewStates.
            outState.PutInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
            _webView.SaveState(outState);
        }

        /// <summary>
        /// Work here happens only when IsFirstRun is true. Each fee type either starts its save on
        /// the worker or, if its state already has a gateway URI, loads that URI straight away.
        /// </summary>
        protected override async void OnStart()
        {
            base.OnStart();

            if (IsFirstRun)
            {
                // A Booking whose state already has a URI matches none of the branches below and
                // reaches the final else. That else loads BookingState's URI itself.
                if (string.IsNullOrEmpty(_workerFragment.BookingState?.PaymentGatewayUri) && _feePaymentType == FeePaymentType.Booking)
                {
                    await _workerFragment.SaveBookingAsync();
                }
                else if (_feePaymentType == FeePaymentType.GreenFee)
                {
                    if (string.IsNullOrEmpty(_workerFragment.GreenFeePaymentState?.PaymentGatewayUri))
                    {
                        await _workerFragment.SaveGreenFeePaymentAsync();
                    }
                    else
                    {
                        OnSaveBookingTaskResult();
                    }
                }
                else if (_feePaymentType == FeePaymentType.EventRegistration)
                {
                    if (string.IsNullOrEmpty(_workerFragment.EventRegistrationBookingState?.PaymentGatewayUri))
                    {
                        await _workerFragment.SaveEventRegistrationPaymentAsync();
                    }
                    else
                    {
                        OnSaveBookingTaskResult();
                    }
                }
                else if (_feePaymentType == FeePaymentType.ApplyAccountTopup)
                {
                    if (string.IsNullOrEmpty(_workerFragment.ApplyAccountTopupState?.PaymentGatewayUri))
                    {
                        await _workerFragment.ApplyAccountTopupAsync();
                    }
                    else
                    {
                        OnSaveBookingTaskResult();
                    }
                }
                else
                {
                    // Resume payment process.
                    SetProgressBarVisibilityInternal(true);
                    // Reached for Booking with a URI already set, or for any other fee type value.
                    // The spinner stays up until PageFinished hides it.
                    _webView.LoadUrl(_workerFragment.BookingState.PaymentGatewayUri);
                }
            }
        }

        /// <summary>
        /// Fires for every finished page, including each redirect inside the gateway. The spinner
        /// is hidden after the first one.
        /// </summary>
        private void OnWebViewClientPageFinished(object sender, NavigationEventArgs e)
        {
            SetProgressBarVisibilityInternal(false);
        }

        /// <summary>
        /// Raised when a navigation targets localhost or the API host. The signature comes from the
        /// state matching the fee type. ApplyAccountTopup and any other value take the default, so
        /// the result carries a null signature.
        /// </summary>
        private void OnWebViewClientPaymentCompleted(object sender, NavigationEventArgs e)
        {
            string signature;

            switch (_feePaymentType)
            {
                case FeePaymentType.Booking:
                    signature = _workerFragment.BookingState.Signature;
                    break;
                case FeePaymentType.GreenFee:
                    signature = _workerFragment.GreenFeePaymentState.Signature;
                    break;
                case FeePaymentType.EventRegistration:
                    signature = _workerFragment.EventRegistrationBookingState.Signature;
                    break;
                default:
                    signature = null;
                    break;
            }

            // The caller gets the full URL of the intercepted navigation. That URL is not loaded,
            // because ShouldOverrideUrlLoading returned true for it.
            var result = new Intent().PutExtra("solsavia.signature", signature)
                                     .PutExtra("solsavia.url", e.Url);

            SetResult(Result.Ok, result);

            Finish();
        }

        /// <summary>
        /// "visible" refers to the progress bar, and the WebView always gets the opposite state.
        /// For example, true makes the WebView Gone and the bar Visible, so exactly one of the two
        /// shows.
        /// </summary>
        private void SetProgressBarVisibilityInternal(bool visible)
        {
            _webView.Visibility = visible ? ViewStates.Gone : ViewStates.Visible;
            _progressBar.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Every save method calls this from its finally block, whether the run succeeded, failed,
        /// was cancelled or went to login. It does nothing.
        /// </summary>
        private void OnSaveBookingTaskCompleted()
        {
        }

        /// <summary>
        /// Handles any exception other than cancellation, unauthorised access or an unreachable
        /// service. It shows a long snackbar with no retry action.
        /// </summary>
        private void OnSaveBookingTaskError()
        {
            SetProgressBarVisibilityInternal(false);

            // Show a SnackBar to allow the user to re-submit the booking.
            _errorSnackbar = Snackbar.Make(_mainLayout, Resource.String.snackbar_booking_complete_error_unknown, Snackbar.LengthLong);
            _errorSnackbar.Show();
        }

        /// <summary>
        /// Handles ServiceUnreachableException, with a callback that reruns the same save method.
        /// IsConnected picks the message: "service unreachable" when connected, "not connected"
        /// otherwise.
        /// </summary>
        private void OnSaveBookingTaskError(Action callback)
        {
            SetProgressBarVisibilityInternal(false);

            // Both messages are resource ids, and Snackbar.Make takes the id directly.
            var message = IsConnected ? Resource.String.snackbar_booking_complete_error_service_unreachable : Resource.String.snackbar_booking_complete_error_not_connected;

            // Show snackbar to allow user to try again.
            _errorSnackbar = Snackbar.Make(_mainLayout, message, Snackbar.LengthLong).SetAction(Resource.String.snackbar_action_retry, view => callback()).SetActionTextColor(ContextCompat.GetColor(this, Resource.Color.accentColor));
            _errorSnackbar.Show();
        }

        /// <summary>
        /// Loads the gateway URI from the state matching the fee type, with Booking and any other
        /// value using BookingState. It is called after a save finishes, or straight from OnStart
        /// when a URI is already present.
        /// </summary>
        private void OnSaveBookingTaskResult()
        {
            if (_feePaymentType == FeePaymentType.GreenFee)
            {
                _webView.LoadUrl(_workerFragment.GreenFeePaymentState.PaymentGatewayUri);
            }
            else if (_feePaymentType == FeePaymentType.EventRegistration)
            {
                _webView.LoadUrl(_workerFragment.EventRegistrationBookingState.PaymentGatewayUri);
            }
            else if (_feePaymentType == FeePaymentType.ApplyAccountTopup)
            {
                _webView.LoadUrl(_workerFragment.ApplyAccountTopupState.PaymentGatewayUri);
            }
            else
            {
                _webView.LoadUrl(_workerFragment.BookingState.PaymentGatewayUri);
            }
        }

        /// <summary>
        /// Called just before a service call starts. It hides the WebView until the first
        /// PageFinished or an error.
        /// </summary>
        private void OnSaveBookingTaskStarting()
        {
            SetProgressBarVisibilityInternal(true);
        }

        /// <summary>
        /// Headless fragment that keeps one state object and one task with its cancellation source
        /// per fee type. It calls the activity through the Activity property. While the fragment is
        /// detached that property is null, so each ?. callback is skipped.
        /// </summary>
        private class WorkerFragment : BaseFragment
        {
            /// <summary>
            /// Each task field also acts as a guard. A save method starts new work only when its
            /// task is null or completed, so a second call while one runs does nothing.
            /// </summary>
            private Task<BookingState> _saveBookingTask;
            private CancellationTokenSource _saveBookingTaskCancellation;
            private Task<GreenFeePaymentState> _saveGreenFeePaymentTask;
            private CancellationTokenSource _saveGreenFeePaymentTaskCancellation;
            private Task<EventRegistrationState> _saveEventRegistrationPaymentTask;
            private CancellationTokenSource _saveRegistrationPaymentTaskCancellation;
            private Task<ApplyAccountTopUpState> _applyAccountTopupTask;
            private CancellationTokenSource _applyAccountTopupTaskCancellation;

            /// <summary>
            /// Runs once per fragment because the instance is retained. It deserialises only the
            /// state extra for the current fee type and leaves the other three states null.
            /// </summary>
            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);

                // Retain this fragment across configuration changes.
                RetainInstance = true;
                FeePaymentType = (FeePaymentType)Activity.Intent.GetIntExtra("solsavia.feePaymentType", (int)FeePaymentType.Booking);

                // Fee type holds a single value, so at most one of these independent if blocks
                // matches.
                if (FeePaymentType == FeePaymentType.Booking)
                {
                    // Booking and event registration both read the "solsavia.bookingState" extra.
                    // The fee type decides which type the JSON is deserialised into.
                    BookingState = JsonConvert.DeserializeObject<BookingState>(Activity.Intent.GetStringExtra("solsavia.bookingState"));
                }
                if (FeePaymentType == FeePaymentType.GreenFee)
                {
                    GreenFeePaymentState = JsonConvert.DeserializeObject<GreenFeePaymentState>(Activity.Intent.GetStringExtra("solsavia.greenfeepaymentState"));
                }
                if (FeePaymentType == FeePaymentType.EventRegistration)
                {
                    EventRegistrationBookingState = JsonConvert.DeserializeObject<EventRegistrationState>(Activity.Intent.GetStringExtra("solsavia.bookingState"));
                }
                if (FeePaymentType == FeePaymentType.ApplyAccountTopup)
                {
                    // The top-up state has its own extra key, separate from the booking and
                    // registration key.
                    ApplyAccountTopupState = JsonConvert.DeserializeObject<ApplyAccountTopUpState>(Activity.Intent.GetStringExtra("solsavia.account.topupState"));
                }
            }

            /// <summary>
            /// Cancels only the booking save's source; the other three sources are not touched
            /// here.
            /// </summary>
            public override void OnDestroy()
            {
                base.OnDestroy();

                _saveBookingTaskCancellation?.Cancel();
            }

            /// <summary>
            /// Hides the base Activity with a typed view. The as cast gives null when the fragment
            /// is not attached.
            /// </summary>
            private NewPaymentMethodActivity Activity => base.Activity as NewPaymentMethodActivity;

            public BookingState BookingState { get; private set; }

            public GreenFeePaymentState GreenFeePaymentState { get; private set; }

            public EventRegistrationState EventRegistrationBookingState { get; private set; }

            /// <summary>
            /// Has a public setter, and ApplyAccountTopupAsync replaces the whole object with the
            /// service result. The other states instead have two fields copied in.
            /// </summary>
            public ApplyAccountTopUpState ApplyAccountTopupState { get; set; }

            public FeePaymentType FeePaymentType { get; set; }

            /// <summary>
            /// These services are used by the save methods, so each must be set before its matching
            /// method runs.
            /// </summary>
            public ITeeBookingService TeeBookingService { get; set; }
            public ICompetitionService CompetitionService { get; set; }
            public IAccountService AccountService { get; set; }

            /// <summary>
            /// Saves the booking through TeeBookingService. A new cancellation source is kept in
            /// both a local and the field. The finally block then disposes this run's source even
            /// if a later run has replaced the field.
            /// </summary>
            public async Task SaveBookingAsync()
            {
                if (_saveBookingTask == null || _saveBookingTask.IsCompleted)
                {
                    // Start a new task to save the booking.
                    var saveBookingTaskCancellation = _saveBookingTaskCancellation = new CancellationTokenSource();
                    // Shows the spinner before the call, and the error handlers hide it again.
                    Activity?.OnSaveBookingTaskStarting();

                    BookingState result;

                    try
                    {
                        // Task.Run puts the service call on the thread pool. The token comes from
                        // this run's source, so a Cancel from OnDestroy reaches the call.
                        _saveBookingTask = Task.Run(() => TeeBookingService.SaveBookingAsync(BookingState, false, saveBookingTaskCancellation.Token));

                        result = await _saveBookingTask;
                    }
                    catch (OperationCanceledException oce)
                    {
                        // A cancelled run ends quietly: finally still runs, but no result or error
                        // callback follows.
                        return;
                    }
                    catch (Services.UnauthorizedAccessException)
                    {
                        // After login, the same save method runs again from the start.
                        SecurityManager.RequireLogin(async () => await SaveBookingAsync());
                        return;
                    }
                    catch (ServiceUnreachableException)
                    {
                        Activity?.OnSaveBookingTaskError(async () => await SaveBookingAsync());
                        return;
                    }
                    catch (Exception e)
                    {
                        Activity?.OnSaveBookingTaskError();
                        return;
                    }
                    finally
                    {
                        // Avoid auto-cancellation of this task when fragment gets detached.
                        if (saveBookingTaskCancellation == _saveBookingTaskCancellation)
                        {
                            // The field is cleared only if it still holds this run's source, so a
                            // newer run's source is kept. Clearing it before Dispose also stops
                            // OnDestroy from cancelling a disposed source.
                            _saveBookingTaskCancellation = null;
                        }

                        saveBookingTaskCancellation.Dispose();
                        // Finally runs before the result handling below, so
                        // OnSaveBookingTaskCompleted is always called before
                        // OnSaveBookingTaskResult.
                        Activity?.OnSaveBookingTaskCompleted();
                    }

                    // A null result leaves BookingState's URI and signature as they were, and
                    // OnSaveBookingTaskResult still runs.
                    if (result != null)
                    {
                        // Only these two fields are copied onto the existing state, so everything
                        // else sent to the service stays.
                        BookingState.PaymentGatewayUri = result.PaymentGatewayUri;
                        BookingState.Signature = result.Signature;
                    }

                    // Continue the process only if the task hasn't been cancelled.
                    Activity?.OnSaveBookingTaskResult();
                }
            }

            /// <summary>
            /// Same flow as SaveBookingAsync, but it calls
            /// TeeBookingService.SaveGreenFeePaymentAsync with GreenFeePaymentState and its own
            /// task and cancellation source.
            /// </summary>
            public async Task SaveGreenFeePaymentAsync()
            {
                if (_saveGreenFeePaymentTask == null || _saveGreenFeePaymentTask.IsCompleted)
                {
                    // Start a new task to save the booking.
                    var saveGreenFeePaymentTaskCancellation = _saveGreenFeePaymentTaskCancellation = new CancellationTokenSource();
                    Activity?.OnSaveBookingTaskStarting();

                    GreenFeePaymentState result;

                    try
                    {
                        _saveGreenFeePaymentTask = Task.Run(() => TeeBookingService.SaveGreenFeePaymentAsync(GreenFeePaymentState, false, saveGreenFeePaymentTaskCancellation.Token));

                        result = await _saveGreenFeePaymentTask;
                    }
                    catch (OperationCanceledException oce)
                    {
                        return;
                    }
                    catch (Services.UnauthorizedAccessException)
                    {
                        SecurityManager.RequireLogin(async () => await SaveGreenFeePaymentAsync());
                        return;
                    }
                    catch (ServiceUnreachableException)
                    {
                        Activity?.OnSaveBookingTaskError(async () => await SaveGreenFeePaymentAsync());
                        return;
                    }
                    catch (Exception e)
                    {
                        Activity?.OnSaveBookingTaskError();
                        return;
                    }
                    finally
                    {
                        // Avoid auto-cancellation of this task when fragment gets detached.
                        if (saveGreenFeePaymentTaskCancellation == _saveGreenFeePaymentTaskCancellation)
                        {
                            _saveGreenFeePaymentTaskCancellation = null;
                        }

                        saveGreenFeePaymentTaskCancellation.Dispose();
                        Activity?.OnSaveBookingTaskCompleted();
                    }

                    if (result != null)
                    {
                        GreenFeePaymentState.PaymentGatewayUri = result.PaymentGatewayUri;
                        GreenFeePaymentState.Signature = result.Signature;
                    }

                    // Continue the process only if the task hasn't been cancelled.
                    Activity?.OnSaveBookingTaskResult();
                }
            }

            /// <summary>
            /// Same flow for event registration, calling
            /// CompetitionService.ApplyRegistrationChangesAsync. The local source variable belongs
            /// to this run and is paired with _saveRegistrationPaymentTaskCancellation.
            /// </summary>
            public async Task SaveEventRegistrationPaymentAsync()
            {
                if (_saveEventRegistrationPaymentTask == null || _saveEventRegistrationPaymentTask.IsCompleted)
                {
                    // Start a new task to save the booking.
                    var saveGreenFeePaymentTaskCancellation = _saveRegistrationPaymentTaskCancellation = new CancellationTokenSource();
                    Activity?.OnSaveBookingTaskStarting();

                    EventRegistrationState result;

                    try
                    {
                        _saveEventRegistrationPaymentTask = Task.Run(() => CompetitionService.ApplyRegistrationChangesAsync(EventRegistrationBookingState, false, saveGreenFeePaymentTaskCancellation.Token));

                        result = await _saveEventRegistrationPaymentTask;
                    }
                    catch (OperationCanceledException oce)
                    {
                        return;
                    }
                    catch (Services.UnauthorizedAccessException)
                    {
                        SecurityManager.RequireLogin(async () => await SaveEventRegistrationPaymentAsync());
                        return;
                    }
                    catch (ServiceUnreachableException)
                    {
                        Activity?.OnSaveBookingTaskError(async () => await SaveEventRegistrationPaymentAsync());
                        return;
                    }
                    catch (Exception e)
                    {
                        Activity?.OnSaveBookingTaskError();
                        return;
                    }
                    finally
                    {
                        // Avoid auto-cancellation of this task when fragment gets detached.
                        if (saveGreenFeePaymentTaskCancellation == _saveRegistrationPaymentTaskCancellation)
                        {
                            _saveRegistrationPaymentTaskCancellation = null;
                        }

                        saveGreenFeePaymentTaskCancellation.Dispose();
                        Activity?.OnSaveBookingTaskCompleted();
                    }

                    if (result != null)
                    {
                        EventRegistrationBookingState.PaymentGatewayUri = result.PaymentGatewayUri;
                        EventRegistrationBookingState.Signature = result.Signature;
                    }

                    // Continue the process only if the task hasn't been cancelled.
                    Activity?.OnSaveBookingTaskResult();
                }
            }

            /// <summary>
            /// Same guard, cancellation and error handling as the other saves. The service result
            /// replaces ApplyAccountTopupState whole, and nothing is copied field by field.
            /// </summary>
            public async Task ApplyAccountTopupAsync()
            {
                if (_applyAccountTopupTask == null || _applyAccountTopupTask.IsCompleted)
                {
                    // Start a new task to save the booking.
                    var applyAccountTopupTaskCancellation = _applyAccountTopupTaskCancellation = new CancellationTokenSource();
                    Activity?.OnSaveBookingTaskStarting();

                    try
                    {
                        // Picks the overload by TopupPriceId. A null or empty id sends Amount; any
                        // other id sends the price id instead of an amount.
                        if (string.IsNullOrEmpty(ApplyAccountTopupState.TopupPriceId))
                        {
                            _applyAccountTopupTask = Task.Run(() => AccountService.ApplyAccountTopup(this.ApplyAccountTopupState.AccountUID,
                                                                                                     this.ApplyAccountTopupState.Amount,
                                                                                                     this.ApplyAccountTopupState.UseStoredCard,
                                                                                                     this.ApplyAccountTopupState.SaveNewCard,
                                                                                                     applyAccountTopupTaskCancellation.Token));
                        }
                        else
                        {
                            _applyAccountTopupTask = Task.Run(() => AccountService.ApplyAccountTopup(this.ApplyAccountTopupState.AccountUID,
                                                                                                     this.ApplyAccountTopupState.TopupPriceId,
                                                                                                     this.ApplyAccountTopupState.UseStoredCard,
                                                                                                     this.ApplyAccountTopupState.SaveNewCard,
                                                                                                     applyAccountTopupTaskCancellation.Token));
                        }

                        var result = await _applyAccountTopupTask;

                        // The new state is what OnSaveBookingTaskResult reads the gateway URI
                        // from.
                        ApplyAccountTopupState = result;
                    }
                    catch (OperationCanceledException oce)
                    {
                        return;
                    }
                    catch (Services.UnauthorizedAccessException)
                    {
                        SecurityManager.RequireLogin(async () => await ApplyAccountTopupAsync());
                        return;
                    }
                    catch (ServiceUnreachableException)
                    {
                        Activity?.OnSaveBookingTaskError(async () => await ApplyAccountTopupAsync());
                        return;
                    }
                    catch (Exception e)
                    {
                        Activity?.OnSaveBookingTaskError();
                        return;
                    }
                    finally
                    {
                        // Avoid auto-cancellation of this task when fragment gets detached.
                        if (applyAccountTopupTaskCancellation == _applyAccountTopupTaskCancellation)
                        {
                            _applyAccountTopupTaskCancellation = null;
                        }

                        applyAccountTopupTaskCancellation.Dispose();
                        Activity?.OnSaveBookingTaskCompleted();
                    }

                    // Continue the process only if the task hasn't been cancelled.
                    Activity?.OnSaveBookingTaskResult();
                }
            }

        }

        /// <summary>
        /// Intercepts navigations to the response hosts and reports page loads back to the activity
        /// through two events.
        /// </summary>
        private class PaymentWebViewClient : WebViewClient
        {
            public event EventHandler<NavigationEventArgs> PageFinished;
            public event EventHandler<NavigationEventArgs> PaymentCompleted;

            public override void OnPageFinished(WebView view, string url)
            {
                base.OnPageFinished(view, url);
                // Each call raises the event with the URL that finished loading.
                PageFinished?.Invoke(this, new NavigationEventArgs(url));
            }

            /// <summary>
            /// Both overloads pass into the private check. Newer platform versions call this
            /// request overload, and older ones call the string overload below.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
            {
                return ShouldOverrideUrlLoading(request.Url);
            }

            [Obsolete]
            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                // The string is parsed into an Android Uri, so both paths compare the same Host
                // value.
                return ShouldOverrideUrlLoading(Android.Net.Uri.Parse(url));
            }

            /// <summary>
            /// Returning true stops the WebView from loading the URL itself. For example, a URL
            /// with host "localhost" is handled and raises PaymentCompleted; any other host loads
            /// normally.
            /// </summary>
            private bool ShouldOverrideUrlLoading(Android.Net.Uri url)
            {
                // Hosts to which payment responses are sent.
                var hosts = new[]
                {
                    "localhost",
                    BaseApp.Profile.ApiHost
                };

                // Plain string equality on the host only; scheme, port and path are ignored.
                var handled = hosts.Any(host => host == url.Host);
                if (handled)
                {
                    PaymentCompleted?.Invoke(this, new NavigationEventArgs(url.ToString()));
                }

                return handled;
            }
        }

        /// <summary>
        /// Carries the URL string for both client events.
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
