/*
 * Shows a list of markers and their playing handicaps for one course, filtered by gender, by nine
 * or eighteen holes, and by handicap index. The course arrives in the intent as JSON. OnCreate
 * finds or creates a retained WorkerFragment, restores the progress bar state and wires the filter
 * controls. OnStart loads the player profile, which can preset the handicap and gender filters,
 * and then loads the markers if none are held yet. Each filter change calls LoadMarkersAsync,
 * which reads the activity's filter fields, calls the service and reports back through the On…Task
 * callbacks on the UI thread. Because the fragment is retained, its Markers outlive a recreated
 * activity.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Snackbar;
using SolsaVia.Core.Entities;
using SolsaVia.Services;
using SolsaVia.Utils;
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using AndroidX.Fragment.App;
using System.Collections.Generic;
using Macaron.Widgets;
using Google.Android.Material.TextField;
using Android.Content;
using Android.Text;
using Orientation = Android.Widget.Orientation;
using Android.Views;
using SolsaVia.MyGolf.Mobile.Utils;
using Android.Util;

namespace SolsaVia.MyGolf.Mobile.UI.Clubs
{
    /// <summary>
    /// AdjustResize makes the window shrink when the soft keyboard opens, so the filter inputs and
    /// list stay reachable while the handicap index is edited.
    /// </summary>
    [Activity(Theme = "@style/Theme.MyGolf", WindowSoftInputMode = SoftInput.AdjustResize)]
    public class MarkersActivity : SubActivity
    {
        /// <summary>
        /// Bundle key under which OnSaveInstanceState stores the progress bar's ViewStates as an
        /// int, which OnCreate then reads back.
        /// </summary>
        private const string ProgressBarVisibilityKey = "solsavia.progressBarVisibility";
        /// <summary>
        /// Tag used to find the retained WorkerFragment again after the activity is recreated, so
        /// that a second instance is not added.
        /// </summary>
        private const string WorkerTag = "WorkerFragment";

        private Gender _genderFilter = Gender.Male;
        private decimal? _handicapFilter;
        /// <summary>
        /// Starts as false (eighteen holes) to match the radio button that OnCreate checks by
        /// default.
        /// </summary>
        private bool? _nineHoleFilter = false;

        private Course _course;

        private Snackbar _errorSnackbar;

        private ViewGroup _mainLayout;
        private ProgressBar _progressBar;
        private RecyclerView _clubRecyclerView;

        private WorkerFragment _workerFragment;

        private RadioGroup _genderRadioGroup;
        private RadioGroup _holesRadioGroup;
        private TextInputEditText _handicapIndexTextInput;

        /// <summary>
        /// Runs the service calls and holds their results. Since it is retained, it keeps Markers
        /// and Profile across activity recreation, and it reaches the current activity through the
        /// Activity property on each callback.
        /// </summary>
        public class WorkerFragment : BaseFragment
        {
            private Task<IList<MarkerPlayingHandicap>> _loadMarkersTask;
            private CancellationTokenSource _loadMarkersTaskCancellation;

            private Task<SolsaVia.Core.Entities.PlayerProfile> _getProfileTask;
            private CancellationTokenSource _playerProfileTaskCancellation;

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);

                RetainInstance = true;
            }

            public override void OnDestroy()
            {
                base.OnDestroy();

                // With RetainInstance set, this runs when the fragment is really removed rather
                // than on a configuration change, and it aborts any pending marker load.
                _loadMarkersTaskCancellation?.Cancel();
            }

            /// <summary>
            /// Debounces and supersedes requests. Each call cancels the previous one, so with rapid
            /// filter changes only the last call still in its 300 ms wait goes on to hit the
            /// service.
            /// </summary>
            public async Task LoadMarkersAsync()
            {
                _loadMarkersTaskCancellation?.Cancel();

                var cancellationTokenSource = _loadMarkersTaskCancellation = new CancellationTokenSource();

                try
                {
                    await Task.Delay(300, cancellationTokenSource.Token);
                }
                catch (TaskCanceledException)
                {
                    // A call cancelled during the wait returns without any callbacks, so the
                    // progress bar is neither shown nor hidden for it.
                    return;
                }

                Activity?.RunOnUiThread(() => Activity?.OnLoadMarkersTaskStarting());

                try
                {
                    // If no MarkersActivity is attached, Markers keeps its old value, but the
                    // finally block and the result callback still run.
                    if (Activity != null)
                    {
                        var selectedCountry = InteropHelper.GetSelectedCountry();

                        _loadMarkersTask = Task.Run(() => MyGolfService.LoadMarkersAndPlayingHandicap(Activity._course.Id,
                            Activity._genderFilter,
                            Activity._nineHoleFilter,
                            Activity._handicapFilter,
                            Activity._course.CourseUID,
                            selectedCountry.Code,
                            cancellationTokenSource.Token));

                        Markers = await _loadMarkersTask;
                    }
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (SolsaVia.Services.UnauthorizedAccessException)
                {
                    // Asks for login and passes a retry that reruns this whole method, including
                    // its delay, once the user is signed in.
                    SecurityManager.RequireLogin(async () => { await LoadMarkersAsync(); });
                    return;
                }
                catch (Exception ex)
                {
                    Activity?.RunOnUiThread(() => Activity?.OnLoadMarkersTaskError(ex));
                    return;
                }
                finally
                {
                    // Clears the field only if no newer call has already replaced it, so a later
                    // request's token source stays cancellable by CancelFindTask and OnDestroy.
                    if (cancellationTokenSource == _loadMarkersTaskCancellation) _loadMarkersTaskCancellation = null;

                    cancellationTokenSource.Dispose();

                    // The finally block runs on success, error, cancellation and unauthorized
                    // exits alike, so the progress bar is always hidden once it has been shown.
                    Activity?.RunOnUiThread(() => Activity?.OnLoadMarkersTaskCompleted());
                }

                // Reached only when the load succeeded, so the list is refreshed only with a
                // completed result.
                Activity?.RunOnUiThread(() => Activity?.OnLoadMarkersTaskResult());
            }

            public async Task GetPlayerProfileAsync()
            {
                var cancellationTokenSource = _playerProfileTaskCancellation = new CancellationTokenSource();

                // Read here, on the calling thread, before Task.Run, and the value is then
                // captured for the service call.
                var screenDensity = (int)Resources.DisplayMetrics.DensityDpi;

                Activity?.RunOnUiThread(() => Activity?.OnGetPlayerProfileTaskStarting());

                try
                {
                    _getProfileTask = Task.Run(() => MyGolfService.GetPlayerProfileAsync(screenDensity, cancellationTokenSource.Token));

                    Profile = await _getProfileTask;
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (SolsaVia.Services.UnauthorizedAccessException)
                {
                    SecurityManager.RequireLogin(async () => { await GetPlayerProfileAsync(); });
                    return;
                }
                catch (Exception ex)
                {
                    Activity?.RunOnUiThread(() => Activity?.OnGetPlayerProfileTaskError(ex));
                    return;
                }
                finally
                {
                    if (cancellationTokenSource == _playerProfileTaskCancellation) _playerProfileTaskCancellation = null;
                    cancellationTokenSource.Dispose();

                    Activity?.RunOnUiThread(() => Activity?.OnGetPlayerProfileTaskCompleted());
                }

                // Reached only on success. The activity's result handler then reads Profile.
                Activity?.RunOnUiThread(() => Activity?.OnGetPlayerProfileTaskResult());
            }

            /// <summary>
            /// Cancels the pending or running marker load. During the delay this makes the request
            /// drop silently.
            /// </summary>
            public void CancelFindTask()
            {
                _loadMarkersTaskCancellation?.Cancel();
            }

            private MarkersActivity Activity
            {
                get { return base.Activity as MarkersActivity; }
            }

            public IList<MarkerPlayingHandicap> Markers
            {
                get;
                private set;
            }

            public bool IsRunningFindTask
            {
                // This is false both when no load has started (null compares unequal to false) and
                // when the last task has finished.
                get { return _loadMarkersTask?.IsCompleted == false; }
            }

            public SolsaVia.Core.Entities.PlayerProfile Profile
            {
                get;
                private set;
            }

            public IMyGolfService MyGolfService
            {
                get;
                set;
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var fragmentManager = SupportFragmentManager;

            // After a configuration change the retained fragment is still registered under
            // WorkerTag, so it is reused together with its loaded Markers.
            _workerFragment = fragmentManager.FindFragmentByTag(WorkerTag) as WorkerFragment;

            if (_workerFragment == null)
            {
                _workerFragment = new WorkerFragment();

                var transaction = fragmentManager.BeginTransaction();

                transaction.Add(_workerFragment, WorkerTag);
                transaction.Commit();
            }

            var courseJson = Intent.GetStringExtra("solsavia.course");

            _course = JsonConvert.DeserializeObject<Course>(courseJson);

            SetContentView(Resource.Layout.frag_markers);

            Title = _course.Name;

            InitializeToolbar();

            _mainLayout = FindViewById<ViewGroup>(Resource.Id.mainLayout);
            _progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);

            _genderRadioGroup = FindViewById<RadioGroup>(Resource.Id.genderFilter);
            // The default selection is made before the handler is attached, so setting it does not
            // trigger a marker load. The same applies to the holes group below.
            _genderRadioGroup.Check(Resource.Id.genderFilterMenMarkersActivity);
            _genderRadioGroup.CheckedChange += OnGenderCheckedChange;

            _holesRadioGroup = FindViewById<RadioGroup>(Resource.Id.holesFilter);
            _holesRadioGroup.Check(Resource.Id.holesFilterPlayerEighteenFilterMarkersActivity);
            _holesRadioGroup.CheckedChange += OnHolesCheckedChange;

            _handicapIndexTextInput = FindViewById<TextInputEditText>(Resource.Id.handicapIndex);
            _handicapIndexTextInput.AfterTextChanged += OnHandicapIndexAfterTextChanged;

            _clubRecyclerView = FindViewById<RecyclerView>(Resource.Id.clubRecyclerView);
            _clubRecyclerView.SetLayoutManager(new LinearLayoutManager(this));

            _clubRecyclerView.AddItemDecoration(new SkippingLastDividerItemDecoration(this, Orientation.Vertical));

            _clubRecyclerView.AddOnScrollListener(new RecyclerViewOnScrollListener(OnRecyclerViewScrolled));

            if (savedInstanceState != null)
            {
                // Falls back to the bar's current visibility if the key is missing, and restores
                // it so that a load still running across a rotation keeps its spinner.
                var progressBarVisibility = (ViewStates)savedInstanceState.GetInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);

                SetProgressBarVisibilityInternal(progressBarVisibility == ViewStates.Visible);
            }

            // When the retained fragment already holds results, they are shown at once instead of
            // waiting for OnStart.
            if (_workerFragment.Markers != null)
            {
                OnLoadMarkersTaskResult();
            }
        }

        private async void OnHandicapIndexAfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            string text = (sender as TextInputEditText).Text;

            // The return value is ignored. The filter takes whatever value the parse writes out.
            ScorecardUtils.TryParseHandicapIndex(text, out decimal? handicapIndex);

            // Skips empty input and values equal to the current filter. For example, when the
            // profile result writes 12.4 into the field, the filter is already 12.4, so no extra
            // load starts.
            if (string.IsNullOrEmpty(text) || _handicapFilter == handicapIndex)
            {
                return;
            }

            _handicapFilter = handicapIndex;

            await _workerFragment.LoadMarkersAsync();
        }

        private async void OnHolesCheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            _nineHoleFilter = e.CheckedId == Resource.Id.holesFilterPlayerNineFilterMarkersActivity;

            await _workerFragment.LoadMarkersAsync();
        }

        private async void OnGenderCheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            // Any checked id other than the woman button maps to Male.
            _genderFilter = e.CheckedId == Resource.Id.genderFilterWomanMarkersActivity ? Gender.Female : Gender.Male;

            await _workerFragment.LoadMarkersAsync();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            outState.PutInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
        }

        /// <summary>
        /// Runs every time the activity becomes visible, so the profile is fetched again each time.
        /// </summary>
        protected async override void OnStart()
        {
            base.OnStart();

            // Awaited first so that the profile's handicap and gender can update the filters
            // before the first marker load is issued.
            await _workerFragment.GetPlayerProfileAsync();

            // Skips the load when retained results already exist, for example after a rotation.
            if (_workerFragment.Markers == null)
            {
                await _workerFragment.LoadMarkersAsync();
            }
        }

        /// <summary>
        /// Left empty so that this screen applies no close indicator of its own.
        /// </summary>
        protected override void SetHomeAsCloseIndicator()
        {
        }

        private void SetProgressBarVisibilityInternal(bool visible)
        {
            _progressBar.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Reuses the adapter already attached to the list. Otherwise it creates one and attaches
        /// it, so later results replace the contents of the same adapter.
        /// </summary>
        private MarkersAdapter CreateAdapterIfNeeded()
        {
            if (_clubRecyclerView.GetAdapter() is MarkersAdapter adapter)
            {
                return adapter;
            }

            adapter = new MarkersAdapter(((App)Application).ComponentContext);

            _clubRecyclerView.SetAdapter(adapter);

            return adapter;
        }

        /// <summary>
        /// Closes the keyboard only on vertical movement while the user is dragging, not while the
        /// list settles or scrolls from code, and only when a text field has focus. It then clears
        /// that focus.
        /// </summary>
        private void OnRecyclerViewScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            if (dy != 0)
            {
                if (CurrentFocus is EditText && recyclerView.ScrollState == RecyclerView.ScrollStateDragging)
                {
                    // The using block disposes the managed wrapper for the input method manager
                    // after the call.
                    using (var inputMethodManager = InputMethodManager.FromContext(this))
                    {
                        inputMethodManager.HideSoftInputFromWindow(CurrentFocus.WindowToken, HideSoftInputFlags.NotAlways);
                    }

                    CurrentFocus.ClearFocus();
                }
            }
        }

        /// <summary>
        /// Adapts RecyclerView's scroll callback to a delegate, so the activity can handle
        /// scrolling in a private method.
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

                _handler?.Invoke(recyclerView, dx, dy);
            }
        }

        #region GetPlayerProfileCallbacks

        private void OnGetPlayerProfileTaskResult()
        {
            // If the profile's handicap label parses, it becomes the filter and the field text.
            // Setting the text fires the text handler, which then finds the value unchanged and
            // does not reload.
            if (ScorecardUtils.TryParseHandicapIndex(_workerFragment.Profile.HandicapLabel, out decimal? handicapIndex))
            {
                var handicapChanged = _handicapFilter != handicapIndex;

                _handicapFilter = handicapIndex;

                _handicapIndexTextInput.Text = ScorecardUtils.GetHandicapIndexText(_handicapFilter);

                // Markers already shown were loaded for a different index, so they are reloaded.
                if (handicapChanged && _workerFragment.Markers != null)
                {
                    _ = _workerFragment.LoadMarkersAsync();
                }
            }
            else
            {
                _handicapIndexTextInput.Text = null;
            }

            // The gender comes from the signed-in user held by SecurityManager, not from the
            // profile that was just fetched.
            var gender = SecurityManager.User.Profile.Gender;

            if (gender == Gender.Female)
            {
                _genderFilter = Gender.Female;

                // Checking the button fires OnGenderCheckedChange, which starts a marker load. A
                // male user keeps the default selection, which triggers nothing.
                _genderRadioGroup.Check(Resource.Id.genderFilterWomanMarkersActivity);
            }
        }

        private void OnGetPlayerProfileTaskCompleted()
        {
        }

        private void OnGetPlayerProfileTaskError(Exception ex)
        {
        }

        private void OnGetPlayerProfileTaskStarting()
        {

        }

        #endregion GetPlayerProfileCallbacks

        #region LoadMarkersTaskCallbacks

        /// <summary>
        /// Shows the fragment's current Markers in the list, creating the adapter on first use.
        /// </summary>
        private void OnLoadMarkersTaskResult()
        {
            var markers = _workerFragment.Markers;

            var adapter = CreateAdapterIfNeeded();

            adapter.SetResults(markers);
        }

        private void OnLoadMarkersTaskCompleted()
        {
            // Called from the fragment's finally block, so it runs after success, errors and
            // cancellations that happen after the wait.
            SetProgressBarVisibilityInternal(false);
        }

        private void OnLoadMarkersTaskError(Exception ex)
        {
            var messageId = 0;

            // Unreachable-service errors show a sign-in error message when the device is connected
            // and an offline message otherwise. Any other exception gets a generic message.
            if (ex is ServiceUnreachableException sue)
            {
                var innerException = sue.InnerException;
                var innerExceptionType = innerException?.GetType();

                // do not display snackbar if exception is SocketException
                if (innerExceptionType?.FullName == "Java.Net.SocketException") return;

                messageId = IsConnected ? Resource.String.common_signin_error : Resource.String.offline_mode_on_message;
            }
            else
            {
                messageId = Resource.String.common_google_play_services_unknown_issue;
            }

            // A short snackbar anchored to the main layout. The reference is kept in
            // _errorSnackbar.
            _errorSnackbar= Snackbar.Make(_mainLayout, messageId, Snackbar.LengthShort);
            _errorSnackbar.Show();
        }

        private void OnLoadMarkersTaskStarting()
        {
            // Runs only after the 300 ms wait has passed without a newer request replacing this
            // one.
            SetProgressBarVisibilityInternal(true);
        }

        #endregion LoadMarkersTaskCallbacks
    }
}
