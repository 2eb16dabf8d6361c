/*
 * Loads a scorecard by the id in the intent each time the screen starts and shows it through
 * ReviewScorecardAdapter along with the intent's message text. When the adapter reports a review,
 * approval is sent at once, while rejection first asks for a reason in a text dialog. The server's
 * response is returned as JSON under IntentConstants.ScoreVerificationResponse with an OK result,
 * and the screen closes. Unauthorized errors during loading or sending prompt login and repeat the
 * same call. Other errors are shown with ShowError.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Newtonsoft.Json;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.MyGolf.Mobile.Utils;
using SolsaVia.Services;
using UnauthorizedAccessException = SolsaVia.Services.UnauthorizedAccessException;

namespace SolsaVia.MyGolf.Mobile.UI.Scorecards
{
    /// <summary>
    /// A submitted scorecard shown to its attester, who approves it or rejects it with a reason.
    /// The server's answer goes back to the inbox as the result.
    /// </summary>
    [Activity(Theme = "@style/Theme.MyGolf")]
    public class ReviewScorecardActivity : SubActivity
    {
        /// <summary>
        /// The tag the reject-reason dialog is shown under.
        /// </summary>
        private const string RejectReasonDialog = "solsavia.rejectReasonDialog";

        private int _scorecardId;
        private ReviewScorecardAdapter _adapter;
        private RecyclerView _recyclerView;

        public IScorecardService ScorecardService { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_review_scorecard);
            InitializeToolbar();
            SetTitle(Resource.String.title_review_scorecard);

            // Defaults to 0 when the extra is missing.
            _scorecardId = Intent.GetIntExtra(IntentConstants.ScorecardId, 0);
            _adapter = new ReviewScorecardAdapter();
            // The adapter and its subscription are created once here and reused by every reload in
            // OnStart.
            _adapter.ScoreReviewed += OnScoreReviewed;
            _recyclerView = FindViewById<RecyclerView>(Resource.Id.reviewRecyclerView);
            _recyclerView.SetLayoutManager(new LinearLayoutManager(this));
        }

        protected override async void OnStart()
        {
            base.OnStart();
            await LoadScorecardAsync();
        }

        private async Task LoadScorecardAsync()
        {
            try
            {
                var scorecard = await ScorecardService.GetPlayerScorecard(_scorecardId, true, CancellationToken.None);
                _adapter.SetScorecard(scorecard, 0, Intent.GetStringExtra(IntentConstants.Message));
                // The rows need the card, so the list gets its adapter once the card is there.
                _recyclerView.SetAdapter(_adapter);
            }
            catch (UnauthorizedAccessException)
            {
                SecurityManager.RequireLogin(async () => await LoadScorecardAsync());
            }
            catch (Exception ex)
            {
                this.ShowError(ex);
            }
        }

        private void OnScoreReviewed(object sender, ReviewScorecardAdapter.ReviewOutcomeEventArgs e)
        {
            if (e.Approved)
            {
                // The task is discarded because SendVerificationAsync catches its own errors.
                _ = SendVerificationAsync(true, null);
                return;
            }

            new InputTextAlertDialogFragment(GetString(Resource.String.review_reject_reason), GetString(Resource.String.review_reject_hint))
                .SetPositiveButton(GetString(Resource.String.review_reject))
                .SetPositiveButtonClickedHandler(args => _ = SendVerificationAsync(false, args.Remarks))
                .Show(SupportFragmentManager, RejectReasonDialog);
        }

        private async Task SendVerificationAsync(bool verified, string reason)
        {
            try
            {
                var response = await ScorecardService.ProcessScoreVerificationAsync(new ScoreVerificationRequest
                {
                    ScorecardId = _scorecardId,
                    Verified = verified,
                    Reason = reason
                }, CancellationToken.None);

                // The caller receives the server's response itself, not just the approve or reject
                // choice.
                SetResult(Result.Ok, new Intent().PutExtra(IntentConstants.ScoreVerificationResponse, JsonConvert.SerializeObject(response)));
                Finish();
            }
            catch (UnauthorizedAccessException)
            {
                // The retry reuses the same flag and reason, so the member does not have to type
                // the reason again after logging in.
                SecurityManager.RequireLogin(async () => await SendVerificationAsync(verified, reason));
            }
            catch (Exception ex)
            {
                this.ShowError(ex);
            }
        }
    }
}
