/*
 * Lists login outcomes: success, bad credentials, no affiliation, service error, or forbidden.
 */
namespace SolsaVia.Security
{
  public enum LoginResult
  {
    Success,
    InvalidCredentials,
    Unaffiliated,
    ApiServiceError,
    Forbidden
  }
}
