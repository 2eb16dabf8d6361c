/*
 * Runs the Google User Messaging Platform consent flow for ads and fetches ads sized to the
 * screen. RequestAdsConsent starts an asynchronous consent-info update. On success, and only if a
 * form is available, it loads the form, stores the form and consent information in the two fields,
 * and shows the form while the status equals ConsentStatusRequired. Dismissing the form re-shows
 * it for as long as that status holds. Failures are written to the console and never rethrown. The
 * nested listener classes wrap C# delegates so UMP's Java callback interfaces can invoke them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Xamarin.Google.UserMesssagingPlatform;
using SolsaVia.Ads;
using SolsaVia.Core.Entities;
using SolsaVia.Environment.Configuration;
using SolsaVia.MyGolf.Mobile.Utils;
using SolsaVia.Services;
using SolsaVia.Utils;
using UserMessagingPlatform = Xamarin.Google.UserMesssagingPlatform.UserMessagingPlatform;



namespace SolsaVia.MyGolf.Mobile.Ads
{
    public class AdRepositoryImpl : AdRepository
    {
        /// <summary>
        /// Compared with IConsentInformation.ConsentStatus; only this value makes the form show or
        /// re-show.
        /// </summary>
        private const int ConsentStatusRequired = 2;

        /// <summary>
        /// Non-null, enforced by the constructor; supplies display metrics and is the context
        /// passed to the UMP calls.
        /// </summary>
        private readonly Context _context;
        private readonly IMyGolfService _myGolfService;

        /// <summary>
        /// Null until a form loads successfully; set in the same callback as
        /// googleUMPConsentInformation, and both display methods require both to be non-null.
        /// </summary>
        private IConsentForm googleUMPConsentForm;

        private IConsentInformation googleUMPConsentInformation;

        /// <summary>
        /// Either argument being null throws ArgumentNullException, so later members never
        /// null-check these fields.
        /// </summary>
        public AdRepositoryImpl(Context context, IMyGolfService myGolfService)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _myGolfService = myGolfService ?? throw new ArgumentNullException(nameof(myGolfService));
        }

        /// <summary>
        /// The cast is outside the try block: a non-Activity argument throws InvalidCastException
        /// to the caller, while null casts to null and returns quietly.
        /// </summary>
        public override void RequestAdsConsent(object current)
        {
            global::Android.App.Activity activity = (global::Android.App.Activity)current;

            if (activity == null)
            {
                return;
            }


            try
            {
                var consentRequestParameters = new ConsentRequestParameters.Builder()
                        .SetTagForUnderAgeOfConsent(false)
                        .Build();

                // Consent information comes from the stored context, not the activity; the
                // activity is only used to host the update request.
                var consentInformation = UserMessagingPlatform.GetConsentInformation(_context);

                // Returns at once; the success and failure listeners run later, after
                // RequestAdsConsent has returned.
                consentInformation.RequestConsentInfoUpdate(
                    activity,
                    consentRequestParameters,

                    new GoogleUMPConsentUpdateSuccessListener(() =>
                    {
                        // The consent information state was updated.
                        // You are now ready to check if a form is available. 
                        if (consentInformation.IsConsentFormAvailable)
                        {
                            // When no form is available nothing further happens, and the fields
                            // keep whatever an earlier load stored.
                            UserMessagingPlatform.LoadConsentForm(_context,
                                   new GoogleUMPFormLoadSuccessListener((f) =>
                                   {
                                       // Both fields must be set before the display call, because
                                       // DisplayAdvertisingConsentFormIfNecessary does nothing
                                       // while either is null.
                                       googleUMPConsentForm = f;
                                       googleUMPConsentInformation = consentInformation;
                                       DisplayAdvertisingConsentFormIfNecessary(activity);
                                   }),
                                   new GoogleUMPFormLoadFailureListener((e) =>
                                   {
                                       // No retry follows; the form stays unloaded until
                                       // RequestAdsConsent is called again.
                                       System.Console.WriteLine("ERROR: Consent management flow: failed in LoadConsentForm with error " + e.Message);
                                   }
                                  )
                            );
                        }
                    }),

                    new GoogleUMPConsentUpdateFailureListener((e) =>
                    {
                        System.Console.WriteLine("ERROR: MainActivity.OnCreate: Consent management flow: failed in RequestConsentInfoUpdate with error " + e.Message);
                    })
                );

            }
            catch (Exception e)
            {
                // Catches only exceptions thrown while building or starting the request; errors
                // from the asynchronous steps arrive through the failure listeners instead.
                System.Console.WriteLine("ERROR: MainActivity.OnCreate: Exception thrown during consent management flow: ", e);
            }
        }

        /// <summary>
        /// Display metrics are read on the calling thread before the service call is moved to the
        /// thread pool. For example, a 1080×2400 screen at 420 dpi passes 1080, 2400 and 420.
        /// Task.Run unwraps the returned task, so awaiting it yields the service's tuple. The token
        /// reaches the service but not Task.Run itself.
        /// </summary>
        protected override async Task<(IList<AdInfo>, DateTime)> GetAdsAsync(CancellationToken cancellationToken)
        {
            var screenWidth = _context.Resources.DisplayMetrics.WidthPixels;
            var screenHeight = _context.Resources.DisplayMetrics.HeightPixels;
            var screenDensity = (int)_context.Resources.DisplayMetrics.DensityDpi;

            return await Task.Run( () => {
                return _myGolfService.GetAdsAsync(screenWidth, screenHeight, screenDensity, cancellationToken);
            });
        }

        /// <summary>
        /// Each listener class derives from Java.Lang.Object so the binding can hand it to Java as
        /// a callback. It forwards the single callback to the delegate given at construction.
        /// </summary>
        private class GoogleUMPConsentUpdateSuccessListener : Java.Lang.Object, IConsentInformationOnConsentInfoUpdateSuccessListener
        {
            private readonly Action _action;

            public GoogleUMPConsentUpdateSuccessListener(Action successAction)
            {
                _action = successAction;
            }

            public void OnConsentInfoUpdateSuccess()
            {
                _action();
            }
        }

        private class GoogleUMPConsentUpdateFailureListener : Java.Lang.Object, IConsentInformationOnConsentInfoUpdateFailureListener
        {
            private readonly Action<FormError> _action;

            public GoogleUMPConsentUpdateFailureListener(Action<FormError> failureAction)
            {
                _action = failureAction;
            }

            public void OnConsentInfoUpdateFailure(FormError error)
            {
                _action(error);
            }
        }

        private class GoogleUMPFormLoadSuccessListener : Java.Lang.Object, UserMessagingPlatform.IOnConsentFormLoadSuccessListener
        {
            private readonly Action<IConsentForm> _action;

            public GoogleUMPFormLoadSuccessListener(Action<IConsentForm> successAction)
            {
                _action = successAction;
            }

            public void OnConsentFormLoadSuccess(IConsentForm consentForm)
            {
                _action(consentForm);
            }
        }

        private class GoogleUMPFormLoadFailureListener : Java.Lang.Object, UserMessagingPlatform.IOnConsentFormLoadFailureListener
        {
            private readonly Action<FormError> _action;

            public GoogleUMPFormLoadFailureListener(Action<FormError> failureAction)
            {
                _action = failureAction;
            }

            public void OnConsentFormLoadFailure(FormError error)
            {
                _action(error);
            }
        }

        /// <summary>
        /// Invoked on every dismissal, whatever the outcome, even though its parameter is named
        /// failureAction.
        /// </summary>
        private class GoogleUMPConsentFormDismissedListener : Java.Lang.Object, IConsentFormOnConsentFormDismissedListener
        {
            private readonly Action<FormError> _action;

            public GoogleUMPConsentFormDismissedListener(Action<FormError> failureAction)
            {
                _action = failureAction;
            }

            public void OnConsentFormDismissed(FormError error)
            {
                _action(error);
            }
        }


        /// <summary>
        /// Shows the form only when a form and its consent information are both stored and the
        /// status still equals ConsentStatusRequired. Exceptions are logged, not thrown.
        /// </summary>
        void DisplayAdvertisingConsentFormIfNecessary(Android.App.Activity activity)
        {
            try
            {
                if (googleUMPConsentForm != null && googleUMPConsentInformation != null)
                {
                    if (googleUMPConsentInformation.ConsentStatus == ConsentStatusRequired)
                    {
                        DisplayAdvertisingConsentForm(activity);
                    }
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine("ERROR: MainActivity.DisplayAdvertisingConsentFormIfNecessary: Exception thrown: ", e);
            }
        }

        /// <summary>
        /// Shows the stored form. The dismissal callback checks the status again and calls this
        /// method once more if consent is still required. The form therefore keeps reappearing
        /// until the status changes, with each repeat started from a callback rather than a loop.
        /// </summary>
        void DisplayAdvertisingConsentForm(Android.App.Activity activity)
        {
            try
            {
                if (googleUMPConsentForm != null && googleUMPConsentInformation != null)
                {
                    googleUMPConsentForm.Show(activity, new GoogleUMPConsentFormDismissedListener((f) =>
                    {
                        // Reads the field, not a captured local, so it sees the consent
                        // information stored by the most recent successful load.
                        if (googleUMPConsentInformation.ConsentStatus == ConsentStatusRequired)
                        {
                            // The user refused to provide consent.
                            System.Console.WriteLine("ERROR: MainActivity.DisplayAdvertisingConsentForm: Consent was dismissed; showing it again because consent is still required.");

                            // Try to re-display.
                            DisplayAdvertisingConsentForm(activity);
                        }
                    }));
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine("ERROR: MainActivity.DisplayAdvertisingConsentForm: Exception thrown: ", e);
            }
        }

    }
}
