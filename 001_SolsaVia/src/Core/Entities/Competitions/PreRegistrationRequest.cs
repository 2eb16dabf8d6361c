namespace SolsaVia.Core.Entities.Competitions {
    /// <summary>
    /// An expression of interest in a competition round by someone not yet registered.
    /// </summary>
    public class PreRegistrationRequest {
        public int CompetitionId { get; set; }
        public int? CompetitionRoundId { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public decimal? HandicapIndex { get; set; }
        public string MemberCode { get; set; }
    }
}
