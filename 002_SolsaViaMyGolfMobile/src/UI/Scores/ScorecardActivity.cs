/*
 * Shows one golf score's scorecard and its comments, keeping the loaded data in a retained,
 * headless worker fragment so that a load in progress and its result outlive activity recreation.
 * The activity starts loads on start and on pull-to-refresh, and the adapter's comment events
 * become create, update or delete calls on the worker. Each service call runs on the thread pool,
 * and a successful one is followed by a reload through the same GetScoreAsync. The worker reports
 * back only through the host's private On...Task callbacks, reached via its Activity property,
 * which is null while no activity is attached.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Autofac;
using SolsaVia.BusinessLogic;
using SolsaVia.Core.Entities;
using SolsaVia.MobileAnalytics;
using SolsaVia.Security;
using SolsaVia.Services;
using Google.Android.Material.Snackbar;
using Macaron.Widgets;
using Newtonsoft.Json;

namespace SolsaVia.MyGolf.Mobile.UI.Scores
{
    [Activity(
        Theme = "@style/Theme.MyGolf",
        WindowSoftInputMode = SoftInput.AdjustResize)]
    public class ScorecardActivity : SubActivity
    {
        /// <summary>
        /// Bundle key for the spinner's visibility, so a recreated activity shows it again while
        /// the retained worker is still loading.
        /// </summary>
        private const string ProgressBarVisibilityKey = "solsavia.progressBarVisibility";
        /// <summary>
        /// Tag of the dialog shown when the score detail may not be viewed.
        /// </summary>
        private const string ScoreDetailNotAvailableDialogKey = "solsavia.scoreDetailNotAvailable";
        /// <summary>
        /// Fragment tag used to find the retained worker again after recreation.
        /// </summary>
        private const string WorkerTag = "WorkerFragment";

        private Snackbar _errorSnackbar;
        private ViewGroup _mainLayout;
        private ProgressBar _progressBar;
        /// <summary>
        /// Comes from the intent extra and is 0 when the extra is missing.
        /// </summary>
        private int _scoreId;
        private RecyclerView _scoreRecyclerView;
        private SwipeRefreshLayout _swipeRefreshLayout;
        private Snackbar _undoSnackbar;
        /// <summary>
        /// Id of the comment whose delete waits for its undo snackbar to be dismissed; reloads use
        /// it to keep that comment hidden.
        /// </summary>
        private int _undoCommentId;
        private WorkerFragment _workerFragment;
        /// <summary>
        /// Optional extra score, deserialized from JSON in the intent and passed unchanged to the
        /// adapter with every SetScore.
        /// </summary>
        private Score _whsBriefScore;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Reusing the existing worker keeps its running task and its loaded Score. A new one
            // is added only when none is found, so two workers never load at once.
            _workerFragment = SupportFragmentManager.FindFragmentByTag(WorkerTag) as WorkerFragment;
            if (_workerFragment == null)
            {
                _workerFragment = new WorkerFragment();
                SupportFragmentManager.BeginTransaction().Add(_workerFragment, WorkerTag).Commit();
            }

            _scoreId = Intent.GetIntExtra("solsavia.scoreId", 0);
            if (Intent.HasExtra("solsavia.whsBriefScore"))
            {
                _whsBriefScore =
                    JsonConvert.DeserializeObject<Score>(Intent.GetStringExtra("solsavia.whsBriefScore"));
            }

            SetContentView(Resource.Layout.ScorecardActivity);
            Title = string.Empty;

            InitializeToolbar();

            _mainLayout = FindViewById<ViewGroup>(Resource.Id.main_layout);
            _progressBar = FindViewById<ProgressBar>(Resource.Id.progress_bar);
            _swipeRefreshLayout = FindViewById<SwipeRefreshLayout>(Resource.Id.swipe_refresh_layout);
            _swipeRefreshLayout.SetColorSchemeColors(Resources.GetIntArray(Resource.Array.refresher_colors));
            // GetScoreAsync returns at once if a load is already running, and the indicator is
            // then cleared when that earlier load finishes.
            _swipeRefreshLayout.Refresh += async (sender, e) => { await _workerFragment.GetScoreAsync(); };
            _scoreRecyclerView = FindViewById<RecyclerView>(Resource.Id.score_recycler_view);
            _scoreRecyclerView.SetLayoutManager(new LinearLayoutManager(this));
            _scoreRecyclerView.AddItemDecoration(new SkippingLastDividerItemDecoration(this, Orientation.Vertical));
            // Lets a finger drag of the list close the soft keyboard.
            _scoreRecyclerView.AddOnScrollListener(new RecyclerViewOnScrollListener(OnScoreRecyclerViewScrolled));

            if (savedInstanceState != null)
            {
                // Falls back to the layout's current visibility if the key is absent.
                var progressBarVisibility = (ViewStates) savedInstanceState.GetInt(
                    ProgressBarVisibilityKey, (int) _progressBar.Visibility);
                SetProgressBarVisibilityInternal(progressBarVisibility == ViewStates.Visible);
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // Stored as the ViewStates integer and cast back in OnCreate.
            outState.PutInt(ProgressBarVisibilityKey, (int) _progressBar.Visibility);
        }

        protected override async void OnStart()
        {
            base.OnStart();

            // Every start asks for a fresh load, so returning to this screen shows server changes.
            await _workerFragment.GetScoreAsync();
        }

        protected override void OnResume()
        {
            base.OnResume();

            ((App) Application).ComponentContext.Resolve<IMobileAnalytics>()
                .LogScreenView("score_detail", nameof(ScorecardActivity));
        }
        
        /// <summary>
        /// The handlers are async void because they are event handlers. Failures reach the user
        /// through the worker's error callbacks, not through this method.
        /// </summary>
        private async void OnScorecardAdapterCommentAdding(object sender, ScorecardAdapter.CommentAddingEventArgs e)
        {
            await _workerFragment.CreateCommentAsync(e.Comment);
        }

        /// <summary>
        /// The comment is removed from the list locally at once, and the server delete is deferred
        /// until the snackbar is dismissed other than by Undo, so Undo only has to re-add it locally.
        /// </summary>
        private void OnScorecardAdapterCommentDeleting(object sender, ScorecardAdapter.CommentEventArgs e)
        {
            var adapter = (ScorecardAdapter) _scoreRecyclerView.GetAdapter();
            _workerFragment.Score.Comments.Remove(e.Comment);
            _undoCommentId = e.Comment.CommentId;
            adapter.NotifyCommentsChanged();

            _undoSnackbar = Snackbar
                .Make(_mainLayout, Resource.String.error_cannot_undo_delete_comment, Snackbar.LengthLong)
                .SetAction(
                    Resource.String.undo_delete_comment, view =>
                    {
                        _workerFragment.Score.Comments.Add(e.Comment);
                        adapter.NotifyCommentsChanged();
                    });
            // SnackbarCallback fires on every dismissal but the Undo action, so a timeout, a swipe
            // or a replacement snackbar (a second delete) all send the server delete.
            _undoSnackbar.AddCallback(new SnackbarCallback(async () =>
                await _workerFragment.DeleteCommentAsync(e.Comment.CommentId)));
            _undoSnackbar.Show();
        }

        private async void OnScorecardAdapterCommentEditing(object sender, ScorecardAdapter.CommentEventArgs e)
        {
            await _workerFragment.UpdateCommentAsync(e.Comment);
        }

        private void OnScoreRecyclerViewScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            // Only vertical movement counts, and only when an EditText has focus.
            if (dy != 0 && CurrentFocus is EditText)
            {
                // Restricting this to the dragging state leaves flings that are settling and
                // programmatic scrolls, such as the scroll after a new comment, without closing
                // the keyboard.
                if (recyclerView.ScrollState == RecyclerView.ScrollStateDragging)
                {
                    using (var inputManager = InputMethodManager.FromContext(this))
                    {
                        inputManager.HideSoftInputFromWindow(CurrentFocus.WindowToken, HideSoftInputFlags.NotAlways);
                    }

                    // Clearing the focus after hiding the keyboard stops the EditText from
                    // bringing the keyboard straight back.
                    CurrentFocus.ClearFocus();
                }
            }
        }

        private void SetProgressBarVisibilityInternal(bool visible)
        {
            // Gone rather than Invisible, so the bar takes no layout space when it is hidden.
            _progressBar.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }

        private void OnCreateCommentTaskError(Exception ex)
        {
            int message;
            switch (ex)
            {
                // An unreachable service is split by IsConnected: no network gives the connection
                // message, and a network that is up gives the server message.
                case ServiceUnreachableException _:
                    message = IsConnected
                        ? Resource.String.error_service_server_unreachable
                        : Resource.String.error_service_connection_unavailable;
                    break;
                default:
                    message = Resource.String.error_could_not_create_comment;
                    break;
            }

            // Each error replaces the field's earlier error snackbar.
            _errorSnackbar = Snackbar.Make(_mainLayout, message, Snackbar.LengthShort);
            _errorSnackbar.Show();
        }

        private void OnCreateCommentTaskResult()
        {
            // Scrolls to the last adapter position after the reload. For example, with 12 items
            // the target is position 11.
            _scoreRecyclerView.ScrollToPosition(_scoreRecyclerView.GetAdapter().ItemCount - 1);
        }

        /// <summary>
        /// Same mapping as for create errors, with the delete message as the fallback.
        /// </summary>
        private void OnDeleteCommentTaskError(Exception ex)
        {
            int message;
            switch (ex)
            {
                case ServiceUnreachableException _:
                    message = IsConnected
                        ? Resource.String.error_service_server_unreachable
                        : Resource.String.error_service_connection_unavailable;
                    break;
                default:
                    message = Resource.String.error_could_not_delete_comment;
                    break;
            }

            _errorSnackbar = Snackbar.Make(_mainLayout, message, Snackbar.LengthShort);
            _errorSnackbar.Show();
        }

        /// <summary>
        /// Same mapping, with the edit message as the fallback.
        /// </summary>
        private void OnUpdateCommentTaskError(Exception ex)
        {
            int message;
            switch (ex)
            {
                case ServiceUnreachableException _:
                    message = IsConnected
                        ? Resource.String.error_service_server_unreachable
                        : Resource.String.error_service_connection_unavailable;
                    break;
                default:
                    message = Resource.String.error_could_not_edit_comment;
                    break;
            }

            _errorSnackbar = Snackbar.Make(_mainLayout, message, Snackbar.LengthShort);
            _errorSnackbar.Show();
        }

        /// <summary>
        /// The worker calls this from a finally block, so it runs after success, error or
        /// cancellation and clears both the spinner and the pull-to-refresh indicator.
        /// </summary>
        private void OnScoreTaskCompleted()
        {
            SetProgressBarVisibilityInternal(false);
            if (_swipeRefreshLayout.Refreshing)
            {
                _swipeRefreshLayout.Refreshing = false;
            }
        }

        /// <summary>
        /// Load errors leave any score already shown in place, because Score is assigned only on
        /// success.
        /// </summary>
        private void OnScoreTaskError(Exception ex)
        {
            int message;
            switch (ex)
            {
                case ServiceUnreachableException _:
                    message = IsConnected
                        ? Resource.String.error_service_server_unreachable
                        : Resource.String.error_service_connection_unavailable;
                    break;
                default:
                    message = Resource.String.error_get_scores;
                    break;
            }

            _errorSnackbar = Snackbar.Make(_mainLayout, message, Snackbar.LengthShort);
            _errorSnackbar.Show();
        }

        private void OnScoreTaskResult()
        {
            var scoresHelper = new ScoresHelper();
            // A score that may not be viewed gets a dialog whose button finishes the activity. The
            // return skips building the adapter.
            if (!scoresHelper.CanViewScoreDetail(_workerFragment.Score))
            {
                AlertDialogFragment
                    .Create(GetString(Resource.String.this_round_score_detail_cannot_be_viewed_by_obfuscated_player))
                    .SetNeutrialButton(GetString(Resource.String.close))
                    .SetHandler((sender, args) => Finish())
                    .Show(SupportFragmentManager, ScoreDetailNotAvailableDialogKey);
                return;
            }

            var adapter = _scoreRecyclerView.GetAdapter() as ScorecardAdapter;
            // The adapter is built once per activity instance. After recreation the list has no
            // adapter, so a new one is built from the worker's retained score.
            if (adapter == null)
            {
                // Falls back to the enum's default when there is no user or profile.
                var gender = SecurityManager?.User?.Profile?.Gender ?? default;
                var playerName = Intent.GetStringExtra("solsavia.playerName");
                var profilePictureUrl = Intent.GetStringExtra("solsavia.profilePictureUrl");
                var componentContext = ((App) Application).ComponentContext;
                
                adapter = new ScorecardAdapter(
                    playerName, profilePictureUrl, gender, componentContext);
                adapter.CommentAdding += OnScorecardAdapterCommentAdding;
                adapter.CommentDeleting += OnScorecardAdapterCommentDeleting;
                adapter.CommentEditing += OnScorecardAdapterCommentEditing;
                _scoreRecyclerView.SetAdapter(adapter);
            }

            // A reload while a comment's undo snackbar shows (after an earlier comment's delete)
            // leaves that comment out, as its delete is still to be sent.
            if (_undoSnackbar?.IsShown == true)
                _workerFragment.Score.Comments.Remove(_workerFragment.Score.Comments.FirstOrDefault(c => c.CommentId == _undoCommentId));
            // Also runs on every reload, pushing the newest score and parent score into the
            // existing adapter.
            adapter.SetScore(_workerFragment.Score, _workerFragment.ParentScore, _whsBriefScore);
        }

        private void OnScoreTaskStarting()
        {
            // The full spinner appears only when nothing is loaded yet. Later reloads keep the
            // current list on screen.
            if (_workerFragment.Score == null)
            {
                SetProgressBarVisibilityInternal(true);
            }
        }

        /// <summary>
        /// Adapts a delegate to RecyclerView's scroll listener type, so the activity method can
        /// handle scrolls.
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
        /// Runs a delegate when a snackbar is dismissed, unless the dismissal came from its action.
        /// </summary>
        private class SnackbarCallback : Snackbar.Callback
        {
            private readonly Action _callback;

            public SnackbarCallback(Action callback)
            {
                _callback = callback;
            }

            public override void OnDismissed(Snackbar snackbar, int e)
            {
                base.OnDismissed(snackbar, e);

                // Only the action (Undo) leaves the callback uninvoked.
                if (e == DismissEventAction)
                {
                    return;
                }

                _callback?.Invoke();
            }
        }

        /// <summary>
        /// Holds the score data and runs all service calls. RetainInstance keeps the same instance,
        /// with its fields and pending tasks, across configuration changes. It reaches the current
        /// host through the Activity property.
        /// </summary>
        private class WorkerFragment : BaseFragment
        {
            /// <summary>
            /// The latest load. A task that is not yet completed makes GetScoreAsync return without
            /// starting a second one.
            /// </summary>
            private Task<(Score Score, Score ParentScore)> _scoreTask;
            /// <summary>
            /// Token source for the load in progress. It is disposed when that load ends.
            /// </summary>
            private CancellationTokenSource _scoreTaskCancellation;

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);

                RetainInstance = true;
            }

            /// <summary>
            /// Sends the comment on the thread pool, then reloads and scrolls. An unauthorized
            /// error asks for login and passes a retry that reruns this whole method. Other errors
            /// go to the host's create-error callback and skip the reload.
            /// </summary>
            public async Task CreateCommentAsync(string comment)
            {
                try
                {
                    async Task CreateCommentInternalAsync()
                    {
                        await MyGolfService.CreateCommentAsync(
                            comment, Activity._scoreId, CancellationToken.None);
                    }

                    await Task.Run(CreateCommentInternalAsync);
                }
                catch (OperationCanceledException)
                {
                    // Do nothing
                    return;
                }
                catch (SolsaVia.Services.UnauthorizedAccessException)
                {
                    SecurityManager.RequireLogin(async () => await CreateCommentAsync(comment));
                    return;
                }
                catch (Exception ex)
                {
                    Activity?.OnCreateCommentTaskError(ex);
                    return;
                }

                // The reload is awaited first so that, when it performs a load, the new comment
                // reaches the adapter before the scroll to the end.
                await GetScoreAsync();
                Activity?.OnCreateCommentTaskResult();
            }

            /// <summary>
            /// Called when the undo snackbar is dismissed by anything other than Undo. On success
            /// it reloads so the list matches the server.
            /// </summary>
            public async Task DeleteCommentAsync(int commentId)
            {
                try
                {
                    async Task DeleteCommentInternalAsync()
                    {
                        await MyGolfService.DeleteCommentAsync(
                            commentId, Activity._scoreId, CancellationToken.None);
                    }

                    await Task.Run(DeleteCommentInternalAsync);
                }
                catch (OperationCanceledException)
                {
                    // Do nothing
                    return;
                }
                catch (SolsaVia.Services.UnauthorizedAccessException)
                {
                    SecurityManager.RequireLogin(async () => await DeleteCommentAsync(commentId));
                    return;
                }
                catch (Exception ex)
                {
                    Activity?.OnDeleteCommentTaskError(ex);
                    return;
                }

                await GetScoreAsync();
            }

            /// <summary>
            /// The single path for loading the score. The callbacks run in this order: starting,
            /// then completed from finally, then result only on success. Overlapping triggers such
            /// as OnStart, pull-to-refresh and the reload after a comment change collapse into the
            /// load already running.
            /// </summary>
            public async Task GetScoreAsync()
            {
                if (_scoreTask?.IsCompleted == false)
                {
                    return;
                }

                // The local copy lets finally dispose this call's own source even if the field has
                // been replaced by then.
                var scoreTaskCancellation = _scoreTaskCancellation = new CancellationTokenSource();
                Activity?.OnScoreTaskStarting();

                try
                {
                    _scoreTask = Task
                        .Run(() => MyGolfService.GetScoreAsync(
                            Activity._scoreId, scoreTaskCancellation.Token));

                    var result = await _scoreTask;
                    Score = result.Score;
                    ParentScore = result.ParentScore;
                }
                catch (OperationCanceledException)
                {
                    // Do Nothing
                    return;
                }
                catch (SolsaVia.Services.UnauthorizedAccessException)
                {
                    // The retry closure calls GetScoreAsync again after login. By then the guard
                    // sees a completed task.
                    SecurityManager.RequireLogin(async () => await GetScoreAsync());
                    return;
                }
                catch (Exception ex)
                {
                    Activity?.OnScoreTaskError(ex);
                    return;
                }
                finally
                {
                    // Clears the field only if no newer load has replaced it, so a later load's
                    // source stays reachable.
                    if (scoreTaskCancellation == _scoreTaskCancellation)
                    {
                        _scoreTaskCancellation = null;
                    }
                    scoreTaskCancellation.Dispose();
                    // Runs on every exit, including the early returns in the catch blocks.
                    Activity?.OnScoreTaskCompleted();
                }

                // Reached only when the load succeeded, because each catch returns.
                Activity?.OnScoreTaskResult();
            }

            /// <summary>
            /// Sends the edited text together with the comment's id and the score id, then reloads.
            /// Errors follow the same handling as create.
            /// </summary>
            public async Task UpdateCommentAsync(Comment comment)
            {
                try
                {
                    async Task UpdateCommentInternalAsync()
                    {
                        await MyGolfService.UpdateCommentAsync(
                            comment.Text, comment.CommentId, Activity._scoreId, CancellationToken.None);
                    }

                    await Task.Run(UpdateCommentInternalAsync);
                }
                catch (OperationCanceledException)
                {
                    // Do nothing
                    return;
                }
                catch (SolsaVia.Services.UnauthorizedAccessException)
                {
                    SecurityManager.RequireLogin(async () => await UpdateCommentAsync(comment));
                    return;
                }
                catch (Exception ex)
                {
                    Activity?.OnUpdateCommentTaskError(ex);
                    return;
                }

                await GetScoreAsync();
            }

            /// <summary>
            /// Null while the fragment is detached, for example between an old activity's
            /// destruction and the new one's attach. This is why the callbacks use ?. calls.
            /// </summary>
            private ScorecardActivity Activity => base.Activity as ScorecardActivity;
            public Score Score { get; private set; }
            public Score ParentScore { get; private set; }
            /// <summary>
            /// The service behind every network call in this class.
            /// </summary>
            public IMyGolfService MyGolfService { get; set; }
        }
    }
}
