/*
 * Exposes the current user as a SolsaViaPrincipal through one read-only property.
 */
namespace SolsaVia.Security
{
    public interface ISecurityContext
    {
        SolsaViaPrincipal User { get; }
    }
}
