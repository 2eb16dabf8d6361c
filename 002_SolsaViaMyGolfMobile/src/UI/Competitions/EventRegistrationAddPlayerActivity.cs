/*
 * Loads the eligible players for one id taken from the intent and lists their names. A tap returns
 * that player serialized as JSON with Result.Ok. Any load failure shows a generic error and leaves
 * the list empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using SolsaVia.Core.Entities.Competitions;
using SolsaVia.Services;
using Google.Android.Material.Snackbar;
using Newtonsoft.Json;

namespace SolsaVia.MyGolf.Mobile.UI.Competitions
{
    /// <summary>
    /// Lists the players who may be added to a registration for the competition in the
    /// "solsavia.scorecard" extra, and returns the tapped one as "solsavia.player".
    /// </summary>
    [Activity(Theme = "@style/Theme.MyGolf")]
    public class EventRegistrationAddPlayerActivity : SubActivity
    {
        private ListView _playersList;
        /// <summary>
        /// Null until the load succeeds; no rows exist before then, so OnPlayerClicked only runs
        /// once it is set.
        /// </summary>
        private IList<EventRegistrationPlayer> _players;

        public ICompetitionService CompetitionService { get; set; }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_event_registration_add_player);
            InitializeToolbar();
            SetTitle(Resource.String.label_add_player_button);

            var progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            _playersList = FindViewById<ListView>(Resource.Id.listView);
            // The handler is attached before loading, but taps can only arrive once the adapter is
            // set.
            _playersList.ItemClick += OnPlayerClicked;

            try
            {
                // The int extra "solsavia.scorecard" is the id sent to the service, or 0 if it is
                // missing.
                var response = await CompetitionService.GetEligiblePlayersAsync(Intent.GetIntExtra("solsavia.scorecard", 0), CancellationToken.None);
                _players = response.Players;
                // Names keep the order of _players, so a row position indexes it.
                _playersList.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, _players.Select(p => p.Name).ToList());
            }
            catch (Exception)
            {
                Snackbar.Make(_playersList, Resource.String.error_unknown, Snackbar.LengthLong).Show();
            }
            finally
            {
                // The progress bar is hidden whether the load succeeded or not.
                progressBar.Visibility = ViewStates.Gone;
            }
        }

        private void OnPlayerClicked(object sender, AdapterView.ItemClickEventArgs e)
        {
            SetResult(Result.Ok, new Intent().PutExtra("solsavia.player", JsonConvert.SerializeObject(_players[e.Position])));
            Finish();
        }
    }
}
