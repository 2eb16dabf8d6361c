using System;

namespace SolsaVia.Core.Entities.Competitions {
    /// <summary>
    /// One page of a club's events; EventType and RelativeDateFilter are display texts the
    /// previous response offered.
    /// </summary>
    public class SearchClubEventsRequest {
        public int ClubId { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public int? LastCompetitionId { get; set; }
        public string EventType { get; set; }
        public string RelativeDateFilter { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
    }
}
