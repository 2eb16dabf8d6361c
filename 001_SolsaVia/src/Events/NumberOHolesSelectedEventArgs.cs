using System;

namespace SolsaVia.Events
{
    /// <summary>
    /// Raised when a number of holes is picked in the scores filter.
    /// </summary>
    public class NumberOHolesSelectedEventArgs : EventArgs
    {
        public int NumberOfHoles { get; set; }
    }
}
