/*
 * Lists the user's active scorecards together with club context and the switches that govern
 * creating digital scorecards.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SolsaVia.Core.Entities.Scorecards {
    public class GetActiveScorecardsResponse {
        public IList<Scorecard> Scorecards { get; set; }

        public CheckInAtClub CheckInAtClub { get; set; }

        /// <summary>
        /// Read from the JSON key Clubs; each club reuses the CheckInAtClub shape used for the
        /// single check-in above.
        /// </summary>
        [JsonProperty(PropertyName = "Clubs")]
        public IList<CheckInAtClub> MemberAtClubs { get; set; }
        
        public string ScoreIntentConfirmationMessage { get; set; }
        
        public ClubAvailability ClubNearMe { get; set; }
        
        public bool AllowHomeClubMembersCreateDigitalScorecard { get; set; }
        
        public bool AllowAffiliatedVisitorsCreateDigitalScorecard { get; set; }
        
        public bool EnableMultipleOptionsForCreatingDigitalScorecard { get; set; }
        public bool AllowEnterScoresFromAwayCourse { get; set; }
    }
}
