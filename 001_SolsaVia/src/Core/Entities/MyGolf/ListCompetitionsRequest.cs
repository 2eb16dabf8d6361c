using System;

namespace SolsaVia.Core.Entities.MyGolf {
    /// <summary>
    /// One page of the competitions listing; sent whole.
    /// </summary>
    public class ListCompetitionsRequest {
        public DateTime FromDate { get; set; }
        public bool FilterByPlayedAtHomeClub { get; set; }
        public bool MemberCompetitionsOnly { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public string SortKey { get; set; }
        public bool SortAscending { get; set; }
    }
}
