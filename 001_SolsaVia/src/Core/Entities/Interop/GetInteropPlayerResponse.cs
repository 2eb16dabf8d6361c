/*
 * Empty response type for an interop player lookup; declares no fields.
 */
namespace SolsaVia.Core.Entities.Interop {
    public class GetInteropPlayerResponse {
    }
}
