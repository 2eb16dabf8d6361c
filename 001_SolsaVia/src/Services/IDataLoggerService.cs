/*
 * Declares asynchronous logging of a message at info, error or warning level.
 */
using System.Threading.Tasks;

namespace SolsaVia.Services
{
  public interface IDataLoggerService
  {
    Task LogInfoAsync(string message);
    Task LogErrorAsync(string message);
    Task LogWarningAsync(string message);
  }
}
