/*
 * Empty result type for a pre-registration request; it declares no fields.
 */
namespace SolsaVia.Core.Entities.Competitions {
    public class PreRegistrationResponse {
    }
}
