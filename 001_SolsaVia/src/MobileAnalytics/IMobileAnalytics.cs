/*
 * Declares the reporting contract for analytics: screen and ad views, named events with parameter
 * maps, and location failures given either as an exception or as a message.
 */
using System;
using System.Collections.Generic;

namespace SolsaVia.MobileAnalytics
{
    /// <summary>
    /// Usage events the app reports: screens, ads and location failures.
    /// </summary>
    public interface IMobileAnalytics
    {
        void LogAdView(string screenName, string adLocation);

        void LogScreenView(string screenName, string screenClass, Dictionary<object, object> parameters = null);

        /// <summary>
        /// The exception is optional here; the overload below takes a message string instead.
        /// </summary>
        void LogLocationError(string screenName, string callerName, Exception ex = null);

        void LogLocationError(string screenName, string callerName, string message);

        void LogEvent(string name, Dictionary<object, object> parameters);
    }
}
