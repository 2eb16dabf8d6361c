/*
 * Shows the user's messages, pending friend requests and inline ads in one paged, pull-to-refresh
 * list, and lets the user open, mark read or unread, swipe-delete with undo, and accept or ignore
 * friend requests. A retained child WorkerFragment holds the loaded data and runs every service
 * call off the UI thread. When a call finishes, it reports back through the parent's private
 * On...Task handlers, mostly marshalled with RunOnUiThread. The parent rebinds a single
 * NotificationAdapter from the worker's lists each time results arrive. A support action mode
 * handles single-item selection, and the selected position and message id are saved to the bundle
 * so they survive re-creation.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.View.Menu;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Autofac;
using SolsaVia.Ads;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Friends;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.MobileAnalytics;
using SolsaVia.MyGolf.Mobile.UI.Dashboard;
using SolsaVia.MyGolf.Mobile.UI.Friends;
using SolsaVia.MyGolf.Mobile.UI.Scorecards;
using SolsaVia.MyGolf.Mobile.UI.Scores;
using SolsaVia.MyGolf.Mobile.Utils;
using SolsaVia.Services;
using Google.Android.Material.Snackbar;
using Macaron.Widgets;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AActivity = Android.App.Activity;
using AndroidTaskCompletionSource = System.Threading.Tasks.TaskCompletionSource<object>;
using Button = Android.Widget.TextView;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;
using ListView = Android.Widget.ListView;
using Message = SolsaVia.Core.Entities.Message;

namespace SolsaVia.MyGolf.Mobile.UI.Notifications
{
    /// <summary>
    /// The fragment is also its own action-mode callback, so the StartSupportActionMode calls below
    /// pass this and receive the create, prepare, click and destroy events.
    /// </summary>
    public class NotificationsFragment : BaseFragment, AndroidX.AppCompat.View.ActionMode.ICallback
    {
        #region Private Classes

        /// <summary>
        /// Adapts RecyclerView's overridable scroll callback to a delegate, so the fragment can
        /// handle scrolling in an ordinary private method.
        /// </summary>
        private class RecyclerViewOnScrollListener : RecyclerView.OnScrollListener
        {
            private readonly Action<RecyclerView, int, int> _handler;

            public RecyclerViewOnScrollListener(Action<RecyclerView, int, int> handler)
            {
                _handler = handler;
            }

            /// <summary>
            /// The base implementation runs before the delegate, and a null delegate is tolerated,
            /// so the listener is a no-op without one.
            /// </summary>
            public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
            {
                base.OnScrolled(recyclerView, dx, dy);
                _handler?.Invoke(recyclerView, dx, dy);
            }
        }

        /// <summary>
        /// Holds the loaded messages, friend requests and ads, and owns all network work. Because
        /// it is retained, the data and the tasks in flight outlive re-creation of the parent's
        /// views and activity. The parent finds it again by WorkerTag. Results reach the parent
        /// only through ParentFragment, which is null while the worker has no NotificationsFragment
        /// parent.
        /// </summary>
        private class WorkerFragment : BaseFragment
        {
            #region Private Fields

            /// <summary>
            /// Each load replaces this field with a fresh source. The finally block clears it only
            /// while it still belongs to the same call, so a newer call's source is never nulled by
            /// an older one finishing.
            /// </summary>
            private CancellationTokenSource _adTaskCancellation;
            /// <summary>
            /// Kept so IsMarkAllTaskRunning can report progress to the options menu while the
            /// mark-all request is still in flight.
            /// </summary>
            private Task _markAllTask;
            private Task _markMessageDeletedTask;
            private CancellationTokenSource _notificationsTaskCancellation;

            #endregion

            #region Public Properties

            public IList<AdInfo> Ads { get; private set; }
            /// <summary>
            /// The subset of Ads whose ids carry an inline "before message" marker, filtered by the
            /// parent in OnAdsTaskResult.
            /// </summary>
            public IList<AdInfo> InlineAds { get; set; }

            /// <summary>
            /// It is false both before any mark-all has run (null task) and after the task
            /// finishes, so the menu shows its normal icon in both cases.
            /// </summary>
            public bool IsMarkAllTaskRunning => _markAllTask?.IsCompleted == false;

            /// <summary>
            /// It comes straight from the last page response and gates the scroll-triggered paging
            /// in the parent.
            /// </summary>
            public bool HasMoreNotifications { get; private set; }

            public IList<Message> Notifications { get; private set; }
            public IList<FriendRequest> FriendRequests { get; private set; }

            /// <summary>
            /// Hides the base property with a typed cast, so every callback below can use ?. and do
            /// nothing when the parent is missing or of another type.
            /// </summary>
            private new NotificationsFragment ParentFragment => base.ParentFragment as NotificationsFragment;
            
            /// <summary>
            /// The message most recently removed by a swipe, kept here rather than in the parent so
            /// it is still available for undo after re-creation.
            /// </summary>
            public Message LastRemovedNotificationItem { get; set; }


            #endregion

            #region Public Methods

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                // Retaining the instance keeps the lists and tasks alive across configuration
                // changes. This is what lets the parent's OnActivityCreated rebind existing data
                // without reloading it.
                this.RetainInstance = true;
            }

            /// <summary>
            /// Loads ads in the background. Cancellation and general failures end silently with no
            /// result callback. An unauthorized error hands a retry of this same call to
            /// SecurityManager.RequireLogin. Only a successful load reaches OnAdsTaskResult.
            /// </summary>
            public async Task GetAdsAsync()
            {
                // The local copy is what the finally block disposes. The shared field may already
                // point at a newer call's source by then.
                var adTaskCancellation = _adTaskCancellation = new CancellationTokenSource();

                try
                {
                    Ads = await Task.Run(() => AdRepository.GetAdsAsync(cancellationToken: adTaskCancellation.Token));
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Services.UnauthorizedAccessException)
                {
                    SecurityManager.RequireLogin(async () => await GetAdsAsync());
                    return;
                }
                catch (Exception)
                {
                    return;
                }
                finally
                {
                    if (ReferenceEquals(adTaskCancellation, _adTaskCancellation))
                        _adTaskCancellation = null;
                    adTaskCancellation.Dispose();
                }

                Activity?.RunOnUiThread(() => this.ParentFragment?.OnAdsTaskResult());
            }

            /// <summary>
            /// Loads one page of messages. With reload set, it asks from the start and replaces the
            /// list. Otherwise it passes the id of the last loaded message as the paging cursor and
            /// appends the page. For example, if 25 messages are loaded and the last has id 900,
            /// the next request is cursor 900, size PageSize. On every path, cancellation included,
            /// the finally block reports completion, which hides the progress UI. Only success then
            /// reports a result, after completion.
            /// </summary>
            public async Task GetNotificationsAsync(bool reload)
            {
                // Shown before the request so the parent can show the full-screen progress bar
                // when the list is still empty.
                Activity?.RunOnUiThread(() => this.ParentFragment?.OnNotificationsTaskStarting());

                var notificationsTaskCancellation = _notificationsTaskCancellation = new CancellationTokenSource();

                try
                {
                    (var notificationsResponse, var friendRequests, var hasMore) = await Task.Run(() =>
                        this.MessageService.GetMessagesAsync(!reload ? Notifications?.Last()?.Id : null, PageSize, cancellationToken: notificationsTaskCancellation.Token));

                    if (notificationsResponse != null)
                    {
                        // A reload or first load replaces the list. Otherwise the new page is
                        // appended to a copy, as the adapter still shows the old list.
                        if (Notifications == null || reload)
                            Notifications = notificationsResponse;
                        else // Append
                            Notifications = Notifications.Concat(notificationsResponse).ToList();
                    }

                    // Friend requests and the has-more flag are taken from every successful
                    // response, even when the message page itself came back null.
                    FriendRequests = friendRequests;
                    HasMoreNotifications = hasMore;
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Services.UnauthorizedAccessException)
                {
                    SecurityManager.RequireLogin(async () => await GetNotificationsAsync(reload));
                    return;
                }
                catch (Exception ex)
                {
                    // The exception is passed through so the parent can choose between
                    // server-unreachable, no-internet and generic load messages.
                    Activity?.RunOnUiThread(() => this.ParentFragment?.OnNotificationsTaskError(ex));
                    return;
                }
                finally
                {
                    if (ReferenceEquals(notificationsTaskCancellation, _notificationsTaskCancellation))
                        _notificationsTaskCancellation = null;
                    notificationsTaskCancellation.Dispose();
                    Activity?.RunOnUiThread(() => this.ParentFragment?.OnNotificationsTaskCompleted());
                }

                Activity?.RunOnUiThread(() => this.ParentFragment?.OnNotificationsTaskResult());
            }

            /// <summary>
            /// Sends one read or unread flag to the server. The caller has already changed the
            /// local Read value, and a failure only shows an error; it does not revert that value.
            /// </summary>
            public async Task MarkNotificationAsync(Message notification, bool read)
            {
                try
                {
                    await Task.Run(() => read
                        ? this.MessageService.MarkAsReadAsync(notification.Id)
                        : this.MessageService.MarkAsUnreadAsync(notification.Id));
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Services.UnauthorizedAccessException)
                {
                    SecurityManager.RequireLogin(async () => await MarkNotificationAsync(notification, read));
                    return;
                }
                catch (Exception ex)
                {
                    Activity?.RunOnUiThread(() => this.ParentFragment?.OnMarkTaskError(ex));
                    return;
                }
            }

            /// <summary>
            /// Marks every message read on the server, then reloads the first page so local Read
            /// flags match the server. The starting and completed callbacks invalidate the options
            /// menu, which swaps the mark-all icon for a progress view while _markAllTask runs. Any
            /// caught exception returns before the reload, but the finally block still restores the
            /// menu.
            /// </summary>
            public async Task MarkNotificationsAsync()
            {
                Activity?.RunOnUiThread(() => this.ParentFragment?.OnMarkAllTaskStarting());

                try
                {
                    _markAllTask = Task.Run(() => MessageService.MarkAsReadAsync());
                    await _markAllTask;
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Services.UnauthorizedAccessException)
                {
                    SecurityManager.RequireLogin(async () => await MarkNotificationsAsync());
                    return;
                }
                catch (Exception ex)
                {
                    Activity?.RunOnUiThread(() => this.ParentFragment?.OnMarkAllTaskError(ex));
                    return;
                }
                finally
                {
                    Activity?.RunOnUiThread(() => this.ParentFragment?.OnMarkAllTaskCompleted());
                }

                // Re-sync notifications

                await GetNotificationsAsync(true);
            }

            /// <summary>
            /// Deletes a message on the server, or undoes its deletion, when deleted is false. It
            /// is awaited from the parent's swipe and undo handlers, and it calls the parent
            /// directly rather than through RunOnUiThread. Only ServiceUnreachableException is
            /// reported to the user. Other failures end silently, and the completion callback
            /// always runs.
            /// </summary>
            public async Task DeleteOrRestoreNotification(Message message, bool deleted)
            {
                this.ParentFragment?.OnNotificationsTaskStarting();
                try
                {
                    _markMessageDeletedTask = Task.Run(() => deleted ? MessageService.MarkAsDeleted(message.Id) : MessageService.UndoMarkAsDeleted(message.Id));
                    await _markMessageDeletedTask;
                }
                catch (TaskCanceledException)
                {
                    return;
                }
                catch (Services.UnauthorizedAccessException)
                {
                    SecurityManager.RequireLogin(async () => await DeleteOrRestoreNotification(message, deleted));
                    return;
                }
                catch (Services.ServiceUnreachableException ex)
                {
                    ParentFragment.OnMarkTaskError(ex);
                    return;
                }
                catch (Exception)
                {
                    return;
                }
                finally
                {
                    this.ParentFragment?.OnNotificationsTaskCompleted();
                }
            }

            /// <summary>
            /// Sends the accept or ignore action for a friend request. The parent has already
            /// removed the request from FriendRequests, and the success callback rebinds the
            /// adapter so the row disappears.
            /// </summary>
            public async Task AddIgnoreFriendRequest(FriendRequest friendRequest, FriendRequestAction action)
            {
                try
                {
                    await Task.Run(() => this.MyGolfService.UpdateFriendRequestAsync(friendRequest.FriendRequestId, action));
                    Activity?.RunOnUiThread(() => this.ParentFragment?.OnFriendAddIgnoreSuccessful(friendRequest, action));
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Services.UnauthorizedAccessException)
                {
                    SecurityManager.RequireLogin(async () => await AddIgnoreFriendRequest(friendRequest, action));
                    return;
                }
                catch (Exception ex)
                {
                    Activity?.RunOnUiThread(() => this.ParentFragment?.OnFriendAddIgnoreError(ex));
                    return;
                }
            }

            /// <summary>
            /// The answer is written onto the question only after the service call returns, so an
            /// exception from LogAnswer leaves question.Answer unchanged.
            /// </summary>
            public async Task SetAnswer(int? answer, QuestionModel question)
            {
                await this.CustomerSatisfactionService.LogAnswer(new CustomerSatisfactionRequest
                {
                    InteractionUid = question.InteractionUid,
                    QuestionId = question.SVQuestionId,
                    StokedPercentage = answer
                }, null);

                question.Answer = answer;
            }

            /// <summary>
            /// Sends only the interaction uid, to mark the survey for this question's interaction
            /// as finished.
            /// </summary>
            public async Task SetCompleteAnswer(QuestionModel question)
            {
                await this.CustomerSatisfactionService.CompleteAnswer(new CompleteSurveyRequest
                {
                    InteractionUid = question.InteractionUid
                }, null);
            }

            #endregion

            #region Public Service Properties

            /// <summary>
            /// These service properties are set from outside; none of the shown code assigns them.
            /// </summary>
            public IAdRepository AdRepository { get; set; }
            public IMessageService MessageService { get; set; }
            public IMyGolfService MyGolfService { get; set; }
            public ICustomerSatisfactionService CustomerSatisfactionService { get; set; }

            #endregion
        }

        #endregion

        #region Private Fields
        /// <summary>
        /// Bundle keys for the state kept across re-creation. The three ids are read back in
        /// OnViewStateRestored and OnActivityCreated.
        /// </summary>
        private const string ProgressBarVisibilityKey = "solsavia.progressBarVisibility";
        private const string SelectedItemPositionKey = "solsavia.selectedItemPositon";
        private const string SelectedMessageIdKey = "solsavia.selectedMessageId";
        /// <summary>
        /// Request code used for the review-scorecard screen and matched again in OnActivityResult.
        /// </summary>
        private const int ReviewScorecardRequest = 0;
        /// <summary>
        /// Page size for each message request. Paging continues while the server reports more, not
        /// while full pages come back.
        /// </summary>
        private const int PageSize = 25;
        private const string WorkerTag = "WorkerFragment";
        /// <summary>
        /// Length of the undo snackbar in milliseconds, passed to Snackbar.Make as a custom
        /// duration.
        /// </summary>
        private const int UndoDuration = 7000;

        private AndroidX.AppCompat.View.ActionMode _actionMode;
        private Snackbar _errorSnackbar;
        private TextView _noDataTextView;
        private Button _tvSkip;
        private RecyclerView _notificationRecyclerView;
        private ProgressBar _progressBar;
        /// <summary>
        /// -1 means no row is selected. It holds the adapter position used to refresh the row after
        /// a read toggle.
        /// </summary>
        private int _selectedItemPosition = -1;
        /// <summary>
        /// 0 means no message is selected. OnDestroyActionMode resets it, and the action-mode
        /// callbacks look the message up by this id.
        /// </summary>
        private int _selectedMessageId;
        private SwipeRefreshLayout _swipeRefreshLayout;
        private WorkerFragment _workerFragment;
        private Snackbar _undoSnackbar;
        /// <summary>
        /// Together with the index below, this describes the one pending undo. -1 marks none
        /// pending, and UndoDeleteNotification refuses to act in that state.
        /// </summary>
        private int _removedMessageId = -1;
        private int _removedMessageIndex = -1;
        private ItemTouchHelper _itemTouchHelper;
        /// <summary>
        /// Set on the UI thread and cleared from a pool thread when the page load finishes. It is
        /// volatile so the scroll handler sees the reset.
        /// </summary>
        private volatile bool _isLoadingMore;
        #endregion

        #region Public Methods

        /// <summary>
        /// When the retained worker already has messages, the list is bound at once without a
        /// network call, and a saved selection brings back the action mode and the highlighted row.
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // A hidden fragment does no setup here; OnHiddenChanged sets the title and reloads
            // once it becomes visible.
            if (IsHidden)
                return;

            this.Activity.SetTitle(Resource.String.notification);

            // A non-null list means a previous load completed in this retained worker, so the data
            // can be reused.
            var workerExists = _workerFragment.Notifications != null;
            if (workerExists)
            {
                OnNotificationsTaskResult();

                _selectedItemPosition = savedInstanceState?.GetInt(SelectedItemPositionKey, -1) ?? -1;
                if (_selectedItemPosition != -1)
                {
                    _selectedMessageId = savedInstanceState?.GetInt(SelectedMessageIdKey, 0) ?? 0;
                    ((BaseActivity)this.Activity).StartSupportActionMode(this);
                    ((NotificationAdapter)_notificationRecyclerView.GetAdapter()).SelectItem(_selectedItemPosition);
                }
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.HasOptionsMenu = true;

            // Looks up the worker retained from an earlier instance first. A new one is added only
            // when none exists, so data is never duplicated across re-creation.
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

            inflater.Inflate(Resource.Menu.menu_notifications, menu);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_notifications, container, false);

            _noDataTextView = view.FindViewById<TextView>(Resource.Id.noDataText);
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar1);
            _swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.notifications_swipeRefreshLayout);
            _swipeRefreshLayout.SetColorSchemeColors(Resources.GetIntArray(Resource.Array.refresh_color_scheme));
            // A pull always reloads from the first page and replaces the list.
            _swipeRefreshLayout.Refresh += async (sender, e) => await _workerFragment.GetNotificationsAsync(true);
            _notificationRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.notificationRecyclerView);
            _notificationRecyclerView.SetLayoutManager(
                new LinearLayoutManager(Context));
            _notificationRecyclerView.AddItemDecoration(
                new SkippingLastDividerItemDecoration(Context, Android.Widget.Orientation.Vertical));
            // Scrolling drives the paging; see OnNotificationRecyclerViewScrolled.
            _notificationRecyclerView.AddOnScrollListener(new RecyclerViewOnScrollListener(OnNotificationRecyclerViewScrolled));

            return view;
        }

        /// <summary>
        /// Hiding dismisses any shown error. Showing again refreshes the title and reloads messages
        /// and ads together in the background, replacing the current list.
        /// </summary>
        public override void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);

            if (hidden)
            {
                // Dismiss any errors shown
                _errorSnackbar?.Dismiss();
            }
            else
            {
                this.Activity.SetTitle(Resource.String.notification);

                Task.Run(async () =>
                {
                    await Task.WhenAll(new[]
                    {
                        _workerFragment.GetNotificationsAsync(true),
                        _workerFragment.GetAdsAsync()
                    });
                });
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.clickMarkAll)
            {
                // Runs on a pool thread; the worker posts its progress and result callbacks back
                // to the UI thread.
                System.Threading.Tasks.Task.Run(async () => await _workerFragment.MarkNotificationsAsync());
                return true;
            }

            // Opens the notification settings screen.
            if (item.ItemId == Resource.Id.options_item_notifications_settings)
            {
                var i = new Intent(Context, typeof(CategoriesActivity));
                this.StartActivity(i);
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Called after each InvalidateOptionsMenu from the mark-all callbacks. A running task
        /// replaces the item with an indeterminate progress view.
        /// </summary>
        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            base.OnPrepareOptionsMenu(menu);

            var menuItem = menu.FindItem(Resource.Id.clickMarkAll);

            if (_workerFragment.IsMarkAllTaskRunning)
            {
                menuItem.SetActionView(Resource.Layout.actionbar_indeterminate_progress);
            }
            else
            {
                menuItem.SetIcon(Resource.Drawable.ic_action_mark_all);
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // The visibility enum is stored as an int and cast back in OnViewStateRestored.
            outState.PutInt(ProgressBarVisibilityKey, (int)this._progressBar.Visibility);
            outState.PutInt(SelectedItemPositionKey, _selectedItemPosition);
            outState.PutInt(SelectedMessageIdKey, _selectedMessageId);
        }

        /// <summary>
        /// On the first run, messages and ads load together before the swipe helper is built. Each
        /// start then builds a new ItemTouchHelper around the worker's current message list.
        /// </summary>
        public override async void OnStart()
        {
            base.OnStart();

            // No data, so fetch it.

            if (this.IsFirstRun)
            {
                await Task.WhenAll(new[]
                {
                        _workerFragment.GetNotificationsAsync(true),
                        _workerFragment.GetAdsAsync()
                });
            }

            var simpleItemTouchCallback = new NotificationItemTouchHelperCallback(_workerFragment.Notifications, 0, ItemTouchHelper.Start | ItemTouchHelper.End);
            simpleItemTouchCallback.NotificationItemSwiped += OnNotificationItemSwiped;
            // Detaches the helper from the previous start so only one helper handles swipes on the
            // list.
            _itemTouchHelper?.AttachToRecyclerView(null);
            _itemTouchHelper = new ItemTouchHelper(simpleItemTouchCallback);
            _itemTouchHelper.AttachToRecyclerView(_notificationRecyclerView);
        }

        /// <summary>
        /// Without a saved bundle there is nothing to restore, so any selection is cleared.
        /// Otherwise the progress bar state and the selection ids are read back. The action mode
        /// itself is restarted in OnActivityCreated.
        /// </summary>
        public override void OnViewStateRestored(Bundle savedInstanceState)
        {
            base.OnViewStateRestored(savedInstanceState);

            if (savedInstanceState == null)
            {
                _selectedItemPosition = -1;
                return;
            }

            // Falls back to the bar's current visibility when the key is absent.
            var visibility = (ViewStates)savedInstanceState.GetInt(ProgressBarVisibilityKey, (int)this._progressBar.Visibility);
            SetProgressBarVisibility(visibility == ViewStates.Visible);

            _selectedItemPosition = savedInstanceState.GetInt(SelectedItemPositionKey, -1);
            _selectedMessageId = savedInstanceState.GetInt(SelectedMessageIdKey, 0);
        }

        /// <summary>
        /// Only the review-scorecard result is handled. Its extra carries a JSON
        /// ScoreVerificationResponse, and the Processed flag picks which short snackbar text to
        /// show.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            if (data == null)
                return;

            if (requestCode == ReviewScorecardRequest)
            {
                if (data.HasExtra("solsavia.scoreVerificationSubmitted"))
                {
                    var serializedResponse = data.GetStringExtra("solsavia.scoreVerificationSubmitted");
                    var scoreVerificationSubmitted = JsonConvert.DeserializeObject<ScoreVerificationResponse>(serializedResponse);

                    var message = GetString(scoreVerificationSubmitted.Processed
                        ? Resource.String.scoreVerification_messageProcessed
                        : Resource.String.scoreVerification_messagePending);

                    var snackbar = Snackbar.Make(View, message, (int)ToastLength.Short);
                    snackbar.Show();
                }
            }
        }

        #endregion

        #region ActionMode.ICallback Implementation

        /// <summary>
        /// The single action toggles the selected message between read and unread. The local flag
        /// changes first so the row redraws at once, then the server is told, and the action mode
        /// always closes.
        /// </summary>
        public bool OnActionItemClicked(AndroidX.AppCompat.View.ActionMode mode, IMenuItem item)
        {
            // The message is found by id rather than by position, because ad and friend-request
            // rows shift positions.
            var selectedItem = _workerFragment.Notifications.FirstOrDefault(f => f.Id == _selectedMessageId);
            if (selectedItem != null)
            {
                // (Un)read
                selectedItem.Read = !selectedItem.Read;
                _notificationRecyclerView.GetAdapter().NotifyItemChanged(_selectedItemPosition);
                Task.Run(async () => await _workerFragment.MarkNotificationAsync(selectedItem, selectedItem.Read));
            }

            mode.Finish();
            return true;
        }

        /// <summary>
        /// Colours the status bar on API 21 and above. Pull-to-refresh is turned off so a reload
        /// cannot replace the list while a row is selected.
        /// </summary>
        public bool OnCreateActionMode(AndroidX.AppCompat.View.ActionMode mode, IMenu menu)
        {
            this.Activity.MenuInflater.Inflate(Resource.Menu.menu_notifications_selected_item, menu);

            if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
            {
                this.Activity.Window.SetStatusBarColor(StyleUtil.GetStyleAttributeColor(Context, Resource.Attribute.colorPrimaryDark));
            }

            // Disable swipe-to-refresh
            _swipeRefreshLayout.Enabled = false;
            return true;
        }

        /// <summary>
        /// Undoes everything OnCreateActionMode and the selection set up: status bar colour, row
        /// highlight, pull-to-refresh, the action-mode reference, and the selected id (back to 0).
        /// </summary>
        public void OnDestroyActionMode(AndroidX.AppCompat.View.ActionMode mode)
        {
            if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
            {
                this.Activity.Window.SetStatusBarColor(new Android.Graphics.Color(0));
            }

            // Deselect the item
            (_notificationRecyclerView.GetAdapter() as NotificationAdapter)?.SelectItem(-1);

            // Re-enable swipe-to-refresh
            _swipeRefreshLayout.Enabled = true;

            this._actionMode = null;
            _selectedMessageId = 0;
        }

        /// <summary>
        /// The item shows the action it will perform. A read message offers "mark unread" and an
        /// unread one offers "mark read". Returning false when the selected message can no longer
        /// be found leaves the menu as it is.
        /// </summary>
        public bool OnPrepareActionMode(AndroidX.AppCompat.View.ActionMode mode, IMenu menu)
        {
            var menuItem = menu.FindItem(Resource.Id.clickMarkAll);
            var selectedItem = _workerFragment.Notifications.FirstOrDefault(f => f.Id == _selectedMessageId);

            if (selectedItem == null)
                return false;

            menuItem.SetIcon(selectedItem.Read ? Resource.Drawable.ic_action_mark_unread : Resource.Drawable.ic_action_mark_all);
            menuItem.SetTitle(selectedItem.Read ? Resource.String.mark_unread : Resource.String.mark_read);

            return true;

        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Creates the single adapter and subscribes its events only on first use, so later rebinds
        /// never attach the handlers twice.
        /// </summary>
        private NotificationAdapter CreateAdapterIfNeeded()
        {
            var adapter = _notificationRecyclerView.GetAdapter() as NotificationAdapter;
            if (adapter != null)
                return adapter;

            adapter = new NotificationAdapter();
            adapter.AdClicked += OnNotificationAdapterAdClicked;
            adapter.NotificationClicked += OnNotificationAdapterNotificationClicked;
            adapter.NotificationSelected += OnNotificationAdapterNotificationSelected;
            adapter.SelectedPositionChanged += OnNotificationAdapterSelectedPositionChanged;
            adapter.FriendRequestClicked += OnFriendRequestClicked;
            adapter.FriendRequestUpdated += OnAddIgnoreFriendRequest;
            adapter.FriendViewAllRequests += OnFriendViewAllRequests;
            _notificationRecyclerView.SetAdapter(adapter);

            return adapter;
        }

        /// <summary>
        /// The analytics lambda is handed to AdHelper.Open, and the logged row name includes the
        /// ad's row number.
        /// </summary>
        private void OnNotificationAdapterAdClicked(object sender, AdView.BannerClickedEventArgs e)
        {
            AdHelper.Open(Context, e.AdLink, () =>
            {
                var mobileAnalytics = ((App)this.Activity.Application).ComponentContext.Resolve<IMobileAnalytics>();
                mobileAnalytics.LogAdView("messages", $"adcell_row{e.AdRow}");
            });
        }

        /// <summary>
        /// Picks the screen from the message's link type, compared case-insensitively. A friend
        /// link opens the dashboard, a score link opens the scorecard, a verify request opens score
        /// review, and a survey opens the survey screen. Each branch also requires the link value
        /// to parse as an int, so a bad value falls through to the later branches. The fallback
        /// asks for the message details. A webpage action opens the browser; anything else,
        /// including a failed lookup, opens the plain message screen.
        /// </summary>
        private async void OnNotificationAdapterNotificationClicked(object sender, NotificationAdapter.NotificationClickedEventArgs e)
        {
            Intent intent = null;

            if ("friend".Equals(e.Notification.LinkType, StringComparison.OrdinalIgnoreCase) &&
                int.TryParse(e.Notification.LinkValue, out int userId))
            {
                intent = new Intent(Context, typeof(DashboardActivity))
                    .PutExtra("solsavia.isFriend", true)
                    .PutExtra("solsavia.userId", userId);
            }
            else if ("score".Equals(e.Notification.LinkType, StringComparison.OrdinalIgnoreCase) &&
                int.TryParse(e.Notification.LinkValue, out int scorecardId))
            {
                intent = new Intent(Context, typeof(ScorecardActivity))
                    .PutExtra("solsavia.scoreId", scorecardId);
            }
            else if ("verifyScoreRequest".Equals(e.Notification.LinkType, StringComparison.OrdinalIgnoreCase) &&
                int.TryParse(e.Notification.LinkValue, out int tmpScorecardId))
            {
                intent = new Intent(Context, typeof(ReviewScorecardActivity))
                    .PutExtra("solsavia.scorecardId", tmpScorecardId)
                    .PutExtra("solsavia.message", e.Notification.Text)
                    .PutExtra("solsavia.messageId", e.Notification.Id)
                    .PutExtra("solsavia.scorecard.isEditMode", false);
            }
            else if ("survey".Equals(e.Notification.LinkType, StringComparison.OrdinalIgnoreCase) &&
                       int.TryParse(e.Notification.LinkValue.Split("_")[1], out int scorecardIdForSurvey))
            {
                intent = new Intent(Context, typeof(Survey.StokOMeterActivity))
                    .PutExtra("solsavia.stokometer.surveyScoreId", scorecardIdForSurvey);
            }
            else
            {
                try
                {
                    var messageDetail = await this._workerFragment.MessageService.GetMessageDetails(e.Notification.Id);

                    if (messageDetail != null && messageDetail.ViewAction == ViewMessageAction.Webpage)
                    {
                        intent = new Intent(Context, typeof(BrowseWebPageActivity))
                            .PutExtra("solsavia.screenTitle", string.IsNullOrEmpty(messageDetail.Title) ? GetString(Resource.String.app_name) : messageDetail.Title)
                            .PutExtra("solsavia.url", messageDetail.Url);
                    }
                }
                catch(Exception ex)
                {
                    // A failed detail lookup is reported to App Center and shown briefly. The
                    // message still opens below in the plain message screen.
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(new Exception($"Unable to load message id #{e.Notification.Id}", ex));

                    this._errorSnackbar = Snackbar.Make(this.View, $"Unable to load message id #{e.Notification.Id}", Snackbar.LengthShort);
                    this._errorSnackbar.Show();
                }

                if (intent == null)
                {
                    intent = new Intent(Context, typeof(NotificationActivity))
                        .PutExtra("solsavia.message", JsonConvert.SerializeObject(e.Notification));
                }
            }

            // Only the review intent carries this extra, so only review is started for a result,
            // which OnActivityResult then handles.
            if (intent.HasExtra("solsavia.scorecardId"))
                this.StartActivityForResult(intent, ReviewScorecardRequest);
            else
                this.StartActivity(intent);

            // Opening an unread message marks it read locally first, redraws the list, then
            // updates the server in the background.
            if (!e.Notification.Read)
            {
                e.Notification.Read = true;
                _notificationRecyclerView.GetAdapter().NotifyDataSetChanged();
                Task.Run(async () => await _workerFragment.MarkNotificationAsync(e.Notification, true));
            }
        }

        /// <summary>
        /// A long-press selects a message. Repeating the same message does nothing. A first
        /// selection starts the action mode, and a change of message invalidates it so
        /// OnPrepareActionMode updates the read/unread item.
        /// </summary>
        private void OnNotificationAdapterNotificationSelected(object sender, NotificationAdapter.NotificationClickedEventArgs e)
        {
            if (_selectedMessageId == e.Notification.Id)
                return;

            _selectedMessageId = e.Notification.Id;

            if (_actionMode == null)
                _actionMode = ((BaseActivity)this.Activity).StartSupportActionMode(this);
            else
                _actionMode.Invalidate();
        }

        private void OnNotificationAdapterSelectedPositionChanged(object sender, SelectableAdapter.SelectedPositionChangedEventArgs e)
        {
            // Only single selection is used, so the first selected position is kept.
            _selectedItemPosition = e.SelectedPositions.First();
        }

        private void OnFriendRequestClicked(object sender, NotificationAdapter.FriendRequestEventArgs e)
        {
            int passportId = e.FriendRequest.SenderOrRecipientPassportId;

            var intent = new Intent(Context, typeof(DashboardActivity))
                    .PutExtra("solsavia.isFriend", true)
                    .PutExtra("solsavia.userId", passportId);

            this.StartActivity(intent);
        }

        /// <summary>
        /// Removes the request from the local list before the server call, so a second tap on the
        /// same request finds nothing and sends nothing. A request missing from the list is
        /// ignored.
        /// </summary>
        private async void OnAddIgnoreFriendRequest(object sender, NotificationAdapter.FriendRequestEventArgs e)
        {
            if (e == null)
                return;

            var request = _workerFragment.FriendRequests?.FirstOrDefault(x => x.FriendRequestId == e.FriendRequest.FriendRequestId);

            if (request != null)
            {
                _workerFragment.FriendRequests?.Remove(request);
                await _workerFragment.AddIgnoreFriendRequest(e.FriendRequest, e.Action);
            }
        }

        private void OnFriendViewAllRequests(object sender, NotificationAdapter.FriendRequestEventArgs e)
        {
            var intent = new Intent(Context, typeof(FriendRequestsActivity));
            this.StartActivity(intent);
        }

        /// <summary>
        /// Loads the next page when the user scrolls down and the last adapter row is visible, as
        /// long as the server reported more. For example, with 30 rows a last visible position of
        /// 29 starts a load. _isLoadingMore blocks further loads until that page's task ends,
        /// whether it succeeds or fails.
        /// </summary>
        private void OnNotificationRecyclerViewScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            // Load more

            if (dy <= 0 || !_workerFragment.HasMoreNotifications)
                return;

            var layoutManager = (LinearLayoutManager)_notificationRecyclerView.GetLayoutManager();
            if (layoutManager.FindLastVisibleItemPosition() == layoutManager.ItemCount - 1)
            {
                // Last item visible
                if (_isLoadingMore)
                    return;
                _isLoadingMore = true;
                System.Threading.Tasks.Task.Run(async () =>
                {
                    try
                    {
                        await _workerFragment.GetNotificationsAsync(false);
                    }
                    finally
                    {
                        _isLoadingMore = false;
                    }
                });
            }
        }

        /// <summary>
        /// The progress bar and the list container are never shown together. The no-data text can
        /// show only when the progress bar is hidden and it has text, which
        /// OnNotificationsTaskResult sets only for an empty adapter.
        /// </summary>
        private void SetProgressBarVisibility(bool visible)
        {
            _progressBar.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            _swipeRefreshLayout.Visibility = visible ? ViewStates.Gone : ViewStates.Visible;
            if (visible)
            {
                // Always hide the no data display if showing progress
                _noDataTextView.Visibility = ViewStates.Gone;
            }
            else
            {
                _noDataTextView.Visibility = string.IsNullOrEmpty(_noDataTextView.Text) ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        /// <summary>
        /// Removes the swiped message from the worker's list, remembers it and its index for undo,
        /// and asks the server to delete it. A negative adapter position means the row is no longer
        /// bound, so the swipe is ignored.
        /// </summary>
        private async void OnNotificationItemSwiped(object sender, NotificationItemTouchHelperCallback.NotificationItemSwipedEventArgs args)
        {
            if (args.AdapterPosition < 0)
                return;

            var adapter = (NotificationAdapter)_notificationRecyclerView.GetAdapter();
            // The friend request block and the ad rows above the row are not messages.
            var index = adapter.GetNotificationIndex(args.AdapterPosition);
            // ElementAtOrDefault gives null for an index outside the list, which sends the swipe
            // to the rebind branch below.
            var item = _workerFragment.Notifications?.ElementAtOrDefault(index);
            if (item != null)
            {
                //element deleted
                _workerFragment.Notifications.Remove(item);
                _workerFragment.LastRemovedNotificationItem = item;
                _removedMessageId = item.Id;
                _removedMessageIndex = index;
                await _workerFragment.DeleteOrRestoreNotification(item, true);
            }
            // The row is removed after the delete call finishes, whatever its result. The row
            // removal and the undo snackbar happen only if a message was actually removed.
            if(item != null)
            {
                adapter.NotifyItemRemoved(args.AdapterPosition);
                ShowUndoSnackbar(UndoDuration, item);
            }
            else
                adapter.NotifyItemChanged(args.AdapterPosition);
        }

        /// <summary>
        /// Shows the undo snackbar for the given milliseconds. Its action calls
        /// UndoDeleteNotification, which uses the stored id, index and item.
        /// </summary>
        private void ShowUndoSnackbar(int duration, Message message)
        {
            if (message == null)
                message = _workerFragment.LastRemovedNotificationItem ?? _workerFragment.Notifications?.SingleOrDefault(e => e.Id == _removedMessageId);

            _undoSnackbar = Snackbar.Make(View, GetString(Resource.String.messages_undo), duration)
                 .SetAction(Resource.String.undo, (view) =>
                 {
                     UndoDeleteNotification();
                 }).SetActionTextColor(ContextCompat.GetColor(Context, Resource.Color.white));
            _undoSnackbar.Show();
        }

        /// <summary>
        /// Puts the last removed message back at its old index and asks the server to undo the
        /// deletion. For example, a message swiped from index 3 returns to index 3. The
        /// pending-undo state is cleared afterwards in every case, so a second undo does nothing.
        /// </summary>
        private async void UndoDeleteNotification()
        {
            // Ids below 1 or an index below 0 mean no deletion is pending, since both are reset to
            // -1.
            if (_removedMessageId < 1 || _removedMessageIndex < 0)
                return;
            if (_workerFragment.LastRemovedNotificationItem != null)
            {
                _workerFragment.Notifications.Insert(_removedMessageIndex, _workerFragment.LastRemovedNotificationItem);
                var adapter = (NotificationAdapter)_notificationRecyclerView.GetAdapter();
                adapter.NotifyDataSetChanged();
                await _workerFragment.DeleteOrRestoreNotification(_workerFragment.LastRemovedNotificationItem, false);
            }
            _removedMessageId = -1;
            _removedMessageIndex = -1;
            _workerFragment.LastRemovedNotificationItem = null;
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Each handler below returns early when the fragment is not added, is detached or is
        /// hidden. Worker callbacks can then arrive at any time without touching views that are not
        /// shown.
        /// </summary>
        private void OnAdsTaskResult()
        {
            if (!IsAdded || IsDetached || IsHidden)
                return;

            // Keeps only ads whose ids start with the inline prefix and passes them to the
            // adapter, paired with the message id each must appear before.
            _workerFragment.InlineAds = _workerFragment.Ads?.Where(ad => ad.Id.StartsWith("messages-inline-native-before-")).ToList();

            if ((_workerFragment.InlineAds?.Count ?? 0) != 0)
            {
                // Extract the "before message id" at the end of each inline ad id
                // The ad will appear before the message id
                var inlineBeforeMessageIds = new List<int>();
                foreach(var ad in _workerFragment.InlineAds)
                {
                    // The last dash-separated part is the message id. For example,
                    // "messages-inline-native-before-512" yields 512, and an ad whose tail is not
                    // a number adds no id.
                    if (int.TryParse(ad.Id.Split('-').Last(), out int beforeMessageId))
                        inlineBeforeMessageIds.Add(beforeMessageId);
                }

                var adapter = this.CreateAdapterIfNeeded();
                adapter.SetAds(_workerFragment.InlineAds, inlineBeforeMessageIds);
            }
        }

        private void OnMarkAllTaskCompleted()
        {
            if (!IsAdded || IsDetached || IsHidden)
                return;
            // Rebuilding the menu calls OnPrepareOptionsMenu, which restores the mark-all icon now
            // that the task is no longer running.
            this.Activity?.InvalidateOptionsMenu();
        }

        private void OnMarkAllTaskError(Exception ex)
        {
            if (!IsAdded || IsDetached || IsHidden)
                return;

            // An unreachable service gives the server message when the device reports a
            // connection, and the no-internet message otherwise. Any other error gives the generic
            // mark-all message.
            var message = ex is Services.ServiceUnreachableException ? (((BaseActivity)this.Activity).IsConnected ? Resource.String.messages_markAllError_serverunreachable : Resource.String.messages_markAllError_nointernet) : Resource.String.messages_markAllError;
            _errorSnackbar = Snackbar.Make(View, message, Snackbar.LengthShort);
            _errorSnackbar.Show();
        }

        private void OnMarkAllTaskStarting()
        {
            // This has no visibility guard, so the progress view appears even before the fragment
            // is shown.
            this.Activity?.InvalidateOptionsMenu();
        }

        private void OnMarkTaskError(Exception ex)
        {
            if (!IsAdded || IsDetached || IsHidden)
                return;

            // Uses the same choice of text as the mark-all error, except that the generic case has
            // its own single-message text.
            var message = ex is Services.ServiceUnreachableException ? (((BaseActivity)this.Activity).IsConnected ? Resource.String.messages_markAllError_serverunreachable : Resource.String.messages_markAllError_nointernet) : Resource.String.messages_markError;
            _errorSnackbar = Snackbar.Make(View, message, Snackbar.LengthShort);
            _errorSnackbar.Show();
        }

        /// <summary>
        /// Runs after every load attempt, whether it succeeded, failed or was cancelled. It hides
        /// the full-screen progress and stops the pull-to-refresh spinner.
        /// </summary>
        private void OnNotificationsTaskCompleted()
        {
            if (!IsAdded || IsDetached || IsHidden)
                return;

            SetProgressBarVisibility(false);

            if (_swipeRefreshLayout.Refreshing)
                _swipeRefreshLayout.Refreshing = false;
        }

        private void OnNotificationsTaskError(Exception ex)
        {
            if (!IsAdded || IsDetached || IsHidden)
                return;

            // Uses the same unreachable versus no-internet choice as the mark errors, with the
            // load-specific texts.
            var message = ex is Services.ServiceUnreachableException ? (((BaseActivity)this.Activity).IsConnected ? Resource.String.messages_loadError_serverunreachable : Resource.String.messages_loadError_nointernet) : Resource.String.messages_loadError;
            _errorSnackbar = Snackbar.Make(View, message, Snackbar.LengthShort);
            _errorSnackbar.Show();
        }

        /// <summary>
        /// Rebinds the adapter with the worker's current messages, friend requests and has-more
        /// flag. The no-data text shows only when the adapter reports no rows at all. Unlike the
        /// other handlers this one has no visibility guard, because OnActivityCreated calls it
        /// directly.
        /// </summary>
        private void OnNotificationsTaskResult()
        {
            var adapter = CreateAdapterIfNeeded();
            adapter.SetNotifications(_workerFragment.Notifications, _workerFragment.FriendRequests, _workerFragment.HasMoreNotifications);

            if (adapter.ItemCount == 0)
            {
                _noDataTextView.Text = GetString(Resource.String.messages_noData);
                _noDataTextView.Visibility = ViewStates.Visible;
            }
            else
            {
                _noDataTextView.Text = null;
                _noDataTextView.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// The full-screen progress bar is used only while no messages are loaded. With a list on
        /// screen, the list stays visible during the load.
        /// </summary>
        private void OnNotificationsTaskStarting()
        {
            if ((_workerFragment.Notifications?.Count ?? 0) == 0)
                SetProgressBarVisibility(true);
        }

        /// <summary>
        /// Confirms the action with the requester's full name, using the ignored or added text,
        /// then rebinds the adapter so the handled request no longer appears.
        /// </summary>
        private void OnFriendAddIgnoreSuccessful(FriendRequest request, FriendRequestAction action)
        {
            if (!IsAdded || IsDetached || IsHidden)
                return;

            var friendName = request.FirstName + " " + request.LastName;
            var message = GetString(action == FriendRequestAction.Ignore ? Resource.String.dashboard_ignoredFriendRequest : Resource.String.dashboard_addedFriendRequest,
                friendName);

            _undoSnackbar = Snackbar.Make(View, message, Snackbar.LengthShort);
            _undoSnackbar.Show();
            ((NotificationAdapter)_notificationRecyclerView.GetAdapter()).SetNotifications(_workerFragment.Notifications, _workerFragment.FriendRequests, _workerFragment.HasMoreNotifications);
        }

        private void OnFriendAddIgnoreError(Exception ex)
        {
            if (!IsAdded || IsDetached || IsHidden)
                return;

            // Friend-request failures use their own texts for server error, no internet and other
            // errors.
            var message = ex is Services.ServiceUnreachableException ? (((BaseActivity)this.Activity).IsConnected ? Resource.String.addignoreFriendRequest_serverError : Resource.String.addignoreFriendRequest_nointernet) : Resource.String.addignoreFriendRequest_error;
            _errorSnackbar = Snackbar.Make(View, message, Snackbar.LengthShort);
            _errorSnackbar.Show();
        }

        #endregion
    }
}
