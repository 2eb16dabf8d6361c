/*
 * Places a marker for each club with coordinates from a JSON list passed in the intent, with the
 * club name as the title and the price as the snippet. The camera centres on the search location
 * given, or else on the first club with a latitude. Tapping a marker's info window returns that
 * club's id as the result and closes the map.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Newtonsoft.Json;
using SolsaVia.Core.Entities;

namespace SolsaVia.MyGolf.Mobile.UI.Bookings.Clubs
{
    /// <summary>
    /// The clubs with tee times on a map, around the search location. Tapping a club's marker
    /// label returns the club.
    /// </summary>
    [Activity(Theme = "@style/Theme.MyGolf")]
    public class MapActivity : SubActivity, IOnMapReadyCallback
    {
        /// <summary>
        /// Filled in OnMapReady and read by the info-window click, which gets only the Marker and
        /// needs its club id.
        /// </summary>
        private readonly Dictionary<string, int> _clubIdsByMarker = new Dictionary<string, int>();
        private IList<ClubAvailability> _clubs;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_map);
            SetTitle(Resource.String.map_title);
            InitializeToolbar();

            // A missing extra becomes the JSON "null", which deserializes to null and then to an
            // empty list, so _clubs is never null.
            _clubs = JsonConvert.DeserializeObject<IList<ClubAvailability>>(Intent.GetStringExtra("solsavia.clubAvailabilities") ?? "null") ?? new List<ClubAvailability>();

            var mapFragment = SupportFragmentManager.FindFragmentById(Resource.Id.map_container) as SupportMapFragment;
            // After recreation the existing map fragment is reused, so a second one is not added
            // to the container.
            if (mapFragment == null)
            {
                mapFragment = SupportMapFragment.NewInstance();
                SupportFragmentManager.BeginTransaction().Add(Resource.Id.map_container, mapFragment).Commit();
            }
            mapFragment.GetMapAsync(this);
        }

        public void OnMapReady(GoogleMap map)
        {
            // Clubs that lack either coordinate get no marker and cannot be picked here.
            foreach (var availability in _clubs.Where(c => c.Club?.Latitude != null && c.Club.Longitude != null))
            {
                var marker = map.AddMarker(new MarkerOptions()
                    .SetPosition(new LatLng(availability.Club.Latitude.Value, availability.Club.Longitude.Value))
                    .SetTitle(availability.Club.Name)
                    .SetSnippet(availability.Price));
                _clubIdsByMarker[marker.Id] = availability.Club.Id;
            }

            // The location extra, when present, takes priority over the clubs' positions.
            var center = Intent.GetParcelableExtra("solsavia.location") as LatLng
                ?? _clubs.Where(c => c.Club?.Latitude != null).Select(c => new LatLng(c.Club.Latitude.Value, c.Club.Longitude.Value)).FirstOrDefault();
            // Zoom level 9 is applied only when a centre was found; otherwise the camera keeps the
            // map's default.
            if (center != null)
                map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(center, 9));

            map.InfoWindowClick += (sender, e) =>
            {
                // Every info window belongs to a marker added above, so the lookup finds an id.
                SetResult(Result.Ok, new Intent().PutExtra("solsavia.clubId", _clubIdsByMarker[e.Marker.Id]));
                Finish();
            };
        }
    }
}
