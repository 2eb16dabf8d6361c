namespace SolsaVia.Core.Entities.MemberAccounts {
    public class CompleteTopupResponse {
    }
}
