/*
 * One page of club events, plus the competition types and date filters whose display texts a later
 * SearchClubEventsRequest can send back; HasMore and TotalCount drive paging.
 */
using System.Collections.Generic;

namespace SolsaVia.Core.Entities.Competitions {
    public class SearchClubEventsResponse {
        public IList<ClubEventDetail> ClubEvents { get; set; }
        public IList<AvailableCompetitionType> AvailableCompetitionTypes { get; set; }
        public IList<RelativeDateFilter> RelativeDateFilters { get; set; }
        public bool HasMore { get; set; }
        public int TotalCount { get; set; }
    }

    public class AvailableCompetitionType {
        public string DisplayText { get; set; }
    }

    public class RelativeDateFilter {
    }
}
