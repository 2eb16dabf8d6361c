// Stands in for the places Google's place service knows: none unless a test sets them (Host.Places), found by name and by id.
using System.Collections.Generic;
using System.Linq;
using Android.Gms.Maps.Model;
using Android.StandIn;

namespace Android.StandIn
{
    public sealed class Place : Android.Gms.Location.Places.IPlace
    {
        public Place(string id, string name, string detail, double latitude, double longitude)
        {
            Id = id;
            Name = name;
            Detail = detail;
            LatLng = new LatLng(latitude, longitude);
        }

        public string Id { get; }

        public string Name { get; }

        public string Detail { get; }

        public LatLng LatLng { get; }
    }

    public static partial class Host
    {
        public static List<Place> Places { get; } = new List<Place>();
    }
}

namespace Android.Gms.Location.Places
{
    public partial class PlaceBuffer
    {
        public PlaceBuffer(IEnumerable<IPlace> places) => _places.AddRange(places);
    }
}
