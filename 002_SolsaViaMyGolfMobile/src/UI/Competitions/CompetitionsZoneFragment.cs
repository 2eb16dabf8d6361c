/*
 * Shows the zones of one club competition in a list and returns the tapped zone to the calling
 * activity as JSON. The competition is read from the hosting activity's intent. A retained child
 * worker fragment owns the load task and the zone list. OnStart binds whatever the worker already
 * holds and starts a load only when it has no zones and nothing is running. The worker calls back
 * into this fragment when a load starts, fails, completes and yields a result, and those calls
 * drive the progress bar, the refresh spinner and the error snackbar. Progress bar and spinner
 * state are saved in the bundle and restored when the view is recreated.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Autofac;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Competitions;
using SolsaVia.Services;
using Google.Android.Material.Snackbar;
using Newtonsoft.Json;
using Square.Picasso;
using OxyPlot;
using OxyPlot.Series;
using Xamarin.Essentials;
using Color = Android.Graphics.Color;
using Exception = System.Exception;
using MenuItem = Android.Views.IMenuItem;
using Orientation = Android.Content.Res.Orientation;

namespace SolsaVia.MyGolf.Mobile.UI.Competitions
{
    public class CompetitionsZoneFragment : BaseFragment
    {
        private const string DateKey = "solsavia.date";
        /// <summary>
        /// Bundle keys for view state that OnSaveInstanceState writes and OnCreateView reads back.
        /// </summary>
        private const string ProgressBarVisibilityKey = "solsavia.progressBarVisibility";
        private const string SwipeRefreshingKey = "solsavia.swipeRefreshing";
        private const string WorkerTag = "WorkerFragment";

        /// <summary>
        /// Set to false while a swipe refresh load runs, so the refresh spinner shows progress
        /// instead of the full progress bar; reset to true once that load completes.
        /// </summary>
        private bool _canShowProgressBar = true;

        /// <summary>
        /// The competition whose zones are listed; stays null when the intent carries no
        /// competition JSON.
        /// </summary>
        private GetClubEventDetailResponse.ClubEventDetailRec _clubEvent;
        private Snackbar _errorSnackbar;
        private TextView _noDataText;
        private ProgressBar _progressBar;
        private SwipeRefreshLayout _swipeRefreshLayout;
        private RecyclerView _competitionZonesRecyclerView;
        /// <summary>
        /// Retained child that owns the load task and the zone list, so both outlive recreation of
        /// this fragment.
        /// </summary>
        private WorkerFragment _workerFragment;

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // With null or empty JSON, _clubEvent stays null and the title is set to null.
            var json = Activity.Intent.GetStringExtra("solsavia.competition");
            if (!string.IsNullOrEmpty(json))
            {
                _clubEvent = JsonConvert.DeserializeObject<GetClubEventDetailResponse.ClubEventDetailRec>(json);
            }

            Activity.Title = _clubEvent?.Name;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                EnterTransition = new AndroidX.Transitions.Slide((int)GravityFlags.End);
                ExitTransition = new AndroidX.Transitions.Slide((int)GravityFlags.Start);
            }

            // After a configuration change the retained worker is still attached under WorkerTag,
            // so it is looked up first and only created and added when absent; adding another
            // would start a separate, empty worker.
            _workerFragment = ChildFragmentManager.FindFragmentByTag(WorkerTag) as WorkerFragment;
            if (_workerFragment == null)
            {
                _workerFragment = new WorkerFragment();
                ChildFragmentManager.BeginTransaction().Add(_workerFragment, WorkerTag).Commit();
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.CompetitionZones, container, false);
            _noDataText = view.FindViewById<TextView>(Resource.Id.noDataText);
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);
            _swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swipeRefreshLayout);
            _swipeRefreshLayout.SetColorSchemeColors(Resources.GetIntArray(Resource.Array.swipeRefresh_colors));
            _swipeRefreshLayout.Refresh += OnSwipeRefresh;

            _competitionZonesRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.listView);
            _competitionZonesRecyclerView.AddItemDecoration(new DividerItemDecoration(Context, DividerItemDecoration.Vertical));
            _competitionZonesRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));

            // savedInstanceState is non-null only when the view is recreated; if the key is
            // missing, the stored visibility defaults to the bar's current visibility.
            if (savedInstanceState != null)
            {
                // Restore swipe refresh state
                _swipeRefreshLayout.Refreshing = savedInstanceState.GetBoolean(SwipeRefreshingKey, false);

                // Restore progress bar state
                var visibility = (ViewStates)savedInstanceState.GetInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
                SetProgressBarVisibility(visibility== ViewStates.Visible);
            }

            return view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // The snackbar is kept in a field so it can be dismissed here together with the view
            // it was shown on.
            _errorSnackbar?.Dismiss();
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // Persist current progress bar state
            outState.PutInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
            outState.PutBoolean(SwipeRefreshingKey, _swipeRefreshLayout.Refreshing);
        }

        public override async void OnStart()
        {
            base.OnStart();

            if (_clubEvent == null)
            {
                var activity = (BaseActivity)Activity;
                var alert = AlertDialogFragment.Create("Unable to load competition zones.").SetPositiveButton(Android.Resource.String.Ok);
                alert.SetHandler((s, e) => { Activity.OnBackPressed(); });
            }

            // Binding before any load lets a recreated fragment show zones the retained worker
            // loaded earlier, without fetching again.
            OnCompetitionZonesResult();

            // A null zone list counts as zero, so a load starts when nothing has been loaded yet
            // and no task is in flight.
            if ((_workerFragment.CompetitionZones?.Count ?? 0) == 0 && !_workerFragment.IsRunning)
            {
                await _workerFragment.ListCompetitionZonesAsync();
            }
        }        

        public override void OnStop()
        {
            base.OnStop();
            
        }

        private async void OnSwipeRefresh(object sender, System.EventArgs e)
        {
            // While a load is running the pull gesture is ignored and the spinner is stopped
            // straight away.
            if (_workerFragment.IsRunning)
            {
                _swipeRefreshLayout.Refreshing = false;
            }
            else
            {
                // Cancel current task and reload with fresh data
                _canShowProgressBar = false;
                _workerFragment.CancelIfRunning();

                await _workerFragment.ListCompetitionZonesAsync();
            }
        }

        private void OnCompetitionZonesAdapterItemClicked(object sender, CompetitionZonesAdapter.ItemClickedEventArgs e)
        {
            // The tapped zone goes out as JSON under the result extra, and the activity finishes
            // with Result.Ok so the caller receives it.
            var intent = new Intent().PutExtra("solsavia.competitionZone", JsonConvert.SerializeObject(e.Item));
            Activity.SetResult(Result.Ok, intent);
            Activity.Finish();
        }

        private void OnCompetitionZonesTaskCompleted()
        {
            // Runs from the worker's finally block; indicators are reset only while this fragment
            // is attached and no other load is in flight.
            if (IsAdded && !IsDetached && !_workerFragment.IsRunning)
            {
                if (_canShowProgressBar)
                {
                    SetProgressBarVisibility(false);
                }

                if (_swipeRefreshLayout.Refreshing)
                {
                    _swipeRefreshLayout.Refreshing = false;
                }

                // Re-enables the progress bar for the next load after a swipe refresh turned it
                // off.
                _canShowProgressBar = true;
            }
        }

        private void OnCompetitionZonesTaskError()
        {
            // Nothing is shown when the fragment is not added, is detached or is hidden.
            if (!IsAdded || IsDetached || IsHidden)
            {
                return;
            }

            // Can't capture as a local var
            _errorSnackbar = Snackbar.Make(View, Resource.String.server_trouble, Snackbar.LengthShort);
            _errorSnackbar.Show();
        }

        /// <summary>
        /// Used for unreachable-service failures: the message depends on the activity's
        /// connectivity flag, and the snackbar's retry action runs callback, which starts the load
        /// again through the worker.
        /// </summary>
        private void OnCompetitionZonesTaskError(System.Action callback)
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                return;
            }

            var resText = ((BaseActivity)Activity).IsConnected ? Resource.String.server_trouble : Resource.String.no_internet;
            _errorSnackbar = Snackbar.Make(View, resText, Snackbar.LengthLong)
                .SetAction(Resource.String.retry, view => callback())
                .SetActionTextColor(ContextCompat.GetColor(Context, Resource.Color.holo_red_light));
            _errorSnackbar.Show();
        }

        private void OnCompetitionZonesResult()
        {
            if (!IsAdded || IsDetached)
            {
                return;
            }

            var adapter = _competitionZonesRecyclerView.GetAdapter() as CompetitionZonesAdapter;
            if (adapter == null)
            {
                adapter = new CompetitionZonesAdapter();
                adapter.ItemClicked += OnCompetitionZonesAdapterItemClicked;
                _competitionZonesRecyclerView.SetAdapter(adapter);
            }

            // While the progress bar is visible the list is cleared with null instead of showing
            // stale rows; otherwise it shows the worker's current zones.
            adapter.SetCompetitionZones(_progressBar.Visibility == ViewStates.Visible ? null : _workerFragment.CompetitionZones);
        }

        /// <summary>
        /// Called by the worker just before each load; the bar appears only when the load was not
        /// started by a swipe refresh.
        /// </summary>
        private void OnTimeslotsTaskStarting()
        {
            if (_canShowProgressBar)
            {
                SetProgressBarVisibility(true);
            }
        }
        

        private void SetProgressBarVisibility(bool visible)
        {
            // Showing the bar empties the list, so the bar and old rows are never visible
            // together; hiding it leaves the list for OnCompetitionZonesResult to fill.
            if (visible)
            {
                (_competitionZonesRecyclerView.GetAdapter() as CompetitionZonesAdapter)?.SetCompetitionZones(null);
            }

            _progressBar.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }
       

        #region WorkerFragment
        /// <summary>
        /// Holds the load task, its cancellation source and the loaded zones, and reports each
        /// stage of a load to the parent fragment.
        /// </summary>
        private class WorkerFragment : BaseFragment
        {
            private Task<IList<CompetitionZone>> _competitionZonesTask;
            private CancellationTokenSource _competitionZonesTaskCancellation;

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                // Keeps this instance, with its task and zone list, when the hosting activity is
                // recreated.
                RetainInstance = true;
            }

            public override void OnDestroy()
            {
                base.OnDestroy();

                // Cancels any load in flight when the worker itself is destroyed.
                _competitionZonesTaskCancellation?.Cancel();
            }

            public void CancelIfRunning()
            {
                _competitionZonesTaskCancellation?.Cancel();
            }

            public async Task ListCompetitionZonesAsync()
            {
                // Returns early only when a load is running and its cancellation was not
                // requested; after CancelIfRunning, a new load replaces the cancelled one.
                if (IsRunning && _competitionZonesTaskCancellation?.IsCancellationRequested == false)
                {
                    return;
                }

                // The local copy lets the finally block tell whether a newer load has since
                // replaced the field, and disposes this load's own source either way.
                var timeslotsTaskCancellation = _competitionZonesTaskCancellation = new CancellationTokenSource();
                ParentFragment.OnTimeslotsTaskStarting();

                try
                {
                    // Task.Run moves the service call off the UI thread; the token lets
                    // CancelIfRunning and OnDestroy stop it.
                    _competitionZonesTask = Task.Run(() => CompetitionService.ListCompetitionZonesAsync(ParentFragment._clubEvent.CompetitionId, timeslotsTaskCancellation.Token));
                    CompetitionZones = await _competitionZonesTask;
                }
                catch (System.OperationCanceledException)
                {
                    // Ignored
                    return;
                }
                catch (UnauthorizedAccessException)
                {
                    // Asks the security manager for a login, passing a callback that repeats this
                    // load.
                    SecurityManager.RequireLogin(async () => await ListCompetitionZonesAsync());
                    return;
                }
                catch (ServiceUnreachableException)
                {
                    // Shows the snackbar whose retry action repeats this load.
                    ParentFragment?.OnCompetitionZonesTaskError(async () => await ListCompetitionZonesAsync());
                    return;
                }
                catch (Exception)
                {
                    // Any other failure shows a short snackbar with no retry.
                    ParentFragment?.OnCompetitionZonesTaskError();
                    return;
                }
                finally
                {
                    // The field is cleared only if it still points at this load's source, so a
                    // newer load's source is left in place.
                    if (timeslotsTaskCancellation == _competitionZonesTaskCancellation)
                    {
                        _competitionZonesTaskCancellation = null;
                    }

                    timeslotsTaskCancellation.Dispose();
                    // Being in finally, this runs after success, cancellation and every error, so
                    // the indicators are reset on each path.
                    ParentFragment?.OnCompetitionZonesTaskCompleted();
                }

                // Reached only on success because every catch returns; the parent then binds the
                // new zones.
                ParentFragment?.OnCompetitionZonesResult();
            }

            /// <summary>
            /// False before the first load and once the task has finished, whether it succeeded or
            /// failed.
            /// </summary>
            public bool IsRunning => _competitionZonesTask?.IsCompleted == false;

            /// <summary>
            /// Hides the base property with a typed cast; null when there is no parent of this
            /// type.
            /// </summary>
            private CompetitionsZoneFragment ParentFragment => base.ParentFragment as CompetitionsZoneFragment;

            public IList<CompetitionZone> CompetitionZones { get; private set; }

            public ICompetitionService CompetitionService { get; set; }
        }
        #endregion
    }
}
