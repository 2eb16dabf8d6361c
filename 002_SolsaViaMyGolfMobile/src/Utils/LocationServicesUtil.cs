using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Gms.Common;
using Android.Gms.Location;
using Android.Locations;

namespace SolsaVia.MyGolf.Mobile.Utils
{
    /// <summary>
    /// Fused location helpers shared by the screens that use the member's position.
    /// </summary>
    public static class LocationServicesUtil
    {
        public static bool IsGooglePlayServicesInstalled(Context context)
        {
            return GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(context) == ConnectionResult.Success;
        }

        /// <summary>
        /// A request with the given priority, update interval and fastest interval (milliseconds).
        /// </summary>
        public static LocationRequest CreateLocationRequest(int priority, long interval, long fastestInterval)
        {
            return LocationRequest.Create()
                .SetPriority(priority)
                .SetInterval(interval)
                .SetFastestInterval(fastestInterval);
        }

        public static LocationCallback CreateLocationCallbackInstance()
        {
            return new FusedLocationProviderCallback();
        }

        public static async Task<IList<Address>> GeoCoderGetFromLocation(Geocoder geocoder, Location location, int maxResults)
        {
            return await geocoder.GetFromLocationAsync(location.Latitude, location.Longitude, maxResults);
        }
    }

    /// <summary>
    /// Delivers location results and availability through the callback's events.
    /// </summary>
    public class FusedLocationProviderCallback : LocationCallback
    {
    }
}
