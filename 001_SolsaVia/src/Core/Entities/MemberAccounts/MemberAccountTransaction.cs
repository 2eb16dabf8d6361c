/*
 * Empty type for a member account transaction; it declares no fields.
 */
namespace SolsaVia.Core.Entities.MemberAccounts {
    public class MemberAccountTransaction {
    }
}
