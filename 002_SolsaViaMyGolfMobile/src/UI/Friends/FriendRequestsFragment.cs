/*
 * Shows a paged list of friend requests with inline ads, and lets the user accept or ignore a
 * request or open the other person's dashboard. A retained child WorkerFragment runs the service
 * calls and holds the loaded data, so both survive activity recreation. It reports back by posting
 * callbacks on the parent fragment to the UI thread, and most of those callbacks drop the result
 * when the fragment is not added, is detached or is hidden. Loading starts on the first OnStart
 * and again each time the fragment is shown. Scrolling down to the last row fetches the next page,
 * using the last loaded request id as the cursor. An unauthorized error hands a retry of the same
 * call to SecurityManager.RequireLogin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Autofac;
using Macaron.Widgets;
using Google.Android.Material.Snackbar;
using SolsaVia.Ads;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Friends;
using SolsaVia.MobileAnalytics;
using SolsaVia.MyGolf.Mobile.Utils;
using SolsaVia.Services;

namespace SolsaVia.MyGolf.Mobile.UI.Friends
{
    public class FriendRequestsFragment : BaseFragment
    {
        /// <summary>
        /// Headless worker owned by FriendRequestsFragment through its ChildFragmentManager. It
        /// keeps the request list, the ads and the running loads, and it hands each outcome to the
        /// parent only through RunOnUiThread.
        /// </summary>
        private class WorkerFragment : BaseFragment
        {
            private CancellationTokenSource _adTaskCancellation;
            private Task _markAllTask;
            private Task _markMessageDeletedTask;
            /// <summary>
            /// Non-null only while a friend-request load runs, so it doubles as the loading flag
            /// that IsLoadingFriendRequests exposes to the scroll paging check.
            /// </summary>
            private CancellationTokenSource _notificationsTaskCancellation;

            public IList<AdInfo> Ads { get; private set; }
            /// <summary>
            /// Filled by the parent in OnAdsTaskResult from Ads, not by the worker itself.
            /// </summary>
            public IList<AdInfo> InlineAds { get; set; }
            /// <summary>
            /// Taken from the hasMore flag of the latest successful page. When it is false, further
            /// scroll-triggered page loads are blocked.
            /// </summary>
            public bool HasMoreFriendRequests { get; private set; }
            public IList<FriendRequest> FriendRequests { get; private set; }
            public bool IsLoadingFriendRequests => _notificationsTaskCancellation != null;

            /// <summary>
            /// Hides the base property with a typed cast. It is null when the parent is not a
            /// FriendRequestsFragment, which is why every callback goes through ?.
            /// </summary>
            private FriendRequestsFragment ParentFragment => base.ParentFragment as FriendRequestsFragment;

            public IAdRepository AdRepository { get; set; }
            public IMessageService MessageService { get; set; }
            public IMyGolfService MyGolfService { get; set; }

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);

                // Keeps this instance, its data and its in-flight tasks across configuration
                // changes, so the parent's OnCreate can find it again by WorkerTag.
                RetainInstance = true;
            }

            public async Task GetAdsAsync()
            {
                // The local copy lets finally dispose this run's source even if a later call has
                // already replaced the field.
                var adTaskCancellation = _adTaskCancellation = new CancellationTokenSource();

                try
                {
                    // Task.Run keeps the repository call off the UI thread. The awaited result is
                    // stored before any UI callback is posted.
                    Ads = await Task.Run(() => AdRepository.GetAdsAsync(cancellationToken: adTaskCancellation.Token));
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (SolsaVia.Services.UnauthorizedAccessException)
                {
                    // After login succeeds, the whole ad load runs again from the start.
                    SecurityManager.RequireLogin(async () => await GetAdsAsync());
                    return;
                }
                catch (Exception)
                {
                    // Any other failure leaves Ads unchanged and posts nothing, so no error
                    // reaches the UI for ads.
                    return;
                }
                finally
                {
                    // Clears the field only if no newer load has replaced it in the meantime.
                    if (adTaskCancellation == _adTaskCancellation)
                        _adTaskCancellation = null;
                    adTaskCancellation.Dispose();
                }

                // Reached only when the load succeeded, because every catch block returns first.
                Activity?.RunOnUiThread(() => ParentFragment?.OnAdsTaskResult());
            }

            public async Task GetFriendRequests(bool reload)
            {
                // Cancels any earlier load, so the newest call wins. The cancelled one ends in the
                // OperationCanceledException branch without changing FriendRequests.
                _notificationsTaskCancellation?.Cancel();
                var notificationsTaskCancellation = _notificationsTaskCancellation = new CancellationTokenSource();
                Activity?.RunOnUiThread(() => ParentFragment?.OnFriendRequestsTaskStarting());
                try
                {
                    // A reload passes a null cursor to fetch from the start. A page load passes
                    // the FriendRequestId of the last loaded item with PageSize (25), so after 25
                    // loaded items the next call asks for up to 25 more following that id.
                    var (friendRequests, hasMore) = await Task.Run(() => MyGolfService
                        .GetFriendRequestsAsync(reload ? null : FriendRequests?.Last()?.FriendRequestId, PageSize,
                                           notificationsTaskCancellation.Token));
                    // Drops a result that arrives after this load was superseded, even if the
                    // service returned it without honouring the token.
                    notificationsTaskCancellation.Token.ThrowIfCancellationRequested();

                    if (friendRequests != null)
                    {
                        // A reload or the first page replaces the list. Later pages are appended
                        // in place to the list instance the first page produced.
                        if (FriendRequests == null || reload)
                            FriendRequests = friendRequests;
                        else
                            (FriendRequests as List<FriendRequest>).AddRange(friendRequests);
                    }

                    // Set even when friendRequests is null, so a null page can still end paging and stop
                    // further scroll-triggered loads.
                    HasMoreFriendRequests = hasMore;
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (SolsaVia.Services.UnauthorizedAccessException)
                {
                    SecurityManager.RequireLogin(async () => await GetFriendRequests(reload));
                    return;
                }
                catch (Exception ex)
                {
                    // The error goes to the parent as a snackbar. HasMoreFriendRequests and the
                    // loaded list keep their previous values.
                    Activity?.RunOnUiThread(() => ParentFragment?.OnFriendRequestsTaskError(ex));
                    return;
                }
                finally
                {
                    // Same guard as in GetAdsAsync: only the current run clears the loading flag.
                    if (notificationsTaskCancellation == _notificationsTaskCancellation)
                        _notificationsTaskCancellation = null;
                    notificationsTaskCancellation.Dispose();

                    // Posted on every exit path, including cancel, error and login redirect, so
                    // the progress bar and the refresh spinner are always hidden after a run.
                    Activity?.RunOnUiThread(() => ParentFragment?.OnFriendRequestsTaskCompleted());
                }

                // Posted after the completion callback and only on success, so the list is rebound
                // once per finished load.
                Activity?.RunOnUiThread(() => ParentFragment?.OnFriendRequestsTaskResult());
            }

            /// <summary>
            /// Sends the accept or ignore action to the service. On success the parent shows a
            /// confirmation snackbar, and on error it shows an error snackbar.
            /// </summary>
            public async Task AddIgnoreFriendRequest(FriendRequest friendRequest, FriendRequestAction action)
            {
                try
                {
                    await Task.Run(() => MyGolfService.UpdateFriendRequestAsync(friendRequest.FriendRequestId, action));
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (SolsaVia.Services.UnauthorizedAccessException)
                {
                    SecurityManager.RequireLogin(async () => await AddIgnoreFriendRequest(friendRequest, action));
                    return;
                }
                catch (Exception ex)
                {
                    Activity?.RunOnUiThread(() => ParentFragment?.OnFriendAddIgnoreError(ex));
                    return;
                }

                Activity?.RunOnUiThread(() => ParentFragment?.OnFriendAddIgnoreSuccessful(friendRequest, action));
            }
        }

        /// <summary>
        /// Adapts RecyclerView's scroll callback to a delegate, so the fragment can handle
        /// scrolling in a plain method.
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
        /// Bundle keys for the state that OnSaveInstanceState writes and OnViewStateRestored and
        /// OnActivityCreated read back.
        /// </summary>
        private const string ProgressBarVisibilityKey = "solsavia.progressBarVisibility";
        private const string SelectedItemPositionKey = "solsavia.selectedItemPositon";
        private const string SelectedMessageIdKey = "solsavia.selectedMessageId";

        /// <summary>
        /// Number of requests asked for per page, on both reloads and scroll-triggered loads.
        /// </summary>
        private const int PageSize = 25;
        /// <summary>
        /// Tag used to find the retained worker in ChildFragmentManager after recreation.
        /// </summary>
        private const string WorkerTag = "WorkerFragment";
        private const int UndoDuration = 7000;

        private AndroidX.AppCompat.View.ActionMode _actionMode;
        private Snackbar _errorSnackbar;
        private TextView _noDataTextView;
        private RecyclerView _notificationRecyclerView;
        private ProgressBar _progressBar;

        private int _removedMessageId = -1;
        private int _removedMessageIndex = -1;
        /// <summary>
        /// -1 means no row is selected. The adapter reports changes through
        /// OnFriendRequestsAdapterSelectedPositionChanged.
        /// </summary>
        private int _selectedItemPosition = -1;
        private int _selectedMessageId;
        private SwipeRefreshLayout _swipeRefreshLayout;

        private WorkerFragment _workerFragment;
        private Snackbar _undoSnackbar;

        /// <summary>
        /// When the retained worker already holds data, the list is rebound at once without a new
        /// request, and the saved selection is reapplied to the adapter.
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            if (IsHidden)
                return;

            if (_workerFragment.FriendRequests != null)
            {
                OnFriendRequestsTaskResult();

                // Without a bundle there is no selection to restore, so -1 is used and the adapter
                // is not touched.
                _selectedItemPosition = savedInstanceState?.GetInt(SelectedItemPositionKey, -1) ?? -1;
                if (_selectedItemPosition != -1)
                {
                    _selectedMessageId = savedInstanceState?.GetInt(SelectedMessageIdKey, 0) ?? 0;
                    ((FriendRequestsAdapter)_notificationRecyclerView.GetAdapter()).SelectItem(
                        _selectedItemPosition);
                }
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // A worker that survived recreation is reused together with its data. Only when none
            // is found is a new one added under WorkerTag.
            _workerFragment = ChildFragmentManager.FindFragmentByTag(WorkerTag) as WorkerFragment;
            if (_workerFragment == null)
            {
                _workerFragment = new WorkerFragment();
                ChildFragmentManager.BeginTransaction()
                                     .Add(_workerFragment, WorkerTag)
                                     .Commit();
            }
        }

        public override global::Android.Views.View OnCreateView(global::Android.Views.LayoutInflater inflater,
                                                                global::Android.Views.ViewGroup container,
                                                                Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.friends_friendrequests, container, attachToRoot: false);

            _noDataTextView = view.FindViewById<TextView>(Resource.Id.noDataView);
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.dataLoadProgressBar);
            _swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swipeRefreshLayout);
            _swipeRefreshLayout.SetColorSchemeColors(Resources.GetIntArray(Resource.Array.swipeRefresh_colors));
            // Pull-to-refresh always reloads from the first page and cancels any page load in
            // progress.
            _swipeRefreshLayout.Refresh += async (sender, e) => await _workerFragment.GetFriendRequests(reload: true);
            _notificationRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.eulaMessageRecyclerView);
            _notificationRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            _notificationRecyclerView.AddItemDecoration(
                new SkippingLastDividerItemDecoration(Context, Orientation.Vertical));

            // Hooks the paging check that loads the next page when the user scrolls to the end.
            _notificationRecyclerView.AddOnScrollListener(
                new RecyclerViewOnScrollListener(OnNotificationRecyclerViewScrolled));

            return view;
        }

        public override void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);

            // Hiding only dismisses the error snackbar. Running loads continue, and their
            // callbacks are ignored while the fragment is hidden.
            if (hidden)
            {
                _errorSnackbar?.Dismiss();
            }
            else
            { 
                // Each time the fragment is shown again, both the requests and the ads are
                // reloaded in the background without awaiting them.
                Activity.SetTitle(Resource.String.friendsScreenTitle);
                _ = Task.WhenAll(
                        _workerFragment.GetFriendRequests(reload: true),
                        _workerFragment.GetAdsAsync());
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // Stored as the int value of ViewStates and turned back into a bool in
            // OnViewStateRestored.
            outState.PutInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
            outState.PutInt(SelectedItemPositionKey, _selectedItemPosition);
            outState.PutInt(SelectedMessageIdKey, _selectedMessageId);
        }

        public override async void OnStart()
        {
            base.OnStart();

            // Loads only when IsFirstRun is true. Later showings reload through OnHiddenChanged
            // instead.
            if (IsFirstRun)
            {
                await Task.WhenAll(
                    _workerFragment.GetFriendRequests(reload: true),
                    _workerFragment.GetAdsAsync());
            }
        }

        public override void OnResume()
        {
            base.OnResume();

           ((App)Activity.Application).ComponentContext
                            .Resolve<IMobileAnalytics>()
                            .LogScreenView("friend_requests", "FriendRequestsFragment");
        }

        public override void OnViewStateRestored(Bundle savedInstanceState)
        {
            base.OnViewStateRestored(savedInstanceState);

            // A fresh view has no saved selection, so any stale position is cleared.
            if (savedInstanceState == null)
            {
                _selectedItemPosition = -1;
            }
            else
            {
                // If the key is missing, the bar's current visibility is used as the default, so
                // nothing changes.
                var savedProgressBarVisibility = (ViewStates)savedInstanceState.GetInt(ProgressBarVisibilityKey,
                                                                                       (int)_progressBar.Visibility);
                SetProgressBarVisibility(savedProgressBarVisibility == ViewStates.Visible);

                _selectedItemPosition = savedInstanceState.GetInt(SelectedItemPositionKey, -1);
                _selectedMessageId = savedInstanceState.GetInt(SelectedMessageIdKey, 0);
            }
        }

        /// <summary>
        /// Creates and wires the adapter only once. Later calls return the attached adapter, so its
        /// event handlers are never subscribed twice.
        /// </summary>
        private FriendRequestsAdapter CreateAdapterIfNeeded()
        {
            var notificationsAdapter = _notificationRecyclerView.GetAdapter() as FriendRequestsAdapter;
            if (notificationsAdapter != null)
                return notificationsAdapter;

            notificationsAdapter = new FriendRequestsAdapter();
            notificationsAdapter.AdClicked += OnFriendRequestsAdapterAdClicked;
            notificationsAdapter.SelectedPositionChanged += OnFriendRequestsAdapterSelectedPositionChanged;

            notificationsAdapter.FriendRequestClicked += OnFriendRequestClicked;
            notificationsAdapter.FriendRequestUpdated += OnAddIgnoreFriendRequest;

            _notificationRecyclerView.SetAdapter(notificationsAdapter);
            return notificationsAdapter;
        }

        private void OnFriendRequestsAdapterAdClicked(object sender, AdView.BannerClickedEventArgs e)
        {
            // Opens the ad link and logs an ad view tagged with the ad's row, for example
            // adcell_row3 for row 3.
            AdHelper.Open(Context, e.AdLink, () =>
                ((App)Activity.Application).ComponentContext
                                .Resolve<IMobileAnalytics>()
                                .LogAdView("friend_requests", $"adcell_row{e.AdRow}"));
        }

        private void OnFriendRequestsAdapterSelectedPositionChanged(
            object sender, SelectableAdapter.SelectedPositionChangedEventArgs e)
        {
            // Keeps only the first of the reported selected positions, which is what gets saved
            // into the bundle.
            _selectedItemPosition = e.SelectedPositions.First();
        }

        private void OnFriendRequestClicked(object sender, FriendRequestsAdapter.FriendRequestEventArgs e)
        {
            // Opens the dashboard of the other party to the request, flagged as a friend view.
            var userId = e.FriendRequest.SenderOrRecipientPassportId;
            var intent = new Intent(Context, typeof(Dashboard.DashboardActivity)).PutExtra("solsavia.isFriend", true)
                                                                                  .PutExtra("solsavia.userId", userId);
            StartActivity(intent);
        }

        /// <summary>
        /// The request is removed from the worker's list before the server call is awaited, and it
        /// stays removed whatever the outcome of that call.
        /// </summary>
        private async void OnAddIgnoreFriendRequest(object sender, FriendRequestsAdapter.FriendRequestEventArgs e)
        {
            if (e == null)
                return;
            // Remove friend request in question from currently loaded worker notifications data set.
            var friendRequest = _workerFragment.FriendRequests?.FirstOrDefault(x => x.FriendRequestId == e.FriendRequest.FriendRequestId);
            if (friendRequest != null)
            {
                _workerFragment.FriendRequests?.Remove(friendRequest);

                await _workerFragment.AddIgnoreFriendRequest(e.FriendRequest, e.Action);
            }

            // Runs after the await, including when the request was not found in the list. It uses
            // the adapter position carried in the event.
            _notificationRecyclerView.GetAdapter()
                .NotifyItemRemoved(e.AdapterPosition);
        }

        private void OnNotificationRecyclerViewScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            // Upward scrolls and layout passes with dy of 0 never trigger paging.
            if (dy <= 0)
                return;

            // Nothing more is requested after the last page, or while any load, including a
            // reload, is running.
            if (!_workerFragment.HasMoreFriendRequests || _workerFragment.IsLoadingFriendRequests)
                return;

            var layoutManager = (LinearLayoutManager)_notificationRecyclerView.GetLayoutManager();
            var lastPosition = layoutManager.FindLastVisibleItemPosition();
            // Triggers only when the last adapter row is at least partly visible. With 25 rows,
            // for example, FindLastVisibleItemPosition must return 24.
            if (lastPosition != layoutManager.ItemCount - 1)
                return;

            // A page load already running is left to finish; further scroll events at the end of
            // the list start nothing until it completes.
            _ = _workerFragment.GetFriendRequests(false);
        }

        /// <summary>
        /// The progress bar and the list are never visible together. The no-data view appears only
        /// when it has text, which OnFriendRequestsTaskResult sets for an empty list.
        /// </summary>
        private void SetProgressBarVisibility(bool visible)
        {
            _progressBar.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            _swipeRefreshLayout.Visibility = visible ? ViewStates.Gone : ViewStates.Visible;

            if (visible)
            {
                _noDataTextView.Visibility = ViewStates.Gone;
            }
            else
            {
                _noDataTextView.Visibility = string.IsNullOrEmpty(_noDataTextView.Text)
                    ? ViewStates.Gone
                    : ViewStates.Visible;
            }
        }

        private void OnAdsTaskResult()
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                // Ignoring results if view hierarchy is not yet recreated
                // or an active screen.
                return;
            }

            // Only ads whose id carries the inline prefix are used. The insert position comes from
            // the last dash-separated part, so messages-inline-native-before-5 gives 5.
            _workerFragment.InlineAds = _workerFragment.Ads?.Where((ad) =>
                ad.Id.StartsWith("messages-inline-native-before-")).ToList();
            if (_workerFragment.InlineAds?.Count > 0)
            {
                var positions = new List<int>();
                foreach (var inlineAd in _workerFragment.InlineAds)
                {
                    // An id whose last part is not a number adds no position, so the positions
                    // list can be shorter than InlineAds.
                    if (int.TryParse(inlineAd.Id.Split('-').Last(), out var position))
                        positions.Add(position);
                }

                // If no inline ads were found, the adapter is left as it is.
                CreateAdapterIfNeeded()
                    .SetAds(_workerFragment.InlineAds, positions.ToList());
            }
        }

        private void OnFriendRequestsTaskCompleted()
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                // Ignoring results if view hierarchy is not yet recreated
                // or an active screen.
                return;
            }

            // Reveals the list, or the no-data text if one was set.
            SetProgressBarVisibility(false);

            if (_swipeRefreshLayout.Refreshing)
                _swipeRefreshLayout.Refreshing = false;
        }

        private void OnFriendRequestsTaskError(Exception ex)
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                // Ignoring results if view hierarchy is not yet recreated
                // or an active screen.
                return;
            }

            // A ServiceUnreachableException shows the unreachable message when the device is
            // connected and the offline message when it is not. Any other error shows the generic
            // long message.
            var errorMessage = ex is ServiceUnreachableException
                ? ((BaseActivity)Activity).IsConnected
                    ? Resource.String.serviceUnreachableShortMessage
                    : Resource.String.serviceOfflineShortMessage
                : Resource.String.serviceErrorLongMessage;
            _errorSnackbar = Snackbar.Make(View, errorMessage, Snackbar.LengthShort);
            _errorSnackbar.Show();
        }

        /// <summary>
        /// Unlike the other callbacks, this one has no visibility guard. It also runs from
        /// OnActivityCreated to rebind retained data.
        /// </summary>
        private void OnFriendRequestsTaskResult()
        {
            var notificationsAdapter = CreateAdapterIfNeeded();
            notificationsAdapter.SetFriendRequests(
                _workerFragment.FriendRequests, _workerFragment.HasMoreFriendRequests);

            if (notificationsAdapter.ItemCount == 0)
            {
                // This text is what SetProgressBarVisibility(false) checks to decide whether to
                // show the no-data view.
                _noDataTextView.Text = GetString(Resource.String.membersWithFriendRequestsNotFound);
                _noDataTextView.Visibility = ViewStates.Visible;
            }
            else
            {
                _noDataTextView.Text = null;
                _noDataTextView.Visibility = ViewStates.Gone;
            }
        }

        private void OnFriendRequestsTaskStarting()
        {
            // The full-screen progress bar is shown only when nothing is loaded yet. Reloads and
            // page loads keep the current list on screen.
            if ((_workerFragment.FriendRequests?.Count ?? 0) == 0)
                SetProgressBarVisibility(true);
        }

        private void OnFriendAddIgnoreSuccessful(FriendRequest request, FriendRequestAction action)
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                // Ignoring results if view hierarchy is not yet recreated
                // or an active screen.
                return;
            }

            // Builds the confirmation text from the requester's name. Accept and ignore use
            // different strings.
            var friendName = request.FirstName + " " + request.LastName;
            var snackText = GetString(action == FriendRequestAction.Accept
                    ? Resource.String.acceptFriendRequestSnackText
                    : Resource.String.ignoreFriendRequestSnackText, friendName);
            // Show pop-up notification.
            _undoSnackbar = Snackbar.Make(View, snackText, Snackbar.LengthShort);
            _undoSnackbar.Show();
        }

        private void OnFriendAddIgnoreError(Exception ex)
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                // Ignoring results if view hierarchy is not yet recreated
                // or an active screen.
                return;
            }

            // Uses the same connectivity mapping as OnFriendRequestsTaskError, but the fallback
            // message is specific to accept and ignore.
            var errorMessage = ex is ServiceUnreachableException
                ? ((BaseActivity)Activity).IsConnected
                    ? Resource.String.serviceUnreachableShortMessage
                    : Resource.String.serviceOfflineShortMessage
                : Resource.String.addIgnoreFriendServiceErrorMessage;
            _errorSnackbar = Snackbar.Make(View, errorMessage, Snackbar.LengthShort);
            _errorSnackbar.Show();
        }
    }
}
