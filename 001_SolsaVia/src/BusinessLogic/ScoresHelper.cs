using System.Linq;
using SolsaVia.Core.Entities;

namespace SolsaVia.BusinessLogic
{
    public class ScoresHelper
    {
        /// <summary>
        /// The server leaves out the holes of a round whose player has hidden it, and the hole
        /// grid has nothing to show without them.
        /// </summary>
        public bool CanViewScoreDetail(Score score) => score?.Holes?.Any() == true;
    }
}
