namespace SolsaVia.Services
{
    /// <summary>
    /// Severity level of a message.
    /// </summary>
    public enum Severity
    {
        /// <summary>
        /// Error is zero, so an unset or default Severity reads as Error.
        /// </summary>
        Error = 0,
        Info = 1,
        Warning = 2,
    }
}
