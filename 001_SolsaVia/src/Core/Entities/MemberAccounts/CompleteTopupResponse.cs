/*
 * Carries the message the server returns once a top-up completes.
 */
namespace SolsaVia.Core.Entities.MemberAccounts {
    public class CompleteTopupResponse {
        public string Message { get; set; }
    }
}
