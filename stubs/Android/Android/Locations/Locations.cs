// Stands in for android.location: locations, and a geocoder that finds no address (no geocoding service on this phone).
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;

namespace Android.Locations
{
    public partial class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }

        public string Provider { get; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public partial class Address : Java.Lang.Object
    {
        public string Locality { get; set; }
    }

    public partial class Geocoder : Java.Lang.Object
    {
        public Geocoder(Context context) { }

        public Geocoder(Context context, Java.Util.Locale locale) { }

        public Task<IList<Address>> GetFromLocationAsync(double latitude, double longitude, int maxResults) => Task.FromResult<IList<Address>>(new List<Address>());
    }
}
