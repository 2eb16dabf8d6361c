using System;
using SolsaVia.Core.Entities.Stats;

namespace SolsaVia.Events
{
    /// <summary>
    /// Raised when a golf club type is picked from a list.
    /// </summary>
    public class GolfClubTypeSelectedEventArgs : EventArgs
    {
        public GolfClubType ClubType { get; set; }
    }
}
