using System.Collections.Generic;

namespace SolsaVia.Core.Entities.Competitions {
    /// <summary>
    /// A team entered in a team competition; TeamRSEntryId is its entry.
    /// </summary>
    public class Team {
        public int CompetitionId { get; set; }
        public string TeamName { get; set; }
        public IList<RegisteredPlayer> Players { get; set; }
        public int TeamRSEntryId { get; set; }
    }

    public class RegisteredPlayer {
        public int MemberOrNonAffiliateId { get; set; }
    }
}
