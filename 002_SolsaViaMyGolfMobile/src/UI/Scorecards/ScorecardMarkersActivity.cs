/*
 * Lets the user pick a scorecard marker and returns it to the caller as JSON in the activity
 * result. Markers are loaded either through the interop service by course UID or through the
 * scorecard service by club and course. They are then narrowed by course, by nine or eighteen
 * holes and by an optional list of marker ids. A retained WorkerFragment owns the load, its
 * cancellation and the results, so they survive activity recreation. The worker reports back on
 * the UI thread in a fixed order: Starting shows the progress bar, Completed hides it, and Result
 * binds the list and the course spinner. Errors go to a snackbar instead. The course spinner and
 * the holes radio group update the activity's filter fields and then re-run the worker's loading
 * or filtering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Interop;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.Environment.Configuration;
using SolsaVia.MyGolf.Mobile.Utils;
using SolsaVia.Services;
using Google.Android.Material.Snackbar;
using Macaron.Widgets;
using Newtonsoft.Json;
using Exception = System.Exception;
using UnauthorizedAccessException = SolsaVia.Services.UnauthorizedAccessException;

namespace SolsaVia.MyGolf.Mobile.UI.Scorecards
{
    /// <summary>
    /// AdjustResize makes the window shrink when the soft keyboard opens, so it does not cover the
    /// content.
    /// </summary>
    [Activity(Theme = "@style/Theme.MyGolf", WindowSoftInputMode = SoftInput.AdjustResize)]
    public class ScorecardMarkersActivity : SecondaryActivity
    {
        /// <summary>
        /// Bundle key for the progress bar's visibility; OnCreate reads it back so a recreated
        /// activity shows the same loading state.
        /// </summary>
        private const string ProgressBarVisibilityKey = "solsavia.progressBarVisibility";
        /// <summary>
        /// Tag used to find the retained worker after recreation, so only one worker is ever added
        /// per activity.
        /// </summary>
        private const string WorkerTag = "WorkerFragment";

        /// <summary>
        /// Fragment without a view that holds the load state and results; its Activity property
        /// always points at the current host, which may be null while detached.
        /// </summary>
        public class WorkerFragment : BaseFragment
        {
            /// <summary>
            /// Service call of the latest load; IsRunningFindTask reads its completion state.
            /// </summary>
            private Task<GetMarkersResponse> _loadMarkersTask;
            /// <summary>
            /// Source for the newest LoadMarkersAsync call; each call replaces it and cancels the
            /// one before.
            /// </summary>
            private CancellationTokenSource _loadMarkersTaskCancellation;

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);

                // Optional JSON int list of marker ids; when it is present and non-empty, both
                // loading and filtering keep only those markers.
                if (Activity.Intent.HasExtra("solsavia.scorecard.markerIds"))
                {
                    FilterByMarkerIds = JsonConvert.DeserializeObject<IList<int>>(Activity.Intent.GetStringExtra("solsavia.scorecard.markerIds"));
                }

                // Keeping the instance across configuration changes means loaded markers are not
                // fetched again after a rotation.
                RetainInstance = true;
            }

            public override void OnDestroy()
            {
                base.OnDestroy();

                // Stops a pending delay or service call once the fragment is gone.
                _loadMarkersTaskCancellation?.Cancel();
            }

            /// <summary>
            /// Cancels any earlier load, shows progress, waits 300 ms, calls one of the services,
            /// then narrows the markers by preselected course and by marker ids. On success
            /// Completed and then Result are posted; on a failure after the delay only Completed is
            /// posted.
            /// </summary>
            public async Task LoadMarkersAsync()
            {
                // Cancelling the previous call makes its delay or service call end with
                // cancellation, so only the newest call goes on to write results.
                _loadMarkersTaskCancellation?.Cancel();
                // A local copy is kept so the finally block can dispose exactly this call's source
                // and tell whether a newer call has replaced the field.
                var loadMarkersTaskCancellation = _loadMarkersTaskCancellation = new CancellationTokenSource();

                // informs the user we are loading something
                Activity?.RunOnUiThread(() => Activity?.OnLoadMarkersTaskStarting());

                // defer the task a moment so that we don't see a dialog flash, but
                // make this cancelable too
                try
                {
                    await Task.Delay(300, loadMarkersTaskCancellation.Token);
                }
                catch (TaskCanceledException)
                {
                    // A cancelled delay returns before the try, so this call posts neither
                    // Completed nor Result and its source is not disposed here.
                    return;
                }

                try
                {
                    // With no host activity nothing is loaded; the finally and result callbacks
                    // then do nothing because of the null-conditional calls.
                    if (Activity != null)
                    {
                        // Falls back to the profile's country when no interop country is selected;
                        // only Code is used below.
                        var selectedCountry =
                            InteropHelper.GetSelectedCountry() ??
                            new InteropCountry
                            {
                                Name = BaseApp.Profile.Country.ToString(),
                                Code = BaseApp.Profile.CountryCode
                            };

                        // The interop path is taken only with no club id (null or 0) and a course
                        // UID. For example, no club extra and a UID present gives
                        // GetMarkersByCourseUId, while club id 12 gives the club path.
                        if ((Activity._clubId ?? 0) == 0 && Activity._interopCourseUID.HasValue)
                        {
                            _loadMarkersTask = Task.Run(() => InteropService.GetMarkersByCourseUId(
                                    selectedCountry.Code,
                                    Activity._interopCourseUID.Value, Activity._interopCourseName,
                                    loadMarkersTaskCancellation.Token));
                        }
                        else 
                        {
                        // With a club id, that club's markers are requested with the course id as
                        // it stands, which may be null; without one, the parameterless overload is
                        // used.
                        _loadMarkersTask = Task.Run(() => Activity._clubId.HasValue
                            ? ScorecardService.GetMarkers(Activity._clubId.Value, Activity._courseId, true,
                                loadMarkersTaskCancellation.Token)
                            : ScorecardService.GetMarkers(loadMarkersTaskCancellation.Token));
                        }
                        // The response is stored before filtering, so Courses and later calls to
                        // LoadFilteredMarkers read this new response.
                        MarkersResponse = await _loadMarkersTask;

                        var preselectedCourseId = Activity?._courseId;
                        // Only a positive course id narrows the list; 0 or null keeps markers of
                        // every course.
                        if (preselectedCourseId.HasValue && preselectedCourseId.Value > 0)
                        {
                            FilteredMarkers =
                                MarkersResponse.Markers?.Where(m => m.CourseId == preselectedCourseId.Value)
                                    .ToList();
                        }
                        else
                        {
                            FilteredMarkers = MarkersResponse.Markers;
                        }

                        // The marker-id filter runs only when both lists are non-empty, so an
                        // empty id list keeps everything.
                        if (FilterByMarkerIds != null && FilterByMarkerIds.Count > 0 &&
                            FilteredMarkers != null && FilteredMarkers.Count > 0)
                        {
                            FilteredMarkers = FilteredMarkers.Where(m => FilterByMarkerIds.Contains(m.MarkerId.Value)).ToList();
                        }

                        // The service can report a problem as text in the response rather than
                        // throwing; it is shown, and the result is still delivered afterwards.
                        if (!string.IsNullOrEmpty(MarkersResponse?.ErrorMessage))
                        {
                            Activity?.RunOnUiThread(() => Activity?.OnLoadMarkersTaskError(MarkersResponse?.ErrorMessage));
                        }
                    }
                }
                catch(OperationCanceledException)
                {
                    return;
                }
                catch (UnauthorizedAccessException)
                {
                    // Asks for login and runs the whole load again as the callback; this call
                    // posts no Result.
                    SecurityManager.RequireLogin(async () => await LoadMarkersAsync());
                    return;
                }
                catch (Exception ex)
                {
                    // Other failures go to the exception overload, which picks the message.
                    Activity?.RunOnUiThread(() => Activity?.OnLoadMarkersTaskError(ex));
                    return;
                }
                finally
                {
                    // Clears the field only if no newer call has replaced it; otherwise the newer
                    // call's source would be dropped and could no longer be cancelled.
                    if (loadMarkersTaskCancellation == _loadMarkersTaskCancellation)
                    {
                        _loadMarkersTaskCancellation = null;
                    }
                    loadMarkersTaskCancellation.Dispose();

                    // Runs on every exit after the delay, errors included, so the progress bar is
                    // hidden again.
                    Activity?.RunOnUiThread(() => Activity?.OnLoadMarkersTaskCompleted());
                }
                // Reached only when no catch block returned.
                Activity?.RunOnUiThread(() => Activity?.OnLoadMarkersTaskResult());
            }
            /// <summary>
            /// Re-filters the already loaded response in memory without a service call; with no
            /// markers at all it only sets the empty text and returns, leaving the progress bar
            /// untouched.
            /// </summary>
            public void LoadFilteredMarkers()
            {
                var allMarkers = MarkersResponse?.Markers ?? Enumerable.Empty<GetMarkersResponse.MarkerRec>().ToList();

                if (allMarkers.Count == 0)
                {
                    Activity.EmptyText = GetString(Resource.String.NoMarkers_Message);
                    return;
                }

                Activity?.RunOnUiThread(() => Activity?.OnLoadMarkersTaskStarting());
                try
                {
                    var filterByNineHoles = Activity._nineHoleFilter;
                    var filterByCourseId = Activity._courseId;

                    // A null nine-hole filter keeps both kinds of marker. True keeps only 9-hole
                    // markers and false keeps only 18-hole ones. No course id (null or 0) keeps every
                    // course; the competition rounds' markers still apply.
                    FilteredMarkers =
                        MarkersResponse?.Markers.Where(m =>
                            (!filterByNineHoles.HasValue || filterByNineHoles.Value && m.IsNineHole || !filterByNineHoles.Value && !m.IsNineHole) &&
                            (filterByCourseId.GetValueOrDefault() <= 0 || filterByCourseId == m.CourseId) && (FilterByMarkerIds == null || FilterByMarkerIds.Count == 0 || FilterByMarkerIds.Contains(m.MarkerId.Value))
                        ).ToList();
                }
                finally
                {
                    Activity?.RunOnUiThread(() => Activity?.OnLoadMarkersTaskCompleted());
                }

                Activity?.RunOnUiThread(() => Activity?.OnLoadMarkersTaskResult());
            }

            /// <summary>
            /// Cancels the current load, if any, through the same source that LoadMarkersAsync
            /// checks.
            /// </summary>
            public void CancelFindTask()
            {
                _loadMarkersTaskCancellation?.Cancel();
            }

            /// <summary>
            /// Typed host; it is null while detached, which is why the callbacks go through ?.
            /// </summary>
            private ScorecardMarkersActivity Activity => base.Activity as ScorecardMarkersActivity;
            public string ErrorMessage { get; private set; }
            public GetMarkersResponse MarkersResponse { get; private set; }
            public IList<GetMarkersResponse.MarkerRec> FilteredMarkers { get; private set; }
            /// <summary>
            /// True while a started service call is unfinished; false when none has been started.
            /// </summary>
            public bool IsRunningFindTask => _loadMarkersTask?.IsCompleted == false;
            public PlayerProfile Profile { get; private set; }
            public IList<int> FilterByMarkerIds { get; private set; }
            public IScorecardService ScorecardService { get; set; }
            public IInteropService InteropService { get; set; }
        }

        /// <summary>
        /// Forwards RecyclerView scroll callbacks to a delegate.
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

        /// <summary>
        /// Null until the holes radio group changes; true keeps 9-hole markers and false keeps
        /// 18-hole ones.
        /// </summary>
        private bool? _nineHoleFilter;
        private Snackbar _errorSnackbar;
        private ViewGroup _mainLayout;
        private ProgressBar _progressBar;
        private RecyclerView _clubRecyclerView;
        private WorkerFragment _workerFragment;
        private RadioGroup _holesRadioGroup;
        private Spinner _courseFilterSpinner;
        private Group _contentGroup;
        /// <summary>
        /// Null when the intent extra is absent; _courseId is also reassigned when a course is
        /// picked in the spinner.
        /// </summary>
        private int? _clubId, _courseId;
        /// <summary>
        /// Set only when both the UID extra and the name extra are present.
        /// </summary>
        private Guid? _interopCourseUID;
        private String _interopCourseName;
        private TextView _noDataText;

        /// <summary>
        /// Setting null or empty hides the no-data text; any other value shows it.
        /// </summary>
        public string EmptyText
        {
            get => _noDataText.Text;
            set
            {
                _noDataText.Text = value;
                _noDataText.Visibility = string.IsNullOrEmpty(value) ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        /// <summary>
        /// Builds a new list on every read from the current response: courses sorted by name, "All
        /// Courses" at index 0, and the interop course at index 1 when the intent carries a UID.
        /// For example, courses B and A give [All, A, B]. The result is a List, which the callers'
        /// casts rely on.
        /// </summary>
        public IList<CourseRec> Courses
        {
            get
            {
                var ret =
                    _workerFragment.MarkersResponse?.Courses == null
                        ? Enumerable.Empty<CourseRec>().ToList()
                        : _workerFragment.MarkersResponse?.Courses.OrderBy(co => co.Name)
                            .Select(co => new CourseRec {CourseId = co.CourseId, CourseName = co.Name}).ToList();

                // insert an empty record for the "All Courses" list item
                ret.Insert(0, new CourseRec {CourseId = null, CourseName = GetString(Resource.String.AllCourses)});

                if (Intent.HasExtra("solsavia.interopCourseUID"))
                {
                    ret.Insert(1, new CourseRec { CourseUID = _interopCourseUID, CourseName = _interopCourseName});
                }

                return ret;
            }
        }

        /// <summary>
        /// Reads the intent extras, reuses or adds the worker, binds the views, restores the
        /// progress state, and binds any results the retained worker already holds.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (Intent.HasExtra("solsavia.clubId"))
            {
                // GetIntExtra's default of 0 is used only if the extra has a non-int value,
                // because presence was checked first.
                _clubId = Intent.GetIntExtra("solsavia.clubId", 0);
            }

            if (Intent.HasExtra("solsavia.courseId"))
            {
                _courseId = Intent.GetIntExtra("solsavia.courseId", 0);
            }

            if (Intent.HasExtra("solsavia.interopCourseUID") && Intent.HasExtra("solsavia.interopCourseName"))
            {
                // Guid.Parse throws FormatException when the extra is not a GUID string.
                _interopCourseUID = Guid.Parse(Intent.GetStringExtra("solsavia.interopCourseUID"));
                _interopCourseName = Intent.GetStringExtra("solsavia.interopCourseName");
            }

            // Reusing the retained worker after recreation avoids starting a second loader and
            // keeps loaded results.
            _workerFragment = SupportFragmentManager.FindFragmentByTag(WorkerTag) as WorkerFragment;
            if (_workerFragment == null)
            {
                _workerFragment = new WorkerFragment();
                // Commit is scheduled, so the worker's own OnCreate, which reads the marker-id
                // extra, runs after this method.
                SupportFragmentManager.BeginTransaction().Add(_workerFragment, WorkerTag).Commit();
            }

            SetContentView(Resource.Layout.ActivityScorecardMarkers);
            Title = "Choose a marker";

            InitializeToolbar();

            _mainLayout = FindViewById<ViewGroup>(Resource.Id.mainContent);
            _progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);

            _courseFilterSpinner = FindViewById<Spinner>(Resource.Id.courseSpinner);

            _holesRadioGroup = FindViewById<RadioGroup>(Resource.Id.locationRadioGroup);
            // Each holes change re-filters the loaded markers in memory.
            _holesRadioGroup.CheckedChange += OnHolesCheckedChange;

            _noDataText = FindViewById<TextView>(Resource.Id.noData);
            _contentGroup = FindViewById<Group>(Resource.Id.contentGroup);
            _clubRecyclerView = FindViewById<RecyclerView>(Resource.Id.clubRecyclerView);
            _clubRecyclerView.SetLayoutManager(new LinearLayoutManager(this));
            _clubRecyclerView.AddItemDecoration(new SkippingLastDividerItemDecoration(this,
                Orientation.Vertical));
            _clubRecyclerView.AddOnScrollListener(
                new RecyclerViewOnScrollListener(OnRecyclerViewScrolled));

            if (savedInstanceState != null)
            {
                // Falls back to the bar's current visibility when the key is missing.
                var progressBarVisibility = (ViewStates) savedInstanceState.GetInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
                SetProgressBarVisibilityInternal(progressBarVisibility == ViewStates.Visible);
            }

            // A retained worker that already has results is bound now, and OnStart then skips
            // loading.
            if (_workerFragment.FilteredMarkers != null)
            {
                OnLoadMarkersTaskResult();
            }
        }

        /// <summary>
        /// Any checked id other than location9 counts as the 18-hole choice.
        /// </summary>
        private void OnHolesCheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            _nineHoleFilter = e.CheckedId == Resource.Id.location9;

            _workerFragment.LoadFilteredMarkers();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            outState.PutInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
        }

        /// <summary>
        /// Loads only when no results exist yet, then preselects the course from the intent and
        /// re-filters.
        /// </summary>
        protected override async void OnStart()
        {
            base.OnStart();

            if (_workerFragment.FilteredMarkers == null)
            {
                await _workerFragment.LoadMarkersAsync();
            }

            // select the course that was provided in the bundle (if available)
            if (Courses?.Count == 0)
                return;

            // A positive course id takes precedence over the interop UID. For example, course 5 at
            // sorted index 2 selects row 2; FindIndex returns -1 when no row matches, and then
            // nothing is selected.
            if ((_courseId ?? 0) > 0 || _interopCourseUID.HasValue)
            {
                var indexOfCourseToSelect =
                    (_courseId ?? 0) > 0 ? ((List<CourseRec>)Courses).FindIndex ( co => co.CourseId == _courseId) :
                    _interopCourseUID.HasValue ? ((List<CourseRec>)Courses).FindIndex ( co => co.CourseUID == _interopCourseUID) : 0;
                
                if (indexOfCourseToSelect >= 0)
                {
                    _courseFilterSpinner.SetSelection(indexOfCourseToSelect);
                    _workerFragment.LoadFilteredMarkers();
                }
            }
        }

        /// <summary>
        /// Left empty so this screen does nothing here.
        /// </summary>
        protected override void SetHomeAsCloseIndicator()
        {
        }

        /// <summary>
        /// One spinner row: CourseId for service courses, CourseUID for the interop course, and
        /// both null for "All Courses".
        /// </summary>
        public class CourseRec
        {
            public int? CourseId { get; set; }
            public Guid? CourseUID { get; set; }
            public string CourseName { get; set; }
        }

        private class CoursesAdapter : BaseAdapter<CourseRec>
        {
            private readonly IList<CourseRec> _items;
            private readonly Context _context;

            public class CourseSelectedItemEventArgs : EventArgs
            {
                public CourseRec Course { get; set; }
            }

            public EventHandler<CourseSelectedItemEventArgs> ItemSelected;

            public CoursesAdapter(Context context, IList<CourseRec> tees)
            {
                _context = context;
                _items = tees;
            }

            public override CourseRec this[int position] => _items[position];
            public override int Count => _items.Count;

            /// <summary>
            /// Row 0, "All Courses", cannot be picked from the drop-down.
            /// </summary>
            public override bool IsEnabled(int position)
            {
                return position != 0;
            }

            public override long GetItemId(int position)
            {
                return position;
            }

            public override View GetDropDownView(int position, View convertView, ViewGroup parent)
            {
                // BaseAdapter builds the drop-down view through GetView below, whose simple
                // spinner item layout is a TextView, so the cast holds.
                var view = base.GetDropDownView(position, convertView, parent) as TextView;

                // The first row is styled as a bold header and the course rows in the discrete
                // colour.
                if (position == 0)
                {
                    view.SetTextColor(ContextCompat.GetColorStateList(_context, Resource.Color.text_primary));
                    view.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);
                }
                else
                {
                    view.SetTextColor(ContextCompat.GetColorStateList(_context, Resource.Color.text_discrete));
                }

                return view;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var view = convertView;

                if (view == null)
                {
                    // there is no recycled view. inflate a new one.
                    view = LayoutInflater.FromContext(_context).Inflate(Android.Resource.Layout.SimpleSpinnerItem, null);
                }

                // Recycled views are reused as-is; only the text is replaced.
                var item = _items[position];
                view.FindViewById<TextView>(Android.Resource.Id.Text1).Text = item.CourseName;
                return view;
            }
        }

        /// <summary>
        /// The holes radio group is hidden whenever the progress bar shows and shown again when it
        /// hides.
        /// </summary>
        private void SetProgressBarVisibilityInternal(bool visible)
        {
            _progressBar.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            _holesRadioGroup.Visibility = _progressBar.Visibility == ViewStates.Visible ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// The adapter is created once and then reused, so MarkerSelected is subscribed only once.
        /// </summary>
        private ScorecardMarkersAdapter CreateAdapterIfNeeded()
        {
            if (_clubRecyclerView.GetAdapter() is ScorecardMarkersAdapter scorecardAdapter)
            {
                return scorecardAdapter;
            }

            scorecardAdapter = new ScorecardMarkersAdapter(((App) Application).ComponentContext, SecurityManager);
            scorecardAdapter.MarkerSelected += OnMarkerSelected;

            _clubRecyclerView.SetAdapter(scorecardAdapter);

            return scorecardAdapter;
        }

        /// <summary>
        /// The caller receives the chosen marker as JSON under "solsavia.marker" with Result.Ok,
        /// and this screen closes.
        /// </summary>
        private void OnMarkerSelected(object sender, ScorecardMarkersAdapter.MarkerSelectedEventArgs e)
        {
            // return the marker selected by intent
            var intent = new Intent("solsavia.navigateToCreateScorecard");
            intent.PutExtra("solsavia.marker", JsonConvert.SerializeObject(e.Marker));

            SetResult(Result.Ok, intent);
            Finish();
        }

        private void OnRecyclerViewScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            // Hides the keyboard and drops focus only when a vertical drag happens while an
            // EditText has focus.
            if (dy != 0 && CurrentFocus is EditText && recyclerView.ScrollState == RecyclerView.ScrollStateDragging)
            {
                using (var inputManager = InputMethodManager.FromContext(this))
                {
                    inputManager.HideSoftInputFromWindow(CurrentFocus.WindowToken, HideSoftInputFlags.NotAlways);
                }

                CurrentFocus.ClearFocus();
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

        /// <summary>
        /// Pushes the filtered markers to the list, builds the course spinner the first time,
        /// reselects the course from the intent, and updates the empty text.
        /// </summary>
        private void OnLoadMarkersTaskResult()
        {
            var clubsAdapter = CreateAdapterIfNeeded();
            clubsAdapter.SetResults(_workerFragment.FilteredMarkers);

            // The spinner adapter and its handler are attached only once; the course list captured
            // at that moment is the one the spinner shows.
            if (!(_courseFilterSpinner.Adapter is CoursesAdapter coursesAdapter))
            {
                coursesAdapter = new CoursesAdapter(this, Courses);
                _courseFilterSpinner.Adapter = coursesAdapter;
                _courseFilterSpinner.ItemSelected += _courseFilterSpinner_ItemSelected;
            }

            if ((_courseId ?? 0) > 0 || _interopCourseUID.HasValue)
            {
                var indexOfCourseToSelect =
                    (_courseId ?? 0) > 0 ? ((List<CourseRec>)Courses).FindIndex(co => co.CourseId == _courseId) :
                    _interopCourseUID.HasValue ? ((List<CourseRec>)Courses).FindIndex(co => co.CourseUID == _interopCourseUID) : 0;

                if (indexOfCourseToSelect >= 0)
                {
                    _courseFilterSpinner.SetSelection(indexOfCourseToSelect);
                }
            }

            // The empty text is decided by the adapter's count after SetResults.
            if (clubsAdapter.ItemCount == 0)
            {
                EmptyText = GetString(Resource.String.NoMarkers_Message);
            }
            else
            {
                EmptyText = null;
            }
        }

        private async void _courseFilterSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // Row 0 leaves the current course filter unchanged.
            if (e.Position == 0)
            {
                return;
            }

            var course = Courses[e.Position];
            // Picking the interop row sets _courseId to null, so the reload takes the interop path
            // when there is no club id.
            _courseId = course.CourseId;
            await _workerFragment.LoadMarkersAsync();
            // The holes choice applies to the course's markers too.
            _workerFragment.LoadFilteredMarkers();
        }

        private void OnLoadMarkersTaskCompleted()
        {
            SetProgressBarVisibilityInternal(false);
        }

        private void OnLoadMarkersTaskError(string message)
        {
            // Response error text stays on screen until dismissed.
            _errorSnackbar = Snackbar.Make(_mainLayout, message, Snackbar.LengthIndefinite);
            _errorSnackbar.Show();
        }

        private void OnLoadMarkersTaskError(Exception ex)
        {
            int messageId;

            switch (ex)
            {
                // A SocketException cause, matched by full type name, shows no snackbar. Otherwise
                // the message depends on connectivity: the service-unavailable text when connected
                // and the offline text when not.
                case ServiceUnreachableException sue:
                {
                    if (sue.InnerException?.GetType()?.FullName == "Java.Net.SocketException")
                    {
                        return;
                    }

                    messageId = IsConnected ? Resource.String.Marketplace_ServiceUnavailable : Resource.String.Offline_Message;
                    break;
                }
                default:
                    // Any other exception shows the no-markers message.
                    messageId = Resource.String.NoMarkers_Message;
                    break;
            }

            _errorSnackbar = Snackbar.Make(_mainLayout, messageId, Snackbar.LengthShort);
            _errorSnackbar.Show();
        }

        private void OnLoadMarkersTaskStarting()
        {
            SetProgressBarVisibilityInternal(true);
        }
    }
}
