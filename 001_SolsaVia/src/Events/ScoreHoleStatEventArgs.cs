using System;
using SolsaVia.Core.Entities.Stats;

namespace SolsaVia.Events
{
    /// <summary>
    /// Raised when a hole's shot statistics change on the score screens.
    /// </summary>
    public class ScoreHoleStatEventArgs : EventArgs
    {
        public HoleStat HoleStat { get; set; }
    }
}
