/*
 * Request body carrying one message string to be logged.
 */
namespace SolsaVia.Core.Entities {
    public class LogDataRequest {
        public string Message { get; set; }
    }
}
