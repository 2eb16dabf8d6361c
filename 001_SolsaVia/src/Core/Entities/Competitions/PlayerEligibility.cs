using System.Collections.Generic;

namespace SolsaVia.Core.Entities.Competitions {
    /// <summary>
    /// The competitions a player may be teamed up in.
    /// </summary>
    public class PlayerEligibility {
        public int MemberOrNonAffiliateId { get; set; }
        public IList<CompetitionRec> Competitions { get; set; }

        public class CompetitionRec {
            public int CompetitionId { get; set; }
            public bool IsSameTeam { get; set; }
        }
    }
}
