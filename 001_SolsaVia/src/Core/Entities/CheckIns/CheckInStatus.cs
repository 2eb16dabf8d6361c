/*
 * Empty class with no members; it carries no check-in data.
 */
namespace SolsaVia.Core.Entities.CheckIns {
    public class CheckInStatus {
    }
}
