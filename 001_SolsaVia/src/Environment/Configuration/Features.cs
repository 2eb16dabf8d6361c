namespace SolsaVia.Environment.Configuration
{
    /// <summary>
    /// Base of an app's feature switches; a profile holds the subclass for its app.
    /// </summary>
    public class Features
    {
    }

    /// <summary>
    /// The MyGolf app's switches. Off unless the profile turns them on.
    /// </summary>
    public class MyGolfAppFeatures : Features
    {
        public bool Dashboard { get; set; }
        public bool Friends { get; set; }
        public bool Messages { get; set; }
        public bool TeeBooking { get; set; }
        public bool EnableScoreEntry { get; set; }
        public bool PlayerStats { get; set; }
        public bool MyAccount { get; set; }
        public bool EnableCasualGolfers { get; set; }
        public bool EnableFlexiClubSignUpLink { get; set; }
        public bool RequireAttesterPassportId { get; set; }
        public PublicMemberSearchRules MemberSearchRules { get; set; }
    }

    /// <summary>
    /// How players may be searched for, within and outside the user's home club.
    /// </summary>
    public class PublicMemberSearchRules
    {
        public SearchRestriction SearchWithinHomeClubRestriction { get; set; }
        public SearchRestriction SearchOutsideHomeClubRestriction { get; set; }
    }

    public enum SearchRestriction
    {
        ByMemberNameOnly,
        ByCountry
    }
}
