using System;
using Android.Content;
using Android.Widget;
using SolsaVia.Services;

namespace SolsaVia.MyGolf.Mobile.UI.Scorecards
{
    /// <summary>
    /// The toast the scorecard screens show when a service call fails: the server's own message,
    /// or the offline or unknown-error text.
    /// </summary>
    internal static class ScorecardErrors
    {
        public static void ShowError(this Context context, Exception ex)
        {
            var message = ex is ApiServiceException ? ex.Message
                : context.GetString(ex is ServiceUnreachableException ? Resource.String.offline_error_server : Resource.String.exception_unknown);
            Toast.MakeText(context, message, ToastLength.Long).Show();
        }
    }
}
