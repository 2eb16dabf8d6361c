namespace SolsaVia.Core.Entities
{
    /// <summary>
    /// A player search: a name or membership number, within a club or a country.
    /// </summary>
    public class SearchParameters
    {
        public string SearchText { get; set; }
        public int? ClubId { get; set; }
        public string CountryCode { get; set; }
        public bool SearchByMembershipNumber { get; set; }
        public bool IsCasualGolferSearch { get; set; }
    }
}
