/*
 * Lists candidate attesters and returns the tapped one as JSON under IntentConstants.Player with
 * an OK result. The first list comes from the intent's IntentConstants.Attesters extra. Each
 * search replaces that list with players the scorecard service finds for the typed text and the
 * selected country. ShowAttesters replaces _attesters and the adapter together, so a tapped row
 * position indexes the list on screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.MyGolf.Mobile.Utils;
using SolsaVia.Services;
using UnauthorizedAccessException = SolsaVia.Services.UnauthorizedAccessException;

namespace SolsaVia.MyGolf.Mobile.UI.Scorecards
{
    /// <summary>
    /// Finds the attester of a scorecard: the playing partners first, then any registered player
    /// found by name or membership number. The one tapped goes back to the submit screen.
    /// </summary>
    [Activity(Theme = "@style/Theme.MyGolf")]
    public class AttesterSearchActivity : SubActivity
    {
        /// <summary>
        /// Holds whichever list is currently shown, either from the intent or from the latest
        /// search.
        /// </summary>
        private IList<Attester> _attesters;
        private ListView _playerList;
        private EditText _searchText;

        public IScorecardService ScorecardService { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_player_list);
            InitializeToolbar();
            SetTitle(Resource.String.title_attester_search);

            _playerList = FindViewById<ListView>(Resource.Id.playerList);
            _playerList.ItemClick += (s, e) =>
            {
                SetResult(Result.Ok, new Intent().PutExtra(IntentConstants.Player, JsonConvert.SerializeObject(_attesters[e.Position])));
                Finish();
            };
            _searchText = FindViewById<EditText>(Resource.Id.searchText);
            // The shared player-list layout keeps the search field and button hidden unless they
            // are shown here.
            _searchText.Visibility = ViewStates.Visible;
            var searchButton = FindViewById<Button>(Resource.Id.searchButton);
            searchButton.Visibility = ViewStates.Visible;
            searchButton.Click += async (s, e) => await SearchAsync();

            // A missing extra is read as an empty JSON array, so the screen starts with an empty
            // list rather than null.
            ShowAttesters(JsonConvert.DeserializeObject<List<Attester>>(Intent.GetStringExtra(IntentConstants.Attesters) ?? "[]"));
        }

        private async Task SearchAsync()
        {
            try
            {
                // CountryCode is null when no country is selected.
                var response = await ScorecardService.FindPlayersAsync(new SearchParameters
                {
                    SearchText = _searchText.Text,
                    CountryCode = InteropHelper.GetSelectedCountry()?.Code
                }, CancellationToken.None);

                // Each search result is mapped to an Attester. A missing MemberOrNonAffiliateId
                // becomes 0, and the rest of the fields are copied across.
                ShowAttesters(response.FriendSearchResults.Select(p => new Attester
                {
                    PassportId = p.Id,
                    MemberOrNonAffiliateId = p.MemberOrNonAffiliateId ?? 0,
                    Name = p.Name,
                    HandicapIndex = p.HandicapIndex,
                    HandicapText = p.HandicapLabel,
                    IsInternationalGolfer = p.IsInternationalGolfer,
                    GolferID = p.GolferID
                }).ToList());
            }
            catch (UnauthorizedAccessException)
            {
                // After login the search runs again with whatever text is in the field at that
                // moment.
                SecurityManager.RequireLogin(async () => await SearchAsync());
            }
            catch (Exception ex)
            {
                this.ShowError(ex);
            }
        }

        private void ShowAttesters(IList<Attester> attesters)
        {
            _attesters = attesters;
            // Rows show names only, in the same order as _attesters.
            _playerList.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, attesters.Select(a => a.Name).ToList());
        }
    }
}
