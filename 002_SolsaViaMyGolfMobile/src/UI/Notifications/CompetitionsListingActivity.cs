/*
 * Lists the member's competitions from the last three months, newest first, in pages of 20. The
 * list offers pull to refresh and loads more when scrolled to the end. Tapping a row that has a
 * leaderboard URL opens that page in a browse activity. The list and paging state live in a
 * retained, headless WorkerFragment found or added by tag, so they outlive activity recreation.
 * OnStart and the refresh gesture reload from page 1, and the scroll listener asks for the next
 * page. After each fetch the worker's current Competitions list is handed to the adapter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.MyGolf;
using SolsaVia.MyGolf.Mobile.UI.Clubs;
using SolsaVia.Services;
using Square.Picasso;
using Xamarin.Essentials;

namespace SolsaVia.MyGolf.Mobile.UI.Notifications
{
    [Activity(Theme = "@style/Theme.MyGolf")]
    public class CompetitionsListingActivity : SubActivity
    {
        /// <summary>
        /// Used both as the normal page length and as the minimum size of a reload request.
        /// </summary>
        private const int PageSize = 20;

        private AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout _swipeRefreshLayout;
        private AndroidX.RecyclerView.Widget.RecyclerView _recyclerView;

        private const string WorkerTag = "WorkerFragment";
        private WorkerFragment _workerFragment;
        private CompetitionListAdapter _adapter;
        private bool _isLoadingMore;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Looked up by tag first, so a recreated activity reuses the retained worker and its
            // loaded list instead of starting empty.
            _workerFragment = SupportFragmentManager.FindFragmentByTag(WorkerTag) as WorkerFragment;
            if (_workerFragment == null)
            {
                _workerFragment = new WorkerFragment();
                SupportFragmentManager.BeginTransaction()
                    .Add(_workerFragment, WorkerTag)
                    .Commit();
            }
            
            SetContentView(Resource.Layout.competitions_listing);
            var toolbar = InitializeToolbar();
            toolbar.Title = GetString(Resource.String.competitions_listing_title);

            _swipeRefreshLayout = FindViewById<AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout>(Resource.Id.swipeRefresh);
            _swipeRefreshLayout.SetColorSchemeColors(Resources.GetIntArray(Resource.Array.refresh_scheme_colors));
            // Refreshing is cleared only after the reload completes, so the spinner stays up for
            // the whole fetch.
            _swipeRefreshLayout.Refresh += async (sender, e) =>
            {
                await LoadCompetitionList();
                _swipeRefreshLayout.Refreshing = false;
            };

            _recyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView);
            _recyclerView.SetLayoutManager(new LinearLayoutManager(this));
            _recyclerView.AddOnScrollListener(new RecyclerViewOnScrollListener(OnNotificationRecyclerViewScrolled));
            
            _adapter = CreateAdapterIfNeeded();
        }

        /// <summary>
        /// Runs each time the activity becomes visible, so returning from a leaderboard page
        /// fetches the list again.
        /// </summary>
        protected override async void OnStart()
        {
            base.OnStart();
            await LoadCompetitionList();
        }

        private async Task LoadCompetitionList()
        {
            await _workerFragment.GetCompetitionsAsync(reload: true);
            // The adapter receives the worker's list instance; a later page makes a new list,
            // which the adapter gets on the UI thread.
            _adapter.SetResults(_workerFragment.Competitions);
        }

        private void OnNotificationRecyclerViewScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            // Only downward scrolls (dy > 0) can start a page load, and only while the last
            // response reported more results.
            if (dy <= 0 || !_workerFragment.CanLoadMore)
                return;

            var layoutManager = (LinearLayoutManager)_recyclerView.GetLayoutManager();
            // Fires when the last row is on screen; with 20 rows that is position 19.
            if (layoutManager.FindLastVisibleItemPosition() == layoutManager.ItemCount - 1 && !_isLoadingMore)
            {
                // The next page is loaded off the UI thread and not awaited; the adapter is given
                // the list again when it arrives. Scroll events meanwhile start no second load.
                _isLoadingMore = true;
                var __ = Task.Run(async () =>
                {
                    await _workerFragment.GetCompetitionsAsync(reload: false);
                    RunOnUiThread(() =>
                    {
                        _isLoadingMore = false;
                        _adapter.SetResults(_workerFragment.Competitions);
                    });
                });
            }
        }

        private CompetitionListAdapter CreateAdapterIfNeeded()
        {
            var competitionListAdapter = _recyclerView.GetAdapter() as CompetitionListAdapter;

            if (competitionListAdapter != null)
                return competitionListAdapter;
            
            competitionListAdapter = new CompetitionListAdapter();
            competitionListAdapter.CompetitionItemClicked += Adapter_CompetitionItemClicked;
            _recyclerView.SetAdapter(competitionListAdapter);
            
            return competitionListAdapter;
        }

        private void Adapter_CompetitionItemClicked(object sender, CompetitionListAdapter.ItemClickedEventArgs e)
        {
            // The tapped index is looked up in the worker's list. A null record or a blank URL
            // opens nothing.
            var leaderboardUrl = _workerFragment.Competitions[e.Index]?.LeaderboardURL;
            if (!string.IsNullOrWhiteSpace(leaderboardUrl))
            {
                var browseIntent = new Intent(this, typeof(BrowseWebPageActivity))
                    .PutExtra("solsavia.screenTitle", GetString(Resource.String.competitions_leaderboard))
                    .PutExtra("solsavia.url", leaderboardUrl);
                StartActivity(browseIntent);
            }
        }

        #region WorkerFragment

        private class WorkerFragment : BaseFragment
        {
            /// <summary>
            /// A new source is made on each call, and its token is passed to the service request.
            /// </summary>
            private CancellationTokenSource _getTokenSource;

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                // Keeps this fragment, with its Competitions and paging values, across
                // configuration changes of the activity.
                RetainInstance = true;
            }

            public async Task GetCompetitionsAsync(bool reload)
            {
                try
                {
                    _getTokenSource = new CancellationTokenSource();

                    // For a later page, the number already loaded picks the next one. For example,
                    // 40 items give 40 / 20 + 1 = 3, and 45 items also give 3 through integer
                    // division. With no list yet, the null count falls through to page 1.
                    int pageIndex = reload ? 1 : Competitions?.Count / PageSize + 1 ?? 1;
                    // A reload asks for one page big enough to cover everything loaded, and at
                    // least 20. For example, 45 loaded items give a page 1 of size 45, so a
                    // refresh keeps the same depth.
                    int pageSize = reload ? Math.Max(Competitions?.Count ?? 0, PageSize) : PageSize;

                    var request = new ListCompetitionsRequest
                    {
                        FilterByPlayedAtHomeClub = false,
                        FromDate = DateTime.UtcNow.AddMonths(-3),
                        MemberCompetitionsOnly = true,
                        PageNumber = pageIndex,
                        PageSize = pageSize,
                        SortAscending = false,
                        SortKey = null
                    };

                    var response = await MyGolfService.GetCompetitions(request, _getTokenSource.Token);

                    if (response.Results != null)
                    {
                        // A reload, an empty list or a page index past TotalCount / pageSize + 1
                        // replaces the list. Otherwise the new page is appended to a copy, as the
                        // adapter still shows the old list. TotalCount here is still the value
                        // from the previous response.
                        if (Competitions == null || reload || TotalCount / pageSize + 1 < pageIndex)
                        {
                            Competitions = response.Results;      
                        }
                        else
                        {
                            Competitions = Competitions.Concat(response.Results).ToList();
                        }
                    }

                    // Both values are taken from the response even when Results is null.
                    CanLoadMore = response.HasMore;
                    TotalCount = response.TotalCount;
                }
                catch (Exception)
                {

                }
                finally
                {
                    _getTokenSource.Dispose();
                }
            }

            public IList<ListCompetitionsResponse.CompetitionRec> Competitions { get; set; }
            public bool CanLoadMore { get; set; }
            public int TotalCount { get; set; }
            public int PageNumber { get; set; }
            public IMyGolfService MyGolfService { get; set; }
        }

        #endregion



        #region RecyclerViewOnScrollListener
        /// <summary>
        /// Turns RecyclerView's scroll callback into a delegate call, so the activity handles
        /// scrolls in one of its own methods.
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
                // The base handling runs first. A null handler is skipped.
                _handler?.Invoke(recyclerView, dx, dy);
            }
        }
        #endregion
    }
}
