/*
 * Lets a member pick a club course and a marker, optionally enter eligible competition rounds, and
 * then create a scorecard. The outer fragment holds the selections and views, while a child
 * WorkerFragment, found or added by tag in OnCreate, runs the service calls and reports back
 * through the parent's OnCreateCard… and OnGetEligibleCompetitionRounds… callbacks. Picker
 * activities return their choices through OnActivityResult, which updates the state, may clear
 * dependent choices and re-checks whether Save is enabled. Eligible rounds load in OnStart once a
 * club id is known and feed a CompetitionRoundSelectService that both the adapter and the create
 * request read. On success it broadcasts a navigation intent, sets an Ok result and finishes the
 * activity.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using SolsaVia.MyGolf.Mobile.UI.Clubs;
using SolsaVia.MyGolf.Mobile.UI.Competitions;
using SolsaVia.MyGolf.Mobile.Utils;
using SignaturePad;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Util;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Competitions;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.Services;
using Google.Android.Material.Snackbar;
using Macaron.Widgets;
using Com.Google.Android.Ump;
using Newtonsoft.Json;
using PermissionChecker = AndroidX.Core.Content.PermissionChecker;
using Permission = Android.Content.PM.Permission;
using AndroidX.LocalBroadcastManager.Content;
using Microsoft.AppCenter.Crashes;
using SolsaVia.BusinessLogic;
using AndroidX.DrawerLayout.Widget;
using SolsaVia.Core.Entities.Interop;

namespace SolsaVia.MyGolf.Mobile.UI.Scorecards
{
    /// <summary>
    /// Screen state lives in the fields below; long-running work goes through _workerFragment,
    /// which reaches back into these private fields through its ParentFragment property.
    /// </summary>
    public class MemberScorecardDetailFragment : BaseFragment
    {
        /// <summary>
        /// Request codes tell OnActivityResult which picker answered; the terms screen's result is
        /// not handled there.
        /// </summary>
        private const int SelectMarkerRequest = 1;
        private const int ViewTermsConditionsRequest = 2;
        private const int SelectClubCourseRequest = 3;

        /// <summary>
        /// Tag used to find the worker child fragment again after the fragment is recreated, so a
        /// second worker is added only when none exists.
        /// </summary>
        private const string WorkerTag = "WorkerFragment";
        private const string CreateAlertDialog = "solsavia.createScorecardAlertDialog";
        /// <summary>
        /// Bundle key under which the progress bar's visibility is kept across a state save and
        /// restore.
        /// </summary>
        private const string ProgressBarVisibilityKey = "solsavia.progressBarVisibility";
        /// <summary>
        /// Both confirmation dialogs shown before saving share this tag.
        /// </summary>
        private const string ScoreIntentConfirmationAlertDialog = "solsavia.scoreIntentConfirmAlertDialog";

        private TextView _selectClubCourseText;
        private TextView _selectMarkerEditText;
        private Button _saveButton;
        private ProgressBar _progressBar;

        /// <summary>
        /// Runs the create and eligible-competition calls and holds AvailableMarkers for the
        /// selected club.
        /// </summary>
        private WorkerFragment _workerFragment;
        private Course _selectedClubCourse;
        /// <summary>
        /// Null until a marker comes back from the marker picker, and set back to null when the
        /// club changes.
        /// </summary>
        private GetMarkersResponse.MarkerRec _selectedMarker;
        /// <summary>
        /// Text shown for confirmation before saving with a WHS-rated marker; empty or whitespace
        /// skips that dialog.
        /// </summary>
        private string _scoreIntentConfirmationMessage;
        /// <summary>
        /// Filled from the coordinates intent extra in OnStart and sent as latitude and longitude
        /// when the card is created; stays null without that extra.
        /// </summary>
        private UserLocation _currentLocation;
        private Snackbar _errorSnackbar;
        /// <summary>
        /// Parsed from an intent extra in OnCreate; 0 means no restriction, as
        /// RestrictedToSingleClub shows.
        /// </summary>
        private int? _restrictedToClubId;
        private string _restrictedToClubName;
        private string _activationCode;

        private RecyclerView _competitionsRecycler;
        private TextView _payFeeLabel;
        private TextView _totalLabelText;
        private TextView _totalValueText;

        /// <summary>
        /// Null until eligible rounds load and reset to null when the club changes, so every use of
        /// it is null-checked.
        /// </summary>
        private CompetitionRoundSelectService _competitionSelectService;        

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            Activity.SetTitle(Resource.String.scorecard_create_title);

            // Fragment transitions are set only on API 21 and later.
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                EnterTransition = new AndroidX.Transitions.Slide((int)GravityFlags.End);
                ExitTransition = new AndroidX.Transitions.Slide((int)GravityFlags.Start);
            }
        }
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // The two checks are independent; any result other than Ok, or a null intent, changes
            // nothing.
            if (requestCode == SelectClubCourseRequest && resultCode == (int)Result.Ok)
                OnClubCourseSelected(data);

            if (requestCode == SelectMarkerRequest && resultCode == (int)Result.Ok)
                OnMarkerSelected(data);
        }
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // After recreation the child fragment manager already holds the worker, so it is
            // looked up first and a new one is added only on a miss.
            _workerFragment = ChildFragmentManager.FindFragmentByTag(WorkerTag) as WorkerFragment;
            if (_workerFragment == null)
            {
                _workerFragment = new WorkerFragment();
                ChildFragmentManager.BeginTransaction()
                    .Add(_workerFragment, WorkerTag)
                    .Commit();
            }

            // TryParse leaves 0 when the extra is missing or not a number, e.g. "abc" gives 0,
            // which counts as not restricted.
            int.TryParse(Activity.Intent.GetStringExtra("solsavia.scorecard.restrictedToClubId"), out int restrictedToClubId);
            _restrictedToClubId = restrictedToClubId;
            _restrictedToClubName = Activity.Intent.GetStringExtra("solsavia.clubName");

            _activationCode = Activity.Intent.GetStringExtra("solsavia.activationCode");
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Read on every view creation; OnSaveButtonClick uses it to decide whether to ask for
            // confirmation.
            _scoreIntentConfirmationMessage = Activity.Intent.GetStringExtra("solsavia.scoreIntentConfirmationMessage");

            var rootView = inflater.Inflate(Resource.Layout.fragment_scorecards_create, container, false);

            _progressBar = rootView.FindViewById<ProgressBar>(Resource.Id.progressBar);

            // Set up club/course EditText
            _selectClubCourseText = rootView.FindViewById<TextView>(Resource.Id.selectClubCourseText);
            _selectClubCourseText.Text = _selectedMarker == null ? GetString(Resource.String.scorecard_create_selectClubCourse) : _selectedClubCourse.Name;
            // For a restricted club the field shows the club name and no click handler is
            // attached, so the club cannot be changed here.
            if (RestrictedToSingleClub)
            {
                _selectClubCourseText.Enabled = false;
                _selectClubCourseText.Text = _restrictedToClubName;
            }
            else
                _selectClubCourseText.Click += OnClubCourseEditTextClicked;

            // Set up marker EditText
            _selectMarkerEditText = rootView.FindViewById<TextView>(Resource.Id.selectMarkerEditText);
            _selectMarkerEditText.Click += OnMarkerEditTextClicked;
            _selectMarkerEditText.Text = _selectedMarker == null ? GetString(Resource.String.scorecard_create_selectMarker) : _selectedMarker.Name;

            // Set up "Save" button
            _saveButton = rootView.FindViewById<Button>(Resource.Id.saveButton);
            // Save starts disabled; AllowCreateScorecard turns it on once a club and a marker are
            // known.
            _saveButton.Enabled = false;
            _saveButton.Click += OnSaveButtonClick;

            _competitionsRecycler = rootView.FindViewById<RecyclerView>(Resource.Id.competitionsRecycler);
            _competitionsRecycler.SetLayoutManager(new LinearLayoutManager(Context));
            _competitionsRecycler.AddItemDecoration(new SkippingLastDividerItemDecoration(Context, Orientation.Vertical));
            _payFeeLabel = rootView.FindViewById<TextView>(Resource.Id.payFeeLabel);
            // The terms screen is opened for a result, but no branch in OnActivityResult handles
            // its request code.
            rootView.FindViewById<TextView>(Resource.Id.termsText).Click += (sender, e) => StartActivityForResult(new Intent(Context, typeof(Bookings.ViewTermsConditionsActivity)), ViewTermsConditionsRequest);
            _totalLabelText = rootView.FindViewById<TextView>(Resource.Id.totalLabel);
            _totalValueText = rootView.FindViewById<TextView>(Resource.Id.totalValue);
            return rootView;
        }
        public override async void OnStart()
        {
            base.OnStart();
            // The coordinates extra is JSON for a UserLocation; without it _currentLocation keeps
            // its value.
            if (Activity.Intent.HasExtra("solsavia.coordinates"))
            {
                string coordinatesJson = Activity.Intent.GetStringExtra("solsavia.coordinates");
                _currentLocation = JsonConvert.DeserializeObject<UserLocation>(coordinatesJson);
            }

            // Rounds load only when a club id is known and none are loaded yet, so returning to
            // the screen does not fetch them again.
            if (FilterByClubId != null)
            {
                if (_competitionSelectService?.CompetitionRounds == null)
                {
                    await _workerFragment.GetEligibleCompetitions();
                }
            }
        }
        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
        }
        public override void OnViewStateRestored(Bundle savedInstanceState)
        {
            base.OnViewStateRestored(savedInstanceState);

            if (savedInstanceState != null)
            {
                // Falls back to the current visibility when the key is missing from the bundle.
                var progressBarVisibility = (ViewStates)savedInstanceState.GetInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
                SetProgressBarVisibility(progressBarVisibility == ViewStates.Visible);
            }
        }

        private void OnClubCourseEditTextClicked(object sender, EventArgs e)
        {
            // Opens the course picker with location-limited search that includes off-course
            // facilities and without going on to the marker list.
            var intent = new Intent(Context, typeof(CoursesActivity))
                .PutExtra("solsavia.navigateToMarkersOnCourseSelected", false)
                .PutExtra("solsavia.limitClubSearchByLocation", true)
                .PutExtra("solsavia.search.includeOffCourseFacilities", true);
            StartActivityForResult(intent, SelectClubCourseRequest);
        }
        private void OnMarkerEditTextClicked(object sender, EventArgs e)
        {
            // Uses the restricted club, else the selected course's club; with neither,
            // GetValueOrDefault sends 0.
            var restrictedToClubId = RestrictedToSingleClub ? _restrictedToClubId : _selectedClubCourse?.ClubId;
            // Marker ids come first from the competition service, then from the worker's loaded
            // markers, else an empty list; e.g. no rounds loaded but markers 3 and 7 available
            // gives [3,7].
            var markerIds = _competitionSelectService?.CompetitionRoundMarkerIds ?? _workerFragment.AvailableMarkers?.Select(x => x.MarkerId).ToList() ?? Enumerable.Empty<int>().ToList();
            var intent = new Intent(Context, typeof(ScorecardMarkersActivity))
                .PutExtra("solsavia.clubId", restrictedToClubId.GetValueOrDefault())
                .PutExtra("solsavia.courseId", _selectedClubCourse?.Id ?? 0);
            // The marker id filter is sent only when there is at least one id.
            if (markerIds.Count > 0)
            {
                intent.PutExtra("solsavia.scorecard.markerIds", JsonConvert.SerializeObject(markerIds));
            }

            if (_selectedClubCourse != null)
            {
                intent.PutExtra("solsavia.courseId", _selectedClubCourse.Id);
                // Interop extras are added only when the course has a non-empty UID and a
                // non-empty name.
                if (_selectedClubCourse.CourseUID is Guid && _selectedClubCourse.CourseUID != Guid.Empty && !string.IsNullOrEmpty(_selectedClubCourse.Name)) 
                {
                    intent.PutExtra("solsavia.interopCourseUID", _selectedClubCourse.CourseUID.ToString())
                        .PutExtra("solsavia.interopCourseName", _selectedClubCourse.Name);
                }
            }

            StartActivityForResult(intent, SelectMarkerRequest);
        }
        /// <summary>
        /// After validation, a WHS-rated marker with a confirmation message takes precedence;
        /// otherwise an ineligibility reason is shown; with neither, the card is created at once.
        /// </summary>
        private async void OnSaveButtonClick(object sender, EventArgs e)
        {
            if (!ValidateForm()) return;

            if (_selectedMarker?.IsCourseWHSRated == true && !string.IsNullOrWhiteSpace(_scoreIntentConfirmationMessage))
            {
                new AlertDialogFragment()
                    .SetTitle(Resource.String.member_score_confirmation_title)
                    .SetMessage(_scoreIntentConfirmationMessage)
                    .SetNegativeButton(Resource.String.button_cancel_default)
                    .SetPositiveButton(Resource.String.edit_profile_save)
                    .SetHandler(OnContinueButtonClicked)
                    .Show(FragmentManager, ScoreIntentConfirmationAlertDialog);
            }
            else if (!string.IsNullOrWhiteSpace(_selectedMarker?.InEligibleForHandicappingReason))
            {
                new AlertDialogFragment()
                    .SetTitle(Resource.String.scorecard_inEligibleForHandicappingTitle)
                    .SetMessage(_selectedMarker?.InEligibleForHandicappingReason)
                    .SetNegativeButton(Resource.String.button_cancel_default)
                    .SetPositiveButton(Android.Resource.String.Ok)
                    .SetHandler(OnContinueButtonClicked)
                    .Show(FragmentManager, ScoreIntentConfirmationAlertDialog);
            }
            else
            {
                await _workerFragment.CreateCardAsync();
            }
        }

        /// <summary>
        /// Shared by both confirmation dialogs; only the positive button goes on to create the
        /// card.
        /// </summary>
        private async void OnContinueButtonClicked(object sender, DialogClickEventArgs e)
        {
            if (e.Which != (int)DialogButtonType.Positive) return;
            await _workerFragment.CreateCardAsync();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
        }
        /// <summary>
        /// Called by the worker before creating; disabling Save keeps the user from starting a
        /// second request.
        /// </summary>
        private void OnCreateCardTaskStarting()
        {
            SetProgressBarVisibility(true);
            _saveButton.Enabled = false;
        }
        /// <summary>
        /// Called from the worker's finally block, so it runs after success, failure and
        /// cancellation alike.
        /// </summary>
        private void OnCreateCardTaskCompleted()
        {
            _saveButton.Enabled = true;
            SetProgressBarVisibility(false);
        }
        /// <summary>
        /// Reached only when the worker got back a card with a positive id.
        /// </summary>
        private void OnCreateCardTaskResult()
        {
            SetResultAndFinish();
        }

        private void OnGetEligibleCompetitionRoundsTaskStarting()
        {
            SetProgressBarVisibility(true);
        }
        private void OnGetEligibleCompetitionRoundsTaskCompleted()
        {
            SetProgressBarVisibility(false);
        }
        /// <summary>
        /// Wraps the rounds in a new selection service, rebinds the adapter with the worker's
        /// markers, and shows the list only when at least one round exists; a null list gives a
        /// null count, which compares false and hides it.
        /// </summary>
        private void OnGetEligibleCompetitionRoundsTaskResult(IList<GetEligibleCompetitionRoundsResponse.EligibleCompetitionRoundRec> competitionRounds)
        {
            _competitionSelectService = new CompetitionRoundSelectService(competitionRounds?.ToList());
            CreateAdapterIfNeeded().SetData(_competitionSelectService, _workerFragment.AvailableMarkers);
            _competitionsRecycler.Visibility = _competitionSelectService.CompetitionRounds?.Count > 0 ?
                ViewStates.Visible : ViewStates.Gone;
        }
        /// <summary>
        /// Used for unexpected errors; the worker passes in an already localised message.
        /// </summary>
        private void OnGetEligibleCompetitionRoundsTaskError(string message)
        {
            _errorSnackbar = Snackbar.Make(View, message, Snackbar.LengthLong);
            _errorSnackbar.Show();
        }
        /// <summary>
        /// Used for ServiceUnreachableException; picks the message from the connection state.
        /// </summary>
        private void OnGetEligibleCompetitionRoundsTaskError(Exception ex)
        {
            var messageId = Resource.String.exception_unknown;
            if (ex is ServiceUnreachableException serviceUnreachable)
            {
                // A socket exception inside the unreachable error shows no snackbar at all.
                if (serviceUnreachable.InnerException?.GetType()?.FullName == "Java.Net.SocketException")
                {
                    return;
                }
                // The cast requires the host activity to be a BaseActivity; IsConnected chooses
                // between a server error and an offline message.
                messageId = ((BaseActivity)Activity).IsConnected ? Resource.String.offline_error_server : Resource.String.offline_error;
            }

            _errorSnackbar = Snackbar.Make(View, messageId, Snackbar.LengthLong);
            _errorSnackbar.Show();
        }

        /// <summary>
        /// Reuses the existing adapter, so the click handler is subscribed once, when the adapter
        /// is first created.
        /// </summary>
        private CompetitionAdapter CreateAdapterIfNeeded()
        {
            var adapter = _competitionsRecycler.GetAdapter() as CompetitionAdapter;
            if (adapter != null) return adapter;

            adapter = new CompetitionAdapter();
            adapter.ItemClicked += OnItemClicked;
            _competitionsRecycler.SetAdapter(adapter);
            return adapter;
        }

        private void OnItemClicked(object sender, CompetitionAdapter.ItemClickedEventArgs args)
        {
            ProcessSelectedCompetitionRound(args.CompetitionRound);
        }

        /// <summary>
        /// Applies the choice with the current marker id, which may be null before a marker is
        /// picked, then rebinds the list.
        /// </summary>
        private void ProcessSelectedCompetitionRound(GetEligibleCompetitionRoundsResponse.EligibleCompetitionRoundRec competitionRound)
        {
            _competitionSelectService.SelectCompetitionRound(competitionRound, _selectedMarker?.MarkerId);
            CreateAdapterIfNeeded().SetData(_competitionSelectService, _workerFragment.AvailableMarkers);
        }

        /// <summary>
        /// Resets the interop country before leaving; the same action intent is broadcast locally
        /// and returned as the activity result.
        /// </summary>
        private void SetResultAndFinish()
        {
            InteropHelper.ResetBackToCurrentUnionCountry();

            var isAuthenticated = SecurityManager?.User?.Identity?.IsAuthenticated == true;
            var intent = new Intent("solsavia.navigateToScorecards");

            LocalBroadcastManager.GetInstance(Context).SendBroadcast(intent);
            Activity.SetResult(Result.Ok, intent);
            Activity.Finish();
        }

        private void SetProgressBarVisibility(bool visible)
        {
            _progressBar.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }
        private void OnClubCourseSelected(Intent data)
        {
            // A null result intent leaves the current selection untouched.
            if (data == null) return;

            var selectedClubCourse = JsonConvert.DeserializeObject<Course>(data.GetStringExtra("solsavia.clubSearchResult"));
            // The -1/-2 defaults make a change between null and a club, or between different
            // clubs, clear the marker chosen and reset its prompt, and drop the competitions and
            // markers loaded for the old club; picking the same club keeps them.
            if ((selectedClubCourse?.ClubId ?? -1) != (_selectedClubCourse?.ClubId ?? -2))
            {
                _selectedMarker = null;
                _selectMarkerEditText.Text = GetString(Resource.String.scorecard_create_selectMarker);
                _competitionSelectService = null;
                _workerFragment.AvailableMarkers = null;
                _competitionsRecycler.Visibility = ViewStates.Gone;
            }

            // Stored after the comparison above, which needs the previous course.
            _selectedClubCourse = selectedClubCourse;
            _selectClubCourseText.Text = _selectedClubCourse?.Name;
            AllowCreateScorecard();
        }
        private void OnMarkerSelected(Intent data)
        {
            if (data == null) return;

            // The marker picker returns the chosen marker as JSON in the marker extra.
            _selectedMarker = JsonConvert.DeserializeObject<GetMarkersResponse.MarkerRec>(data.GetStringExtra("solsavia.marker"));

            // Zero means no marker and skips competition filtering.
            var markerId = _selectedMarker.MarkerId.GetValueOrDefault();
            // Marker filtering also needs loaded rounds; before they load only the marker text
            // changes.
            if (_competitionSelectService != null && markerId != 0)
            {
                _competitionSelectService.SelectMarker(markerId);
                CreateAdapterIfNeeded().SetData(_competitionSelectService, _workerFragment.AvailableMarkers);
            }

            _selectMarkerEditText.Text = _selectedMarker.Name;
            AllowCreateScorecard();
        }
        private void AllowCreateScorecard()
        {
            // Save needs a marker plus either a selected course or a club restriction.
            _saveButton.Enabled = (_selectedClubCourse != null || _restrictedToClubId.GetValueOrDefault() != 0) && _selectedMarker != null;
        }
        /// <summary>
        /// Each missing selection opens its own error dialog under the same tag.
        /// </summary>
        private bool ValidateForm()
        {
            var validForm = false;
            if (_selectedClubCourse == null && _restrictedToClubId.GetValueOrDefault() == 0)
            {
                ShowError(GetString(Resource.String.scorecard_create_MissingClubError));
            }

            if (_selectedMarker == null)
            {
                ShowError(GetString(Resource.String.scorecard_create_MissingMarkerError));
            }
            else
            {
                validForm = true;
            }

            return validForm;
        }
        /// <summary>
        /// With the default titleId the dialog takes the create-screen title and the message when
        /// it is non-empty.
        /// </summary>
        private void ShowError(string message = null, int titleId = default(int))
        {

            var alert = new AlertDialogFragment()
                .SetPositiveButton(Android.Resource.String.Ok);

            if (titleId == default(int))
            {
                alert.SetTitle(Resource.String.scorecard_create_title);
                if (!string.IsNullOrEmpty(message))
                    alert.SetMessage(message);
            }


            alert.Show(FragmentManager, CreateAlertDialog);
        }

        /// <summary>
        /// True only for a non-zero club id from the intent.
        /// </summary>
        public bool RestrictedToSingleClub => _restrictedToClubId.GetValueOrDefault() != 0;
        /// <summary>
        /// Club whose eligible competitions are loaded; null when unrestricted and no course is
        /// chosen yet.
        /// </summary>
        public int? FilterByClubId => RestrictedToSingleClub ? _restrictedToClubId : _selectedClubCourse?.ClubId;

        /// <summary>
        /// Holds the running tasks and their cancellation sources and calls back into the parent
        /// fragment; the three services are settable properties it calls.
        /// </summary>
        public class WorkerFragment : BaseFragment
        {
            private CancellationTokenSource _createScorecardTaskCancellation;
            private Task<CreateScorecard> _createScorecardTask;
            private Task<GetEligibleCompetitionRoundsResponse> _getEligibleCompetitionRoundsTask;
            private CancellationTokenSource _getEligibleCompetitionRoundsTaskCancellation;

            /// <summary>
            /// Set from each eligible-competitions response; false when the response is null.
            /// </summary>
            public bool IsMultiCourseClub = false;
            /// <summary>
            /// Null before loading and after a club change; an empty list when the response has no
            /// markers.
            /// </summary>
            public IList<GetEligibleCompetitionRoundsResponse.MarkerRec> AvailableMarkers;

            public async Task CreateCardAsync()
            {
                // A create call that is still running makes later calls return without doing
                // anything.
                if (_createScorecardTask?.IsCompleted == false) return;

                // A local copy is kept so the finally block can tell whether the field still
                // refers to this run's source.
                var cancellationSource = _createScorecardTaskCancellation = new CancellationTokenSource();
                CreateScorecard card = null;

                ParentFragment.OnCreateCardTaskStarting();
                try
                {
                    // Uses the chosen interop country, else the profile's country; a difference
                    // sends the course through the interop service first.
                    var interopCountryCode = InteropHelper.GetSelectedCountry()?.Code ?? BaseApp.Profile.CountryCode;
                    // Both ids default to 0 when no marker is selected.
                    var markerId = ParentFragment._selectedMarker?.MarkerId ?? 0;
                    var courseId = ParentFragment._selectedMarker?.CourseId ?? 0;

                    if (interopCountryCode  != BaseApp.Profile.CountryCode)
                    {
                        // Registers the course and marker for the other country; Gender maps an
                        // empty string to "B", "Male" to "M" and any other value to "W".
                        var response = await InteropService.PostCourseMarkerByLocation(interopCountryCode, new InteropCourse
                        {
                            UID = ParentFragment._selectedClubCourse?.CourseUID,
                            Name = ParentFragment._selectedClubCourse.Name,
                            Club = ParentFragment._selectedClubCourse.InteropClub,
                            DistKM = ParentFragment._selectedClubCourse.Distance,
                            WHSUID = (Guid)ParentFragment._selectedClubCourse.WHSUID,

                        }, new InteropMarker
                        {
                            UID = (Guid)ParentFragment._selectedMarker.MarkerUID,
                            Name = ParentFragment._selectedMarker.Name,
                            CourseRating = (decimal)ParentFragment._selectedMarker.CourseRating,
                            SlopeRating = ParentFragment._selectedMarker.SlopeRating,
                            Holes = ParentFragment._selectedMarker.Holes,
                            Gender = ParentFragment._selectedMarker.Gender == "" ? "B" : ParentFragment._selectedMarker.Gender == "Male" ? "M" : "W",
                            WHSUID = (Guid)ParentFragment._selectedMarker.MarkerWHSUID,
                            LengthUnit = ParentFragment._selectedMarker.LengthUnit,

                        }, cancellationSource.Token);

                        // Both returned ids must be present to replace the local ones; e.g.
                        // CourseID 12 with no MarkerID keeps the original course and marker.
                        courseId = response.CourseID.HasValue && response.MarkerID.HasValue ? response.CourseID.Value : courseId;
                        markerId = response.CourseID.HasValue && response.MarkerID.HasValue ? response.MarkerID.Value : markerId;
                    }

                    // An empty array means no competition entry, used when no service or selection
                    // exists.
                    var selectedCompetitionRounds = new int[0];
                    if (ParentFragment._competitionSelectService?.SelectedCompetitionRounds != null)
                    {
                        selectedCompetitionRounds = ParentFragment._competitionSelectService.SelectedCompetitionRounds
                            .Select(x => x.CompetitionRoundId).ToArray();
                    }

                    // Kept in the field so the running-task guard sees it; the club id is the
                    // marker's club, else the restricted club.
                    _createScorecardTask = Task.Run(() => ScorecardService.CreateCard(
                        courseId,
                        ParentFragment._selectedMarker.ClubId ?? ParentFragment._restrictedToClubId,
                        selectedCompetitionRounds,
                        markerId,
                        ParentFragment._currentLocation?.Latitude,
                        ParentFragment._currentLocation?.Longitude,
                        ParentFragment._activationCode,
                        cancellationSource.Token));
                    card = await _createScorecardTask;
                }
                catch (TaskCanceledException)
                {
                    // Cancellation ends quietly with no error shown; the finally block still runs.
                    return;
                }
                catch (SolsaVia.Services.UnauthorizedAccessException)
                {
                    //Need login here
                    SecurityManager.RequireLogin(async () => await CreateCardAsync());
                    return;
                }
                catch (ServiceUnreachableException)
                {
                    ParentFragment.ShowError(GetString(Resource.String.offline_error_server));
                    return;
                }
                catch (Exception ex)
                {
                    var message = "Server: Unable to create a scorecard";
                    // ApiServiceException text is shown as-is; any other exception gets the fixed
                    // message.
                    if (ex is ApiServiceException) message = ex.Message;

                    ParentFragment.ShowError(message);
                    return;
                }
                finally
                {
                    // Clears the field only if no newer run has replaced it, then disposes this
                    // run's source.
                    if (cancellationSource == _createScorecardTaskCancellation)
                    {
                        _createScorecardTaskCancellation = null;
                    }
                    cancellationSource.Dispose();
                    // Runs before the result checks below, so Save is re-enabled even when the
                    // card turns out to be invalid.
                    ParentFragment.OnCreateCardTaskCompleted();
                }

                // A missing card or a non-positive ScoreCardId counts as failure; the server's
                // ErrorMessage is shown when it has one.
                if (card == null || (card?.ScoreCardId <= 0))
                {
                    if (string.IsNullOrWhiteSpace(card?.ErrorMessage))
                    {
                        ParentFragment.ShowError("Unable to create scorecard");
                    }
                    else
                    {
                        ParentFragment.ShowError(card?.ErrorMessage);
                    }
                    
                    return;
                }
                    

                ParentFragment?.OnCreateCardTaskResult();
            }

            /// <summary>
            /// Loads eligible rounds and markers for FilterByClubId, reporting start, completion,
            /// errors and result to the parent.
            /// </summary>
            public async Task GetEligibleCompetitions()
            {
                // If a task for getting eligible competitions is already ongoing, do nothing
                if (_getEligibleCompetitionRoundsTask?.IsCompleted == false) return;

                var getEligibleCompetitionRoundsTaskCancellation = _getEligibleCompetitionRoundsTaskCancellation = new CancellationTokenSource();
                IList<GetEligibleCompetitionRoundsResponse.EligibleCompetitionRoundRec> competitionRounds;

                try
                {
                    ParentFragment?.OnGetEligibleCompetitionRoundsTaskStarting();
                    // A null club filter is sent as 0; the other two filter arguments are null.
                    _getEligibleCompetitionRoundsTask = Task.Run(() => CompetitionService
                        .GetEligibleCompetitionsAsync(ParentFragment.FilterByClubId.GetValueOrDefault(), null, null, getEligibleCompetitionRoundsTaskCancellation.Token));
                    var response = await _getEligibleCompetitionRoundsTask;

                    // A null response gives false and empty lists instead of nulls.
                    IsMultiCourseClub = response?.IsMultiCourseClub ?? false;
                    AvailableMarkers = response?.Markers ?? Enumerable.Empty<GetEligibleCompetitionRoundsResponse.MarkerRec>().ToList();
                    competitionRounds = response?.EligibleCompetitionRounds ?? Enumerable.Empty<GetEligibleCompetitionRoundsResponse.EligibleCompetitionRoundRec>().ToList();
                }
                catch (TaskCanceledException)
                {
                    return;
                }
                catch (SolsaVia.Services.UnauthorizedAccessException)
                {
                    //Need login here
                    SecurityManager.RequireLogin(async () => await GetEligibleCompetitions());
                    return;
                }
                catch (ServiceUnreachableException ex)
                {
                    ParentFragment?.OnGetEligibleCompetitionRoundsTaskError(ex);
                    return;
                }
                catch (Exception)
                {
                    // Any other failure reports the generic unknown-error string through the
                    // string overload.
                    ParentFragment?.OnGetEligibleCompetitionRoundsTaskError(Context.GetString(Resource.String.exception_unknown));
                    return;
                }
                finally
                {
                    if (getEligibleCompetitionRoundsTaskCancellation == _getEligibleCompetitionRoundsTaskCancellation)
                    {
                        _createScorecardTaskCancellation = null;
                    }

                    // Disposed on every path; the completion callback then hides the progress bar.
                    getEligibleCompetitionRoundsTaskCancellation.Dispose();
                    ParentFragment?.OnGetEligibleCompetitionRoundsTaskCompleted();
                }

                // Reached only when no exception was caught above.
                ParentFragment?.OnGetEligibleCompetitionRoundsTaskResult(competitionRounds);
            }

            /// <summary>
            /// Null when this worker is hosted by any other kind of fragment.
            /// </summary>
            private MemberScorecardDetailFragment ParentFragment => base.ParentFragment as MemberScorecardDetailFragment;
            /// <summary>
            /// Sums PlayerEntryFee over rounds whose id is selected and whose MarkerId is in that
            /// selection's MarkerIds; e.g. round 5, marker 3, fee 10, selected with markers [3,4]
            /// gives 10, while [4] gives 0. Needs the competition service to be loaded.
            /// </summary>
            public decimal TotalFee => ParentFragment._competitionSelectService.CompetitionRounds
                .Where(cr => ParentFragment._competitionSelectService.SelectedCompetitionRounds.Any(sc => sc.CompetitionRoundId == cr.CompetitionRoundId && cr.MarkerId != null && sc.MarkerIds.Contains((int)cr.MarkerId)))
                .Select(cr => cr.PlayerEntryFee)?.Sum() ?? decimal.Zero;

            public IScorecardService ScorecardService { get; set; }
            public IInteropService InteropService { get; set; }
            public ICompetitionService CompetitionService { get; set; }
        }

        /// <summary>
        /// Forwards each scroll event to the delegate passed to its constructor.
        /// </summary>
        private class RecyclerViewOnScrollListener : RecyclerView.OnScrollListener
        {
            private readonly Action<RecyclerView, int, int> _handler;

            public RecyclerViewOnScrollListener(Action<RecyclerView, int, int> handler)
            {
                _handler = handler;
            }

            public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
            {
                base.OnScrolled(recyclerView, dx, dy);
                // A null handler makes scrolling do nothing beyond the base call.
                _handler?.Invoke(recyclerView, dx, dy);
            }
        }
    }
}
