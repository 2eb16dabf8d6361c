/*
 * Declares visitor check-in, which reports success as a bool, and reading the current check-in
 * status.
 */
using SolsaVia.Core.Entities.CheckIns;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaVia.Services
{
  public interface IRegistrationService
  {
    Task<bool> CheckIn(VisitorCheckIn visitorCheckIn, CancellationToken cancellationToken);
    Task<CheckInStatus> GetCheckInStatus(CancellationToken cancellationToken);
  }
}
