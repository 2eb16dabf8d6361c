/*
 * Shows one scorecard, taken from the Intent's JSON unless ForceRefresh is set, otherwise fetched
 * by id when the activity starts. Every redraw goes through ShowScorecard, which hands the adapter
 * the held card, the player page and the tab's view mode, and sets the page buttons. The tab group
 * and both buttons only change state and call ShowScorecard again. A hole tap either opens the
 * statistics editor for a result, after which the card is fetched and redrawn, or finishes this
 * screen with a result naming the hole.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Newtonsoft.Json;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.MyGolf.Mobile.Utils;
using SolsaVia.Services;
using SolsaVia.Utils;
using UnauthorizedAccessException = SolsaVia.Services.UnauthorizedAccessException;

namespace SolsaVia.MyGolf.Mobile.UI.Scorecards
{
    /// <summary>
    /// The whole card hole by hole, or the round's statistics. Tapping a hole sends score entry
    /// back to that hole. The card shows two players a page; the previous and next buttons move
    /// between the first two players and players 3 and 4, as score entry moves between holes.
    /// </summary>
    [Activity(Theme = "@style/Theme.MyGolf")]
    public class ScorecardSummaryActivity : SubActivity
    {
        /// <summary>
        /// Links the editor started in OnHoleClicked to the reload check in OnActivityResult.
        /// </summary>
        private const int EditHoleStatRequest = 1;
        /// <summary>
        /// 0 when the extra is missing; used both to fetch the card and to name it in the result
        /// sent back to score entry.
        /// </summary>
        private int _scorecardId;
        /// <summary>
        /// 0 shows players 1 and 2, 1 shows players 3 and 4; it is kept when the tab changes, so
        /// the stats tab and back returns to the same page.
        /// </summary>
        private int _page;
        /// <summary>
        /// Null until a card arrives; ShowScorecard draws nothing while it is null.
        /// </summary>
        private Scorecard _scorecard;
        private ScorecardSummaryAdapter _adapter;
        private RecyclerView _recyclerView;
        private RadioGroup _tabRadioGroup;
        private ImageButton _prevButton, _nextButton;

        public IScorecardService ScorecardService { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_scorecard_summary);
            InitializeToolbar();
            SetTitle(Resource.String.title_scorecard_summary);

            _scorecardId = Intent.GetIntExtra(IntentConstants.ScorecardId, 0);
            // With ForceRefresh set, the card in the extra is ignored and stays null, so OnStart
            // fetches a current copy.
            if (Intent.HasExtra(IntentConstants.Scorecard) && !Intent.GetBooleanExtra(IntentConstants.ForceRefresh, false))
            {
                _scorecard = JsonConvert.DeserializeObject<Scorecard>(Intent.GetStringExtra(IntentConstants.Scorecard));
            }

            _adapter = new ScorecardSummaryAdapter();
            _adapter.ItemClicked += OnHoleClicked;
            _recyclerView = FindViewById<RecyclerView>(Resource.Id.summaryRecyclerView);
            _recyclerView.SetLayoutManager(new LinearLayoutManager(this));

            _tabRadioGroup = FindViewById<RadioGroup>(Resource.Id.summaryTabRadioGroup);
            _tabRadioGroup.CheckedChange += (s, e) => ShowScorecard();

            _prevButton = FindViewById<ImageButton>(Resource.Id.button_prev);
            _prevButton.Click += (s, e) => { _page = 0; ShowScorecard(); };
            _nextButton = FindViewById<ImageButton>(Resource.Id.button_next);
            _nextButton.Click += (s, e) => { _page = 1; ShowScorecard(); };
        }

        protected override async void OnStart()
        {
            base.OnStart();
            // OnStart runs again each time the screen returns; the card is fetched only while none
            // is held, so coming back from the editor without a refresh keeps the held card.
            if (_scorecard == null)
            {
                await LoadScorecardAsync();
            }
            ShowScorecard();
        }

        protected override async void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // A saved hole statistic: the card is loaded again to show it.
            if (requestCode == EditHoleStatRequest && resultCode == Result.Ok && data.GetBooleanExtra(IntentConstants.ForceRefresh, false))
            {
                await LoadScorecardAsync();
                ShowScorecard();
            }
        }

        private async Task LoadScorecardAsync()
        {
            try
            {
                // On any failure the held card is left as it was, null on a first load, so the
                // ShowScorecard that follows shows nothing or the old card.
                _scorecard = await ScorecardService.GetPlayerScorecard(_scorecardId, true, CancellationToken.None);
            }
            catch (UnauthorizedAccessException)
            {
                // The retry after login redraws by itself, as the caller's ShowScorecard has
                // already run with no card.
                SecurityManager.RequireLogin(async () => { await LoadScorecardAsync(); ShowScorecard(); });
            }
            catch (Exception ex)
            {
                this.ShowError(ex);
            }
        }

        private void ShowScorecard()
        {
            if (_scorecard == null)
            {
                return;
            }
            // The stats tab falls back to the score view when the card has no statistics.
            var statsShown = _tabRadioGroup.CheckedRadioButtonId == Resource.Id.summaryStatsTab && _scorecard.Stats != null;
            _adapter.SetScorecard(_scorecard, _page, statsShown ? ScorecardSummaryAdapter.ViewMode.Stats : ScorecardSummaryAdapter.ViewMode.ScoreEntry);
            // The buttons show only in the score view with more than two players: with three
            // players and the score tab they are visible, and on the stats tab they are gone.
            _prevButton.Visibility = _nextButton.Visibility = !statsShown && _scorecard.GetPlayerCount() > 2 ? ViewStates.Visible : ViewStates.Gone;
            // The rows need the card, so the list gets its adapter once the card is there.
            if (_recyclerView.GetAdapter() == null)
            {
                _recyclerView.SetAdapter(_adapter);
            }
        }

        private void OnHoleClicked(object sender, ScorecardSummaryAdapter.ItemClickedEventArgs e)
        {
            // A hole of the statistics opens its statistics for editing.
            if (_tabRadioGroup.CheckedRadioButtonId == Resource.Id.summaryStatsTab)
            {
                // The editor gets the whole card and the tapped hole's statistic as JSON.
                StartActivityForResult(new Intent(this, typeof(SecondaryActivity))
                    .PutExtra(IntentConstants.Scorecard, JsonConvert.SerializeObject(_scorecard))
                    .PutExtra(IntentConstants.ScoreHoleStat, JsonConvert.SerializeObject(ScorecardUtils.GetScoreHoleStatByHoleIndex(_scorecard, e.HoleIndex)))
                    .PutExtra("ContentFragment", typeof(Stats.EditHoleStatFragment).FullName), EditHoleStatRequest);
                return;
            }

            // Score entry is not opened here; the caller reads this result and moves to the hole.
            var data = new Intent()
                .PutExtra(IntentConstants.NavigateToScoreEntry, true)
                .PutExtra(IntentConstants.HoleIndex, e.HoleIndex)
                .PutExtra(IntentConstants.ScorecardId, _scorecardId);
            SetResult(Result.Ok, data);
            Finish();
        }
    }
}
