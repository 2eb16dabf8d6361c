/*
 * Wraps the list of InteropCountry records the server returns.
 */
using System.Collections.Generic;

namespace SolsaVia.Core.Entities.Interop {
    public class GetCountriesResponse {
        public IList<InteropCountry> Countries { get; set; }
    }
}
