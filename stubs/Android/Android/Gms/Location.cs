// Stands in for Google Play services' location, places and maps APIs: the fused location is the phone's fix (none unless a test sets one), updates deliver it, places are the ones a test sets, a map keeps its markers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Gms.Common.Apis;
using Android.OS;
using Android.StandIn;

namespace Android.Gms.Location
{
    public static partial class LocationServices
    {
        public static Api API { get; } = new Api();

        public static IFusedLocationProviderApi FusedLocationApi { get; } = new FusedLocationProviderApi();

        public static FusedLocationProviderClient GetFusedLocationProviderClient(Android.App.Activity activity) => new FusedLocationProviderClient();

        private sealed class FusedLocationProviderApi : Java.Lang.Object, IFusedLocationProviderApi
        {
            /// <summary>
            /// Returns the fix whether or not the client has connected, where Play services throws
            /// an IllegalStateException for a client not yet connected.
            /// </summary>
            public Android.Locations.Location GetLastLocation(GoogleApiClient client) => Host.Location;
        }
    }

    public partial interface IFusedLocationProviderApi
    {
        Android.Locations.Location GetLastLocation(GoogleApiClient client);
    }

    public partial class LocationRequest : Java.Lang.Object
    {
        public static LocationRequest Create() => new LocationRequest();

        public int Priority { get; private set; }

        public long Interval { get; private set; }

        public long FastestInterval { get; private set; }

        public LocationRequest SetPriority(int priority)
        {
            Priority = priority;
            return this;
        }

        public LocationRequest SetInterval(long millis)
        {
            Interval = millis;
            return this;
        }

        public LocationRequest SetFastestInterval(long millis)
        {
            FastestInterval = millis;
            return this;
        }
    }

    public partial class LocationAvailability : Java.Lang.Object
    {
        internal LocationAvailability(bool available) { IsLocationAvailable = available; }

        public bool IsLocationAvailable { get; }
    }

    public partial class LocationResult : Java.Lang.Object
    {
        internal LocationResult(IList<Android.Locations.Location> locations) { Locations = locations; }

        public IList<Android.Locations.Location> Locations { get; }
    }

    /// <summary>Hears location updates: the binding's events are raised by the callbacks.</summary>
    public partial class LocationCallback : Java.Lang.Object
    {
        public event EventHandler<LocationCallbackAvailabilityEventArgs> LocationAvailability;

        public event EventHandler<LocationCallbackResultEventArgs> LocationResult;

        public virtual void OnLocationAvailability(LocationAvailability locationAvailability) => LocationAvailability?.Invoke(this, new LocationCallbackAvailabilityEventArgs(locationAvailability));

        public virtual void OnLocationResult(LocationResult result) => LocationResult?.Invoke(this, new LocationCallbackResultEventArgs(result));
    }

    public partial class LocationCallbackAvailabilityEventArgs : EventArgs
    {
        public LocationCallbackAvailabilityEventArgs(LocationAvailability availability) { Availability = availability; }

        public LocationAvailability Availability { get; }
    }

    public partial class LocationCallbackResultEventArgs : EventArgs
    {
        public LocationCallbackResultEventArgs(LocationResult result) { Result = result; }

        public LocationResult Result { get; }
    }

    /// <summary>Updates tell each callback whether there is a fix and, when there is, deliver it once. As with Play services, each call completes later on the UI loop, never at once.</summary>
    public partial class FusedLocationProviderClient : Java.Lang.Object
    {
        private readonly List<LocationCallback> _callbacks = new List<LocationCallback>();

        private static Task<T> Later<T>(T result)
        {
            var completion = new TaskCompletionSource<T>();
            Looper.MainLooper.Post(() => completion.SetResult(result));
            return completion.Task;
        }

        public Task<Android.Locations.Location> GetLastLocationAsync() => Later(Host.Location);

        /// <summary>
        /// The request and the looper are ignored. The fix is read once, at this call, and
        /// delivered at most once on the main looper, where Play services repeats updates at the
        /// requested interval. A fix set in Host.Location afterwards never reaches this callback.
        /// </summary>
        public Task RequestLocationUpdatesAsync(LocationRequest request, LocationCallback callback, Looper looper)
        {
            _callbacks.Add(callback);
            var location = Host.Location;
            var registered = Later(true);
            Looper.MainLooper.Post(() =>
            {
                if (!_callbacks.Contains(callback))
                    return;
                callback.OnLocationAvailability(new LocationAvailability(location != null));
                if (location != null)
                    callback.OnLocationResult(new LocationResult(new List<Android.Locations.Location> { location }));
            });
            return registered;
        }

        public Task RemoveLocationUpdatesAsync(LocationCallback callback)
        {
            _callbacks.Remove(callback);
            return Later(true);
        }
    }
}

namespace Android.Gms.Location.Places
{
    public static partial class PlacesClass
    {
        public static Api GEO_DATA_API { get; } = new Api();

        public static IGeoDataApi GeoDataApi { get; } = new GeoData();

        private sealed class GeoData : Java.Lang.Object, IGeoDataApi
        {
            /// <summary>
            /// The client is ignored, and the task completes at once with the places in Host.Places
            /// whose ids match.
            /// </summary>
            public Task<PlaceBuffer> GetPlaceByIdAsync(GoogleApiClient client, params string[] placeIds) => Task.FromResult(new PlaceBuffer(Host.Places.Where(p => placeIds.Contains(p.Id))));
        }
    }

    public partial interface IGeoDataApi
    {
        Task<PlaceBuffer> GetPlaceByIdAsync(GoogleApiClient client, params string[] placeIds);
    }

    public partial interface IPlace
    {
        Android.Gms.Maps.Model.LatLng LatLng { get; }
    }

    /// <summary>The places a lookup finds.</summary>
    public partial class PlaceBuffer : Java.Lang.Object, IEnumerable<IPlace>
    {
        private readonly List<IPlace> _places = new List<IPlace>();

        public IEnumerator<IPlace> GetEnumerator() => _places.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Android.Gms.Maps.Model
{
    public partial class LatLng : Java.Lang.Object, Android.OS.IParcelable
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }
}

namespace Android.Gms.Maps
{
    public partial interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    /// <summary>A map fragment with no view of its own: the map is ready on the UI loop.</summary>
    public partial class SupportMapFragment : AndroidX.Fragment.App.Fragment
    {
        private readonly GoogleMap _map = new GoogleMap();

        public static SupportMapFragment NewInstance() => new SupportMapFragment();

        public void GetMapAsync(IOnMapReadyCallback callback) => Looper.MainLooper.Post(() => callback.OnMapReady(_map));
    }

    /// <summary>A map keeps its markers and camera; nothing is drawn.</summary>
    public partial class GoogleMap : Java.Lang.Object
    {
        /// <summary>
        /// Markers and Camera are kept for tests to read; the SDK's map exposes no marker list.
        /// </summary>
        public IList<Model.Marker> Markers { get; } = new List<Model.Marker>();

        public CameraUpdate Camera { get; private set; }

        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;

        public Model.Marker AddMarker(Model.MarkerOptions options)
        {
            var marker = new Model.Marker("m" + Markers.Count, options);
            Markers.Add(marker);
            return marker;
        }

        public void MoveCamera(CameraUpdate update) => Camera = update;

        /// <summary>A tap on a marker's info window.</summary>
        public void PerformInfoWindowClick(Model.Marker marker) => InfoWindowClick?.Invoke(this, new InfoWindowClickEventArgs(marker));

        public partial class InfoWindowClickEventArgs : EventArgs
        {
            public InfoWindowClickEventArgs(Model.Marker marker) { Marker = marker; }

            public Model.Marker Marker { get; }
        }
    }

    public partial class CameraUpdate : Java.Lang.Object
    {
        internal CameraUpdate(Model.LatLng target, float zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public Model.LatLng Target { get; }

        public float Zoom { get; }
    }

    public static partial class CameraUpdateFactory
    {
        /// <summary>
        /// Works before any map exists, unlike the SDK's factory, which throws until the maps
        /// library has been initialized.
        /// </summary>
        public static CameraUpdate NewLatLngZoom(Model.LatLng latLng, float zoom) => new CameraUpdate(latLng, zoom);
    }
}

namespace Android.Gms.Maps.Model
{
    public partial class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }

        public string Title { get; private set; }

        public string Snippet { get; private set; }

        public MarkerOptions SetPosition(LatLng position)
        {
            Position = position;
            return this;
        }

        public MarkerOptions SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public MarkerOptions SetSnippet(string snippet)
        {
            Snippet = snippet;
            return this;
        }
    }

    public partial class Marker : Java.Lang.Object
    {
        internal Marker(string id, MarkerOptions options)
        {
            Id = id;
            Position = options.Position;
            Title = options.Title;
            Snippet = options.Snippet;
        }

        public string Id { get; }

        public LatLng Position { get; }

        public string Title { get; }

        public string Snippet { get; }
    }
}

namespace Google.Places
{
    /// <summary>A place the autocomplete service predicts.</summary>
    public partial class AutocompletePrediction : Java.Lang.Object
    {
        private readonly string _primaryText;
        private readonly string _secondaryText;

        public AutocompletePrediction(string placeId, string primaryText, string secondaryText)
        {
            PlaceId = placeId;
            _primaryText = primaryText;
            _secondaryText = secondaryText;
        }

        public string PlaceId { get; }

        /// <summary>
        /// The match style is ignored and the text comes back plain, where Places uses it to mark
        /// the matched part.
        /// </summary>
        public Java.Lang.ICharSequence GetPrimaryText(global::Android.Text.Style.CharacterStyle matchStyle) => new Java.Lang.String(_primaryText);

        public Java.Lang.ICharSequence GetSecondaryText(global::Android.Text.Style.CharacterStyle matchStyle) => new Java.Lang.String(_secondaryText);
    }

    public static partial class Places
    {
        /// <summary>
        /// Needs no prior Places.Initialize call, unlike the SDK, which throws an
        /// IllegalStateException without one.
        /// </summary>
        public static PlacesClient CreateClient(global::Android.Content.Context context) => new PlacesClient();
    }

    /// <summary>Searches predict the phone's places (Host.Places) whose name holds the query.</summary>
    public partial class PlacesClient : Java.Lang.Object
    {
        /// <summary>
        /// Answers at once from Host.Places rather than after a network call. A null or empty query
        /// matches every place, since every name contains the empty string.
        /// </summary>
        public global::Android.Gms.Tasks.Task FindAutocompletePredictions(FindAutocompletePredictionsRequest request) =>
            global::Android.Gms.Tasks.Task.FromResult(new FindAutocompletePredictionsResponse(Host.Places.Where(p => p.Name.Contains(request.Query ?? "", StringComparison.OrdinalIgnoreCase))
                .Select(p => new AutocompletePrediction(p.Id, p.Name, p.Detail)).ToList()));
    }

    public partial class FindAutocompletePredictionsRequest : Java.Lang.Object
    {
        private FindAutocompletePredictionsRequest(string query) { Query = query; }

        public string Query { get; }

        public static RequestBuilder Builder() => new RequestBuilder();

        public partial class RequestBuilder : Java.Lang.Object
        {
            private string _query;

            public RequestBuilder SetQuery(string query)
            {
                _query = query;
                return this;
            }

            public FindAutocompletePredictionsRequest Build() => new FindAutocompletePredictionsRequest(_query);
        }
    }

    public partial class FindAutocompletePredictionsResponse : Java.Lang.Object
    {
        internal FindAutocompletePredictionsResponse(IList<AutocompletePrediction> predictions) { AutocompletePredictions = predictions; }

        public IList<AutocompletePrediction> AutocompletePredictions { get; }
    }
}

namespace Com.Google.Android.Ump
{
    /// <summary>Google's consent platform (the app imports the namespace).</summary>
    internal sealed class ConsentInformation { }
}

namespace Android.StandIn
{
    public static partial class Host
    {
        /// <summary>The phone's location fix: none unless a test sets one.</summary>
        public static Android.Locations.Location Location { get; set; }
    }
}
