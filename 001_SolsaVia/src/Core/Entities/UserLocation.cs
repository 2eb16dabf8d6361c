/*
 * A position held as a latitude and longitude pair of doubles.
 */
namespace SolsaVia.Core.Entities
{
    public class UserLocation
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
