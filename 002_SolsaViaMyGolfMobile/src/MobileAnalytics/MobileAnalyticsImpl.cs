using System;
using System.Collections.Generic;

using Android.Content;
using Android.OS;

using Autofac;

using SolsaVia.MobileAnalytics;
using SolsaVia.MyGolf.Mobile.Utils;

using Firebase.Analytics;

namespace SolsaVia.MyGolf.Mobile.MobileAnalytics
{
    /// <summary>
    /// Implementation of Android specific mobile analytics manager.
    /// </summary>
    public class MobileAnalyticsImpl : IMobileAnalytics
    {
        /// <summary>
        /// Current Autofac component context.
        /// </summary>
        private readonly IComponentContext _componentContext;

        /// <summary>
        /// Current <see cref="Context"/> instance.
        /// </summary>
        private readonly Context _context;

        /// <summary>
        /// Creates an instance of <see cref="MobileAnalyticsImpl"/>.
        /// </summary>
        /// <param name="context">Current <see cref="Android"/> context.</param>
        /// <param name="componentContext">Dependency injection component context.</param>
        public MobileAnalyticsImpl(Context context, IComponentContext componentContext)
        {
            _context = context;
            _componentContext = componentContext;
        }

        /// <inheritdoc />
        public void LogAdView(string screenName, string adLocation)
        {
            // The event name says "clicked" although the method logs a view; dashboards key on
            // this exact name.
            const string name = "dg_ad_clicked";
            var parameters = new Dictionary<object, object>
            {
                { "screen_name", screenName },
                { "dg_ad_location", adLocation }
            };

            LogEvent(name, parameters);
        }

        /// <inheritdoc />
        public void LogScreenView(string screenName, string screenClass, Dictionary<object, object> parameters = null)
        {
            // A caller-supplied dictionary is modified in place.
            parameters ??= new Dictionary<object, object>();

            // TryAdd keeps any caller value already set under these keys.
            parameters.TryAdd("screen_name", screenName);
            parameters.TryAdd("screen_class", screenClass);

            LogEvent("screen_view", parameters);
        }

        /// <inheritdoc />
        public void LogLocationError(string screenName, string callerName, Exception ex = null)
        {
            var parameters = new Dictionary<object, object>();

            parameters.TryAdd("screen_name", screenName);
            parameters.TryAdd("dg_loc_trigger_caller", callerName);

            if (ex != null)
            {
                parameters.TryAdd("dg_loc_error_message", ex.Message);
                parameters.TryAdd("dg_loc_error_stacktrace", ex.StackTrace);
            }

            // The exception message and stack trace travel as plain string parameters.
            LogUserInfoBeforeLogging("dg_loc_error_triggered", parameters);
        }

        /// <inheritdoc />
        public void LogLocationError(string screenName, string callerName, string message)
        {
            var parameters = new Dictionary<object, object>();

            parameters.TryAdd("screen_name", screenName);
            parameters.TryAdd("dg_loc_trigger_caller", callerName);
            parameters.TryAdd("dg_loc_error_message", message);

            LogUserInfoBeforeLogging("dg_loc_error_triggered", parameters);
        }

        /// <summary>
        /// Enriches custom event parameters with user and device specific information before sending the actual event.
        /// </summary>
        /// <param name="name">The name of the event to log.</param>
        /// <param name="parameters">A <see cref="Dictionary"/> of custom parameters.</param>
        private void LogUserInfoBeforeLogging(string name, Dictionary<object, object> parameters = null)
        {
            parameters ??= new Dictionary<object, object>();

            // Include Device Id in every event.
            var deviceId = DeviceInfoUtils.GetDeviceId();
            // Blank ids are omitted rather than sent as empty values.
            if (!string.IsNullOrWhiteSpace(deviceId))
            {
                parameters.TryAdd("Device Id", deviceId);
            }

            // Include User Id in every event.
            var securityManager = _componentContext.Resolve<SolsaVia.Security.ISecurityManager>();
            // No signed-in user leaves the UserId parameter out.
            var userId = securityManager?.User?.UserId;

            if (!string.IsNullOrWhiteSpace(userId))
            {
                parameters.TryAdd("UserId", userId);
            }

            LogEvent(name, parameters);
        }

        /// <inheritdoc />
        public void LogEvent(string name, Dictionary<object, object> parameters)
        {
            var bundle = new Bundle();

            if (parameters != null && parameters.Count > 0)
            {
                foreach (var parameter in parameters)
                {
                    // Every value is sent as text via ToString; a null value is sent as null.
                    bundle.PutString(parameter.Key.ToString(), parameter.Value?.ToString());
                }
            }

            // Empty or null parameters still log the event with an empty bundle.
            FirebaseAnalytics.GetInstance(_context).LogEvent(name, bundle);
        }
    }
}
