/*
 * A plain latitude and longitude pair, both held as doubles.
 */
namespace SolsaVia.Core.Entities.Interop {
    public class InteropUserLocation {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
