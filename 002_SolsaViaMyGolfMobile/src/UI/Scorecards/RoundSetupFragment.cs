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
using Google.Android.Material.Snackbar;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Competitions;
using SolsaVia.Core.Entities.Interop;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.Core.Entities.Stats;
using SolsaVia.MyGolf.Mobile.Utils;
using SolsaVia.MyGolf.Mobile.UI.Bookings;
using SolsaVia.Security;
using SolsaVia.Services;
using SolsaVia.Utils;
using Newtonsoft.Json;
using UnauthorizedAccessException = SolsaVia.Services.UnauthorizedAccessException;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.Transitions;
using Fragment = AndroidX.Fragment.App.Fragment;
using SwipeRefreshLayout = AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout;

namespace SolsaVia.MyGolf.Mobile.UI.Scorecards
{
    public class RoundSetupFragment : BaseFragment
    {
        private const int AddPlayingPartnerRequest = 1;
        private const int ScoreEntryRequest = 2;
        private const int SetupTeamRequest = 3;

        private const int UndoDuration = 7000; // milliseconds

        private const string BookingProgressBarVisibilityKey = "solsavia.bookingProgressBarVisibility";
        private const string CancellationAlertDialogTag = "solsavia.cancellationAlertDialog";
        private const string ClubProgressBarVisibilityKey = "solsavia.clubProgressBarVisibility";
        private const string SaveRestartRoundAlertDialog = "solsavia.saveRestartRoundAlertDialog";
        private const string SwipeRefreshingKey = "solsavia.swipeRefreshing";
        private const string GuestPlayingPartnerAlertDialog = "solsavia.guestPlayingPartnerDialog";
        private const string WorkerTag = nameof(WorkerFragment);

        private TextView _bookingProgressTextView;
        private Button _saveAndRestartButton;
        private TextView _clubNameTextView;
        private ProgressBar _clubProgressBar;
        private Group _contentGroup;
        private Spinner _startingHoleSpinner;
        private Group _progressGroup;
        private RecyclerView _roundSetupRecyclerView;
        private Button _saveButton;
        private Snackbar _undoSnackbar;
        private Snackbar _errorSnackbar;
        private Switch _sideMatchSwitch;
        private SwipeRefreshLayout _swipeRefreshLayout;

        private WorkerFragment _workerFragment;

        private int _selectedEntryIndex = -1;
        private int _removedEntryIndex = -1;

        private bool _restartRound;

        #region Fragment LifeCycle
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _workerFragment = ChildFragmentManager.FindFragmentByTag(WorkerTag) as WorkerFragment;
            if (_workerFragment == null)
            {
                _workerFragment = new WorkerFragment();
                ChildFragmentManager.BeginTransaction().Add(_workerFragment, WorkerTag).Commit();
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_round_setup, container, false);

            _bookingProgressTextView = view.FindViewById<TextView>(Resource.Id.BookingProgressTextView);

            _saveAndRestartButton = view.FindViewById<Button>(Resource.Id.SaveAndRestartButton);
            _saveAndRestartButton.Click += OnSaveAndRestartButtonClick;

            _clubProgressBar = view.FindViewById<ProgressBar>(Resource.Id.ClubProgressBar);
            _clubNameTextView = view.FindViewById<TextView>(Resource.Id.ClubNameTextView);
            _contentGroup = view.FindViewById<Group>(Resource.Id.ContentGroup);
            _startingHoleSpinner = view.FindViewById<Spinner>(Resource.Id.StartingHoleSpinner);
            _roundSetupRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.RoundSetupRecyclerView);
            _roundSetupRecyclerView.AddItemDecoration(new BookingEntryDividerItemDecoration(Context));
            _roundSetupRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            _sideMatchSwitch = view.FindViewById<Switch>(Resource.Id.SideMatchSwitch);
            _sideMatchSwitch.Text = GetString(Resource.String.setup_round_sideMatch);
            _sideMatchSwitch.Click += OnSideMatchClicked;
            _progressGroup = view.FindViewById<Group>(Resource.Id.ProgressGroup);
            _saveButton = view.FindViewById<Button>(Resource.Id.SaveButton);
            _saveButton.Click += OnSaveButtonClick;

            if (savedInstanceState != null)
            {
                var bookingProgressVisibilityState = (ViewStates)savedInstanceState.GetInt(BookingProgressBarVisibilityKey, (int)_progressGroup.Visibility);
                SetBookingProgressBarVisibility(bookingProgressVisibilityState == ViewStates.Visible);
                var clubProgressVisibilityState = (ViewStates)savedInstanceState.GetInt(ClubProgressBarVisibilityKey, (int)_clubProgressBar.Visibility);
                SetClubAddressProgressBarVisibility(clubProgressVisibilityState == ViewStates.Visible);
            }

            return view;
        }

        private void OnSideMatchClicked(object sender, EventArgs e)
        {
            _workerFragment.Scorecard.IsSideMatchOn = (sender as Switch)?.Checked ?? false;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            _errorSnackbar?.Dismiss();
            if (!IsAdded)
            {
                _undoSnackbar?.Dismiss();
            }
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            Activity.SetTitle(Resource.String.setup_round_title);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                EnterTransition = new Slide(GravityFlags.End);
                ExitTransition = new Slide(GravityFlags.Start);
            }
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == AddPlayingPartnerRequest && resultCode == (int) Result.Ok)
            {
                OnAddPlayingPartnerResult(data);
            }
            else if (requestCode == SetupTeamRequest && resultCode == (int) Result.Ok)
            {
                OnSetupTeamResult(data);
            }
        }

        private async void OnAddPlayingPartnerResult(Intent data)
        {
            if (data == null)
            {
                return;
            }

            var playerString = data.GetStringExtra("solsavia.player");
            var player = JsonConvert.DeserializeObject<ScorecardPlayer>(playerString);

            var selectedCountry = InteropHelper.GetSelectedCountry();
            if (player?.MemberOrNonAffiliateId > 0 || !string.IsNullOrEmpty(player?.GolferID) || player?.IsGuest == true)
            {
                var markerId = _workerFragment.Scorecard.Club.Course.Marker.MarkerId;
                var scorecardId = player.ScorecardId > 0 ? player.ScorecardId : _workerFragment.Scorecard.Id;
                await _workerFragment.LoadPlayingPartnerInfo(player.MemberOrNonAffiliateId ?? 0, markerId, scorecardId,
                    player);

                SetAdapterData();
            }
            else
            {
                _errorSnackbar = Snackbar.Make(View, GetString(Resource.String.setup_round_addPlayerError, player.Name),
                    Snackbar.LengthShort);
                _errorSnackbar.Show();
            }
        }

        private void OnSetupTeamResult(Intent data)
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                return;
            }

            var teamJson = data.GetStringExtra("solsavia.team");
            var team  = JsonConvert.DeserializeObject<Team>(teamJson);

            var competition = _workerFragment.Scorecard.RegisteredCompetitions.Where(c => c.CompetitionId == team.CompetitionId)
                .Single();
            competition.Team = team;
            CreateAdapterIfNeeded().SetScorecard(_workerFragment.Scorecard);
        }
        #endregion

        private void SetBookingProgressBarVisibility(bool visible)
        {
            _contentGroup.Visibility = visible ? ViewStates.Gone : ViewStates.Visible;
            _progressGroup.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }

        private void SetClubAddressProgressBarVisibility(bool visible)
        {
            _clubNameTextView.Visibility = _startingHoleSpinner.Visibility = visible
                ? ViewStates.Invisible
                : ViewStates.Visible;
            _clubProgressBar.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }

        private async void OnSaveButtonClick(object sender, EventArgs e)
        {
            await SaveChanges();
        }

        private async System.Threading.Tasks.Task SaveChanges()
        {
            var requirePartners = CompetitionEntryHelper
                .RequireTeamPartners(_workerFragment.Scorecard);

            var partnerSelected = _workerFragment.Scorecard.Entries.Any(p => !p.IsPrimary);

            if (requirePartners && _workerFragment.Scorecard.ScorecardSettings.AllowSelectTeamPartner && !partnerSelected)
            {
                new AlertDialogFragment()
                    .SetTitle(Resource.String.alert_dialogTitle_saveWithoutPartner)
                    .SetMessage(Resource.String.alert_dialogMessage_saveWithoutPartner)
                    .SetNegativeButton(Resource.String.alert_button_cancel)
                    .SetPositiveButton(Resource.String.alert_button_yes)
                    .SetHandler(OnContinueButtonClicked)
                    .Show(FragmentManager, CancellationAlertDialogTag);
            }
            else
            {
                await _workerFragment.SaveScorecardAsync(_restartRound);
            }
        }

        private async void OnContinueButtonClicked(object sender, DialogClickEventArgs e)
        {
            if (e.Which != (int)DialogButtonType.Positive)
            {
                return;
            }
            
            await _workerFragment.SaveScorecardAsync(_restartRound);
        }
        
        private async void OnRestartRoundContinueButtonClicked(object sender, DialogClickEventArgs e)
        {
            if (e.Which != (int)DialogButtonType.Positive)
            {
                return;
            }

            _restartRound = true;
            await _workerFragment.SaveScorecardAsync(_restartRound);
        }

        private void SetResultAndFinish()
        {
            var intent = new Intent(Context, typeof(ScoreEntryViewPagerActivity))
                .PutExtra("solsavia.scorecard", JsonConvert.SerializeObject(_workerFragment.Scorecard));
            if (_workerFragment.CourseInfo != null)
            {
                intent.PutExtra("solsavia.courseInfo", JsonConvert.SerializeObject(_workerFragment.CourseInfo));
            }
            StartActivity(intent);
            Activity.Finish();
        }

        private void OnSaveAndRestartButtonClick(object sender, EventArgs e)
        {
            new AlertDialogFragment()
                .SetTitle(Resource.String.alert_dialogTitle_saveRestart)
                .SetMessage(Resource.String.alert_dialogMessage_saveRestart)
                .SetNegativeButton(Resource.String.alert_button_cancel)
                .SetPositiveButton(Resource.String.alert_button_yes)
                .SetHandler(OnRestartRoundContinueButtonClicked)
                .Show(FragmentManager, SaveRestartRoundAlertDialog);
        }

        private void SetProgressBarVisibility(bool visible)
        {
            _clubProgressBar.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            _saveButton.Visibility = _workerFragment.IsRunning ? ViewStates.Invisible : ViewStates.Visible;
            _contentGroup.Visibility = _clubProgressBar.Visibility == ViewStates.Visible ? ViewStates.Gone : ViewStates.Visible;
        }

        private void OnScorecardTaskStarting()
        {
            if ((_roundSetupRecyclerView.GetAdapter()?.ItemCount ?? 0) == 0)
            {
                SetProgressBarVisibility(visible: true);
            }
        }

        private void OnScorecardTaskCompleted()
        {
            HideBookingProgress();
        }

        private void OnScorecardTaskError()
        {
        }

        private void OnScorecardTaskError(Func<System.Threading.Tasks.Task> retryHandler)
        {
        }

        private void HideBookingProgress()
        {
        }

        private void OnScorecardTaskResult()
        {
            if (_workerFragment.Scorecard != null)
            {
                if (!_workerFragment.IsEditMode && _workerFragment.RoundHasStarted)
                {
                    SetResultAndFinish();
                }
                else
                {
                    _contentGroup.Visibility = ViewStates.Visible;
                    SetAdapterData();
                    SetProgressBarVisibility(false);
                }
                
                var scorecard = _workerFragment.Scorecard;
                var courseName = scorecard.Club.Course.CourseName;
                var markerName = scorecard.Club.Course.Marker.MarkerName;
                var holes = scorecard.NineHole ? "9" : "18";
                _clubNameTextView.Text = GetString(Resource.String.course_info_courseName, courseName, markerName, holes);

                var currentStartTeeId =
                    _workerFragment.Scorecard.StartTeeId;

                if (!(_startingHoleSpinner.Adapter is StartTeeAdapter))
                {
                    var startTeeAdapter = new StartTeeAdapter(Context, scorecard.StartTees);
                    _startingHoleSpinner.Adapter = startTeeAdapter;
                    _startingHoleSpinner.ItemSelected += _startingHoleSpinner_ItemSelected;
                }
                

                if (currentStartTeeId != null)
                {
                    _workerFragment.Scorecard.StartTeeId = currentStartTeeId;
                }
                
                _startingHoleSpinner.SetSelection(scorecard.StartTees.IndexOf(scorecard.StartTees.FirstOrDefault(st =>
                    st.Id == _workerFragment.Scorecard.StartTeeId)));

                _sideMatchSwitch.Checked = scorecard.IsSideMatchOn.GetValueOrDefault();

                var buttonLabelResourceId = _workerFragment.Scorecard.Entries.Count > 0 ? Resource.String.setup_round_save : Resource.String.setup_round_save_and_start;
                _saveButton.Text = GetString(buttonLabelResourceId);

                _saveAndRestartButton.Visibility = _workerFragment.Scorecard.Entries.Count > 0
                    ? ViewStates.Visible
                    : ViewStates.Invisible;
            }
        }

        private void _startingHoleSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            var startTee = _workerFragment.Scorecard.StartTees[e.Position];
            _workerFragment.Scorecard.StartTeeId = startTee.Id;
        }

        private void OnStartTeeItemSelected(object sender, StartTeeAdapter.StartTeeItemSelectedEventArgs e)
        {
            _workerFragment.Scorecard.StartTeeId = e.StartTee.Id;
        }

        private void SetAdapterData()
        {
            CreateAdapterIfNeeded()
                .SetScorecard(_workerFragment.Scorecard);
        }

        private RoundSetupAdapter CreateAdapterIfNeeded()
        {
            if (_roundSetupRecyclerView.GetAdapter() is RoundSetupAdapter adapter)
            {
                return adapter;
            }

            var scorecard = _workerFragment.Scorecard;
            adapter = new RoundSetupAdapter(_workerFragment.Scorecard);
            adapter.ItemClicked += OnAddPlayingPartnerItemClicked;
            adapter.SelectTeamPartnerClicked += OnSelectTeamPartnerClicked;
            _roundSetupRecyclerView.SetAdapter(adapter);

            var itemTouchHelperCallback = new RoundSetupPlayerItemTouchHelperCallback(_workerFragment.Scorecard, 0,
                ItemTouchHelper.Start | ItemTouchHelper.End);
            itemTouchHelperCallback.PlayerEntryItemSwiped += OnPlayerEntryItemSwiped;
            var itemTouchHelper = new ItemTouchHelper(itemTouchHelperCallback);
            itemTouchHelper.AttachToRecyclerView(_roundSetupRecyclerView);

            return adapter;
        }

        private void OnPlayerEntryItemSwiped(object sender, RoundSetupPlayerItemTouchHelperCallback.PlayerEntryItemSwipedArgs e)
        {
            CommitPlayerEntryIfRemoval();
            var adapter = (RoundSetupAdapter)(_roundSetupRecyclerView.GetAdapter());

            var (playerNum, section) = adapter.GetPositionInSection(e.AdapterPosition);

            //Existing Playing Partner
            if (section == 1)
            {
                var entry = _workerFragment.Scorecard.GetEntryByPlayerNumber(playerNum);

                if (entry != null && CompetitionEntryHelper.PlayerIsInTeam(_workerFragment.Scorecard, entry.MemberOrNonAffiliateId))
                {
                    _workerFragment.ErrorMessages?.Remove(section);
                    _workerFragment.ErrorMessages?.Add(section, GetString(Resource.String.setup_round_removePlayerFailure, entry.PlayerName));
                    ((RoundSetupAdapter)(_roundSetupRecyclerView.GetAdapter()))?.SetErrorMessages(
                        _workerFragment.ErrorMessages);
                }
                else
                {
                    if (entry != null)
                    {
                        _workerFragment.ErrorMessages?.Remove(section);
                        _workerFragment.Scorecard.DeletePlayingPartner(entry);
                        _workerFragment.LastRemovedPlayerEntry = entry;
                    }

                    _selectedEntryIndex = playerNum;
                    _removedEntryIndex = playerNum;
                    adapter.NotifySectionChanged(section);
                    if (entry != null)
                    {
                        ShowUndoSnackbar(UndoDuration, entry);
                    }
                }   
            }
        }

        private void ShowUndoSnackbar(int duration, Scorecard.ScoreEntryRec entry)
        {
            entry ??= _workerFragment.LastRemovedPlayerEntry;
            var playerName = entry?.PlayerName;
            
            _undoSnackbar = Snackbar
                .Make(View, GetString(Resource.String.snackbar_message_undoRemovePlayer, playerName), duration)
                .SetAction(Resource.String.button_undo, view => UndoPlayingPartnerRemoval())
                .SetActionTextColor(ContextCompat.GetColor(Context, Resource.Color.accent));
            _undoSnackbar.Show();
        }

        private void UndoPlayingPartnerRemoval()
        {
            if (_removedEntryIndex == -1)
            {
                return;
            }

            if (_workerFragment.LastRemovedPlayerEntry == null)
            {
                _workerFragment.Scorecard.PlayingPartner = null;
            }
            else
            {
                _workerFragment.Scorecard.AddPlayingPartner(_workerFragment.LastRemovedPlayerEntry);
            }
            
            ((RoundSetupAdapter)(_roundSetupRecyclerView.GetAdapter()))?.NotifySectionChanged(_removedEntryIndex);

            _removedEntryIndex = -1;
            _workerFragment.LastRemovedPlayerEntry = null;
        }

        private void OnAddPlayingPartnerItemClicked(object sender, RoundSetupAdapter.ItemClickedEventArgs e)
        {
            if (e.Position == 0)
            {
                return;
            }

            CommitPlayerEntryIfRemoval();
            _selectedEntryIndex = e.Position;
            var intent = new Intent(Context, typeof(AddPlayingPartnerActivity))
                .PutExtra("solsavia.scorecard", JsonConvert.SerializeObject(_workerFragment.Scorecard));
            StartActivityForResult(intent, AddPlayingPartnerRequest);
        }

        private async void OnSelectTeamPartnerClicked(object sender, RoundSetupAdapter.PartnerSelectedEventArgs args)
        {
            await _workerFragment.SaveScorecardAsync(_restartRound, navigateToScoreEntry: false);
            
            var competition = _workerFragment.Scorecard.RegisteredCompetitions.First(c => c.CompetitionId == args.CompetitionId);
            var players = _workerFragment.Scorecard.Entries.Where(p => !p.IsPrimary && !p.Delete).Select(p =>
                new CompetitionPlayerEntry
                {
                    MemberOrNonAffiliateId = p.MemberOrNonAffiliateId,
                    Name = p.PlayerName,
                    FirstName = p.FirstName,
                    LastName = p.LastName,
                    MarkerName = p.MarkerName,
                    HandicapIndex = p.HandicapIndex,
                    CourseHandicap = p.CourseHandicap,
                    CourseHandicapText = p.CourseHandicapText,
                    Selected = CompetitionEntryHelper.PlayerIsInTeam(_workerFragment.Scorecard, p.MemberOrNonAffiliateId)
                }).ToList() ?? Enumerable.Empty<CompetitionPlayerEntry>();

            var intent = new Intent(Context, typeof(SecondaryActivity))
                .PutExtra("solsavia.scorecardId", _workerFragment.Scorecard.Id)
                .PutExtra("solsavia.competition", JsonConvert.SerializeObject(competition))
                .PutExtra("solsavia.Players", JsonConvert.SerializeObject(players))
                .PutExtra("ContentFragment", typeof(SetupTeamFragment).FullName);
            StartActivityForResult(intent, SetupTeamRequest);
        }

        private void CommitPlayerEntryIfRemoval()
        {
            if (_removedEntryIndex == -1)
            {
                return;
            }
            
            _undoSnackbar?.Dismiss();
            _removedEntryIndex = -1;
            _workerFragment.LastRemovedPlayerEntry = null;
        }

        #region SaveRoundSetup Task
        private void OnSaveRoundSetupTaskStarting()
        {
            SetProgressBarVisibility(visible: true);
        }

        private void OnSaveRoundSetupTaskCompleted()
        {
            HideBookingProgress();
        }

        private void OnSaveRoundSetupTaskError()
        {
        }

        private void OnSaveRoundSetupTaskResult()
        {
            SetResultAndFinish();
        }
        #endregion

        #region Fragment Lifecycle
        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutInt(BookingProgressBarVisibilityKey, (int)_clubProgressBar.Visibility);
            outState.PutString("solsavia.scorecard", JsonConvert.SerializeObject(_workerFragment.Scorecard));
        }

        public override async void OnStart()
        {
            base.OnStart();
            if (_workerFragment.Scorecard == null)
            {
                if (!_workerFragment.IsRunning)
                {
                    await _workerFragment.GetCourseInformation();
                    await _workerFragment.GetScorecardAsync();
                }
            }
            else
            {
                OnScorecardTaskResult();
            }
        }
        
        public override void OnStop()
        {
            base.OnStop();
        }
        #endregion

        #region LoadPlayerInfo Task
        private void OnLoadPlayerInfoTaskResult(Scorecard.PlayerRec player)
        {
            if (player == null)
            {
                return;
            }

            _workerFragment.Scorecard.AddPlayingPartner(new Scorecard.ScoreEntryRec
            {
                MemberOrNonAffiliateId = player.MemberOrNonAffiliateId ?? 0,
                Gender = player.Gender,
                HandicapIndex = player.HandicapIndex,
                CourseHandicap = player.CourseHandicap,
                CourseHandicapText = player.CourseHandicapText,
                PlayerName = player.Name,
                IsPrimary = false,
                PlayerNum = _selectedEntryIndex,
                IsGuest = player.IsGuest,
                MarkerId = player.MarkerId,
                MarkerName = player.MarkerName,
                IsInternationalGolfer = player.IsInternationalGolfer,
                GolferID = player.GolferID
            });

            ScorecardPlayer guestPartner = new()
            {
                HandicapIndex = player.HandicapIndex is not null
                    ? (float?)System.Convert.ToSingle(player.HandicapIndex)
                    : null,

                IsInternationalGolfer = player.IsInternationalGolfer,
                Gender = Enum.TryParse<Gender>(player.Gender, out var gender) ? gender : Gender.Male,
                IsGuest = player.IsGuest
            };

            var isCasualGolfer = SecurityManager?.User?.Profile?.IsCasualGolfer ?? false;
            if (!ScorecardUtils.RequireRegisteredPlayerAsAttester(BaseApp.Features, _workerFragment.Scorecard, guestPartner) || !player.IsGuest || isCasualGolfer)
            {
                return;
            }

            new AlertDialogFragment()
                .SetTitle(Resource.String.alert_dialogTitle_guestPlayingPartner)
                .SetMessage(Resource.String.alert_message_guestPlayingPartner)
                .SetPositiveButton(Android.Resource.String.Ok)
                .Show(FragmentManager, GuestPlayingPartnerAlertDialog);
        }

        private void OnLoadPlayerInfoTaskError(Func<System.Threading.Tasks.Task> p)
        {
        }

        private void OnLoadPlayerInfoTaskError(string errorMessage)
        {
            _errorSnackbar = Snackbar.Make(View, errorMessage, Snackbar.LengthShort);
            _errorSnackbar.Show();
        }
        #endregion

        /// <summary>
        /// Worker Fragment to Get/Save Score Card, and Get Course Information
        /// </summary>
        private class WorkerFragment : BaseFragment
        {
            private Task<Scorecard> _getScorecardTask;
            private Task<RoundStats> _getScoreHoleStatsTask;
            private CancellationTokenSource _getScorecardTaskCancellation;
            private CancellationTokenSource _getScoreHoleStatsTaskCancellation;
            private Task<Scorecard> _saveScorecardTask;
            private CancellationTokenSource _saveScorecardTaskCancellation;
            private Scorecard _intentScorecard;
            private bool _isEditMode;
            private Task<CourseInfo> _getCourseInfoTask;
            private CancellationTokenSource _getCourseInfoTaskCancellation;

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                RetainInstance = true;
                
                _intentScorecard = JsonConvert.DeserializeObject<Scorecard>(Activity.Intent.GetStringExtra("solsavia.scorecard"));
                _isEditMode =  Activity.Intent.GetBooleanExtra("solsavia.scorecard.isEditMode", false);
                Activity.Intent.RemoveExtra("solsavia.scorecard");
            }

            public override void OnActivityCreated(Bundle savedInstanceState)
            {
                base.OnActivityCreated(savedInstanceState);
                ErrorMessages = new Dictionary<int, string>();
            }

            public override void OnDestroy()
            {
                base.OnDestroy();
                _getScorecardTaskCancellation?.Cancel();
            }

            public async System.Threading.Tasks.Task GetScorecardAsync()
            {
                if (_getScorecardTask?.IsCompleted == false || (_getScoreHoleStatsTask?.IsCompleted == true && _getScoreHoleStatsTaskCancellation?.IsCancellationRequested == false))
                {
                    return;
                }

                var getScoreHoleStatsTaskCancellation = _getScoreHoleStatsTaskCancellation = new CancellationTokenSource();
                var getScorecardTaskCancellation = _getScorecardTaskCancellation = new CancellationTokenSource();

                ParentFragment?.OnScorecardTaskStarting();
                try
                {
                    _getScorecardTask = ScorecardService.GetPlayerScorecard(_intentScorecard.Id, getScorecardTaskCancellation.Token);
                    Scorecard = await _getScorecardTask;

                    _getScoreHoleStatsTask = StatsService.GetRoundStats(_intentScorecard.Id, getScoreHoleStatsTaskCancellation.Token);
                    var stats = await _getScoreHoleStatsTask;
                    if (stats != null)
                    {
                        stats.ScoreHoleStats = stats.ScoreHoleStats ?? new List<ScoreHoleStat>();
                    }
                    Scorecard.Stats = stats;
                    Scorecard.ClubTypes = stats?.ClubTypes ?? Enumerable.Empty<GolfClubType>().ToList();
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (UnauthorizedAccessException)
                {
                    SecurityManager.RequireLogin(() => GetScorecardAsync());
                    return;
                }
                catch (ServiceUnreachableException)
                {
                    ParentFragment?.OnScorecardTaskError(() => GetScorecardAsync());
                    return;
                }
                catch (Exception)
                {
                    ParentFragment?.OnScorecardTaskError();
                    return;
                }
                finally
                {
                    if (getScorecardTaskCancellation == _getScorecardTaskCancellation)
                    {
                        _getScorecardTaskCancellation = null;
                    }
                    getScorecardTaskCancellation.Dispose();

                    ParentFragment?.OnScorecardTaskCompleted();
                }

                ParentFragment?.OnScorecardTaskResult();
            }

            public async System.Threading.Tasks.Task GetCourseInformation()
            {
                if (_getCourseInfoTask?.IsCompleted == false)
                {
                    return;
                }

                var getScorecardTaskCancellation = _getCourseInfoTaskCancellation = new CancellationTokenSource();
                CourseInfo courseInfo;
                try
                {
                    _getCourseInfoTask = System.Threading.Tasks.Task.Run(() => ScorecardService
                        .GetCourseInformation(_intentScorecard.Club.Course.Marker.MarkerId, 1, _intentScorecard.DatePlayed,
                            getScorecardTaskCancellation.Token));
                    courseInfo = await _getCourseInfoTask;
                }
                catch (TaskCanceledException)
                {
                    return;
                }
                catch (UnauthorizedAccessException)
                {
                    SecurityManager.RequireLogin(async () => await GetCourseInformation());
                    return;
                }
                catch (Exception)
                {
                    return;
                }
                finally
                {
                    if (getScorecardTaskCancellation == _getCourseInfoTaskCancellation)
                    {
                        _getCourseInfoTaskCancellation = null;
                    }
                    getScorecardTaskCancellation.Dispose();
                }

                if (courseInfo is not null)
                {
                    CourseInfo = courseInfo;
                }
            }

            public async System.Threading.Tasks.Task SaveScorecardAsync(bool restartRound, bool navigateToScoreEntry = true)
            {
                if (_saveScorecardTask != null && !_saveScorecardTask.IsCompleted)
                {
                    return;
                }
                
                var saveScorecardTaskCancellation = _saveScorecardTaskCancellation = new CancellationTokenSource();
                ParentFragment?.OnSaveRoundSetupTaskStarting();
                
                try
                {
                    _saveScorecardTask = System.Threading.Tasks.Task.Run(() => ScorecardService.SaveRoundSetup(Scorecard,
                        restartRound, saveScorecardTaskCancellation.Token));
                    var scorecard = await _saveScorecardTask;
                    var existingScorecard = Scorecard.Clone();
                    if (scorecard != null)
                    {
                        Scorecard = scorecard;
                        Scorecard.Stats = existingScorecard.Stats;
                        Scorecard.ClubTypes = existingScorecard.ClubTypes;
                    }
                }
                catch (OperationCanceledException)
                {
                    //Cancelled, do nothing
                    return;
                }
                catch (UnauthorizedAccessException)
                {
                    SecurityManager.RequireLogin(async () => await SaveScorecardAsync(restartRound, true));
                    return;
                }
                #if !DEBUG
                catch (ServiceUnreachableException)
                {
                    ParentFragment?.OnScorecardTaskError(async () => await SaveScorecardAsync(restartRound, true));
                    return;
                }
                #endif
                catch (Exception)
                {
                    ParentFragment?.OnSaveRoundSetupTaskError();
                    return;
                }
                finally
                {
                    if (saveScorecardTaskCancellation == _getScorecardTaskCancellation)
                    {
                        _saveScorecardTaskCancellation = null;
                    }
                    saveScorecardTaskCancellation?.Dispose();

                    ParentFragment?.OnSaveRoundSetupTaskCompleted();
                }

                if (navigateToScoreEntry)
                {
                    ParentFragment?.OnSaveRoundSetupTaskResult();
                }
            }

            private RoundSetupFragment ParentFragment => base.ParentFragment as RoundSetupFragment;

            private Task<Scorecard.PlayerRec> _getPlayerInfoTask;
            private CancellationTokenSource _getPlayerInfoTaskCancellation;

            public bool IsEditMode => _isEditMode;

            public bool IsRunning => _getScorecardTask?.IsCompleted == false;

            public bool RoundHasStarted => ScorecardUtils.RoundHasStarted(Scorecard);

            public Scorecard Scorecard { get; private set; }
            public IList<ScoreHoleStat> ScoreHoleStats { get; set; }

            public Scorecard.PlayerRec PlayingPartner { get; set; }
            public int? PlayingPartnerScorecardId { get; set; }

            public bool IsSideMatchOn { get; set; }

            public IDictionary<int, string> ErrorMessages { get; set; }

            public Scorecard.ScoreEntryRec LastRemovedPlayerEntry { get; set; }

            public CourseInfo CourseInfo { get; set; }

            public IMyGolfService MyGolfService { get; set; }
            public IScorecardService ScorecardService { get; set; }
            public IStatsService StatsService { get; set; }
            public IInteropService InteropService { get; set; }

            public async System.Threading.Tasks.Task LoadPlayingPartnerInfo(int memberOrNonAffiliateId, int markerId,
                int? partnerScorecardId, ScorecardPlayer player)
            {
                if (_getPlayerInfoTask?.IsCompleted == false &&
                    _getPlayerInfoTaskCancellation?.IsCancellationRequested == false)
                {
                    return;
                }

                var getPlayerInfoTaskCancellation = _getPlayerInfoTaskCancellation = new CancellationTokenSource();
                Scorecard.PlayerRec playerEntry = null;

                try
                {
                    var selectedCountry = InteropHelper.GetSelectedCountry();
                    _getPlayerInfoTask = ScorecardService.GetPlayerInfo(
                        memberOrNonAffiliateId,
                        markerId,
                        partnerScorecardId,
                        System.Convert.ToDecimal(player.HandicapIndex),
                        player.IsGuest,
                        player.Gender.ToString(),
                        player.GolferID,
                        selectedCountry?.Code,
                        getPlayerInfoTaskCancellation.Token);
                    
                    playerEntry = await _getPlayerInfoTask;
                    
                    if (playerEntry is not null)
                    {
                        IsSideMatchOn = true;
                        playerEntry.IsGuest = player.IsGuest;
                        if (playerEntry.IsGuest)
                        {
                            playerEntry.Name = player.Name;
                            playerEntry.Gender = player.Gender.ToString();
                        }

                        if (selectedCountry.Code != BaseApp.Profile.CountryCode)
                        {
                            playerEntry.CentralMemberCode = player.GolferID;
                            InteropHelper.SetSelectedCountry(new InteropCountry
                            {
                                Code = BaseApp.Profile.CountryCode,
                                Name = BaseApp.Profile.Country.ToString()
                            });
                        }
                    }
                }
                catch (System.Threading.Tasks.TaskCanceledException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                    SecurityManager.RequireLogin(async () =>
                        await LoadPlayingPartnerInfo(memberOrNonAffiliateId, markerId, partnerScorecardId, player));
                }
                catch (ServiceUnreachableException)
                {
                }
                catch (PlayerNotAllowedException ex)
                {
                    ParentFragment?.OnLoadPlayerInfoTaskError(ex.Message);
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (getPlayerInfoTaskCancellation == _getPlayerInfoTaskCancellation)
                    {
                        _getPlayerInfoTaskCancellation = null;
                    }
                    getPlayerInfoTaskCancellation.Dispose();
                }
                
                ParentFragment?.OnLoadPlayerInfoTaskResult(playerEntry);
            }
        }

        private class StartTeeAdapter : BaseAdapter<Scorecard.Tee>
        {
            private IList<Scorecard.Tee> _items;
            private readonly Context _context;
            public EventHandler<StartTeeItemSelectedEventArgs> ItemSelected;

            public class StartTeeItemSelectedEventArgs : EventArgs
            {
                public Scorecard.Tee StartTee { get; set; }
            }

            public StartTeeAdapter(Context context, IList<Scorecard.Tee> tees)
            {
                _context = context;
                _items = tees;
            }

            public override Scorecard.Tee this[int position] => _items[position];

            public override int Count => _items.Count;

            public override long GetItemId(int position)
            {
                return position;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View view = convertView;
                if (view == null) // no view to re-use, create new
                    view = LayoutInflater.FromContext(_context).Inflate(Android.Resource.Layout.SimpleSpinnerDropDownItem, null);
                view.FindViewById<TextView>(Android.Resource.Id.Text1).Text = "Hole " + _items[position].TeeNo;
                return view;
            }
        }
    }
}
