/*
 * Shows the signed-in player's friends in a paged RecyclerView with inline ads, pull-to-refresh, a
 * contextual action bar for removing a friend with undo, and a menu entry that opens player
 * search. Loading runs in the nested retained WorkerFragment, which the outer fragment finds or
 * adds by tag in OnCreate. The worker keeps the Friends list, TotalCount and ads across
 * recreation, and reports back through ParentFragment callbacks (starting, result, error,
 * completed). Each callback first checks IsAdded, IsDetached and IsHidden. Selection state (friend
 * id and adapter position) is saved to the Bundle and restored into a new action mode in
 * OnActivityCreated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using AndroidX.Fragment.App;
using Autofac;
using Google.Android.Material.Snackbar;
using Macaron.Widgets;
using SolsaVia.Ads;
using SolsaVia.Core.Entities;
using SolsaVia.MobileAnalytics;
using SolsaVia.MyGolf.Mobile.UI.Dashboard;
using SolsaVia.MyGolf.Mobile.Utils;
using SolsaVia.Services;
using System.Threading;
using ActionMode = AndroidX.AppCompat.View.ActionMode;

namespace SolsaVia.MyGolf.Mobile.UI.Friends
{
    public class FriendsFragment : BaseFragment, ActionMode.ICallback
    {
        private const string ProgressBarVisibilityKey = "solsavia.progressBarVisibility";
        private const string SelectedFriendIdKey = "solsavia.selectedFriendId";
        private const string SelectedItemPositionKey = "solsavia.selectedItemPositon";
        /// <summary>
        /// Page size for friend requests; the worker derives the next page index from how many
        /// friends are already loaded divided by this value.
        /// </summary>
        private const int PageSize = 30;
        /// <summary>
        /// Request code passed to StartActivityForResult for player search and matched again in
        /// OnActivityResult.
        /// </summary>
        private const int SearchPlayers = 1;
        private const string WorkerTag = "WorkerFragment";
        /// <summary>
        /// Adapter position of the selected friend, or -1 when nothing is selected; saved and
        /// restored so the action mode can be reopened.
        /// </summary>
        private int _selectedItemPosition = -1;
        private ActionMode _actionMode;
        private Snackbar _errorSnackbar;
        private Snackbar _friendSnackbar;
        private Snackbar _undoSnackbar;
        private RecyclerView _friendRecyclerView;
        private ProgressBar _progressBar;
        /// <summary>
        /// Id of the friend targeted by the action mode, 0 when none; OnDestroyActionMode resets it
        /// to 0.
        /// </summary>
        private int _selectedFriendId;
        private SwipeRefreshLayout _swipeRefreshLayout;
        private WorkerFragment _workerFragment;
        /// <summary>
        /// Friend taken out of the local list by the remove action, kept so the undo action can put
        /// it back.
        /// </summary>
        private Friend _lastRemovedFriend;

        public FriendsFragment()
        {
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // A hidden fragment neither sets the title nor rebinds; OnHiddenChanged handles the
            // title and fetch once it is shown.
            if (IsHidden)
                return;

            Activity.SetTitle(Resource.String.Friends);

            // Friends is non-null only when the retained worker already holds data, so after
            // recreation the list is rebound from memory instead of waiting for a new request.
            if (_workerFragment.Friends != null)
            {
                OnFriendsTaskResult();

                // restore action bar state
                _selectedItemPosition = savedInstanceState?.GetInt(SelectedItemPositionKey, -1) ?? -1;
                // A saved position other than -1 means the action mode was open, so it is
                // restarted and the adapter row selected again.
                if (_selectedItemPosition != -1)
                {
                    _selectedFriendId = savedInstanceState?.GetInt(SelectedFriendIdKey, 0) ?? 0;
                    ((BaseActivity)Activity).StartSupportActionMode(this);
                    ((FriendAdapter)_friendRecyclerView.GetAdapter())
                        .SelectItem(_selectedItemPosition);
                }
            }
        }

        public override async void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Only a successful return from player search is handled; a cancelled search changes
            // nothing.
            if (requestCode == SearchPlayers && resultCode == (int)Android.App.Result.Ok)
            {
                if (data != null)
                {
                    // show confirmation
                    bool isFriend = data.GetBooleanExtra("solsavia.isFriend", false);
                    string playerName = data.GetStringExtra("solsavia.playerName");
                    string message = GetString(
                        isFriend ? Resource.String.PlayerWantToAddFriendSnackbarMessage : Resource.String.PlayerWantToRemoveFriendSnackbarMessage,
                        playerName);

                    _friendSnackbar = Snackbar
                        .Make(View, message, Snackbar.LengthLong);
                    _friendSnackbar.Show();
                }

                // refresh friends list
                await Task.WhenAll(_workerFragment.GetFriendsAsync(true), _workerFragment.GetAdsAsync());
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            HasOptionsMenu = true;

            // The worker is retained, so after recreation it is found again by tag and its loaded
            // data is reused; a new one is added only on first creation.
            _workerFragment = ChildFragmentManager.FindFragmentByTag(WorkerTag) as WorkerFragment;
            if (_workerFragment == null)
            {
                _workerFragment = new WorkerFragment();
                ChildFragmentManager.BeginTransaction().Add(_workerFragment, WorkerTag).Commit();
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.menu_friends, menu);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View inflatedView = inflater.Inflate(Resource.Layout.fragment_friends, container, false);

            _progressBar = inflatedView.FindViewById<ProgressBar>(Resource.Id.progressBar);

            _swipeRefreshLayout = inflatedView.FindViewById<SwipeRefreshLayout>(Resource.Id.swipeRefreshLayout);
            _swipeRefreshLayout.SetColorSchemeColors(Resources.GetIntArray(Resource.Array.pullToRefreshColorScheme));
            // Pull-to-refresh reloads friends from page one but does not refetch ads.
            _swipeRefreshLayout.Refresh += async (sender, e) =>
                await _workerFragment.GetFriendsAsync(true);

            _friendRecyclerView = inflatedView.FindViewById<RecyclerView>(Resource.Id.friendRecyclerView);
            _friendRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            _friendRecyclerView.AddItemDecoration(new SkippingLastDividerItemDecoration(Context, LinearLayoutManager.Vertical));
            // The listener forwards every scroll to OnFriendRecyclerViewScrolled, which loads the
            // next page when the end of the list is reached.
            _friendRecyclerView.AddOnScrollListener(new RecyclerViewOnScrollListener((recyclerView, dx, dy) => OnFriendRecyclerViewScrolled(recyclerView, dx, dy)));

            return inflatedView;
        }

        public override async void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);

            // Snackbars are dismissed on hide so an error or confirmation is not left over the
            // next fragment.
            if (hidden)
            {
                _errorSnackbar?.Dismiss();
                _friendSnackbar?.Dismiss();
                return;
            }

            Activity.SetTitle(Resource.String.Friends);

            // fetch data
            await Task.WhenAll(_workerFragment.GetFriendsAsync(true), _workerFragment.GetAdsAsync());
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.menu_addFriend)
            {
                var intent = new Intent(Context, typeof(PlayerSearchActivity));
                // The search screen is opened with its country filter left enabled and reports its
                // outcome through OnActivityResult under SearchPlayers.
                intent.PutExtra("solsavia.disableCountryFilter", false);
                StartActivityForResult(intent, SearchPlayers);
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Visibility is stored as its integer enum value and cast back to ViewStates in
            // OnViewStateRestored.
            outState.PutInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
            outState.PutInt(SelectedFriendIdKey, _selectedFriendId);
            outState.PutInt(SelectedItemPositionKey, _selectedItemPosition);
        }

        public override async void OnStart()
        {
            base.OnStart();

            // Data is fetched here only on the first run; later appearances rely on
            // OnHiddenChanged and the retained worker's data.
            if (IsFirstRun)
            {
                // fetch data
                await Task.WhenAll(_workerFragment.GetFriendsAsync(true), _workerFragment.GetAdsAsync());
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            var application = (App)Activity.Application;
            var analytics = application.ComponentContext.Resolve<IMobileAnalytics>();
            analytics.LogScreenView("login", nameof(FriendsFragment));
        }

        public override void OnViewStateRestored(Bundle savedInstanceState)
        {
            base.OnViewStateRestored(savedInstanceState);

            // Without saved state there is no selection to restore, so the position is reset to
            // none.
            if (savedInstanceState == null)
            {
                _selectedItemPosition = -1;
                return;
            }

            // The current visibility is the fallback when the key is missing, which leaves the bar
            // unchanged.
            var progressBarVisibility = (ViewStates)savedInstanceState.GetInt(
                ProgressBarVisibilityKey,
                (int)_progressBar.Visibility);
            SetProgressBarVisibility(progressBarVisibility == ViewStates.Visible);

            _selectedFriendId = savedInstanceState.GetInt(SelectedFriendIdKey, 0);
            _selectedItemPosition = savedInstanceState.GetInt(SelectedItemPositionKey, -1);
        }

        /// <summary>
        /// Removes the selected friend locally first and defers the server call to the undo
        /// snackbar callback, so undo can restore the row without a request.
        /// </summary>
        public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
        {
            var selectedFriend = _workerFragment
                .Friends
                .FirstOrDefault(f => f.Id == _selectedFriendId);
            if (selectedFriend != null)
            {
                _workerFragment.Friends.Remove(selectedFriend);
                _lastRemovedFriend = selectedFriend;
                var adapter = (FriendAdapter)_friendRecyclerView.GetAdapter();
                // The total shown to the adapter is reduced by one to match the friend just
                // removed from the local list.
                adapter.SetFriends(_workerFragment.Friends.ToList(), _workerFragment.TotalCount - 1);
                adapter.NotifyDataSetChanged();
            }
            // The id is copied into a local before mode.Finish, because OnDestroyActionMode resets
            // _selectedFriendId to 0 and the deferred callback must still target the right friend.
            int friendId = selectedFriend?.Id ?? _selectedFriendId;
            Activity.RunOnUiThread(() =>
            {
                // The snackbar lasts 3000 ms; the callback passed here starts UnfriendsAsync,
                // which on success reloads the full list.
                ShowUndoRemoveFriendSnackbar(3000, selectedFriend, () =>
                    _workerFragment.UnfriendsAsync(friendId).ConfigureAwait(false));
            });
            mode.Finish();
            return true;
        }

        public bool OnCreateActionMode(ActionMode mode, IMenu menu)
        {
            Activity.MenuInflater.Inflate(Resource.Menu.menu_friend, menu);

            // Status bar tinting is only available from API 21 on, so older versions keep their
            // colour.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
            {
                Activity.Window.SetStatusBarColor(StyleUtil.GetStyleAttributeColor(Context, Resource.Attribute.statusBarColor));
            }

            // Pull-to-refresh is turned off while the contextual bar is open and turned back on in
            // OnDestroyActionMode.
            _swipeRefreshLayout.Enabled = false;

            return true;
        }

        public void OnDestroyActionMode(ActionMode mode)
        {
            if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
            {
                // A Color built from 0 is fully transparent (ARGB all zero), resetting the status
                // bar tint set in OnCreateActionMode.
                Activity.Window.SetStatusBarColor(new Color(0));
            }

            (_friendRecyclerView.GetAdapter() as FriendAdapter)?.SelectItem(-1);

            _swipeRefreshLayout.Enabled = true;

            _actionMode = null;
            _selectedFriendId = 0;
        }

        public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
        {
            return true;
        }

        /// <summary>
        /// Returns the adapter already attached to the RecyclerView, or creates one, wires its four
        /// events to this fragment and attaches it, so friend and ad results can arrive in either
        /// order.
        /// </summary>
        private FriendAdapter CreateAdapterIfNeeded()
        {
            if (_friendRecyclerView.GetAdapter() is FriendAdapter adapter)
                return adapter;

            adapter = new FriendAdapter();
            adapter.AdClicked += OnFriendAdapterAdClicked;
            adapter.FriendClicked += OnFriendAdapterFriendClicked;
            adapter.FriendSelected += OnFriendAdapterFriendSelected;
            adapter.SelectedPositionChanged += OnFriendAdapterSelectedPositionChanged;
            _friendRecyclerView.SetAdapter(adapter);
            return adapter;
        }

        private void OnFriendAdapterAdClicked(object sender, AdView.BannerClickedEventArgs e)
        {
            // The analytics ad view is logged from the callback handed to AdHelper.Open, tagged
            // with the row the ad was placed after.
            AdHelper.Open(Context, e.AdLink, () =>
            {
                var application = (App)Activity.Application;
                var analytics = application.ComponentContext.Resolve<IMobileAnalytics>();
                analytics.LogAdView("friends", $"adcell_row{e.AdRow}");
            });
        }

        private void OnFriendAdapterFriendClicked(object sender, FriendAdapter.FriendEventArgs e)
        {
            // Opens the dashboard for the tapped friend, flagging it as a friend's dashboard by
            // user id.
            var intent = new Intent(Context, typeof(DashboardActivity))
                .PutExtra("solsavia.isFriend", true)
                .PutExtra("solsavia.userId", e.FriendId);
            StartActivity(intent);
        }

        private void OnFriendAdapterFriendSelected(object sender, FriendAdapter.FriendEventArgs e)
        {
            // Selecting the friend already selected does nothing, which avoids restarting or
            // invalidating the action mode.
            if (_selectedFriendId == e.FriendId)
                return;

            _selectedFriendId = e.FriendId;

            // The first selection starts the contextual action mode; later selections only
            // invalidate it so its menu is prepared again.
            if (_actionMode == null)
            {
                _actionMode = ((BaseActivity)Activity).StartSupportActionMode(this);
            }
            else
            {
                _actionMode.Invalidate();
            }
        }

        private void OnFriendAdapterSelectedPositionChanged(object sender, SelectableAdapter.SelectedPositionChangedEventArgs e)
        {
            // Only the first selected position is kept, since one friend at a time can be removed.
            _selectedItemPosition = e.SelectedPositions.First();
        }

        private async void OnFriendRecyclerViewScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            // Only downward scrolls (dy greater than 0) load more, and only while fewer friends
            // are loaded than TotalCount reports.
            if (dy <= 0 || _workerFragment.Friends.Count >= _workerFragment.TotalCount)
                return;

            var linearLayoutManager = (LinearLayoutManager)_friendRecyclerView.GetLayoutManager();
            // The next page is requested once the last adapter item becomes visible; the worker
            // ignores the call while a friends request is still running.
            if (linearLayoutManager.FindLastVisibleItemPosition() ==
                linearLayoutManager.ItemCount - 1)
            {
                await _workerFragment.GetFriendsAsync(false);
            }
        }

        private void SetProgressBarVisibility(bool visible)
        {
            _progressBar.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }

        private void ShowUndoRemoveFriendSnackbar(int duration, Friend friend, Action removeFriendCallback)
        {
            // The message uses the removed friend's name, which is null when the friend was not
            // found in the local list.
            _undoSnackbar = Snackbar
                .Make(View, GetString(Resource.String.PlayerWantToRemoveFriendSnackbarMessage, friend?.Name), duration)
                .SetAction(Resource.String.Undo, (view) =>
                {
                    FriendAdapter adapter = CreateAdapterIfNeeded();
                    // Undo re-adds the last removed friend at the end of the worker's list and
                    // rebinds with the unreduced TotalCount.
                    if (_lastRemovedFriend != null)
                    {
                        _workerFragment.Friends.Add(_lastRemovedFriend);
                        adapter.SetFriends(_workerFragment.Friends, _workerFragment.TotalCount);
                        adapter.NotifyDataSetChanged();
                    }
                })
                .SetActionTextColor(ContextCompat.GetColor(Context, Resource.Color.accent));
            // The callback receives removeFriendCallback, the action that starts the unfriend
            // request.
            _undoSnackbar.AddCallback(new UndoRemoveFriendSnackbarCallback(removeFriendCallback));
            _undoSnackbar.Show();
        }

        private void OnAdsTaskResult()
        {
            if (!IsAdded || IsDetached || IsHidden)
                return;

            // Only ads whose id starts with the inline prefix are kept; a null Ads list leaves
            // InlineAds null and nothing is inserted.
            _workerFragment.InlineAds = _workerFragment.Ads?
                .Where(ad => ad.Id.StartsWith("my-friends-inline-after-")).ToList();
            if (_workerFragment.InlineAds?.Count > 0)
            {
                var insertAdRows = new List<int>();
                foreach (var ad in _workerFragment.InlineAds)
                {
                    // The row comes from the text after the last hyphen, so
                    // "my-friends-inline-after-5" yields row 5; an id whose last segment is not an
                    // integer adds no row.
                    if (int.TryParse(ad.Id.Split('-').Last(), out var adRow))
                    {
                        insertAdRows.Add(adRow);
                    }
                }

                var adapter = CreateAdapterIfNeeded();
                adapter.SetAds(_workerFragment.InlineAds, insertAdRows);
            }
        }

        private void OnFriendsTaskCompleted()
        {
            if (!IsAdded || IsDetached || IsHidden)
                return;

            // Runs after every friends request, including failures, so the progress bar and the
            // pull-to-refresh spinner are always stopped.
            SetProgressBarVisibility(false);
            if (_swipeRefreshLayout.Refreshing)
                _swipeRefreshLayout.Refreshing = false;
        }

        private void OnFriendsTaskError(Exception ex)
        {
            if (!IsAdded || IsDetached || IsHidden)
                return;

            int msg;
            // An unreachable service shows ServiceUnavailable when the device is online and
            // ConnectionRequired when it is offline; any other error shows a generic message.
            if (ex is ServiceUnreachableException)
            {
                msg = ((BaseActivity)Activity).IsConnected ?
                    Resource.String.ServiceUnavailable :
                    Resource.String.ConnectionRequired;
            }
            else
            {
                msg = Resource.String.ErrorAffectedPlayers;
            }

            _errorSnackbar = Snackbar
                .Make(View, msg, Snackbar.LengthShort);
            _errorSnackbar.Show();
        }

        private void OnFriendsTaskResult()
        {
            if (!IsAdded || IsDetached || IsHidden)
                return;

            var adapter = CreateAdapterIfNeeded();
            // A copy of the list is handed to the adapter, so later changes to the worker's list
            // do not reach it until the next SetFriends.
            adapter.SetFriends(_workerFragment.Friends.ToList(), _workerFragment.TotalCount);
        }

        private void OnFriendsTaskStarting()
        {
            // The full-screen progress bar appears only when no friends are loaded yet; paging and
            // refreshes keep the existing list on screen.
            if ((_workerFragment.Friends?.Count ?? 0) == 0)
                SetProgressBarVisibility(true);
        }

        /// <summary>
        /// Same message choice as OnFriendsTaskError, but non-network failures show the
        /// remove-friend error.
        /// </summary>
        private void OnUnfriendTaskError(Exception ex)
        {
            if (!IsAdded || IsDetached || IsHidden)
                return;

            int msg;
            if (ex is ServiceUnreachableException)
            {
                msg = ((BaseActivity)Activity).IsConnected ?
                    Resource.String.ServiceUnavailable :
                    Resource.String.ConnectionRequired;
            }
            else
            {
                msg = Resource.String.ErrorRemoveFriendMessage;
            }

            _errorSnackbar = Snackbar
                .Make(View, msg, Snackbar.LengthShort);
            _errorSnackbar.Show();
        }

        /// <summary>
        /// Retained, UI-less child fragment that owns the requests and their results so they
        /// survive configuration changes; it reaches the visible fragment only through
        /// ParentFragment, which may be null.
        /// </summary>
        private class WorkerFragment : BaseFragment
        {
            private CancellationTokenSource _adTaskCancellation;
            private Task<(IList<Friend> Items, int TotalCount)> _friendsTask;
            private CancellationTokenSource _friendsTaskCancellation;

            public IList<AdInfo> Ads { get; private set; }
            public IList<AdInfo> InlineAds { get; set; }
            private FriendsFragment ParentFragment => base.ParentFragment as FriendsFragment;
            public IList<Friend> Friends { get; private set; }
            public int TotalCount { get; private set; }

            public IAdRepository AdRepository { get; set; }
            public IMyGolfService MyGolfService { get; set; }

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                // Retaining the instance keeps Friends, TotalCount, Ads and any running task alive
                // across activity recreation.
                RetainInstance = true;
            }

            public async Task GetAdsAsync()
            {
                // The source is stored in the field and a local; finally clears the field only if
                // no newer call has replaced it, then disposes this call's source.
                var adTaskCancellation = _adTaskCancellation = new CancellationTokenSource();
                try
                {
                    // Ad failures are swallowed silently; OnAdsTaskResult runs only when the fetch
                    // succeeds.
                    Ads = await Task.Run(() =>
                        AdRepository.GetAdsAsync(cancellationToken: adTaskCancellation.Token));
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (SolsaVia.Services.UnauthorizedAccessException)
                {
                    // An unauthorized response asks for login and retries the whole ad fetch once
                    // login completes.
                    SecurityManager.RequireLogin(async () =>
                    {
                        await GetAdsAsync();
                    });
                    return;
                }
                catch (Exception)
                {
                    return;
                }
                finally
                {
                    if (adTaskCancellation == _adTaskCancellation)
                    {
                        _adTaskCancellation = null;
                    }
                    adTaskCancellation.Dispose();
                }

                ParentFragment?.OnAdsTaskResult();
            }

            /// <summary>
            /// Loads one page of friends, or the whole loaded range when reload is true, into
            /// Friends and TotalCount, then notifies the parent fragment.
            /// </summary>
            public async Task GetFriendsAsync(bool reload)
            {
                // A call made while a previous friends request is still running returns at once,
                // so overlapping scroll and refresh triggers do not duplicate requests.
                if (_friendsTask?.IsCompleted == false) return;
                var friendsTaskCancellation = _friendsTaskCancellation = new CancellationTokenSource();
                ParentFragment?.OnFriendsTaskStarting();
                try
                {
                    // Paging example: with 30 friends loaded, a non-reload call asks for page
                    // 30/30 + 1 = 2 of size 30; a reload asks for page 1.
                    int pageIndex = !reload ? ((Friends?.Count ?? 0) / PageSize) + 1 : 1;
                    // A reload asks for at least everything already loaded: with 45 friends shown
                    // it requests page 1 with size 45, so the list keeps its length.
                    int pageSize = reload ? Math.Max(Friends?.Count ?? 0, PageSize) : PageSize;

                    _friendsTask = Task.Run(() =>
                        MyGolfService.GetFriendsAsync(pageIndex, pageSize, friendsTaskCancellation.Token));
                    var friends = await _friendsTask;

                    if (friends.Items != null)
                    {
                        // The list is replaced when nothing is loaded, on reload, or when
                        // pageIndex lies past the pages implied by the previous TotalCount;
                        // otherwise the page is appended, e.g. total 65, size 30, page 2 gives 3 <
                        // 2 false, so it appends.
                        if ((Friends == null) ||
                            reload ||
                            ((TotalCount / pageSize) + 1) < pageIndex)
                        {
                            Friends = friends.Items;
                        }
                        else
                        {
                            ((List<Friend>)Friends).AddRange(friends.Items);
                        }
                    }

                    // TotalCount is updated after the merge, so the check above uses the previous
                    // total.
                    TotalCount = friends.TotalCount;
                }
                catch (OperationCanceledException) { return; }
                catch (SolsaVia.Services.UnauthorizedAccessException)
                {
                    // On an unauthorized response the fetch is retried with the same reload flag
                    // once login completes.
                    this.SecurityManager.RequireLogin(async () =>
                    {
                        await GetFriendsAsync(reload);
                    });
                    return;
                }
                catch (Exception ex)
                {
                    ParentFragment?.OnFriendsTaskError(ex);
                    return;
                }
                finally
                {
                    if (friendsTaskCancellation == _friendsTaskCancellation)
                    {
                        _friendsTaskCancellation = null;
                    }
                    friendsTaskCancellation.Dispose();
                    // finally also runs after the early returns in the catch blocks, so
                    // OnFriendsTaskCompleted fires on success, error, cancellation and login
                    // redirect alike, while OnFriendsTaskResult below fires only on success.
                    ParentFragment?.OnFriendsTaskCompleted();
                }

                ParentFragment?.OnFriendsTaskResult();
            }

            public async Task UnfriendsAsync(int friendId)
            {
                try
                {
                    // The unfriend call is not tied to a cancellation token.
                    await Task.Run(() => MyGolfService.UnfriendAsync(friendId, System.Threading.CancellationToken.None));
                }
                catch (OperationCanceledException) { return; }
                catch (SolsaVia.Services.UnauthorizedAccessException)
                {
                    this.SecurityManager.RequireLogin(async () =>
                    {
                        await UnfriendsAsync(friendId);
                    });
                    return;
                }
                catch (Exception ex)
                {
                    ParentFragment?.OnUnfriendTaskError(ex);
                    return;
                }

                // After a successful unfriend the whole list is reloaded so TotalCount and the
                // rows match the server.
                await GetFriendsAsync(true);
            }
        }

        /// <summary>
        /// Adapts a delegate to RecyclerView.OnScrollListener so the fragment can handle scrolls in
        /// a private method.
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
    }
}
