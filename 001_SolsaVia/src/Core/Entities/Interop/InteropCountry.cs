namespace SolsaVia.Core.Entities.Interop {
    /// <summary>
    /// A country whose union's players and courses can be looked up.
    /// </summary>
    public class InteropCountry {
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
