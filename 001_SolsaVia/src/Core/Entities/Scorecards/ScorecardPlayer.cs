using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SolsaVia.Core.Entities.Scorecards {
    /// <summary>
    /// A player who can join a scorecard as playing partner or attester.
    /// </summary>
    public class ScorecardPlayer {
        public int PassportId { get; set; }
        public int? MemberOrNonAffiliateId { get; set; }
        public int ScorecardId { get; set; }
        public string Name { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public Gender Gender { get; set; }
        public float? HandicapIndex { get; set; }
        public bool IsGuest { get; set; }
        public bool IsInternationalGolfer { get; set; }
        public string GolferID { get; set; }
    }
}
