using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using Newtonsoft.Json;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.Events;
using SolsaVia.MyGolf.Mobile.Utils;
using SolsaVia.Services;
using SolsaVia.Utils;
using UnauthorizedAccessException = SolsaVia.Services.UnauthorizedAccessException;

namespace SolsaVia.MyGolf.Mobile.UI.Scorecards
{
    /// <summary>
    /// Score entry, one page per hole. The pages change this activity's scorecard; it is saved
    /// when the player leaves a hole, opens the card or exits, and the last hole's button takes
    /// the round on to signing and submitting.
    /// </summary>
    [Activity(Theme = "@style/Theme.MyGolf")]
    public class ScoreEntryViewPagerActivity : SubActivity
    {
        private ViewPager _viewPager;
        private ScoreEntryViewPagerAdapter _adapter;

        public Scorecard Scorecard { get; private set; }

        public IScorecardService ScorecardService { get; set; }
        public IStatsService StatsService { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_score_entry);
            InitializeToolbar();

            Scorecard = JsonConvert.DeserializeObject<Scorecard>(Intent.GetStringExtra(IntentConstants.Scorecard));
            var courseInfo = Intent.HasExtra(IntentConstants.CourseInfo)
                ? JsonConvert.DeserializeObject<CourseInfo>(Intent.GetStringExtra(IntentConstants.CourseInfo)) : null;

            _adapter = new ScoreEntryViewPagerAdapter(SupportFragmentManager, Scorecard, null, courseInfo);
            _viewPager = FindViewById<ViewPager>(Resource.Id.viewPager);
            _viewPager.Adapter = _adapter;
            _viewPager.PageSelected += async (s, e) =>
            {
                // The page shown gets the scores entered on the other holes.
                (SupportFragmentManager.FindFragmentByTag($"android:switcher:{_viewPager.Id}:{e.Position}") as ScoreEntryPageFragment)?.RefreshUI();
                await SaveScore();
            };

            // The round starts on the tee chosen in round setup.
            var startHole = Scorecard.StartTees?.FirstOrDefault(t => t.Id == Scorecard.StartTeeId)?.TeeNo ?? 1;
            SetCurrentPage(startHole, false);
        }

        /// <summary>
        /// Hole indexes are the card's: on a back-nine card the first page is hole 10.
        /// </summary>
        public void SetCurrentPage(int holeIndex, bool smoothScroll)
        {
            _viewPager.SetCurrentItem(holeIndex - 1 - (Scorecard.Club.Course.Marker.IsBack9Course == true ? 9 : 0), smoothScroll);
        }

        /// <summary>
        /// Saves every player's scores, with the hole shown as where the round stands.
        /// </summary>
        public async Task SaveScore()
        {
            try
            {
                var holeIndex = _viewPager.CurrentItem + 1 + (Scorecard.Club.Course.Marker.IsBack9Course == true ? 9 : 0);
                var response = await ScorecardService.SaveScorecard(Scorecard, holeIndex, CancellationToken.None);
                _adapter.SetScoreDiscrepancies(response?.ScoreDiscrepancies);
            }
            catch (UnauthorizedAccessException)
            {
                SecurityManager.RequireLogin(async () => await SaveScore());
            }
            catch (Exception ex)
            {
                this.ShowError(ex);
            }
        }

        public async void OnFinishRoundButtonClicked(object sender, EventArgs e)
        {
            await SaveScore();

            var intent = new Intent(this, typeof(SecondaryActivity))
                .PutExtra("ContentFragment", typeof(ScoreSubmitFragment).FullName)
                .PutExtra(IntentConstants.Scorecard, JsonConvert.SerializeObject(Scorecard));
            StartActivity(intent);
            Finish();
        }

        public Scorecard OnScoreUpdated(ScoreEntryPageAdapter.ScoreUpdatedEventArgs e)
        {
            var hole = Scorecard.GetPlayerByEntryId(e.ScoreEntryStageId).Holes.First(h => h.HoleIndex == e.HoleNo);
            hole.HoleScore = e.Score;
            return Scorecard;
        }

        /// <summary>
        /// The page has written the result into the card's side match; it is saved with the scores.
        /// </summary>
        public Scorecard OnSidematchScoreUpdated(ScoreEntryPageAdapter.SideMatchScoreUpdatedEventArgs e)
        {
            return Scorecard;
        }

        /// <summary>
        /// The page has put the hole's statistics into the card; they are saved at once.
        /// </summary>
        public Scorecard OnScoreHoleStatUpdated(ScoreHoleStatEventArgs e)
        {
            var holeIndex = e.HoleStat.HoleIndex.GetHoleStatHoleIndexProperly(Scorecard);
            _ = SaveHoleStat(Scorecard.Stats.ScoreHoleStats.First(s => s.HoleIndex == holeIndex));
            return Scorecard;
        }

        public void ToggleSideMatch(bool sideMatchOn)
        {
            Scorecard.IsSideMatchOn = sideMatchOn;
        }

        private async Task SaveHoleStat(Core.Entities.Stats.ScoreHoleStat stat)
        {
            try
            {
                var saved = await StatsService.SaveHoleStat(Scorecard.Id, stat, stat.ScoreHoleStatId > 0 ? stat.ScoreHoleStatId : (int?)null, CancellationToken.None);
                stat.ScoreHoleStatId = saved?.ScoreHoleStatId ?? stat.ScoreHoleStatId;
            }
            catch (UnauthorizedAccessException)
            {
                SecurityManager.RequireLogin(async () => await SaveHoleStat(stat));
            }
            catch (Exception ex)
            {
                this.ShowError(ex);
            }
        }
    }
}
