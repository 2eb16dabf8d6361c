/*
 * Shows a competition's players for a scorecard, lets the user pick team members and a team name,
 * then saves the team and returns it to the calling activity. A child WorkerFragment, found or
 * added under a tag, reads the scorecard id, competition and players from the activity's intent
 * extras and holds the data, the selection state and the two service calls. The outer fragment
 * owns the views and receives the worker's callbacks. Each start runs the eligibility check, which
 * preselects same-team players on the first successful result. Save validates the form, then
 * submits the selected players and hands the saved team back as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Snackbar;
using SolsaVia.Core.Entities.Competitions;
using SolsaVia.Services;
using SolsaVia.Utils;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;

namespace SolsaVia.MyGolf.Mobile.UI.Scorecards
{
    public class SetupTeamFragment : BaseFragment
    {
        /// <summary>
        /// Holds this screen's data and selection state, and runs the two service calls off the UI
        /// thread, reporting progress through the parent's OnTaskStarting,
        /// OnCheckEligibilityTaskCompleted and result callbacks.
        /// </summary>
        private class WorkerFragment : BaseFragment
        {
            /// <summary>
            /// Each call creates its own source and stores it here. The finally block clears the
            /// field only if no newer call has replaced it.
            /// </summary>
            private CancellationTokenSource _playerEligibilityTaskCancellation;
            private Task<IList<PlayerEligibility>> _playerEligibilityTask;
            private Task<SolsaVia.Core.Entities.Competitions.Team> _teamPlayersTask;
            private CancellationTokenSource _teamPlayersTaskCancellation;

            public int ScorecardId { get; set; }
            public SolsaVia.Core.Entities.Scorecards.Scorecard.CompetitionRec Competition { get; set; }
            public System.Collections.Generic.Dictionary<int, string> ErrorMessages { get; set; }
            public IList<CompetitionPlayerEntry> Players { get; set; }
            /// <summary>
            /// Player ids in the order they were selected. When the team grows past its maximum
            /// size, the oldest id is dequeued and that player is deselected.
            /// </summary>
            public System.Collections.Generic.Queue<int> SelectedPlayerIds { get; set; }
            public IList<PlayerEligibility> PlayerEligibilities { get; set; }
            /// <summary>
            /// Set after the first eligibility result is handled, so later checks (one runs on
            /// every OnStart) do not reselect players the user has cleared.
            /// </summary>
            public bool PreselectionDone { get; set; }
            public SolsaVia.Core.Entities.Competitions.Team Team { get; set; }
            /// <summary>
            /// Null when the parent is not a SetupTeamFragment, which is why every callback is made
            /// with ?. .
            /// </summary>
            private SetupTeamFragment Parent => ParentFragment as SetupTeamFragment;

            public SolsaVia.Services.IScorecardService ScorecardService { get; set; }

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                SelectedPlayerIds = new Queue<int>();
                // Falls back to 0 when the activity was started without a scorecard id extra.
                ScorecardId = ((Android.App.Activity)Parent.Activity).Intent.GetIntExtra("solsavia.scorecardId", 0);

                // Competition and Players are assigned only when their JSON extras are present;
                // otherwise they keep their current value.
                if (((Android.App.Activity)Parent.Activity).Intent.HasExtra("solsavia.competition"))
                {
                    var competition = ((Android.App.Activity)Parent.Activity).Intent.GetStringExtra("solsavia.competition");
                    Competition = JsonConvert.DeserializeObject<SolsaVia.Core.Entities.Scorecards.Scorecard.CompetitionRec>(competition);
                }

                if (((Android.App.Activity)Parent.Activity).Intent.HasExtra("solsavia.Players"))
                {
                    var players = ((Android.App.Activity)Parent.Activity).Intent.GetStringExtra("solsavia.Players");
                    Players = JsonConvert.DeserializeObject<IList<CompetitionPlayerEntry>>(players);
                }
            }


            /// <summary>
            /// Asks the service which players are eligible and stores the list in
            /// PlayerEligibilities. The parent is notified in a fixed order: starting, then
            /// completed (always, from finally), then result.
            /// </summary>
            public async Task CheckPlayersEligibility()
            {
                // Returns at once while an earlier check is still running, so repeated starts do
                // not stack requests.
                if (_playerEligibilityTask?.IsCompleted == false)
                {
                    return;
                }
                // The local copy lets finally dispose this call's own source even if a later call
                // has overwritten the field.
                var playerEligibilityTaskCancellation = _playerEligibilityTaskCancellation = new CancellationTokenSource();

                try
                {
                    Parent?.OnTaskStarting();
                    var memberIds = Players.Select(p => p.MemberOrNonAffiliateId);
                    // The member id query is materialized inside Task.Run, so the service call and
                    // the array copy both run on a worker thread.
                    _playerEligibilityTask = Task.Run(() => ScorecardService.CheckEligibility(ScorecardId, memberIds.ToArray(), Competition.CompetitionId, playerEligibilityTaskCancellation.Token));
                    var eligibilities = await _playerEligibilityTask;
                    PlayerEligibilities = eligibilities;
                }
                catch (SolsaVia.Services.UnauthorizedAccessException)
                {
                    // Hands RequireLogin a callback that reruns the whole check.
                    SecurityManager.RequireLogin(() => CheckPlayersEligibility());
                }
                catch (System.Threading.ThreadAbortException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    Parent?.OnTaskError(ex);
                }
                finally
                {
                    if (playerEligibilityTaskCancellation == _playerEligibilityTaskCancellation)
                    {
                        _playerEligibilityTaskCancellation = null;
                    }
                    playerEligibilityTaskCancellation.Dispose();
                    // Because this is in finally, the progress bar is hidden and the form
                    // revalidated after success, failure or a login redirect.
                    Parent?.OnCheckEligibilityTaskCompleted();
                }

                // Also reached after a handled error. PlayerEligibilities then keeps its previous
                // value, which is null on the first run, and the handler returns early.
                Parent?.OnCheckEligibilityTaskResult();
            }

            /// <summary>
            /// Submits the selected players and the typed team name, and stores the returned team
            /// in Team. The parent closes the screen only when a non-null team came back.
            /// </summary>
            public async Task TeamPlayers()
            {
                if (_teamPlayersTask?.IsCompleted == false)
                {
                    return;
                }

                var teamTaskCancellation = _teamPlayersTaskCancellation = new CancellationTokenSource();

                try
                {
                    Parent?.OnTaskStarting();
                    // Only players with Selected set are sent. The team name comes from the
                    // parent's _teamName, which mirrors the edit text.
                    var memberIds = Players.Where(p => p.Selected).Select(p => p.MemberOrNonAffiliateId).ToArray() ?? new int[0];
                    _teamPlayersTask = Task.Run(() => ScorecardService.TeamPlayers(ScorecardId, memberIds.ToArray(), Competition.CompetitionId, Parent?._teamName, teamTaskCancellation.Token));
                    var team = await _teamPlayersTask;
                    Team = team;
                }
                catch (SolsaVia.Services.UnauthorizedAccessException)
                {
                    SecurityManager.RequireLogin(() => TeamPlayers());
                }
                catch (System.Threading.ThreadAbortException)
                {
                    return;
                }
                catch (Exception)
                {
                    Parent?.OnTaskError();
                }
                finally
                {
                    if (teamTaskCancellation == _teamPlayersTaskCancellation)
                    {
                        _teamPlayersTaskCancellation = null;
                    }
                     teamTaskCancellation.Dispose();
                    // Shares the eligibility completion handler, which hides the progress bar and
                    // revalidates the form.
                    Parent?.OnCheckEligibilityTaskCompleted();
                }
                // Team is assigned only on success, so after a first failure it stays null and the
                // screen stays open for another try.
                if (Team != null)
                {
                    Parent?.OnTeamPlayersTaskResult();
                }
            }
        }

        private const string ProgressBarVisibilityKey = "solsavia.progressBarVisibility";
        private const string SwipeRefreshingKey = "solsavia.swipeRefreshing";
        private const string WorkerTag = "WorkerFragment";

        private WorkerFragment _workerFragment;
        private RecyclerView _playersRecycler;
        private TextView _noDataTextView;
        private ProgressBar _progressBar;
        private Snackbar _errorSnackbar;
        private EditText _teamNameEditText;
        /// <summary>
        /// Kept in step with the edit text through TextChanged, including when OnPlayerSelected
        /// sets the text in code.
        /// </summary>
        string _teamName;
        private Button _saveButton;
        private Group _contentGroup;

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            ((Android.App.Activity)Activity).SetTitle(Resource.String.title_setupTeam);
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Reuses a worker already registered under the tag, so a restored child is not added a
            // second time.
            _workerFragment = ChildFragmentManager.FindFragmentByTag(WorkerTag) as WorkerFragment;

            if (_workerFragment == null)
            {
                _workerFragment = new WorkerFragment();
                ChildFragmentManager.BeginTransaction().Add(_workerFragment, WorkerTag).Commit();
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_setup_team, container, false);
            _noDataTextView = view.FindViewById<TextView>(Resource.Id.textView_no_data);
            _playersRecycler = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            _playersRecycler.AddItemDecoration(new DividerItemDecoration(Context, (int)Orientation.Vertical));
            _playersRecycler.SetLayoutManager(new LinearLayoutManager(Context));
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);
            _contentGroup = view.FindViewById<Group>(Resource.Id.contentGroup);
            _teamNameEditText = view.FindViewById<EditText>(Resource.Id.editText_teamName);
            _teamNameEditText.TextChanged += _teamNameEditText_TextChanged;
            _saveButton = view.FindViewById<Button>(Resource.Id.button_save);
            // The save request is sent only when validation passes. Validation also disables the
            // button when it fails.
            _saveButton.Click += async (s, e) =>
            {
                if (!ValidateForm())
                {
                    return;
                }
                await _workerFragment.TeamPlayers();
            };
            return view;
        }

        private void _teamNameEditText_TextChanged(object sender, TextChangedEventArgs e)
        {
            _teamName = (sender as EditText).Text;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
        }

        public override void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);
            _errorSnackbar?.Dismiss();
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// Runs the eligibility check each time the fragment starts. The worker ignores the call if
        /// a check is already running.
        /// </summary>
        public override async void OnStart()
        {
            base.OnStart();
            await _workerFragment.CheckPlayersEligibility();
        }

        public override void OnStop()
        {
            base.OnStop();
        }

        /// <summary>
        /// Showing progress also creates the adapter if needed and gives it the competition and
        /// players. Once the no-data text is Gone it is never shown again here, and the content
        /// group is hidden for as long as progress is visible.
        /// </summary>
        private void SetProgressBarVisibility(bool visible)
        {
            if (visible)
            {
                CreateAdapaterIfNeeded().SetCompetitionData(_workerFragment.Competition, _workerFragment.Players);
            }
            if (_noDataTextView.Visibility != ViewStates.Gone)
            {
                _noDataTextView.Visibility = visible ? ViewStates.Invisible : ViewStates.Visible;
            }
            _progressBar.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            _contentGroup.Visibility = visible ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Rebuilds the error map on every call, under key 0 only. A locked team gives the
        /// competition's reason or a default text; otherwise at least one selected player is
        /// required. The result is pushed to the adapter and sets whether the save button is
        /// enabled.
        /// </summary>
        private bool ValidateForm()
        {
            var formIsValid = false;
            _workerFragment.ErrorMessages = new Dictionary<int, string>();

            if (!_workerFragment.Competition.AllowEditTeam)
            {
                var error = string.IsNullOrEmpty(_workerFragment.Competition.TeamSetupReadonlyReason) 
                    ? Context.GetString(Resource.String.AllowEditTeamNotEditable) : _workerFragment.Competition.TeamSetupReadonlyReason;
                _workerFragment.ErrorMessages.Add(0, error);
            }
            else if (!_workerFragment.Players.Any(p => p.Selected))
            {
                _workerFragment.ErrorMessages.Add(0, Context.GetString(Resource.String.SelectAtLeastOne));
            }
            else
            {
                formIsValid = true;
            }
            CreateAdapaterIfNeeded().SetErrorMessages(_workerFragment.ErrorMessages);
            _saveButton.Enabled = formIsValid;
            return formIsValid;
        }

        /// <summary>
        /// Creates the adapter lazily and subscribes ItemClicked only once, when the adapter is
        /// created.
        /// </summary>
        private SetupTeamAdapter CreateAdapaterIfNeeded()
        {
            if (_playersRecycler.GetAdapter() is SetupTeamAdapter adapter)
            {
                return adapter;
            }
            adapter = new SetupTeamAdapter();
            adapter.ItemClicked += OnPlayerSelected;
            _playersRecycler.SetAdapter(adapter);
            return adapter;
        }

        /// <summary>
        /// Toggles the tapped player, keeps the team within its maximum size by dropping the oldest
        /// selection, rebuilds the suggested team name and revalidates. For example, with a maximum
        /// of 2, select A then B, then tap C: the queue is A, B, C, the count is 3, so A is
        /// dequeued and deselected, leaving B and C.
        /// </summary>
        private void OnPlayerSelected(object sender, SetupTeamAdapter.ItemClickedEventArgs e)
        {
            var player = _workerFragment.Players[e.Position];
            var maxPlayersThatCanBeOnTeam = CompetitionEntryHelper.MaxNumberOfPartnersInTeam(_workerFragment.Competition);

            if (player == null)
            {
                return;
            }

            player.Selected = !player.Selected;

            if (player.Selected)
            {
                _workerFragment.SelectedPlayerIds.Enqueue(player.MemberOrNonAffiliateId);
            }
            else
            {
                // Rebuilds the queue without the deselected id, keeping the order of the remaining
                // selections.
                _workerFragment.SelectedPlayerIds = new Queue<int>(_workerFragment.SelectedPlayerIds.Where(id => id != player.MemberOrNonAffiliateId));
            }

            // The check is made only when the tap added a player, so deselecting never evicts
            // anyone.
            if (_workerFragment.Players.Where(p => p.Selected).Count() > maxPlayersThatCanBeOnTeam && player.Selected)
            {                
                var alreadySelectedPlayerId = _workerFragment.SelectedPlayerIds.Dequeue();
                var alreadySelectedPlayer = _workerFragment.Players.FirstOrDefault(p => p.MemberOrNonAffiliateId == alreadySelectedPlayerId);
                if (alreadySelectedPlayer != null)
                {
                    alreadySelectedPlayer.Selected = false;
                }
            }

            // Builds the name from the players whose ids are still queued. Setting Text raises
            // TextChanged, which updates _teamName.
            if (_workerFragment.SelectedPlayerIds.Count > 0)
            {
                var team = _workerFragment.Players.Where(p => _workerFragment.SelectedPlayerIds.Any(id => p.MemberOrNonAffiliateId == id)).ToList();
                _teamNameEditText.Text = CompetitionEntryHelper.ConstructTeamName(team, _workerFragment.SecurityManager);
            }
            else
            {
                _teamNameEditText.Text = "";
            }
            ValidateForm();
        }

        /// <summary>
        /// Shows the error in a long snackbar, unless the fragment is not added, is detached or is
        /// hidden. With no exception, a generic unknown-error text is shown.
        /// </summary>
        private void OnTaskError(Exception ex = null)
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                return;
            }

            var message = ex != null ? ex.Message : Context.GetString(Resource.String.error_unknown);

            if (ex is ServiceUnreachableException)
            {
                // Reports the service as offline when the device is connected, and a network error
                // otherwise.
                message = Context.GetString(((BaseActivity)Activity).IsConnected
                    ? Resource.String.serviceError_serviceIsOffline
                    : Resource.String.error_network);
            }
            else if (ex is ApiServiceException e)
            {
                message = e.Message;
            }

            _errorSnackbar = Snackbar.Make(View, message, Snackbar.LengthLong);
            _errorSnackbar.Show();
        }

        private void OnCheckEligibilityTaskCompleted()
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                return;
            }

            SetProgressBarVisibility(false);
            ValidateForm();
        }

        private void OnTaskStarting()
        {
            SetProgressBarVisibility(true);
        }

        /// <summary>
        /// On the first result, selects every player whose eligibility lists this competition with
        /// IsSameTeam set, and queues their ids. It then passes the eligibilities to the adapter
        /// and enables the name field only if the competition allows editing the team name.
        /// </summary>
        private void OnCheckEligibilityTaskResult()
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                return;
            }

            if (_workerFragment.PlayerEligibilities == null)
            {
                return;
            }

            // Flattens each player's competition list into (player, competition) pairs. For
            // example, a player listed under competitions 5 and 7, with this competition being 7
            // and IsSameTeam true, yields that player's id once.
            _workerFragment.PlayerEligibilities
                .SelectMany(p => p.Competitions, (p, c) => new { p, c })
                .Where(a => !_workerFragment.PreselectionDone && a.c.CompetitionId == _workerFragment.Competition.CompetitionId && a.c.IsSameTeam)
                .Select(a => a.p.MemberOrNonAffiliateId)
                .ToList()
                .ForEach(id =>
            {
                var player = _workerFragment.Players.First(p => p.MemberOrNonAffiliateId == id);
                if (player != null)
                {
                    player.Selected = true;
                    _workerFragment.SelectedPlayerIds.Enqueue(player.MemberOrNonAffiliateId);
                }
            });
            // Set even when nothing matched, so a later check never preselects.
            _workerFragment.PreselectionDone = true;
            CreateAdapaterIfNeeded().SetEligibilityResult(_workerFragment.PlayerEligibilities);
            _teamNameEditText.Enabled = _workerFragment.Competition.AllowEditTeamName;

        }

        /// <summary>
        /// Reached only after TeamPlayers returns a non-null team.
        /// </summary>
        private void OnTeamPlayersTaskResult()
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                return;
            }
            // Returns the saved team as JSON under "solsavia.team" with an Ok result, then closes
            // the screen.
            var data = new Intent()
                .PutExtra("solsavia.team", JsonConvert.SerializeObject(_workerFragment.Team));
            ((Android.App.Activity)Activity).SetResult(Android.App.Result.Ok, data);
            ((Android.App.Activity)Activity).Finish();
        }
    }
}
