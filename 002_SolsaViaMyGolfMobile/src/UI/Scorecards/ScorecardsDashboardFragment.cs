using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Gms.Location;
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Snackbar;
using Newtonsoft.Json;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.MyGolf.Mobile.Utils;
using SolsaVia.Services;
using UnauthorizedAccessException = SolsaVia.Services.UnauthorizedAccessException;

namespace SolsaVia.MyGolf.Mobile.UI.Scorecards
{
    /// <summary>
    /// The Game and Scorecards tab: the active cards (tap to play, swipe to delete), the recently
    /// submitted ones (tap to view, remind the attester), and while no card is active the footer
    /// that starts a new card, or checks in with an activation code at a club where the player
    /// cannot start one directly; and the clubs the member is at, each of which starts a card there.
    /// A card named in the intent (the "scorecardCreated" push) opens once loaded, as a tap on it would.
    /// </summary>
    public class ScorecardsDashboardFragment : BaseFragment
    {
        private const int SubmittedScorecardsCount = 10;

        private readonly List<Scorecard> _activeScorecards = new List<Scorecard>();
        private readonly List<SubmittedScorecard> _submittedScorecards = new List<SubmittedScorecard>();
        private ScorecardsDashboardAdapter _adapter;
        private MemberAtClubsAdapter _memberAtClubsAdapter;
        private GetActiveScorecardsResponse _activeScorecardsResponse;
        private UserLocation _location;

        public IScorecardService ScorecardService { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_scorecards_dashboard, container, false);

            _adapter = new ScorecardsDashboardAdapter();
            _adapter.SetData(_activeScorecards, _submittedScorecards, null, false, null);
            _adapter.ActiveScorecardItemClicked += OnActiveScorecardItemClicked;
            _adapter.SubmittedScorecardItemClicked += OnSubmittedScorecardItemClicked;
            _adapter.SendReminderClicked += OnSendReminderClicked;
            _adapter.ActionButtonClicked += OnActionButtonClicked;

            var recyclerView = view.FindViewById<RecyclerView>(Resource.Id.scorecardsRecyclerView);
            recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            recyclerView.SetAdapter(_adapter);

            var swipeCallback = new ScorecardDashboardItemTouchHelperCallback(_activeScorecards, 0, ItemTouchHelper.Start | ItemTouchHelper.End);
            swipeCallback.ScorecardItemSwiped += OnScorecardItemSwiped;
            new ItemTouchHelper(swipeCallback).AttachToRecyclerView(recyclerView);

            _memberAtClubsAdapter = new MemberAtClubsAdapter();
            _memberAtClubsAdapter.MemberAtClubClicked += OnMemberAtClubClicked;
            var memberAtClubsRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.memberAtClubsRecyclerView);
            memberAtClubsRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            memberAtClubsRecyclerView.SetAdapter(_memberAtClubsAdapter);
            return view;
        }

        public override async void OnStart()
        {
            base.OnStart();
            Activity.SetTitle(Resource.String.text_activity_title_gameandscorecards);
            await LoadScorecardsAsync();
        }

        public override async void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);
            if (!hidden)
            {
                Activity.SetTitle(Resource.String.text_activity_title_gameandscorecards);
                await LoadScorecardsAsync();
            }
        }

        private async Task LoadScorecardsAsync()
        {
            try
            {
                // The club the player is at comes from where the phone is.
                var location = await LocationServices.GetFusedLocationProviderClient(Activity).GetLastLocationAsync();
                _location = location == null ? null : new UserLocation { Latitude = location.Latitude, Longitude = location.Longitude };

                _activeScorecardsResponse = await ScorecardService.GetDashboardActiveCards(null, _location?.Latitude, _location?.Longitude, CancellationToken.None);
                var (submittedScorecards, _) = await ScorecardService.GetScorecards(null, SubmittedScorecardsCount, CancellationToken.None);

                _activeScorecards.Clear();
                _activeScorecards.AddRange(_activeScorecardsResponse.Scorecards ?? new List<Scorecard>());
                _submittedScorecards.Clear();
                _submittedScorecards.AddRange(submittedScorecards ?? new List<SubmittedScorecard>());
                _adapter.SetData(_activeScorecards, _submittedScorecards, _activeScorecardsResponse.CheckInAtClub,
                    _activeScorecardsResponse.EnableMultipleOptionsForCreatingDigitalScorecard, _activeScorecardsResponse.ClubNearMe?.Club?.Name);
                _memberAtClubsAdapter.SetData(_activeScorecardsResponse.MemberAtClubs);

                var createdScorecard = _activeScorecards.Find(s => s.Id == Activity.Intent.GetIntExtra(IntentConstants.ScorecardId, 0));
                if (createdScorecard != null)
                {
                    Activity.Intent.RemoveExtra(IntentConstants.ScorecardId);
                    OnActiveScorecardItemClicked(this, new ScorecardsDashboardAdapter.ScorecardItemEventArgs { Scorecard = createdScorecard });
                }
            }
            catch (UnauthorizedAccessException)
            {
                SecurityManager.RequireLogin(async () => await LoadScorecardsAsync());
            }
            catch (Exception ex)
            {
                Context?.ShowError(ex);
            }
        }

        /// <summary>
        /// Round setup opens the card, and goes straight on to score entry once the round has started.
        /// </summary>
        private void OnActiveScorecardItemClicked(object sender, ScorecardsDashboardAdapter.ScorecardItemEventArgs e)
        {
            StartActivity(new Intent(Context, typeof(SecondaryActivity))
                .PutExtra("ContentFragment", typeof(RoundSetupFragment).FullName)
                .PutExtra(IntentConstants.Scorecard, JsonConvert.SerializeObject(e.Scorecard)));
        }

        private void OnSubmittedScorecardItemClicked(object sender, ScorecardsDashboardAdapter.SubmittedScorecardItemEventArgs e)
        {
            StartActivity(new Intent(Context, typeof(ScorecardSummaryActivity))
                .PutExtra(IntentConstants.ScorecardId, e.ScorecardId));
        }

        private async void OnSendReminderClicked(object sender, ScorecardsDashboardAdapter.SendReminderEventArgs e)
        {
            try
            {
                await ScorecardService.SendReminderAsync(e.ScorecardId, true, true, CancellationToken.None);
                Snackbar.Make(View, GetString(Resource.String.reminder_sent, e.AttesterName), Snackbar.LengthLong).Show();
            }
            catch (UnauthorizedAccessException)
            {
                SecurityManager.RequireLogin(() => OnSendReminderClicked(sender, e));
            }
            catch (Exception ex)
            {
                Context.ShowError(ex);
            }
        }

        /// <summary>
        /// At a club where the player may start a card, the card is for that club. At a club where
        /// they may not, they check in with the club's activation code first. Anywhere else they
        /// choose the club themselves.
        /// </summary>
        private void OnActionButtonClicked(object sender, EventArgs e) => StartScorecard(_activeScorecardsResponse?.CheckInAtClub);

        /// <summary>
        /// A club the member is at starts a card at that club, as the check-in there does.
        /// </summary>
        private void OnMemberAtClubClicked(object sender, MemberAtClubsAdapter.MemberAtClubArgs e) => StartScorecard(e.Club);

        private void StartScorecard(CheckInAtClub checkIn)
        {
            var intent = new Intent(Context, typeof(SecondaryActivity))
                .PutExtra("ContentFragment", (checkIn == null || checkIn.CanCreateScorecard ? typeof(MemberScorecardDetailFragment) : typeof(ActivateDigitalScorecardCodeFragment)).FullName)
                .PutExtra(IntentConstants.ScoreIntentConfirmationMessage, _activeScorecardsResponse?.ScoreIntentConfirmationMessage);
            if (checkIn?.CanCreateScorecard == true)
            {
                intent.PutExtra(IntentConstants.ScorecardCreateRestrictedToClubId, checkIn.ClubId.ToString())
                    .PutExtra(IntentConstants.ClubName, checkIn.ClubName);
            }
            if (_location != null)
            {
                intent.PutExtra(IntentConstants.UserCoordinates, JsonConvert.SerializeObject(_location));
            }
            StartActivity(intent);
        }

        private async void OnScorecardItemSwiped(object sender, ScorecardDashboardItemTouchHelperCallback.ScorecardItemSwipedArgs e)
        {
            var (positionInSection, _) = _adapter.GetPositionInSection(e.AdapterPosition);
            var scorecard = _activeScorecards[positionInSection - 1];
            try
            {
                var response = await ScorecardService.DeleteScorecardAsync(scorecard.Id, null, CancellationToken.None);
                if (response?.Successful == true)
                {
                    _activeScorecards.Remove(scorecard);
                }
                Snackbar.Make(View, response?.ResultMessage ?? GetString(Resource.String.exception_unknown), Snackbar.LengthLong).Show();
            }
            catch (UnauthorizedAccessException)
            {
                SecurityManager.RequireLogin(() => OnScorecardItemSwiped(sender, e));
            }
            catch (Exception ex)
            {
                Context.ShowError(ex);
            }
            // A card that was not deleted comes back into its row.
            _adapter.NotifyDataSetChanged();
        }
    }
}
