using System;
using SolsaVia.Core.Entities;

namespace SolsaVia.Events
{
    /// <summary>
    /// Raised when a facility type is picked in the scores filter.
    /// </summary>
    public class FacilityTypeSelectedEventArgs : EventArgs
    {
        public FacilityType FacilityType { get; set; }
    }
}
