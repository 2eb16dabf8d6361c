/*
 * Lists, by name, the friends eligible for the scorecard passed as JSON under
 * IntentConstants.Scorecard, leaving out anyone who already has an entry on that card. The list is
 * reloaded each time the screen starts. Tapping a player returns that player as JSON under
 * IntentConstants.Player with an OK result and closes the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Newtonsoft.Json;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.MyGolf.Mobile.Utils;
using SolsaVia.Services;
using UnauthorizedAccessException = SolsaVia.Services.UnauthorizedAccessException;

namespace SolsaVia.MyGolf.Mobile.UI.Scorecards
{
    /// <summary>
    /// The friends and club members who may join the round, less those already on the card (a
    /// partner added in round setup is not saved yet); the one tapped goes back to round setup as
    /// the new playing partner.
    /// </summary>
    [Activity(Theme = "@style/Theme.MyGolf")]
    public class AddPlayingPartnerActivity : SubActivity
    {
        private Scorecard _scorecard;
        /// <summary>
        /// Row positions index this list, which each load replaces together with the adapter.
        /// </summary>
        private IList<ScorecardPlayer> _players = new List<ScorecardPlayer>();
        private ListView _playerList;

        public IScorecardService ScorecardService { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_player_list);
            InitializeToolbar();
            SetTitle(Resource.String.title_add_playing_partner);

            _scorecard = JsonConvert.DeserializeObject<Scorecard>(Intent.GetStringExtra(IntentConstants.Scorecard));
            _playerList = FindViewById<ListView>(Resource.Id.playerList);
            // The row position picks from _players, which holds the filtered players in the same
            // order as the rows.
            _playerList.ItemClick += (s, e) =>
            {
                SetResult(Result.Ok, new Intent().PutExtra(IntentConstants.Player, JsonConvert.SerializeObject(_players[e.Position])));
                Finish();
            };
        }

        /// <summary>
        /// Loading here rather than in OnCreate repeats the load each time the screen returns to
        /// the foreground.
        /// </summary>
        protected override async void OnStart()
        {
            base.OnStart();
            await LoadPlayersAsync();
        }

        private async Task LoadPlayersAsync()
        {
            try
            {
                // A null service result counts as no players. Players are matched on
                // MemberOrNonAffiliateId: with card entries 5 and 9, eligible players 5, 7 and 9
                // leave only 7.
                _players = (await ScorecardService.GetEligibleFriendsAsync(_scorecard.Id, CancellationToken.None) ?? new List<ScorecardPlayer>())
                    .Where(p => !_scorecard.Entries.Any(e => e.MemberOrNonAffiliateId == p.MemberOrNonAffiliateId)).ToList();
                _playerList.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, _players.Select(p => p.Name).ToList());
            }
            catch (UnauthorizedAccessException)
            {
                // After login the load runs again with the same scorecard.
                SecurityManager.RequireLogin(async () => await LoadPlayersAsync());
            }
            catch (Exception ex)
            {
                this.ShowError(ex);
            }
        }
    }
}
