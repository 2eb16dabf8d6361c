/*
 * Lists the hole counts and facility types that scores can be filtered by.
 */
using System.Collections.Generic;

namespace SolsaVia.Core.Entities
{
    public class GetScoreFiltersResponse
    {
        public List<int> Holes { get; set; }
        public List<FacilityType> FacilityTypes { get; set; }
    }
}
