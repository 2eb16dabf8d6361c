/*
 * One page of competitions answering a ListCompetitionsRequest; HasMore and TotalCount tell
 * whether more pages follow. Each CompetitionRec gives a round's name, date, number, gender, holes
 * and leaderboard link.
 */
using System;
using System.Collections.Generic;

namespace SolsaVia.Core.Entities.MyGolf {
    public class ListCompetitionsResponse {
        public IList<CompetitionRec> Results { get; set; }
        public bool HasMore { get; set; }
        public int TotalCount { get; set; }

        public class CompetitionRec {
            public string Name { get; set; }
            public DateTime RoundDate { get; set; }
            public int RoundNo { get; set; }
            public string Gender { get; set; }
            public int NumberOfHoles { get; set; }
            public string LeaderboardURL { get; set; }
        }
    }
}
