/*
 * Offers a search box whose text is matched against club names and, through the Places client,
 * against place predictions. The adapter also lists regions, loaded once, and a current-location
 * entry, and the menu has a home-club entry. Each choice ends the activity with a result: a club,
 * region or place is sent as JSON with its type name, while current location and home club are
 * sent as a search mode string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Gms.Extensions;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Google.Places;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolsaVia.Core.Entities;
using SolsaVia.MyGolf.Mobile.UI.Clubs;
using SolsaVia.Services;

namespace SolsaVia.MyGolf.Mobile.UI.Bookings.Clubs
{
    /// <summary>
    /// Finds where to look for tee times: a club or a place by name, a region, the current
    /// location, or the home club (menu). The choice goes back to the clubs tab.
    /// </summary>
    [Activity(Theme = "@style/Theme.MyGolf", WindowSoftInputMode = SoftInput.AdjustResize)]
    public class SearchActivity : SubActivity
    {
        /// <summary>
        /// Each text change waits this long first, and a newer change cancels the wait.
        /// </summary>
        private const int SearchDelayMilliseconds = 300;

        private ClubSearchAdapter _adapter;
        private IList<Club> _clubs;
        /// <summary>
        /// _clubs and _places keep the last results that were applied, because click events carry
        /// only an index into these lists.
        /// </summary>
        private IList<AutocompletePrediction> _places;
        private IList<Region> _regions;
        private PlacesClient _placesClient;
        private EditText _searchEditText;
        /// <summary>
        /// Belongs to the newest search; a new keystroke cancels it before starting its own.
        /// </summary>
        private CancellationTokenSource _searchCancellation;

        public ITeeBookingService TeeBookingService { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_search);
            SetTitle(Resource.String.search_title);
            InitializeToolbar();

            _placesClient = Places.CreateClient(this);

            _adapter = new ClubSearchAdapter();
            // The location extra is the label of the current-location row; without it, the default
            // text is used.
            _adapter.SetCurrentLocation(Intent.GetStringExtra("solsavia.location") ?? GetString(Resource.String.search_current_location));
            _adapter.ClubItemClicked += (sender, e) => SetResultAndFinish(typeof(Club), _clubs[e.Index]);
            // A place is returned as a JObject holding only its primary text and its place id.
            _adapter.PlaceItemClicked += (sender, e) => SetResultAndFinish(typeof(JObject), new JObject
            {
                ["PlaceName"] = _places[e.Index].GetPrimaryText(null).ToString(),
                ["PlaceId"] = _places[e.Index].PlaceId,
            });
            _adapter.RegionItemClicked += (sender, e) => SetResultAndFinish(typeof(Region), _regions[e.Index]);
            _adapter.CurrentLocationItemClicked += (sender, e) => SetSearchModeAndFinish("solsavia.searchMode.location");

            var recyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView);
            recyclerView.SetLayoutManager(new LinearLayoutManager(this));
            recyclerView.SetAdapter(_adapter);

            _searchEditText = FindViewById<EditText>(Resource.Id.searchEditText);
            _searchEditText.AfterTextChanged += OnSearchTextChanged;
        }

        protected override async void OnStart()
        {
            base.OnStart();

            // Regions are fetched only the first time; a restart keeps them.
            if (_regions == null)
                await ServiceCalls.RunAsync(_searchEditText, SecurityManager, async () =>
                {
                    _regions = await TeeBookingService.GetAllClubRegionsAsync(CancellationToken.None);
                    _adapter.SetRegions(_regions);
                });
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.activity_search, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.itemHomeClub)
            {
                SetSearchModeAndFinish("solsavia.searchMode.homeClub");
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        private async void OnSearchTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            var query = _searchEditText.Text;
            // Cancels the previous search even when the new text is empty, so a cleared box is not
            // filled by old results.
            _searchCancellation?.Cancel();
            _adapter.SetQuery(query);
            // Blank text only updates the adapter's query and starts no search.
            if (string.IsNullOrWhiteSpace(query))
                return;

            // Typing quickly ends in one search, for the last text.
            var cancellation = _searchCancellation = new CancellationTokenSource();
            await ServiceCalls.RunAsync(_searchEditText, SecurityManager, async () =>
            {
                // If a newer keystroke cancels during this delay or the club search, this search
                // stops before any results are applied.
                await Task.Delay(SearchDelayMilliseconds, cancellation.Token);
                var clubs = await TeeBookingService.FindClubsAsync(query, cancellation.Token);
                var request = FindAutocompletePredictionsRequest.Builder().SetQuery(query).Build();
                var places = (await _placesClient.FindAutocompletePredictions(request).AsAsync<FindAutocompletePredictionsResponse>()).AutocompletePredictions;
                // The Places request does not take the token, so cancellation is checked again
                // here to drop results from a text that has since changed.
                cancellation.Token.ThrowIfCancellationRequested();

                // Both lists are stored before the adapter is updated, so indexes in click events
                // match the rows shown.
                _clubs = clubs;
                _places = places;
                _adapter.SetResults(clubs, query);
                _adapter.SetPlaces(places);
            });
        }

        private void SetResultAndFinish(Type type, object result)
        {
            // The receiver reads the type name to know which type to deserialize the JSON result
            // into.
            var data = new Intent()
                .PutExtra("solsavia.clubSearchResultType", type.AssemblyQualifiedName)
                .PutExtra("solsavia.clubSearchResult", JsonConvert.SerializeObject(result));
            SetResult(Result.Ok, data);
            Finish();
        }

        private void SetSearchModeAndFinish(string searchMode)
        {
            SetResult(Result.Ok, new Intent().PutExtra("solsavia.searchMode", searchMode));
            Finish();
        }
    }
}
