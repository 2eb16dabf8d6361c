/*
 * Drives the screen where a golfer types a digital-scorecard activation code and, once the code is
 * valid, opens the scorecard detail screen. OnCreate finds or adds the retained WorkerFragment and
 * reads an optional location and a confirmation message from the launching intent. Typing six or
 * more characters hands off to the worker. The worker then calls back into
 * OnValidateCodeTaskStarting, OnValidateCodeTaskError, OnValidateCodeTaskCompleted and
 * OnValidateCodeTaskResult, which toggle the progress bar, show snackbars or launch the next
 * activity. The progress bar and the code field are never visible together, and that state
 * survives recreation through the saved bundle.
 */
using System;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Locations;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using Autofac;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.MobileAnalytics;
using SolsaVia.Services;
using Google.Android.Material.Snackbar;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace SolsaVia.MyGolf.Mobile.UI.Scorecards
{
    public partial class ActivateDigitalScorecardCodeFragment : BaseFragment
    {
        /// <summary>
        /// Request code sent with the scorecard-detail intent in OnValidateCodeTaskResult.
        /// </summary>
        private const int CreateScorecardRequest = 1;
        private const int SearchRequest = 2;
        private const int BookingRequest = 3;
        private const int MapViewRequest = 4;

        private const int GoogleApiResolutionRequest = 1;
        private const int LocationPermissionRequest = 1;

        /// <summary>
        /// Bundle keys; DateKey and ProgressBarVisibilityKey are written in OnSaveInstanceState.
        /// </summary>
        private const string SwipeRefreshingKey = "solsavia.swipeRefreshing";
        private const string DateKey = "solsavia.date";
        private const string ProgressBarVisibilityKey = "solsavia.progressBarVisibility";
        private const string LocationKey = "solsavia.location";

        private const int SECOND = 1000;

        // Sub-fragment that handles data retrieval.
        private const string WorkerTag = "WorkerFragment";
        /// <summary>
        /// Saved as ticks with the instance state.
        /// </summary>
        private DateTime _date;
        private Snackbar _errorSnackbar;
        private ProgressBar _progressBar;
        private WorkerFragment _workerFragment;

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            Activity.SetTitle(Resource.String.check_in_text);
        }


        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // To retain the fragment and its business logic tasks when rotating the device, we add the fragment
            // to its parent activity's fragment manager via the child fragment's fragment manager. This cause the
            // the fragment manager to not recreate and destroy the fragment when rotating the device.
            // https://stackoverflow.com/questions/3415245/retaining-a-fragment-between-orientation-changes
            _workerFragment = ChildFragmentManager.FindFragmentByTag(WorkerTag) as WorkerFragment;

            // On first creation no worker exists under the tag, so one is added without a view.
            // After recreation the retained worker is found by the lookup above, together with its
            // running task.
            if (_workerFragment == null)
            {
                _workerFragment = new WorkerFragment();

                ChildFragmentManager.BeginTransaction().Add(_workerFragment, WorkerTag).Commit();
            }

            if (Activity.Intent.HasExtra("solsavia.coordinates"))
            {
                // JSON-serialised UserLocation; its latitude and longitude go with the
                // verification request and are passed on to the next screen.
                var coordinateData = Activity.Intent.GetStringExtra("solsavia.coordinates");

                _currentLocation = JsonConvert.DeserializeObject<UserLocation>(coordinateData);
            }

            int.TryParse(Activity.Intent.GetStringExtra("solsavia.scorecard.restrictedToClubId"), out var restrictedToClubId);

            // Not used on this screen; it is forwarded unchanged in the scorecard intent.
            _scoreIntentConfirmationMessage = Activity.Intent.GetStringExtra("solsavia.scoreIntentConfirmationMessage");
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.activate_digital_scorecard_code_fragment, container, false);
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.ProgressBar);

            _activationCodeField = view.FindViewById<EditText>(Resource.Id.ActivationCodeEditText);
            _activationCodeField.AfterTextChanged += OnActivationCodeAfterTextChanged;

            _cancelButton = view.FindViewById<Button>(Resource.Id.ButtonCancel);
            _cancelButton.Click += (s, e) => Activity.Finish();

            string oldText = Context.GetString(Resource.String.text_enable_member);
            // Builds "<prompt> <link text>" and colours only the link text. Example: prompt "Enter
            // code" and link "Find out more" give a span from index 11 to 24. IndexOf takes the
            // first occurrence of the link text.
            string newText = Context.GetString(Resource.String.digital_scorecard_activation_code_prompt) + " " + oldText;

            var ss = new SpannableString(newText);
            int index = newText.IndexOf(oldText);
            
            ss.SetSpan(new ForegroundColorSpan(new Android.Graphics.Color(ContextCompat.GetColor(Context, Resource.Color.primary))), index, index + oldText.Length, SpanTypes.ExclusiveExclusive);

            _findOutMoreButton = view.FindViewById<Button>(Resource.Id.FindOutMoreButton);
            _findOutMoreButton.SetText(ss, TextView.BufferType.Spannable);
            _findOutMoreButton.Click += (async (s, e) => 
            {
                // Payments page under the configured public site URL, opened in the
                // system-preferred browser with the page title shown.
                var url = $"{((App)Activity.Application).DroidConfigurator.Profile.PublicSiteUrl}/p/app/payments";
                await Xamarin.Essentials.Browser.OpenAsync(url, new BrowserLaunchOptions
                {
                    LaunchMode = BrowserLaunchMode.SystemPreferred,
                    TitleMode = BrowserTitleMode.Show
                });
            });

            // Restores the spinner state after recreation; the current visibility is the default
            // when no value was saved.
            if (savedInstanceState != null)
            {
                var progressBarVisibility = (ViewStates)savedInstanceState.GetInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
                SetProgressBarVisibility(progressBarVisibility == ViewStates.Visible);
            }

            return view;
        }

        /// <summary>
        /// Runs after every edit. Example: "12345" does nothing, and a sixth character hides the
        /// keyboard and starts verification. Later edits while the length is still six or more
        /// start verification again, and the worker drops them while a run is pending.
        /// </summary>
        private async void OnActivationCodeAfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            _activationCode = _activationCodeField.Text;

            if (_activationCode.Length >= 6)
            {
                var imm = Context.GetSystemService(Context.InputMethodService) as Android.Views.InputMethods.InputMethodManager;
                imm.HideSoftInputFromWindow(this._activationCodeField.WindowToken, 0);

                await _workerFragment.ProcessActivationCodeAsync(showProgress: true);
            }
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            _errorSnackbar?.Dismiss();
        }

        public override async void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);

            if (hidden)
            {
                _errorSnackbar?.Dismiss();
            }
            else
            {
                Activity.SetTitle(Resource.String.check_in_text);
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // The view may not exist yet, so there is no progress state to save.
            if (_progressBar == null)
            {
                return;
            }

            // Save the date and loading state so that it can be retained when this fragment is brought
            // back into view.
            outState.PutLong(DateKey, _date.Ticks);
            outState.PutInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
        }

        public override void OnStart()
        {
            base.OnStart();
        }

        public override void OnResume()
        {
            base.OnResume();

            // The analytics service is resolved from the application's container on each resume,
            // and the screen view is logged under this class name.
            var analytics = ((App)Activity.Application).ComponentContext.Resolve<IMobileAnalytics>();

            analytics.LogScreenView("active_digital_scorecard", this.GetType().Name);
        }

        public override void OnStop()
        {
            base.OnStop();
        }

        private void OnBookingUpdateResult(Intent data)
        {
            // The resource id of the message to show.
            var message = data.GetIntExtra("solsavia.message", 0);

            // Show a success message.
            Snackbar.Make(View, message, BaseTransientBottomBar.LengthLong).Show();
        }

        /// <summary>
        /// Called from the worker's finally block on every outcome of a run.
        /// </summary>
        private void OnValidateCodeTaskCompleted(bool showProgress)
        {
            // Ensure the fragment functionality is still available.
            if (!IsAdded || IsDetached)
            {
                return;
            }

            // Ensure another request isn't running.
            if (_workerFragment.IsRunningFeePaymentsTask)
            {
                return;
            }

            // Hides the spinner only if this run was the one that showed it.
            if (showProgress)
            {
                SetProgressBarVisibility(visible: false);
            }
        }

        /// <summary>
        /// Error snackbar without a retry action. A null or empty message falls back to the generic
        /// validation error, and the snackbar stays up for 10000 ms.
        /// </summary>
        private void OnValidateCodeTaskError(string errorMessage = null)
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                return;
            }

            string message = string.IsNullOrEmpty(errorMessage) ? Context.GetString(Resource.String.validate_code_error_message) : errorMessage;

            _errorSnackbar = Snackbar.Make(View,
                                            message,
                                            10000);
            _errorSnackbar.Show();
        }

        /// <summary>
        /// Error snackbar with a Retry action. It says the data was bad when the device is
        /// connected, and shows a connection error otherwise.
        /// </summary>
        private void OnValidateCodeTaskError(Action callback)
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                return;
            }

            var messageFormatId = ((BaseActivity)Activity).IsConnected
                ? Resource.String.generic_bad_data_error_message
                : Resource.String.connection_error_message;


            _errorSnackbar = Snackbar.Make(View,
                                            messageFormatId,
                                            BaseTransientBottomBar.LengthLong)
                .SetAction(Resource.String.action_retry, (view) =>
                {
                    // The callback reruns the verification with the same showProgress flag.
                    callback();
                })
                .SetActionTextColor(ContextCompat.GetColor(Context, Resource.Color.white));

            _errorSnackbar.Show();
        }

        /// <summary>
        /// Runs only after a successful call, so VerificationResponse holds this run's reply.
        /// </summary>
        private void OnValidateCodeTaskResult()
        {
            if (!IsAdded || IsDetached)
            {
                return;
            }

            var response = _workerFragment.VerificationResponse;

            // The code was rejected: show the error and stay on this screen so the user can edit
            // the code.
            if (!response.Valid)
            {
                _errorSnackbar = Snackbar.Make(View,
                                                Resource.String.validate_code_error_message,
                                                BaseTransientBottomBar.LengthLong)
                    .SetActionTextColor(ContextCompat.GetColor(Context, Resource.Color.white));

                _errorSnackbar.Show();

                return;
            }

            // Opens SecondaryActivity hosting MemberScorecardDetailFragment. It passes the club
            // name, the club id as a string, the code and the confirmation message.
            var intent =
                new Intent(Context, typeof(SecondaryActivity))
                    .PutExtra("ContentFragment", typeof(MemberScorecardDetailFragment).FullName)
                    .PutExtra("solsavia.scoreIntentConfirmationMessage", _scoreIntentConfirmationMessage)
                    .PutExtra("solsavia.clubName", response.Club.ClubName)
                    .PutExtra("solsavia.scorecard.restrictedToClubId", response.Club.ClubId.ToString())
                    .PutExtra("solsavia.activationCode", _activationCode);

            if (_currentLocation != null)
            {
                // Only latitude and longitude are copied before the location is serialised back to
                // JSON for the next screen.
                var coordinate = new UserLocation
                {
                    Latitude = _currentLocation.Latitude,
                    Longitude = _currentLocation.Longitude
                };

                var serializedCoordinates = JsonConvert.SerializeObject(coordinate);

                intent.PutExtra("solsavia.coordinates", serializedCoordinates);
            }

            // Finishes the hosting activity and then starts the detail screen with
            // CreateScorecardRequest.
            Activity.Finish();

            StartActivityForResult(intent, CreateScorecardRequest);
        }

        private void OnValidateCodeTaskStarting(bool showProgress)
        {
            if (showProgress)
            {
                SetProgressBarVisibility(visible: true);
            }
        }

        /// <summary>
        /// The spinner replaces the code field while it is visible, so no edits can be made during
        /// verification.
        /// </summary>
        private void SetProgressBarVisibility(bool visible)
        {
            _progressBar.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            _activationCodeField.Visibility = _progressBar.Visibility == ViewStates.Visible ? ViewStates.Gone : ViewStates.Visible;
        }


        private EditText _activationCodeField;
        private Button _cancelButton;
        private Button _findOutMoreButton;
        private string _activationCode;
        private UserLocation _currentLocation;
        private string _scoreIntentConfirmationMessage;

        
    }
}
