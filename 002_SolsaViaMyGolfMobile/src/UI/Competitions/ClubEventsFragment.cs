/*
 * Shows a club's events in a paged list, lets the user pick events to register for, and places ads
 * inline and at the bottom. A child WorkerFragment, looked up by tag, runs each search and keeps
 * the loaded events, the total count and the filters. After a search it calls back into the parent
 * for the start, error, completion and result steps. Picks from the list go into the adapter's
 * ClubEventDetails, where date and auto-entry rules decide what else is added or disabled. Club
 * search and registration run in other activities and come back through OnActivityResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Autofac;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Competitions;
using SolsaVia.MyGolf.Mobile.UI.Clubs;
using SolsaVia.MyGolf.Mobile.Utils;
using SolsaVia.Services;
using Google.Android.Material.Snackbar;
using Macaron.Widgets;
using MaterialDialog = AndroidX.AppCompat.App.AlertDialog;
using Newtonsoft.Json;

namespace SolsaVia.MyGolf.Mobile.UI.Competitions
{
    public class ClubEventsFragment : BaseFragment
    {        
        /// <summary>
        /// Request codes that tell the club search result apart from the registration result in
        /// OnActivityResult.
        /// </summary>
        private const int SearchRequest = 0;
        /// <summary>
        /// Page size shared with WorkerFragment for both the page number and the request size.
        /// </summary>
        private const int PageSize = 20;
        /// <summary>
        /// Bundle keys that carry the spinner and pull-to-refresh state across view recreation.
        /// </summary>
        private const string ProgressBarVisibilityKey = "solsavia.progressBarVisibility";
        private const string SwipeRefreshingKey = "solsavia.swipeRefreshing";
        /// <summary>
        /// Tag used to find an existing worker in the child fragment manager, so that only one is
        /// ever added.
        /// </summary>
        private const string WorkerTag = "WorkerFragment";
        private const int RegisterEventRequest = 1;
        
        private AdView _bottomAdView;
        private Snackbar _errorSnackbar;
        private TextView _noDataText;
        private RecyclerView _clubEventsRecycler;
        private ProgressBar _progressBar;
        private SwipeRefreshLayout _swipeRefreshLayout;
        private WorkerFragment _workerFragment;
        /// <summary>
        /// Club whose events are listed; the worker reads it when it builds each request.
        /// </summary>
        private Club _selectedClub;
        /// <summary>
        /// Set on attach and cleared when a reloading search starts, so OnStart searches only on
        /// the first start after attaching.
        /// </summary>
        private bool _isFirstRun;

        public View view { get; private set; }
        
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            Activity.SetTitle(Resource.String.label_club_events);
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // After a successful registration, clear the selection, re-enable every registrable
            // event, redraw, and show the returned message.
            if (requestCode == RegisterEventRequest && resultCode == (int)Result.Ok)
            {
                var adapter = CreateAdapterIfNeeded();

                adapter.ClubEventDetails?.Clear();

                if (_workerFragment.ClubEvents != null)
                {
                    AllowSelectingEveryRegistrableEvent();
                }

                adapter.NotifyDataSetChanged();

                OnNavigationBackResult(data);
            }
            else if (requestCode == SearchRequest && resultCode == (int)Result.Ok)
            {
                OnSearchRequestResult(data);
            }
        }
        
        public void OnNavigationBackResult(Intent data)
        {
            // The extra holds a string resource id, with 0 as the default when it is absent.
            Snackbar
                .Make(View, data.GetIntExtra("solsavia.message", 0), Snackbar.LengthLong)
                .Show();
        }
        
        /// <summary>
        /// async void because it is called as an event handler; exceptions from the awaited search
        /// are caught inside the worker.
        /// </summary>
        private async void OnSearchRequestResult(Intent data)
        {
            if (data == null)
            {
                return;
            }
            
            var resultType = data.GetStringExtra("solsavia.clubSearchResultType");

            // Only acts on a result whose type name resolves to Club; any other result is ignored.
            if (resultType != null && Type.GetType(resultType) == typeof(Club))
            {
                var club = JsonConvert.DeserializeObject<Club>(data.GetStringExtra("solsavia.clubSearchResult"));

                var adapter = CreateAdapterIfNeeded();

                // Picking the same club again keeps the current selection; a different club drops
                // it, because selected events belong to the old club.
                if (club.Id != _selectedClub?.Id)
                {
                    adapter.ClubEventDetails?.Clear();
                }

                _selectedClub = club;

                adapter.SetClub(_selectedClub);

                // Reloads from page one for the new club.
                await _workerFragment.SearchClubEvents(true);
            }
        }
        
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            HasOptionsMenu = true;
            // A worker may already be in the child manager when the fragment is recreated, so it
            // is reused rather than added again.
            _workerFragment = ChildFragmentManager.FindFragmentByTag(WorkerTag) as WorkerFragment;

            if (_workerFragment == null)
            {
                _workerFragment = new WorkerFragment();
                ChildFragmentManager.BeginTransaction().Add(_workerFragment, WorkerTag).Commit();
            }
        }
        
        /// <summary>
        /// Toggles one event in the selection and then updates which events can still be picked. A
        /// pick adds the event and disables every registrable event on another date or for another
        /// club. A standard pick also brings in the registrable auto-entry events on that date. An
        /// unselect removes the event, and when no standard event remains on that date it removes
        /// everything on that date and re-enables all registrable events.
        /// </summary>
        private void Adapter_ItemChanged(object sender, ClubEventsAdapter.ItemChangedEventArgs e)
        {
            var adapter = CreateAdapterIfNeeded();
            // First() throws if the round is missing from the loaded events.
            var selectedEvent = _workerFragment.ClubEvents.First(c => c.Id == e.Id && c.CompetitionRoundId == e.CompetitionRoundId);
            
            // The match uses both Id and CompetitionRoundId, since one competition can have
            // several rounds.
            var alreadySelected = adapter.IsAlreadySelectedEvent(selectedEvent.Id, selectedEvent.CompetitionRoundId);

            // If unselect
            if (alreadySelected)
            {
                // True when another standard (non-auto-entry) event on the same date is still
                // selected; an auto entry then stays.
                var removeParentCompetition =
                    adapter.ClubEventDetails.Any(x => x.Id != selectedEvent.Id && !x.AutoEntry && x.RoundDate == selectedEvent.RoundDate);

                // Unselect a standard competition
                if (!selectedEvent.AutoEntry)
                {
                    adapter.ClubEventDetails.Remove(
                        adapter.ClubEventDetails.First(x => x.Id == selectedEvent.Id && x.CompetitionRoundId == selectedEvent.CompetitionRoundId));
                }
                // Unselect an Auto Entry when no other standard competition is selected for that date
                else if (selectedEvent.AutoEntry && !removeParentCompetition)
                {
                    adapter.ClubEventDetails.Remove(
                        adapter.ClubEventDetails.First(x => x.Id == selectedEvent.Id && x.CompetitionRoundId == selectedEvent.CompetitionRoundId));
                }

                // Remove any Competitions attached to the one that was removed
                if (!adapter.ClubEventDetails.Any(x => !x.AutoEntry && x.RoundDate == selectedEvent.RoundDate))
                {
                    adapter.ClubEventDetails.RemoveAll(x =>
                        x.RoundDate == selectedEvent.RoundDate);
                }
            }
            // We are selecting a club event and need to add to the list
            else
            {
                adapter.ClubEventDetails.Add(selectedEvent);
            }


            // If the user clicks the same item again, we want to disable any other competitions for the same date.  Or, enable
            // them if the selection is removed.
            if (alreadySelected == false || adapter.ClubEventDetails.Any(x => x.RoundDate == selectedEvent.RoundDate))
            {
                // Selection Made
                _workerFragment.ClubEvents = _workerFragment.ClubEvents.Select(c =>
                {
                    if (c.AllowRegistration)
                    {
                        if (c.RoundDate != selectedEvent.RoundDate ||
                            c.ClubId != selectedEvent.ClubId)
                        {
                            c.DisableSelect = true;
                        }
                    }

                    return c;
                }).ToList();

                // We are selecting a competition, but the Athlete should always be able to register for the Round.
                // So, add that Round back in to the list.
                if (alreadySelected == false && adapter.ClubEventDetails.Any(x => x.RoundDate == selectedEvent.RoundDate))
                {
                    // Auto-entry events on that date that are open for registration are added to
                    // the selection, so the round is always registered along with the chosen
                    // competition.
                    var parentCompetitions = _workerFragment.ClubEvents.Where(c =>
                        c.RoundDate == selectedEvent.RoundDate && c.AllowRegistration && c.AutoEntry);

                    // Duplicates are checked by Id only, so an auto entry already selected for any
                    // round is not added again.
                    parentCompetitions = parentCompetitions.Where(ae => !adapter.ClubEventDetails.Any(x => x.Id == ae.Id));
                    
                    if (parentCompetitions != null)
                    {
                        adapter.ClubEventDetails.AddRange(parentCompetitions);
                    }
                }
            }
            else
            {
                AllowSelectingEveryRegistrableEvent();
            }

            adapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// Clears DisableSelect on every event that allows registration; events that don't allow
        /// registration are left as they are.
        /// </summary>
        private void AllowSelectingEveryRegistrableEvent()
        {
            _workerFragment.ClubEvents = _workerFragment.ClubEvents.Select(c =>
            {
                if (c.AllowRegistration)
                {
                    c.DisableSelect = false;
                }

                return c;
            }).ToList();
        }


        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);

            inflater.Inflate(Resource.Menu.club_events_view, menu);
        }
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflates the layout and wires the views; the adapter is created later, on first use,
            // by CreateAdapterIfNeeded.
            view = inflater.Inflate(Resource.Layout.fragment_club_events, container, false);

            _bottomAdView = view.FindViewById<AdView>(Resource.Id.adView);
            _bottomAdView.BannerClicked += OnAdViewBannerClicked;

            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);

            _swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swipeRefreshLayout);
            _swipeRefreshLayout.SetColorSchemeColors(Resources.GetIntArray(Resource.Array.swipe_refresh_colors));
            // Pull-to-refresh asks the worker for a search; the worker ignores it while another
            // search is running.
            _swipeRefreshLayout.Refresh += async delegate { await _workerFragment.SearchClubEvents(IsFirstRun); };
            
            _clubEventsRecycler = view.FindViewById<RecyclerView>(Resource.Id.clubEventsRecycler);
            _clubEventsRecycler.SetLayoutManager(new LinearLayoutManager(Context));
            _clubEventsRecycler.AddItemDecoration(new SkippingLastDividerItemDecoration(Context, Orientation.Vertical));
            // Scrolling is forwarded to OnClubEventsRecyclerViewScrolled, which loads further
            // pages.
            _clubEventsRecycler.AddOnScrollListener(new RecyclerViewOnScrollListener(OnClubEventsRecyclerViewScrolled));

            _noDataText = view.FindViewById<TextView>(Resource.Id.noDataText);

            // Restores the refresh indicator and spinner state that OnSaveInstanceState stored.
            if (savedInstanceState != null)
            {
                _swipeRefreshLayout.Refreshing = savedInstanceState.GetBoolean(SwipeRefreshingKey, false);
                
                var visibility = (ViewStates)savedInstanceState.GetInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
                SetProgressBarVisibility(visibility == ViewStates.Visible);
            }
            
            return view;
        }
        
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Starts registration with the first selected event's ids and the whole selection as
            // JSON. The item is consumed even when nothing is selected.
            if (item.ItemId == Resource.Id.registerEvents)
            {
                var adapter = CreateAdapterIfNeeded();
                var selectedEvent = adapter.ClubEventDetails.FirstOrDefault();

                if (selectedEvent != null)
                {
                    var cerIntent = new Intent(Context, typeof(SecondaryActivity))
                        .PutExtra("solsavia.competitionId", selectedEvent.Id)
                        .PutExtra("solsavia.clubeEvents", JsonConvert.SerializeObject(adapter.ClubEventDetails))
                        .PutExtra("solsavia.competitionRoundId", selectedEvent.CompetitionRoundId)
                        .PutExtra("ContentFragment", typeof(ClubEventDetailFragment).FullName);

                    StartActivityForResult(cerIntent, RegisterEventRequest);
                }

                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
        
        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // Visibility is stored as its int value and cast back to ViewStates when restored.
            outState.PutInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
            outState.PutBoolean(SwipeRefreshingKey, _swipeRefreshLayout.Refreshing);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Runs each time the view is created, so the list goes back to the profile's default
            // club at that point.
            _selectedClub = DefaultSelectedClub;
        }

        /// <summary>
        /// Null when there is no signed-in profile or club list. Otherwise the home club, or the
        /// first club if there is no home club, or null if the list is empty.
        /// </summary>
        public Core.Entities.UserProfile.ClubRec DefaultSelectedClub
        {
            get
            {
                var user = SecurityManager.User?.Profile;
                var clubs = user?.Clubs;

                if (user == null || clubs == null)
                {
                    return null;
                }


                return user?.HomeClub ?? clubs?.FirstOrDefault();
            }
        }

        public override void
        OnAttach(Context context)
        {
            base.OnAttach(context);
            
            _isFirstRun = true;
        }

        /// <summary>
        /// On the first start the events are loaded from the network. On later starts the events
        /// and ads the worker already holds are shown again without a request.
        /// </summary>
        public override async void OnStart()
        {
            base.OnStart();

            if (_isFirstRun)
            {
                await _workerFragment.SearchClubEvents(_isFirstRun);
            }
            else if (_workerFragment.ClubEvents != null)
            {
                OnSearchClubEventsTaskResult();

                if (_workerFragment.Ads != null)
                {
                    OnAdsTaskResult();
                }
            }
        }
        
        /// <summary>
        /// Applies the saved spinner state again once the views have restored their own state.
        /// </summary>
        public override void OnViewStateRestored(Bundle savedInstanceState)
        {
            base.OnViewStateRestored(savedInstanceState);

            if (savedInstanceState != null)
            {
                var visibility = (ViewStates)savedInstanceState.GetInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
                SetProgressBarVisibility(visibility == ViewStates.Visible);
            }
        }

        /// <summary>
        /// Hiding dismisses any error snackbar. Showing again resets the title and starts a search,
        /// which the worker skips while one is running.
        /// </summary>
        public override async void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);

            if (hidden)
            {
                _errorSnackbar?.Dismiss();
            }
            else
            {
                Activity.SetTitle(Resource.String.label_club_events);
                await _workerFragment.SearchClubEvents(IsFirstRun);
            }
        }
        
        /// <summary>
        /// Pushes the worker's events, total, club and competition types into the adapter. Skipped
        /// when the fragment is no longer attached.
        /// </summary>
        private void OnSearchClubEventsTaskResult()
        {
            if (!IsAdded || IsDetached)
            {
                return;
            }  
          
            var adapter = CreateAdapterIfNeeded();
            adapter.SetClubEvents(_workerFragment.ClubEvents, _workerFragment.TotalCount);
            adapter.SetClub(_selectedClub);
            adapter.SetAvailableCompetitionType(_workerFragment.AvailableCompetitionType);

            // A row count of one or zero counts as no data and shows the empty message.
            if (adapter.ItemCount < 2)
            {
                // _selectedClub may be null when the profile has no clubs.
                _noDataText.Text = GetString(Resource.String.events_no_data, _selectedClub?.Name ?? string.Empty);
                _noDataText.Visibility = ViewStates.Visible;
            }
            else
            {
                _noDataText.Visibility = ViewStates.Gone;
            }
        }
        
        /// <summary>
        /// Always called from the worker's finally block, after success, error or cancellation. It
        /// stops the refresh indicator and spinner, but not while hidden.
        /// </summary>
        private void OnSearchClubEventsTaskCompleted()
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                return;
            }

            if (_swipeRefreshLayout.Refreshing)
            {
                _swipeRefreshLayout.Refreshing = false;
            }

            SetProgressBarVisibility(false);
        }
        
        private void OnSearchClubEventsTaskError(string message)
        {
            _errorSnackbar = Snackbar.Make(View, message, Snackbar.LengthLong);
            _errorSnackbar.Show();
        }
        
        /// <summary>
        /// Maps a failed search to a message. A service-unreachable error caused by a socket
        /// exception shows nothing. Otherwise the message depends on whether the activity reports a
        /// connection.
        /// </summary>
        private void OnSearchClubEventsTaskError(Exception ex)
        {
            int messageId;

            if (ex is ServiceUnreachableException unreachableException)
            {
                var innerExceptionName = unreachableException.InnerException?.GetType()?.FullName;

                if (innerExceptionName == "Java.Net.SocketException")
                {
                    return;
                }

                messageId = ((BaseActivity)Activity).IsConnected ? Resource.String.errorServiceUnreachable : Resource.String.errorNoInternet;
            }
            else
            {
                messageId = Resource.String.errorServiceGeneral;
            }

            _errorSnackbar = Snackbar.Make(View, messageId, Snackbar.LengthLong);
            _errorSnackbar.Show();
        }

        /// <summary>
        /// Called only for reloading searches, so it also marks the first run as done.
        /// </summary>
        private void OnSearchClubEventsTaskStarting()
        {
            _isFirstRun = false;
            SetProgressBarVisibility(true);
        }
        
        private void OnAdsTaskResult()
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                return;
            }

            // Tablets use the landscape inline ad ids and phones the portrait ones.
            string inlineAdIdPrefix = Resources.GetBoolean(Resource.Boolean.isTablet)
                 ? "my-scores-landscape-inline-after-"
                 : "my-scores-portrait-inline-after-";

            // Only the ad with the fixed bottom id goes to the bottom view; inline ads are those
            // that match the prefix for this device.
            _workerFragment.BottomAds = _workerFragment.Ads?.Where(ad => ad.Id == "my-dashboard-bottom-fixed").ToList();
            _workerFragment.InlineAds = _workerFragment.Ads?.Where(ad => ad.Id.StartsWith(inlineAdIdPrefix)).ToList();

            if (_workerFragment.InlineAds?.Count > 0)
            {
                var inlineAfter = new List<int>();

                foreach (var inlineAd in _workerFragment.InlineAds)
                {
                    int inlineAfterRow;

                    // The number after the last dash is the row to show the ad after; for example
                    // "my-scores-portrait-inline-after-5" gives 5. Ads whose id does not end in a
                    // number are still passed on but get no row.
                    if (int.TryParse(inlineAd.Id.Split('-').Last(), out inlineAfterRow))
                    {
                        inlineAfter.Add(inlineAfterRow);
                    }
                }

                CreateAdapterIfNeeded().SetAds(_workerFragment.InlineAds, inlineAfter);
            }
            
            // With no bottom ads the bottom view is hidden; otherwise it is shown and plays them.
            if ((_workerFragment.BottomAds?.Count ?? 0) == 0)
            {
                _bottomAdView.Visibility = ViewStates.Gone;
            }
            else
            {
                _bottomAdView.Visibility = ViewStates.Visible;
                _bottomAdView.Play(_workerFragment.BottomAds);
            }
        }
        
        /// <summary>
        /// Returns the recycler's adapter and creates it on first use. Handlers are attached only
        /// when it is created, so they are never attached twice.
        /// </summary>
        private ClubEventsAdapter CreateAdapterIfNeeded()
        {
            if (_clubEventsRecycler.GetAdapter() is ClubEventsAdapter adapter)
            {
                return adapter;
            }

            adapter = new ClubEventsAdapter();
            adapter.ItemClicked += OnItemClicked;
            adapter.FilterClicked += OnFilterClicked;
            adapter.AdClicked += OnAdViewBannerClicked;
            adapter.SegmentedClicked += OnSegmentedClicked;
            adapter.ItemChanged += Adapter_ItemChanged;

            _clubEventsRecycler.SetAdapter(adapter);
            return adapter;
        }

        
        /// <summary>
        /// A segment tap sets the event type to the segment's display text and reloads from page
        /// one.
        /// </summary>
        private async void OnSegmentedClicked(object sender, ClubEventsAdapter.SegmentedClickedEventArgs args)
        {
            _workerFragment.SelectedEventType = args.DisplayText;
            await _workerFragment.SearchClubEvents(true);
        }

        private void OnItemClicked(object sender, ClubEventsAdapter.ItemClickedEventArgs args)
        {
        }

        
        /// <summary>
        /// Opens club search; the chosen club comes back as SearchRequest in OnActivityResult.
        /// </summary>
        private void OnFilterClicked(object sender, EventArgs e)
        {
            var csIntent = new Intent(Context, typeof(ClubSearchActivity));
            StartActivityForResult(csIntent, SearchRequest);
        }


        private void OnAdViewBannerClicked(object sender, AdView.BannerClickedEventArgs e)
        {
            AdHelper.Open(Context, e.AdLink, null);
        }
        
        /// <summary>
        /// Loads the next page only on a downward scroll, while fewer events are loaded than the
        /// total, and once the last row is visible.
        /// </summary>
        private async void OnClubEventsRecyclerViewScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            if (dy <= 0 || _workerFragment.ClubEvents.Count >= _workerFragment.TotalCount)
            {
                return;
            }

            var layoutManager = (LinearLayoutManager)_clubEventsRecycler.GetLayoutManager();

            if (layoutManager.FindLastVisibleItemPosition() == layoutManager.ItemCount - 1)
            {
                await _workerFragment.SearchClubEvents(false);
            }
        }
        
        /// <summary>
        /// Swaps the spinner and the list: one is shown while the other is gone. A swipe layout set
        /// to Invisible is left unchanged.
        /// </summary>
        private void SetProgressBarVisibility(bool visible)
        {
            _progressBar.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;

            if (_swipeRefreshLayout.Visibility != ViewStates.Invisible)
            {
                _swipeRefreshLayout.Visibility = visible ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        /// <summary>
        /// Wraps a delegate so that a plain method can serve as the recycler's scroll listener.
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
        /// Class used to perform network operations and retain state across configuration changes.
        /// </summary>
        private class WorkerFragment : BaseFragment
        {
            /// <summary>
            /// The running search; a search that has not completed blocks new searches.
            /// </summary>
            private Task<SearchClubEventsResponse> _searchClubEventsTask;
            /// <summary>
            /// Source of the token for the current request. The finally block clears it only if no
            /// newer search has replaced it.
            /// </summary>
            private CancellationTokenSource _searchClubEventsTaskCancellation;
            
            /// <summary>
            /// Replaced by each successful response and passed to the adapter as the choices for
            /// the event-type segments.
            /// </summary>
            public IList<AvailableCompetitionType> AvailableCompetitionType;
            public IList<RelativeDateFilter> RelativeDateFilters;

            /// <summary>
            /// Runs one search, either a reload from page one or the next page. The results go into
            /// ClubEvents, CanLoadMore and TotalCount. The parent is then told, in order: starting
            /// (reload only), error if any, completed (always), and result (success only).
            /// </summary>
            public async Task SearchClubEvents(bool reload)
            {
                // Skips the call while an earlier search is still running; a search that never ran
                // counts as completed.
                if ((_searchClubEventsTask?.IsCompleted ?? true) == false)
                {
                    return;
                }

                // Kept in a local so that the finally block disposes this search's source even if
                // the field has changed.
                var searchClubEventsTaskCancellation = _searchClubEventsTaskCancellation = new CancellationTokenSource();

                if (reload)
                {
                    ParentFragment?.OnSearchClubEventsTaskStarting();
                }

                try
                {
                    // Example: with 40 events loaded, the next page is 40 / 20 + 1 = 3. With 45
                    // loaded, a reload asks for page 1 with size 45, so it fetches again
                    // everything already shown.
                    var pageIndex = reload ? 1 : (ClubEvents?.Count ?? 0) / ClubEventsFragment.PageSize + 1;
                    int pageSize = reload ? Math.Max(ClubEvents?.Count ?? 0, ClubEventsFragment.PageSize) : ClubEventsFragment.PageSize;

                    // A reload asks for the month from now; the next page for the month from the
                    // last loaded event on.
                    DateTime fromDate = ClubEvents?.LastOrDefault()?.RoundDate ?? DateTime.UtcNow;

                    SearchClubEventsRequest request;

                    // The club falls back from the parent's selection to the profile's home club,
                    // then to 0. LastCompetitionId is sent only when paging, so the service can
                    // continue after the last event loaded.
                    request = new SearchClubEventsRequest
                    {
                        ClubId = ParentFragment?._selectedClub?.Id ?? SecurityManager.User.Profile.HomeClub?.Id ?? 0,
                        FromDate = reload ? (DateTime?)DateTime.UtcNow : (DateTime?)fromDate,
                        ToDate = reload ? (DateTime?)DateTime.UtcNow.AddMonths(1) : fromDate.AddMonths(1),
                        PageNumber = pageIndex,
                        PageSize = pageSize,
                        LastCompetitionId = reload ? (int?)null : ClubEvents?.Last()?.Id,
                        RelativeDateFilter = SelectedRelativeDateFilter,
                        EventType = SelectedEventType
                    };

                    // The service call runs on the thread pool, and the awaited result then
                    // updates the worker's lists.
                    _searchClubEventsTask = Task.Run(() => CompetitionService.SearchClubEventsAsync(request, searchClubEventsTaskCancellation.Token));

                    var response = await _searchClubEventsTask;

                    AvailableCompetitionType = response.AvailableCompetitionTypes;
                    RelativeDateFilters = response.RelativeDateFilters;


                    if (response.ClubEvents != null)
                    {
                        // The list is replaced on the first load, on a reload, or when the page
                        // asked for lies past the total. Example: a total of 45 with size 20 gives
                        // 45 / 20 + 1 = 3, so page 4 replaces the list. Otherwise the page is
                        // appended.
                        if (ClubEvents == null || reload
                                               || ((TotalCount / pageSize) + 1) < pageIndex)
                        {
                            ClubEvents = response.ClubEvents;
                        }
                        else
                        {
                            ((List<ClubEventDetail>)ClubEvents).AddRange(response.ClubEvents);
                        }
                    }

                    // HasMore and TotalCount come from the latest response; the scroll handler
                    // pages by TotalCount.
                    CanLoadMore = response.HasMore;
                    TotalCount = response.TotalCount;
                }
                catch (TaskCanceledException)
                {
                    return;
                }
                catch (SolsaVia.Services.UnauthorizedAccessException)
                {
                    // After login the same search runs again with the same reload flag; for now it
                    // just returns without an error.
                    SecurityManager.RequireLogin(async () => await SearchClubEvents(reload));
                    return;
                }
                catch (ServiceUnreachableException ex)
                {
                    ParentFragment?.OnSearchClubEventsTaskError(ex);
                    return;
                }
                catch (Exception)
                {
                    // Any other failure shows the general service error as text.
                    ParentFragment?.OnSearchClubEventsTaskError(Context.GetString(Resource.String.errorServiceGeneral));
                    return;
                }
                finally
                {
                    if (searchClubEventsTaskCancellation == _searchClubEventsTaskCancellation)
                    {
                        _searchClubEventsTaskCancellation = null;
                    }

                    searchClubEventsTaskCancellation.Dispose();

                    // Runs on every path, cancellation included, so the spinner and refresh
                    // indicator are always reset.
                    ParentFragment?.OnSearchClubEventsTaskCompleted();
                }

                ParentFragment?.OnSearchClubEventsTaskResult();
            }

            /// <summary>
            /// Gets the parent fragment of this fragment.  If the parent fragment is not available, this fragment
            /// is being destroyed so we should stop what we are doing.
            /// </summary>
            /// <returns> The parent fragment.</returns>
            public new ClubEventsFragment ParentFragment => base.ParentFragment as ClubEventsFragment;
            
            /// <summary>
            /// Appending on a later page casts this list to List, so it must hold a List.
            /// </summary>
            public IList<ClubEventDetail> ClubEvents { get; set; }
            public IList<AdInfo> Ads { get; private set; }

            public IList<AdInfo> BottomAds { get; set; }
            public IList<AdInfo> InlineAds { get; set; }

            public bool CanLoadMore { get; set; }
            public int TotalCount { get; set; }
            public int PageNumber { get; set; }

            /// <summary>
            /// Default filter and event type sent with every request until a segment tap changes
            /// the event type.
            /// </summary>
            public string SelectedRelativeDateFilter { get; set; } = "Future";
            public string SelectedEventType { get; set; } = "Club";

            public ICompetitionService CompetitionService { get; set; }

        }
    }
}
