/*
 * Describes a player who can attest a scorecard: passport and membership ids, handicap as a number
 * and as text, and guest and international flags.
 */
namespace SolsaVia.Core.Entities.Scorecards {
	public class Attester {
		public int PassportId { get; set; }
		public int MemberOrNonAffiliateId { get; set; }
		public string Name { get; set; }
		public decimal? HandicapIndex { get; set; }
		public string HandicapText { get; set; }
		public bool IsInternationalGolfer { get; set; }
		public string GolferID { get; set; }
		public bool IsGuestPlayer { get; set; }
	}
}
