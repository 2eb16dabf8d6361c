using System;
using System.Threading.Tasks;
using Android.Views;
using Google.Android.Material.Snackbar;
using SolsaVia.Security;
using SolsaVia.Services;

namespace SolsaVia.MyGolf.Mobile.UI.Bookings
{
    /// <summary>
    /// Runs a screen's service call the way the booking screens do: a refused token asks for a
    /// sign-in and runs the call again, an unreachable service offers a retry, and any other
    /// failure shows the service's message.
    /// </summary>
    internal static class ServiceCalls
    {
        public static async Task<bool> RunAsync(View view, ISecurityManager securityManager, Func<Task> call)
        {
            try
            {
                await call();
                return true;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Services.UnauthorizedAccessException)
            {
                securityManager.RequireLogin(async () => await RunAsync(view, securityManager, call));
            }
            catch (ServiceUnreachableException)
            {
                if (view != null)
                    Snackbar.Make(view, Resource.String.offline_error, Snackbar.LengthLong)
                        .SetAction(Resource.String.retry, v => _ = RunAsync(view, securityManager, call))
                        .Show();
            }
            catch (Exception e)
            {
                if (view != null)
                    Snackbar.Make(view, e is ServiceException ? e.Message : view.Context.GetString(Resource.String.errorUnspecified), Snackbar.LengthLong).Show();
            }

            return false;
        }
    }
}
