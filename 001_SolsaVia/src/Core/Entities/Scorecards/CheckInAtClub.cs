/*
 * Describes one club the user is checked in at or belongs to, with the scorecard and green-fee
 * options offered there.
 */
using Newtonsoft.Json;

namespace SolsaVia.Core.Entities.Scorecards {
    public class CheckInAtClub {
        public int? ClubId { get; set; }
        public string ClubName { get; set; }
        public bool CanCreateScorecard { get; set; }
        public bool AppGreenFeePaymentEnabled { get; set; }
        public string Prompt { get; set; }
        public bool UseMyGolfAppForScoring { get; set; }
        
        /// <summary>
        /// Read from and written as the JSON key InfoMessage rather than AppNotice.
        /// </summary>
        [JsonProperty(PropertyName = "InfoMessage")]
        public string AppNotice { get; set; }
    }
}
