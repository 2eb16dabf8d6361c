/*
 * Shows the countries a golfer lookup can use and returns the tapped one as JSON. The profile's
 * own country is placed in the list before the service call, so the list still has it if the call
 * fails. The service's countries follow it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Google.Android.Material.Snackbar;
using Newtonsoft.Json;
using SolsaVia.Core.Entities.Interop;
using SolsaVia.Services;

namespace SolsaVia.MyGolf.Mobile.UI.Clubs
{
    /// <summary>
    /// Picks the country a player search runs in: the union's own country, then the countries
    /// whose golfers can be looked up. The pick is returned as "solsavia.interopCountry".
    /// </summary>
    [Activity(Theme = "@style/Theme.MyGolf")]
    public class CountrySearchActivity : SubActivity
    {
        public IInteropService InteropService { get; set; }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_country_search);
            InitializeToolbar();

            var listView = FindViewById<ListView>(Resource.Id.country_search_list);
            // Built from the profile, so row 0 is always the home country.
            var countries = new List<InteropCountry> { new InteropCountry { Code = BaseApp.Profile.CountryCode, Name = BaseApp.Profile.Country.ToString() } };
            listView.ItemClick += (sender, e) =>
            {
                // e.Position indexes countries because the adapter lists their names in the same
                // order.
                SetResult(Result.Ok, new Intent().PutExtra("solsavia.interopCountry", JsonConvert.SerializeObject(countries[e.Position])));
                Finish();
            };
            try
            {
                // A null Countries list adds nothing rather than failing.
                countries.AddRange((await InteropService.GetCountriesForGolferLookup(CancellationToken.None)).Countries ?? new List<InteropCountry>());
            }
            catch (Exception ex)
            {
                // An ApiServiceException shows its own message and any other failure a generic
                // one; either way the adapter below is still set.
                Snackbar.Make(listView, ex is ApiServiceException ? ex.Message : GetString(Resource.String.message_unexpected_error), Snackbar.LengthLong).Show();
            }
            listView.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, countries.Select(c => c.Name).ToList());
        }
    }
}
