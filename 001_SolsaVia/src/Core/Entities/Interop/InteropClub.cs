namespace SolsaVia.Core.Entities.Interop {
    /// <summary>
    /// A club known to another union's service, as a course search returns it.
    /// </summary>
    public class InteropClub {
    }
}
