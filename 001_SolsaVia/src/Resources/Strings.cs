namespace SolsaVia.Resources
{
    /// <summary>
    /// The core library's user-facing texts.
    /// </summary>
    public static class Strings
    {
        public const string GenericError = "Something went wrong. Please try again later.";

        /// <summary>
        /// {0} is the host that could not be reached.
        /// </summary>
        public const string ServiceUnreachableError = "Unable to reach {0}. Please check your connection and try again.";

        public const string ArgNonNegativeNumberRequired = "Non-negative number required.";
    }
}
