/*
 * Runs the scorecard activation-code check in the background for
 * ActivateDigitalScorecardCodeFragment and relays its outcome back to that parent, plus a small
 * scroll-callback adapter for RecyclerView. The parent calls ProcessActivationCodeAsync on the
 * retained worker, which reads the parent's code and location, calls ScorecardService off the UI
 * thread and stores the reply in VerificationResponse. It then calls the parent's
 * OnValidateCodeTask* hooks in order: Starting, then Error or nothing, then Completed, then Result
 * only on success. The worker owns the cancellation source, and destroying the worker cancels any
 * run in flight.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.MobileAnalytics;
using SolsaVia.Services;
using Google.Android.Material.Snackbar;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Xamarin.Essentials;
using SupportFrag = AndroidX.Fragment.App.Fragment;

namespace SolsaVia.MyGolf.Mobile.UI.Scorecards
{
    public partial class ActivateDigitalScorecardCodeFragment : BaseFragment
    {
        /// <summary>
        /// Headless child fragment that keeps the verification task alive across configuration
        /// changes.
        /// </summary>
        private class WorkerFragment : BaseFragment
        {
            /// <summary>
            /// Set at the start of each run and cleared in the finally block of that run.
            /// Cancelling it is also what lets a new run start while an old one winds down.
            /// </summary>
            private CancellationTokenSource _verifyCodeTaskCancellation;
            private Task<VerifyScorecardActivationCodeResponse> _verifyCodeTask;

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);

                // Prevent the fragment from being destroyed and recreated when changing orientation.
                RetainInstance = true;
            }

            /// <summary>
            /// Cancels a pending verification so no callbacks reach a parent that is going away.
            /// </summary>
            public override void OnDestroy()
            {
                base.OnDestroy();

                CancelFeePaymentsTask();
            }

            /// <param name="showProgress">
            /// Determines whether the progress indicator is activated while verifying the activation code
            /// with the services API.
            /// </param>
            public async Task ProcessActivationCodeAsync(bool showProgress = true)
            {
                // Ensure only one verification task is running at once.
                if (_verifyCodeTask?.IsCompleted == false &&
                    _verifyCodeTaskCancellation?.IsCancellationRequested == false)
                {
                    // A run is already in flight and nobody has cancelled it, so this call is
                    // dropped. Once the last run has finished, the source is null, the second test
                    // fails, and a new run is allowed.
                    return;
                }

                // Holds the source owned by this run. The finally block uses it to dispose only
                // this source, and to clear the field only if no newer run has replaced it.
                _verifyCodeTaskCancellation = new CancellationTokenSource();

                // Verify the activation code with the API. We do this on a separate thread so that
                // the UI thread of the fragment does not block.
                var cancellationToken = _verifyCodeTaskCancellation;

                // Hooks go through the null-conditional operator, so nothing is shown when the
                // worker is not hosted by this parent.
                ParentFragment?.OnValidateCodeTaskStarting(showProgress);

                try
                {
                    // ScorecardService must be assigned before a run starts, because it is called
                    // from this background task.
                    _verifyCodeTask = Task.Run(() =>
                        ScorecardService.VerifyActivationCode(ParentFragment._activationCode,
                                                                            ParentFragment._currentLocation?.Latitude,
                                                                            ParentFragment._currentLocation
                                                                                ?.Longitude,
                                                                            _verifyCodeTaskCancellation.Token));

                    var result = await _verifyCodeTask;

                    // Stored before the finally block runs, so OnValidateCodeTaskResult can read
                    // it once Completed has run.
                    VerificationResponse = result;
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (SolsaVia.Services.UnauthorizedAccessException)
                {
                    // Login is required first, and the callback reruns the same verification with
                    // the same showProgress.
                    SecurityManager.RequireLogin(async () => await ProcessActivationCodeAsync(showProgress));
                    return;
                }
                catch (ServiceUnreachableException)
                {
                    // Unreachable service: the parent shows a snackbar whose Retry action calls
                    // this method again.
                    ParentFragment?.OnValidateCodeTaskError(callback: async () =>
                    {
                        await ProcessActivationCodeAsync(showProgress);
                    });
                    return;
                }
                catch (Exception e)
                {
                    // API errors show the server's message; any other failure shows the default
                    // message.
                    if (e is ApiServiceException apiException)
                    {
                        ParentFragment?.OnValidateCodeTaskError(errorMessage: apiException.Message);
                    }
                    else
                    {
                        ParentFragment?.OnValidateCodeTaskError();
                    }
                    return;
                }
                finally
                {
                    // Ensure another verification can be initiated if needed.
                    if (cancellationToken == _verifyCodeTaskCancellation)
                    {
                        // Example: run A is cancelled and run B starts, replacing the field. When
                        // A finishes, its local source differs from the field, so B's source is
                        // left in place.
                        _verifyCodeTaskCancellation = null;
                    }

                    cancellationToken.Dispose();

                    // Called on every exit path, including cancellation, so the progress indicator
                    // can be hidden.
                    ParentFragment?.OnValidateCodeTaskCompleted(showProgress);
                }

                // Reached only when the call succeeded; every catch block returns before this
                // line.
                ParentFragment?.OnValidateCodeTaskResult();
            }

            /// <summary>
            /// Requests cancellation of the current verification, if any.
            /// </summary>
            public void CancelFeePaymentsTask()
            {
                _verifyCodeTaskCancellation?.Cancel();
            }

            public IList<FeePaymentReceipt> FeePayments { get; private set; }

            public bool IsRunningFeePaymentsTask
            {
                // True only while a verification task exists and has not finished.
                get { return _verifyCodeTask?.IsCompleted == false; }
            }


            public VerifyScorecardActivationCodeResponse VerificationResponse { get; set; }


            /// <summary>
            /// The hosting fragment, or null when the parent is of another type.
            /// </summary>
            private ActivateDigitalScorecardCodeFragment ParentFragment
            {
                get { return base.ParentFragment as ActivateDigitalScorecardCodeFragment; }
            }

            // Services provider.

            public ITeeBookingService TeeBookingService { get; set; }

            public IScorecardService ScorecardService { get; set; }
        }

        // Scroll handler for a RecyclerView.
        private class RecyclerViewOnScrollListener : RecyclerView.OnScrollListener
        {
            /// <summary>
            /// Called on each scroll event; a null handler is ignored.
            /// </summary>
            private readonly Action<RecyclerView, int, int> _handler;

            public RecyclerViewOnScrollListener(Action<RecyclerView, int, int> handler)
            {
                _handler = handler;
            }

            public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
            {
                base.OnScrolled(recyclerView, dx, dy);

                _handler?.Invoke(recyclerView, dx, dy);
            }
        }
    }
}
