/*
 * Shows one hole of a score entry pager: a header with hole details, a list of player score rows
 * drawn by ScoreEntryPageAdapter, and a bottom-sheet menu of scorecard actions. A retained child
 * WorkerFragment deserializes the scorecard, course info and discrepancies from this page's
 * arguments, and the page reads the card through it. Score, side match and stat edits from the
 * adapter go to the hosting ScoreEntryViewPagerActivity, and the card it returns is stored back in
 * the worker. OnCreate must attach the worker before OnCreateView reads its course info. OnStart
 * fills the header each time the page starts, and results from the club picker and the scorecard
 * summary return through OnActivityResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Views;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.Snackbar;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Transitions;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.MyGolf.Mobile.UI.Scorecards;
using SolsaVia.Services;
using Android.Widget;
using Android.Content;
using Newtonsoft.Json;
using SolsaVia.Utils;
using SolsaVia.MyGolf.Mobile.Utils;
using SolsaVia.MyGolf.Mobile.UI.Bookings;
using SolsaVia.Core.Entities.Stats;
using Autofac;
using SolsaVia.Events;
using SolsaVia.MyGolf.Mobile.UI.Stats;
using SolsaVia.MyGolf.Mobile.UI.Competitions;

namespace SolsaVia.MyGolf.Mobile.UI.Scorecards
{
    /// <summary>
    /// Several handlers cast Activity straight to ScoreEntryViewPagerActivity, so any other host
    /// makes them throw an invalid cast exception.
    /// </summary>
    public class ScoreEntryPageFragment : BaseFragment
    {
        /// <summary>
        /// Argument key for the hole position this page shows. OnScorecardTaskComplete reads it
        /// with a default of 1 and adds 9 for back-nine markers.
        /// </summary>
        private const string CURRENT_HOLE_INDEX = "CurrentHoleIndex";

        /// <summary>
        /// Bundle key read in OnCreateView to restore whether the progress bar or the header was
        /// showing.
        /// </summary>
        private const string ScoreEntryProgressBarVisibility = "solsavia.scoreEntryProgressBarVisibility";

        /// <summary>
        /// Request codes passed to StartActivityForResult. OnActivityResult tells results apart by
        /// code alone, so each code must stay distinct.
        /// </summary>
        private const int ViewScorecardRequest = 1, LoadScoreRequest = 2, RoundSetupRequest = 3, FairwaySelectClubRequest = 4, GreenSelectClubRequest = 5, LeaderboardRequest = 6;
        /// <summary>
        /// Fragment manager tags for the two dialogs this page shows.
        /// </summary>
        private const string MessageOfTheDayAlertDialog = "solsavia.MessageOfTheDayAlertDialog";
        private const string PlayerHoleOptionsDialog = "solsavia.PlayerHoleOptionsDialog";

        private AndroidX.ConstraintLayout.Widget.Group _headerGroup;
        private TextView _holeNameText, _playTimeText, _holeNumberText, _parText, _markerText, _distanceText, _strokeIndexText;
        private RecyclerView _recyclerView;
        /// <summary>
        /// Retained child that holds the scorecard data across page recreation. It is found by
        /// WorkerTag in OnCreate or added there.
        /// </summary>
        private WorkerFragment _workerFragment;
        private const string WorkerTag = "WorkerFragment";
        /// <summary>
        /// _holeIndex is a scorecard hole index rather than a zero-based pager position, so on a
        /// back-nine marker it runs from 10 to 18.
        /// </summary>
        private int _holeIndex, _holeScore;
        private Bundle _bundle;
        private ProgressBar _progressBar;
        private IList<int> _filters;
        private Button _finishRoundButton;

        private bool _reload;

        private LinearLayout _bottomSheetLayout;
        private BottomSheetBehavior _bottomSheetBehavior;
        private Button _leaderboardButton, _viewScorecardButton, _sideMatchButton, _roundSetupButton, _motdButton, _localRulesButton;
        private RadioButton _localRulesRadioButton;
        private Button _exitScorecardButton;
        private ImageButton _prevButton, _nextButton;
        private IMenuItem _moreMenuItem;
        private PlayerHoleOptionsDialogFragment _holeOptionsDialog;
        private RadioGroup _tabRadioGroup;

        /// <summary>
        /// Set from the tab radio group and passed to the adapter on the next reload.
        /// </summary>
        private ScoreEntryPageAdapter.ViewMode _viewMode;

        /// <summary>
        /// Filled by SetScorecard and OnScorecardTaskComplete. The worker's Scorecard getter
        /// prefers this field over its own copy whenever it is non-null.
        /// </summary>
        private Scorecard _scorecard;
        private IList<SaveScoreResponse.HoleScoreDiscrepancyRec> _scoreDiscrepancies;
        /// <summary>
        /// Set only through SetCourseInfo. The header and tab code read the worker's CourseInfo
        /// instead.
        /// </summary>
        private CourseInfo _courseInfo;

        /// <summary>
        /// Events raised to the host. OnScoreButtonClicked checks whether ViewScorecardClicked has
        /// subscribers to decide whether to save first.
        /// </summary>
        public EventHandler<EventArgs> ViewScorecardClicked, ToggleSideMatchClicked,
            MessageOfTheDayClicked, SideMatchButtonClicked, ExitScorecard, LeaderboardClicked;

        /// <summary>
        /// True only when at least one registered competition has a well-formed absolute
        /// leaderboard URL. A card whose only competition has an empty URL gives false, which hides
        /// the leaderboard button.
        /// </summary>
        public bool ShowLeaderboard => _scorecard?.RegisteredCompetitions?.Any() == true &&
            _scorecard.RegisteredCompetitions.Any(x => Uri.IsWellFormedUriString(x.LeaderboardURL, UriKind.Absolute));

        public int HoleIndex => _holeIndex;

        /// <summary>
        /// Looks up an existing worker by tag first, so a recreated page reuses the retained
        /// instance instead of adding a second one.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _bundle = savedInstanceState;
            _workerFragment = ChildFragmentManager.FindFragmentByTag(WorkerTag) as WorkerFragment;
            if (_workerFragment == null)
            {
                // Only a newly built worker receives the arguments bundle. The worker itself reads
                // its data from this fragment's Arguments when it is created.
                _workerFragment = new WorkerFragment(Arguments);
                
                // Commit schedules the add instead of running it at once. The field is assigned
                // right away so later callbacks can reach the worker.
                ChildFragmentManager
                    .BeginTransaction()
                    .Add(_workerFragment, WorkerTag)
                    .Commit();
            }

        }


        /// <summary>
        /// Inflates the page, wires every button to its handler and caches the header views that
        /// OnScorecardTaskComplete fills later.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_score_input_page, container, false);
            _bottomSheetLayout = view.FindViewById<LinearLayout>(Resource.Id.bottom_sheet);
            _bottomSheetBehavior = BottomSheetBehavior.From(_bottomSheetLayout);
            // A bottom sheet only accepts the hidden state when it is hideable, so Hideable is set
            // before the sheet starts hidden.
            _bottomSheetBehavior.Hideable = true;
            _bottomSheetBehavior.State = BottomSheetBehavior.StateHidden;

            _prevButton = view.FindViewById<ImageButton>(Resource.Id.button_prev);
            _prevButton.Click += OnPreviousButtonClicked;

            _nextButton = view.FindViewById<ImageButton>(Resource.Id.button_next);
            _nextButton.Click += OnNextButtonClicked;

            _viewScorecardButton = _bottomSheetLayout.FindViewById<Button>(Resource.Id.button_view_scorecard);
            _viewScorecardButton.Click += OnScoreButtonClicked;

            _leaderboardButton = _bottomSheetLayout.FindViewById<Button>(Resource.Id.button_leaderboard);
            _leaderboardButton.Click += OnLeaderboardClicked;

            _sideMatchButton = _bottomSheetLayout.FindViewById<Button>(Resource.Id.button_side_match);
            _sideMatchButton.Click += OnSideMatchButtonClicked;

            _roundSetupButton = _bottomSheetLayout.FindViewById<Button>(Resource.Id.button_round_setup);
            _roundSetupButton.Click += OnRoundSetupButtonClicked;
            
            _motdButton = _bottomSheetLayout.FindViewById<Button>(Resource.Id.button_motd);
            _motdButton.Click += OnMessageOfTheDayClicked;            

            _localRulesButton = _bottomSheetLayout.FindViewById<Button>(Resource.Id.button_local_rules);
            _localRulesButton.Click += OnLocalRulesClicked;

            _exitScorecardButton = _bottomSheetLayout.FindViewById<Button>(Resource.Id.button_unsaved_prompt_exit);
            _exitScorecardButton.Click += OnExitScorecardClicked;

            _headerGroup = view.FindViewById<AndroidX.ConstraintLayout.Widget.Group>(Resource.Id.score_entry_header_group);
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.score_entry_progress_bar);
            var header = view.FindViewById<ConstraintLayout>(Resource.Id.header);
            _holeNameText = header.FindViewById<TextView>(Resource.Id.hole);
            _playTimeText = header.FindViewById<TextView>(Resource.Id.play_time);
            _holeNumberText = header.FindViewById<TextView>(Resource.Id.hole_number);
            _parText = header.FindViewById<TextView>(Resource.Id.par);
            _markerText = header.FindViewById<TextView>(Resource.Id.marker);
            _distanceText = header.FindViewById<TextView>(Resource.Id.distance);
            _strokeIndexText = header.FindViewById<TextView>(Resource.Id.stroke_index);
            _tabRadioGroup = header.FindViewById<RadioGroup>(Resource.Id.tab_radio_group);

            _tabRadioGroup.CheckedChange += OnSelectedSegmentChanged;
            _localRulesRadioButton = _tabRadioGroup.FindViewById<RadioButton>(Resource.Id.tab_radio_local_rules);
            // The local rules tab is enabled only when the worker's course info carries non-empty
            // rules HTML. SetCourseInfo re-evaluates this later.
            _localRulesRadioButton.Enabled = !string.IsNullOrEmpty(_workerFragment.CourseInfo?.LocalRules?.RulesHtml);
            
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.score_input_recycler_view);
            // Rows get the booking list's divider decoration and a vertical linear layout.
            _recyclerView.AddItemDecoration(new BookingEntryDividerItemDecoration(Context));
            _recyclerView.SetLayoutManager(new LinearLayoutManager(Context));

            _finishRoundButton = view.FindViewById<Button>(Resource.Id.confirm_scores_button);
            // The finish button is handled directly by the host activity, not by this fragment.
            _finishRoundButton.Click += ((ScoreEntryViewPagerActivity)Activity).OnFinishRoundButtonClicked;

            if (savedInstanceState != null)
            {
                // If the key is missing, the default is the bar's current visibility, so the
                // layout's own state is kept.
                var visibility = (ViewStates)savedInstanceState.GetInt(ScoreEntryProgressBarVisibility, (int)_progressBar.Visibility);
                SetScoreEntryProgressBarVisibility(visibility == ViewStates.Visible);
                // The bundle is cleared after use, so a later read of the same bundle finds none
                // of the restored values.
                savedInstanceState.Clear();
            }

            // Sets the first leaderboard button visibility. DisplayScorecardMenu re-evaluates it
            // each time the menu opens.
            SetLeaderboardVisibility(ShowLeaderboard);

            // Without this flag OnCreateOptionsMenu is never called and the "more" menu item never
            // appears.
            HasOptionsMenu = true;
            return view;
        }

        /// <summary>
        /// Maps the checked tab to a view mode and reloads the list in that mode. The local rules
        /// tab also opens the rules in a web page activity and leaves the list in HoleInfo mode
        /// behind it.
        /// </summary>
        void OnSelectedSegmentChanged(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            if(e.CheckedId == Resource.Id.tab_radio_local_rules)
            {
                _viewMode = ScoreEntryPageAdapter.ViewMode.HoleInfo;

                // The rules HTML travels as the location extra. The tab is disabled when that HTML
                // is empty, which keeps this path from running without rules.
                var intent = new Intent(Activity, typeof(BrowseWebPageActivity))
                .PutExtra("solsavia.screenTitle", GetString(Resource.String.mygolf_more_local_rules))
                .PutExtra("solsavia.location", _workerFragment.CourseInfo.LocalRules.RulesHtml);

                StartActivity(intent);
            }
            else if(e.CheckedId == Resource.Id.tab_radio_stats)
            {
                _viewMode = ScoreEntryPageAdapter.ViewMode.Stats;
            }
            else
            {
                _viewMode = ScoreEntryPageAdapter.ViewMode.ScoreEntry;
            }

            CreateAdapterIfNeeded().ReloadData(_workerFragment.Scorecard, _viewMode);
        }


        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Clearing after the base call discards everything saved for this fragment. The page
            // rebuilds from its Arguments and the retained worker instead.
            outState.Clear();
        }


        void OnPreviousButtonClicked(object sender, EventArgs e)
        {
            // On a nine-hole card played on a back-nine marker, holes run 10 to 18, so 10 is the
            // first hole. For example, at hole 10 on such a card, Previous does nothing.
            var is9And9 = _workerFragment.Scorecard.NineHole && _workerFragment.Scorecard.Club.Course.Marker.IsBack9Course == true;
            if (_holeIndex == 1 || is9And9 && _holeIndex == 10) return;
            ((ScoreEntryViewPagerActivity)Activity).SetCurrentPage(_holeIndex - 1, false);
        }

        void OnNextButtonClicked(object sender, EventArgs e)
        {
            // Next stops at hole 9 on a nine-hole card, at hole 18, or at the card's hole count.
            // For example, an 18-hole card at hole 18 stays put, and so does a back-nine card at
            // 18.
            var numberOfHoles = _workerFragment.Scorecard.GetNumberOfHoles();

            var isNineHole = _workerFragment.Scorecard.NineHole;
            if (isNineHole && _holeIndex == 9
                || (_holeIndex == 18 || _holeIndex == numberOfHoles))
            {
                return;
            }

            ((ScoreEntryViewPagerActivity)Activity).SetCurrentPage(_holeIndex + 1, false);
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // Only Ok results are acted on. Any other result code falls through every branch and
            // changes nothing.
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == ViewScorecardRequest && resultCode == (int)Result.Ok)
            {
                // The summary screen may return a request to jump to a hole. An Ok result without
                // that extra closes the whole score entry activity.
                if (data.HasExtra("solsavia.navigateToScoreEntry"))
                {
                    OnViewScorecardCompletedResult(data);
                }
                else
                {
                    Activity.Finish();
                    return;
                }
            }
            else if (requestCode == RoundSetupRequest && resultCode == (int)Result.Ok)
            {
                // An Ok result from round setup needs no work on this page.
                return;
            }
            else if(requestCode == FairwaySelectClubRequest && resultCode == (int)Result.Ok)
            {
                // The picked club comes back as JSON. It is written to the stat for the current
                // hole after ScorecardUtils maps HoleIndex to the stat hole index, and then the
                // list reloads in stats mode.
                if (!data.HasExtra("solsavia.stats.clubTypeResult")) return;
                var statHoleIndex = SolsaVia.Utils.ScorecardUtils.GetHoleStatHoleIndexProperly(HoleIndex, _scorecard);
                var holeStat = (HoleStat)SolsaVia.Utils.ScorecardUtils.GetScoreHoleStatByHoleIndex(_scorecard, statHoleIndex);;
                var golfClubType = JsonConvert.DeserializeObject<GolfClubType>(data.GetStringExtra("solsavia.stats.clubTypeResult"));
                var adapter = CreateAdapterIfNeeded();

                // An empty short name is stored as null rather than as an empty string.
                holeStat.FairwayClub = !string.IsNullOrEmpty(golfClubType?.ShortName) ? golfClubType.ShortName : null ;
                holeStat.FairwayGolferEquipmentUID = golfClubType.Id;
                adapter.ReloadData(_workerFragment.Scorecard, ScoreEntryPageAdapter.ViewMode.Stats);
            }
            else if(requestCode == GreenSelectClubRequest && resultCode == (int)Result.Ok)
            {
                // Same flow as the fairway branch, but it writes the green club name and equipment
                // id.
                if (!data.HasExtra("solsavia.stats.clubTypeResult")) return;
                var statHoleIndex = SolsaVia.Utils.ScorecardUtils.GetHoleStatHoleIndexProperly(HoleIndex, _scorecard);
                var holeStat = (HoleStat)SolsaVia.Utils.ScorecardUtils.GetScoreHoleStatByHoleIndex(_scorecard, statHoleIndex);;
                var golfClubType = JsonConvert.DeserializeObject<GolfClubType>(data.GetStringExtra("solsavia.stats.clubTypeResult"));
                var adapter = CreateAdapterIfNeeded();

                holeStat.GreenClub = !string.IsNullOrEmpty(golfClubType?.ShortName) ? golfClubType.ShortName : null;
                holeStat.GreenGolferEquipmentUID = golfClubType.Id;
                adapter.ReloadData(_workerFragment.Scorecard, ScoreEntryPageAdapter.ViewMode.Stats);
            }
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            
        }

        public override void OnStart()
        {
            base.OnStart();
            // Refilling the header on every start makes a page that returns from another screen
            // show the worker's current scorecard.
            OnScorecardTaskComplete();
            Toast.MakeText(Context, Resource.String.mygolf_anytime_anywhere, ToastLength.Long);
        }

        public override void OnResume()
        {
            base.OnResume();

            // The finish round button appears only on the last hole, checked each time the page
            // resumes.
            TryDisplayConfirmScoresButton();
        }

        public override void OnPause()
        {
            base.OnPause();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.score_entry_page_fragment_menu, menu);
            // The first item is the "more" entry that opens the bottom-sheet menu.
            _moreMenuItem = menu.GetItem(0);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.more_menu)
            {
                // The label is refreshed just before the menu opens. A null or false setting shows
                // the "turn on" text, and only true shows "turn off".
                _sideMatchButton.Text = GetString(_workerFragment.Scorecard.IsSideMatchOn == true ? Resource.String.mygolf_side_match_off : Resource.String.mygolf_side_match_on);
                DisplayScorecardMenu();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Only stores the values and redraws nothing. OnScorecardTaskComplete later resets
        /// _holeIndex from the arguments, so the hole index given here lasts only until the next
        /// start.
        /// </summary>
        public void SetScorecard(Scorecard scorecard, IList<SaveScoreResponse.HoleScoreDiscrepancyRec> scoreDiscrepancies, int holeIndex)
        {
            _holeIndex = holeIndex;
            _scorecard = scorecard;
            _scoreDiscrepancies = scoreDiscrepancies;
        }

        /// <summary>
        /// Touches views, so it must be called after OnCreateView. OnScorecardTaskComplete later
        /// recomputes _localRulesButton.Enabled from the worker's CourseInfo, not from this field.
        /// </summary>
        public void SetCourseInfo(CourseInfo courseInfo)
        {
            _courseInfo = courseInfo;
            _localRulesButton.Enabled = !string.IsNullOrEmpty(_courseInfo?.LocalRules?.RulesHtml);
            _localRulesRadioButton.Enabled = !string.IsNullOrEmpty(_courseInfo?.LocalRules?.RulesHtml);
        }

        public void Reload(bool reload)
        {
            _reload = reload;
        }

        /// <summary>
        /// Always reloads in score entry mode, whatever tab is selected.
        /// </summary>
        public void RefreshUI()
        {
            var adapter = CreateAdapterIfNeeded();
            adapter.ReloadData(_workerFragment.Scorecard, ScoreEntryPageAdapter.ViewMode.ScoreEntry);
        }

        /// <summary>
        /// Reuses the adapter already set on the recycler view. Only the first call builds one and
        /// subscribes the handlers, so each event is wired once per adapter. The hole index is
        /// fixed when the adapter is built.
        /// </summary>
        private ScoreEntryPageAdapter CreateAdapterIfNeeded()
        {
            var adapter = _recyclerView?.GetAdapter() as ScoreEntryPageAdapter;
            if (adapter != null) return adapter;

            adapter = new ScoreEntryPageAdapter(_workerFragment.Scorecard, _holeIndex);
            adapter.ScoreUpdated += OnScoreUpdated;
            adapter.SidematchScoreUpdated += OnSidematchScoreUpdated;
            adapter.HoleOptionsClicked += OnHoleOptionsClicked;
            adapter.ScoreHoleStatUpdated += OnScoreHoleStatUpdated;

            adapter.FairwayGolfClubSelected += (s, e) =>
            {
                OpenSelectGolfClubTypeDialog(FairwaySelectClubRequest);
            };

            adapter.GreenGolfClubSelected += (s, e) =>
            {
                OpenSelectGolfClubTypeDialog(GreenSelectClubRequest);
            };

            adapter.ShowWarningPuttEvent += (s, e) =>
            {
                OnShowWarningPutt(e.Putt, e.HoleScore);
            };

            _recyclerView.SetAdapter(adapter);

            return adapter;
        }

        /// <summary>
        /// The async void handler awaits the worker's club list, which is null when fetching fails,
        /// and passes it as JSON to the club type screen. The choice returns to OnActivityResult
        /// under requestId.
        /// </summary>
        private async void OpenSelectGolfClubTypeDialog(int requestId)
        {
            var list = await _workerFragment.GetGolfClubTypes();

            var intent = new Intent(Context, typeof(SecondaryActivity))
                .PutExtra("solsavia.stats.clubTypes", JsonConvert.SerializeObject(list))
                .PutExtra("ContentFragment", typeof(ClubTypesFragment).FullName);
            
            StartActivityForResult(intent, requestId);
        }

        private void OnViewScorecardCompletedResult(Intent data)
        {
            if (data.GetBooleanExtra("solsavia.navigateToScoreEntry", false))
            {
                // When the summary omits the hole index, navigation goes to hole 1.
                int holeIndex = data.GetIntExtra("solsavia.holeIndex", 1);
                ((ScoreEntryViewPagerActivity)Activity).SetCurrentPage(holeIndex, false);
            }
        }

        /// <summary>
        /// Fills the header for this page's hole and switches from the progress bar to the header.
        /// If the card has no matching hole in its first entry, the method returns early and the
        /// progress bar state stays as it was.
        /// </summary>
        public void OnScorecardTaskComplete()
        {
            // The index is reread from the arguments on every call, which overrides any value set
            // through SetScorecard.
            _holeIndex = Arguments.GetInt(CURRENT_HOLE_INDEX, 1);
            _scorecard = _workerFragment.Scorecard;
            // holes index is based on their role as front 9 or back 9 course
            var isBack9Course = _workerFragment.Scorecard.Club.Course.Marker.IsBack9Course.GetValueOrDefault();
            // Example: an argument of 3 on a back-nine marker gives hole index 12.
            if (isBack9Course)
            {
                _holeIndex += 9;
            }

            

            // SingleOrDefault throws if two holes in the first entry share the same index.
            var scorecardHole = _workerFragment.Scorecard.Entries[0].Holes.SingleOrDefault(h => h.HoleIndex == _holeIndex);
            if (scorecardHole == null) return;

            var scorecard = _workerFragment.Scorecard;
            _holeNameText.Text = scorecardHole.HoleName;
            // Play time shows only when minutes are set, and otherwise the text is cleared.
            _playTimeText.Text = scorecardHole.PlayTimeMinutes != null ? GetString(Resource.String.mygolf_playtime_mins, (Java.Lang.Object)scorecardHole.PlayTimeMinutes.Value) : null;
            _holeNumberText.Text = scorecardHole?.Alias == null ? string.Empty : scorecardHole?.Alias.ToOrdinal();
            _parText.Text = GetString(Resource.String.mygolf_par, scorecardHole?.Par != null ? (Java.Lang.Object)scorecardHole.Par : null);
            // Par is hidden when it is missing, zero or negative.
            _parText.Visibility = scorecardHole == null || scorecardHole.Par == null || scorecardHole.Par <= 0 ? ViewStates.Gone : ViewStates.Visible;

            _markerText.Text = _workerFragment.Scorecard.Club.Course.Marker.MarkerName;
            // The unit picks the metres or yards format string. A distance of zero or less hides
            // the field.
            _distanceText.Text = GetString(scorecardHole.DistanceUnit == LengthUnit.Meters ? Resource.String.mygolf_distance_meters : Resource.String.mygolf_distance_yards, scorecardHole.DistanceToPin);
            _distanceText.Visibility = scorecardHole.DistanceToPin <= 0 ? ViewStates.Gone : ViewStates.Visible;

            _strokeIndexText.Text = GetString(Resource.String.mygolf_stroke_index, scorecardHole.StrokeIndex != null ? (Java.Lang.Object)scorecardHole.StrokeIndex : null);
            // The stroke index is hidden when it is missing, zero or negative.
            _strokeIndexText.Visibility = scorecardHole.StrokeIndex == null || scorecardHole.StrokeIndex <= 0 ? ViewStates.Gone : ViewStates.Visible;

            _motdButton.Enabled = !string.IsNullOrEmpty(_workerFragment.Scorecard.ScorecardSettings.MessageOfTheDay);
            _localRulesButton.Enabled = !string.IsNullOrEmpty(_workerFragment.CourseInfo?.LocalRules?.RulesHtml);

            // Makes sure the list has an adapter once the header is filled. The return value is
            // not needed here.
            var adapter = CreateAdapterIfNeeded();

            Activity.Title = scorecard.Club.ClubName;

            // The stats and local rules tabs are shown only when the worker says player stats are
            // enabled for this card.
            _tabRadioGroup.Visibility = _workerFragment.EnablePlayerStats ? ViewStates.Visible : ViewStates.Gone;

            SetScoreEntryProgressBarVisibility(false);
        }

        /// <summary>
        /// Opens the options dialog for the tapped player and hole. The pickup flag defaults to
        /// false when it is absent, and the dialog is kept in a field so HoleOptionsDialogHandler
        /// can dismiss it.
        /// </summary>
        private void OnHoleOptionsClicked(object sender, ScoreEntryPageAdapter.ScoreUpdatedEventArgs args)
        {
            var player = _workerFragment.Scorecard.GetPlayerByEntryId(args.ScoreEntryStageId);
            _holeOptionsDialog = new PlayerHoleOptionsDialogFragment(args.ScoreEntryStageId, args.HoleNo, player.PlayerName, args.Pickup.GetValueOrDefault())
                .SetHandler(HoleOptionsDialogHandler);
            _holeOptionsDialog.Show(FragmentManager, PlayerHoleOptionsDialog);
        }

        /// <summary>
        /// Finds or creates the stat for the mapped hole index in the page's scorecard, copies
        /// every field from the event into it, then lets the activity apply the event and stores
        /// the card it returns in the worker.
        /// </summary>
        private void OnScoreHoleStatUpdated(object sender, ScoreHoleStatEventArgs e)
        {
            var holeIndex = SolsaVia.Utils.ScorecardUtils.GetHoleStatHoleIndexProperly(e.HoleStat.HoleIndex, _scorecard);
                
            var stat = _scorecard.Stats.ScoreHoleStats.FirstOrDefault(x => x.HoleIndex == holeIndex);
            if (stat == null)
            {
                // A new stat starts with the scorecard id, the hole index and both equipment ids.
                // The copy below then overwrites the remaining fields.
                stat = new ScoreHoleStat()
                {
                    ScorecardId = _scorecard.Id,
                    HoleIndex = holeIndex,
                    FairwayGolferEquipmentUID = e.HoleStat.FairwayGolferEquipmentUID,
                    GreenGolferEquipmentUID = e.HoleStat.GreenGolferEquipmentUID
                };

                _scorecard.Stats.ScoreHoleStats.Add(stat);
            }

            stat.FairwayHit = e.HoleStat.FairwayHit;
            stat.FairwayLie = e.HoleStat.FairwayLie;
            stat.FairwayClub = e.HoleStat.FairwayClub;
            stat.FairwayGolferEquipmentUID = e.HoleStat.FairwayGolferEquipmentUID;
            stat.GreenHit = e.HoleStat.GreenHit;
            stat.GreenX = e.HoleStat.GreenX;
            stat.GreenY = e.HoleStat.GreenY;
            stat.GreenClub = e.HoleStat.GreenClub;
            stat.GreenGolferEquipmentUID = e.HoleStat.GreenGolferEquipmentUID;
            stat.Putts = e.HoleStat.Putts;
            stat.BunkerShots = e.HoleStat.BunkerShots;
            stat.Penalties = e.HoleStat.Penalties;

            _workerFragment.Scorecard = (Activity as ScoreEntryViewPagerActivity)?.OnScoreHoleStatUpdated(e);
        }

        /// <summary>
        /// Turns the dialog's sentinel scores into real strokes before saving. A score of -2 means
        /// not attempted and 0 means pickup, and ScorecardUtils computes each one, counting
        /// handicap strokes unless handicap references are hidden for that hole. Any other score is
        /// stored unchanged.
        /// </summary>
        private void HoleOptionsDialogHandler(ScoreEntryPageAdapter.ScoreUpdatedEventArgs args)
        {
            var playerEntry = _workerFragment.Scorecard.GetPlayerByEntryId(args.ScoreEntryStageId);
            var holeScore = playerEntry.Holes.FirstOrDefault(h => h.HoleIndex == args.HoleNo);
            var countHandicapStrokes = !SolsaVia.Utils.ScorecardUtils.ShouldHideHandicapReferences(_workerFragment.Scorecard, holeScore);

            if (args.Score == -2) // not attempted
            {
                args.Score = SolsaVia.Utils.ScorecardUtils.CalculateScoreForNotAttempted(holeScore, countHandicapStrokes);
            }
            else if (args.Score == 0) // pickup
            {
                args.Score = SolsaVia.Utils.ScorecardUtils.CalculateScoreForPickup(holeScore, countHandicapStrokes);
            }
            holeScore.HoleScore = args.Score;

            // The updated hole goes through the same path as an edit typed in the list, so the
            // activity sees it too.
            OnScoreUpdated(this, args);
            _holeOptionsDialog.Dismiss();
            var adapter = CreateAdapterIfNeeded();
            adapter.ReloadData(_workerFragment.Scorecard, ScoreEntryPageAdapter.ViewMode.ScoreEntry);
        }

        /// <summary>
        /// Raises LeaderboardClicked, then opens the leaderboard screen in edit mode with the
        /// current card serialized into the intent.
        /// </summary>
        private async void OnLeaderboardClicked(object sender, EventArgs e)
        {
            HideScorecardMenu();
            LeaderboardClicked?.Invoke(sender, new EventArgs());
            var intent = new Intent(Context, typeof(SecondaryActivity))
                .PutExtra("solsavia.scorecard", JsonConvert.SerializeObject(_workerFragment.Scorecard))
                .PutExtra("solsavia.scorecard.isEditMode", true)
                .PutExtra("ContentFragment", typeof(LeaderboardFragment).FullName);
            StartActivityForResult(intent, LeaderboardRequest);
        }

        private async void OnScoreButtonClicked(object sender, EventArgs e)
        {
            HideScorecardMenu();
            ViewScorecardClicked?.Invoke(sender, new EventArgs());
            // With no subscriber the page saves through the activity itself and waits for the save
            // before opening the summary. With a subscriber, the page does not save here.
            if(ViewScorecardClicked == null)
            {
                await ((ScoreEntryViewPagerActivity)Activity)?.SaveScore();
            }
            // The summary gets the card's id, the serialized card and a force refresh flag. Its
            // result returns under ViewScorecardRequest.
            var intent = new Intent(Activity.ApplicationContext, typeof(ScorecardSummaryActivity))
                .PutExtra("solsavia.scorecardId", _workerFragment.Scorecard.Id)
                .PutExtra("solsavia.scorecard", JsonConvert.SerializeObject(_workerFragment.Scorecard))
                .PutExtra("solsavia.data.forceRefresh", true);
            
            StartActivityForResult(intent, ViewScorecardRequest);
        }

        private void OnMessageOfTheDayClicked(object sender, EventArgs e)
        {
            // A blank message returns early and leaves the menu open.
            if(string.IsNullOrWhiteSpace(_scorecard.ScorecardSettings.MessageOfTheDay))
            {
                return;
            }
            HideScorecardMenu();
            var dialog = AlertDialogFragment.Create(_scorecard.ScorecardSettings.MessageOfTheDay);
            dialog.Show(FragmentManager, MessageOfTheDayAlertDialog);
        }

        private void OnLocalRulesClicked(object sender, EventArgs e)
        {
            // Same web page launch as the local rules tab. It returns early when the rules HTML is
            // blank.
            if(string.IsNullOrWhiteSpace(_workerFragment.CourseInfo.LocalRules.RulesHtml))
            {
                return;
            }
            var intent = new Intent(Activity, typeof(BrowseWebPageActivity))
                .PutExtra("solsavia.screenTitle", GetString(Resource.String.mygolf_more_local_rules))
                .PutExtra("solsavia.location", _workerFragment.CourseInfo.LocalRules.RulesHtml);
            
            StartActivity(intent);
        }

        private async void OnExitScorecardClicked(object sender, EventArgs e)
        {
            // Waits for the save to finish before closing the score entry activity.
            await ((ScoreEntryViewPagerActivity)Activity)?.SaveScore();
            Activity.Finish();
        }

        private void OnRoundSetupButtonClicked(object sender, EventArgs e)
        {
            HideScorecardMenu();
            var intent = new Intent(Context, typeof(SecondaryActivity))
                .PutExtra("solsavia.scorecard", JsonConvert.SerializeObject(_workerFragment.Scorecard))
                .PutExtra("solsavia.scorecard.isEditMode", true)
                .PutExtra("ContentFragment", typeof(RoundSetupFragment).FullName);
            // The score entry activity finishes before the round setup screen starts.
            Activity.Finish();
            StartActivityForResult(intent, RoundSetupRequest);

        }

        /// <summary>
        /// Flips the side match flag on the worker's card, tells the activity the new value,
        /// reloads the list in score entry mode and then raises SideMatchButtonClicked.
        /// </summary>
        private void OnSideMatchButtonClicked(object sender, EventArgs e)
        {
            HideScorecardMenu();

            _workerFragment.ToggleSideMatch();
            (Activity as ScoreEntryViewPagerActivity)?.ToggleSideMatch(_workerFragment.Scorecard.IsSideMatchOn.GetValueOrDefault());
            var adapter = CreateAdapterIfNeeded();

            adapter.ReloadData(_workerFragment.Scorecard, ScoreEntryPageAdapter.ViewMode.ScoreEntry);
            SideMatchButtonClicked?.Invoke(sender, e);
        }

        private void SetLeaderboardVisibility(bool visible)
        {
            _leaderboardButton.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }

        private void DisplayScorecardMenu()
        {
            if (_bottomSheetBehavior.State != BottomSheetBehavior.StateExpanded)
            {
                _bottomSheetBehavior.State = BottomSheetBehavior.StateExpanded;
            }

            // Recomputed each time the menu opens, so a change in registered competitions shows up
            // without rebuilding the view.
            SetLeaderboardVisibility(ShowLeaderboard);
        }

        private void HideScorecardMenu()
        {
            HideBottomSheet(_bottomSheetBehavior);
        }

        private void HideBottomSheet(BottomSheetBehavior bottomSheetBehavior)
        {
            // A null behaviour is ignored.
            if (bottomSheetBehavior == null) return;

            bottomSheetBehavior.State = BottomSheetBehavior.StateHidden;
        }

        private void OnSidematchScoreUpdated(object sender, ScoreEntryPageAdapter.SideMatchScoreUpdatedEventArgs e)
        {
            // The activity applies the side match edit and returns the card that the worker keeps.
            _workerFragment.Scorecard = (Activity as ScoreEntryViewPagerActivity)?.OnSidematchScoreUpdated(e);
        }

        private void OnShowWarningPutt(int putt, int holeScore)
        {
            // StatsUtils decides from the hole score and putt count whether the putt warning
            // appears. The warning is a long snackbar on this page's view.
            if (StatsUtils.ShowPuttsWarning(holeScore, putt))
            {
                Snackbar.Make(View, Resource.String.mygolf_stat_warning_putt, Snackbar.LengthLong).Show();
            }
        }

        private void OnScoreUpdated(object sender, ScoreEntryPageAdapter.ScoreUpdatedEventArgs e)
        {
            // The activity applies the score edit and returns the card that the worker keeps from
            // then on.
            _workerFragment.Scorecard = (Activity as ScoreEntryViewPagerActivity)?.OnScoreUpdated(e);
        }

        /// <summary>
        /// Packs everything the worker needs into the arguments as JSON. Discrepancies and course
        /// info are added only when non-null, so the worker treats a missing key as having none.
        /// </summary>
        public static ScoreEntryPageFragment NewInstance(int holeIndex, Scorecard scorecard, IList<SaveScoreResponse.HoleScoreDiscrepancyRec> scoreDiscrepancies, CourseInfo courseInfo = null)
        {
            var f = new ScoreEntryPageFragment();

            var args = new Bundle();
            args.PutInt(CURRENT_HOLE_INDEX, holeIndex);
            args.PutString("solsavia.scorecard", JsonConvert.SerializeObject(scorecard));
            if(scoreDiscrepancies!=null)
            {
                args.PutString("solsavia.scoreDiscrepancies", JsonConvert.SerializeObject(scoreDiscrepancies));
            }
            if(courseInfo != null)
            {
                args.PutString("solsavia.courseInfo", JsonConvert.SerializeObject(courseInfo));
            }
            f.Arguments = args;

            return f;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // On API level 21 and above, pages slide in from the end edge and out toward the start
            // edge.
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                EnterTransition = new Slide((int)GravityFlags.End);
                ExitTransition = new Slide((int)GravityFlags.Start);
            }
        }

        /// <summary>
        /// Converts a zero-based pager position to a hole index. For example, position 0 gives hole
        /// 10 on a nine-hole back-nine card and hole 1 on any other card.
        /// </summary>
        protected int GetHoleIndexFromPosition(int position)
        {
            var is9and9 = _workerFragment.Scorecard.Club.Course.Marker.IsBack9Course.GetValueOrDefault();
            if (_workerFragment.Scorecard.NineHole)
            {
                if (!is9and9)
                    return position + 1;
                else
                    return position + 10;
            }
            else
                return position + 1;
        }

        private void TryDisplayConfirmScoresButton()
        {
            if (IsLastHole(_holeIndex))
            {
                _finishRoundButton.Visibility = ViewStates.Visible;
            }
            else
            {
                _finishRoundButton.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// The last hole of a nine-hole card is 18 on a back-nine marker and 9 otherwise. On other
        /// cards it equals the hole count, for example 18 on an 18-hole card.
        /// </summary>
        private bool IsLastHole(int holeIndex)
        {
            var numberOfHoles = _workerFragment.Scorecard.GetNumberOfHoles();
            var is9and9 = _workerFragment.Scorecard.Club.Course.Marker.IsBack9Course.GetValueOrDefault();

            bool isLastHole;
            if (_workerFragment.Scorecard.NineHole)
            {
                isLastHole = (is9and9 ? 18 : 9) == holeIndex;
            }
            else
            {
                isLastHole = holeIndex == numberOfHoles;
            }

            return isLastHole;
        }

        private void SetScoreEntryProgressBarVisibility(bool visible)
        {
            // The header and the progress bar are never shown together. One is visible and the
            // other is gone.
            _headerGroup.Visibility = visible ? ViewStates.Gone : ViewStates.Visible;
            _progressBar.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }



        /// <summary>
        /// A view-less retained child that holds the scorecard, course info and discrepancies for
        /// its parent page, and fetches the user's golf clubs.
        /// </summary>
        private class WorkerFragment : BaseFragment
        {
            private Scorecard _scorecard;
            private IList<SaveScoreResponse.HoleScoreDiscrepancyRec> _scoreDiscrepancies;
            private Bundle _bundle;

            // The fragment manager recreates a restored worker through this constructor.
            public WorkerFragment()
            {
            }

            /// <summary>
            /// The stored bundle is not read again. Data loading goes through
            /// ParentFragment.Arguments.
            /// </summary>
            public WorkerFragment(Bundle savedInstanceState)
            {
                _bundle = savedInstanceState;
            }

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);

                // Retaining the instance keeps these fields alive while the parent page is
                // destroyed and rebuilt on configuration changes.
                RetainInstance = true;
                // The scorecard argument is removed after its first read, so later calls return
                // the cached card instead of deserializing again.
                Scorecard = GetScorecardFromState();
                var courseInfoArg = ParentFragment?.Arguments?.GetString("solsavia.courseInfo");
                if (!string.IsNullOrEmpty(courseInfoArg))
                {
                    CourseInfo = JsonConvert.DeserializeObject<CourseInfo>(courseInfoArg);
                }
                ScoreDiscrepancies = GetScoreDiscrepanciesFromState();
            }

            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                var rootView = base.OnCreateView(inflater, container, savedInstanceState);

                return rootView;
            }

            /// <summary>
            /// Fetches the golf bag equipment and maps each item to a GolfClubType. It returns null
            /// after a cancellation, an unauthorized error or any other exception. On an
            /// unauthorized error it first asks SecurityManager to require login, with a callback
            /// that calls this method again.
            /// </summary>
            public async System.Threading.Tasks.Task<List<SolsaVia.Core.Entities.Stats.GolfClubType>> GetGolfClubTypes()
            {
                try
                {
                    // A default token is never cancelled, so the request runs to completion.
                    var cancellationToken = new System.Threading.CancellationToken();
                    var list = await StatsService.GetEquipmentGolfBags(cancellationToken);
                    var golfClubTypeList = new List<GolfClubType>();
                    foreach(var item in list.EquipmentList)
                    {
                        golfClubTypeList.Add(new GolfClubType()
                        {
                            Name = item.Name,
                            ShortName = !string.IsNullOrEmpty(item.ShortName) ? item.ShortName : item.Name.Length > 1 ? item.Name.Substring(0,2) : item.Name,
                            Id = item.Id,
                            Type = item.Type
                        });
                    }
                    return golfClubTypeList;
                }
                catch (OperationCanceledException oce)
                {
                    Console.WriteLine($"GetGolfClubTypes: {oce.Message}");
                }
                catch (SolsaVia.Services.UnauthorizedAccessException)
                {
                    SecurityManager.RequireLogin(async () => await GetGolfClubTypes());
                }
                catch(Exception e)
                {
                    Console.WriteLine(e);
                }
                return null;
            }

            public Scorecard GetScorecardFromState()
            {
                // Deserializes the scorecard argument once and then drops the key. Later calls
                // return the cached field, which may be null.
                var scorecardArg = ParentFragment?.Arguments?.GetString("solsavia.scorecard");
                if (scorecardArg != null)
                {
                    _scorecard = JsonConvert.DeserializeObject<Scorecard>(scorecardArg);
                    ParentFragment?.Arguments.Remove("solsavia.scorecard");
                }

                return _scorecard;
            }

            public IList<SaveScoreResponse.HoleScoreDiscrepancyRec> GetScoreDiscrepanciesFromState()
            {
                // Returns a fresh list only on the first read, because the key is removed
                // afterwards. The ScoreDiscrepancies property caches the result.
                var scoreDiscrepanciesArg = ParentFragment?.Arguments?.GetString("solsavia.scoreDiscrepancies");
                if (scoreDiscrepanciesArg != null)
                {
                    var res = JsonConvert.DeserializeObject<IList<SaveScoreResponse.HoleScoreDiscrepancyRec>>(scoreDiscrepanciesArg);
                    ParentFragment?.Arguments?.Remove("solsavia.scoreDiscrepancies");
                    return res;
                }
                return null;
            }

            public void ToggleSideMatch()
            {
                // A null value counts as off, so a card with no setting is switched on.
                Scorecard.IsSideMatchOn = !Scorecard.IsSideMatchOn.GetValueOrDefault();
            }

            public Scorecard Scorecard
            {
                // Sources are checked in order, and each non-null later one replaces the earlier
                // value: the worker's own copy, then the parent page's _scorecard, then the
                // activity's Scorecard. The activity's card therefore wins whenever it exists.
                get
                {
                    if (_scorecard == null)
                    {
                        _scorecard = GetScorecardFromState();
                    }
                    if (ParentFragment._scorecard != null)
                    {
                        _scorecard = ParentFragment._scorecard;
                    }
                    if (Activity.Scorecard != null)
                    {
                        _scorecard = Activity.Scorecard;
                    }
                    return _scorecard;
                }
                set
                {
                    // A value set here comes back from the getter only while the parent page and
                    // the activity both hold no card.
                    _scorecard = value;
                }
            }

            public CourseInfo CourseInfo { get; set; }

            public IList<SaveScoreResponse.HoleScoreDiscrepancyRec> ScoreDiscrepancies
            {
                get
                {
                    if (_scoreDiscrepancies == null)
                    {
                        _scoreDiscrepancies = GetScoreDiscrepanciesFromState();
                    }
                    return _scoreDiscrepancies;
                }
                set
                {
                    _scoreDiscrepancies = value;
                }
            }

            /// <summary>
            /// Typed views of the host and parent. Each is null when the host is not of that type.
            /// </summary>
            private ScoreEntryViewPagerActivity Activity
            {
                get
                {
                    return base.Activity as ScoreEntryViewPagerActivity;
                }
            }

            private ScoreEntryPageFragment ParentFragment
            {
                get
                {
                    return base.ParentFragment as ScoreEntryPageFragment;
                }
            }

            /// <summary>
            /// Zero when the card or its competition list is null.
            /// </summary>
            public int RegisteredCompetitionsCount => Scorecard?.RegisteredCompetitions?.Count ?? 0;

            public bool EnablePlayerStats
            {
                get
                {
                    // Reads the backing field directly rather than the Scorecard property, so it
                    // does not use the parent's or the activity's card.
                    return SolsaVia.Utils.ScorecardUtils.ShouldShowPlayerStatsInScoreInput(_scorecard);
                }
            }

            public IScorecardService ScorecardService { get; set; }
            public IStatsService StatsService { get; set; }
        }

        /// <summary>
        /// A list adapter that shows each club's name in the platform's one-line list row. The item
        /// id is simply the position.
        /// </summary>
        private class ClubOptionsAdapter : BaseAdapter<GolfClubType>
        {
            private readonly IList<GolfClubType> _items;
            private readonly Context _context;

            public EventHandler<GolfClubItemSelectedEventArgs> ItemSelected;

            public ClubOptionsAdapter(Context context, IList<GolfClubType> golfClubTypes)
            {
                _context = context;
                _items = golfClubTypes;
            }

            public override GolfClubType this[int position] => _items[position];

            public override int Count => _items.Count;

            public override long GetItemId(int position)
            {
                return position;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                // Reuses a recycled row when one is offered. A club with a null name shows as
                // empty text.
                var view = convertView ?? LayoutInflater.FromContext(_context).Inflate(Android.Resource.Layout.SimpleListItem1, null);
                view.FindViewById<TextView>(Android.Resource.Id.Text1).Text = _items[position].Name ?? "";
                return view;
            }

            public class GolfClubItemSelectedEventArgs : EventArgs
            {
                public GolfClubType GolfClubTypeItem { get; set; }
            }
        }
    }
}
