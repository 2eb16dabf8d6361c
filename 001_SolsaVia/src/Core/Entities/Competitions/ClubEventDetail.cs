using System;

namespace SolsaVia.Core.Entities.Competitions {
    /// <summary>
    /// One competition round in a club's event list. Id is the competition's id.
    /// </summary>
    public class ClubEventDetail {
        public int Id { get; set; }
        public int CompetitionRoundId { get; set; }
        public string Name { get; set; }
        public string CompetitionType { get; set; }
        public int ClubId { get; set; }
        public string ClubName { get; set; }
        public DateTime RoundDate { get; set; }
        public decimal? EntryFee { get; set; }
        public bool AllowRegistration { get; set; }
        public bool AutoEntry { get; set; }

        /// <summary>
        /// Set by the app, not sent by the server.
        /// </summary>
        public bool DisableSelect { get; set; }
    }
}
