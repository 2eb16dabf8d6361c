// Stands in for Google's User Messaging Platform (Xamarin.Google.UserMesssagingPlatform): consent information updates succeed and report that no consent form is needed.
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Google.UserMesssagingPlatform
{
    public partial class FormError : Java.Lang.Object
    {
        public string Message { get; set; }
    }

    public partial class ConsentRequestParameters : Java.Lang.Object
    {
        private ConsentRequestParameters() { }

        public partial class Builder : Java.Lang.Object
        {
            public Builder SetTagForUnderAgeOfConsent(bool underAge) => this;

            public ConsentRequestParameters Build() => new ConsentRequestParameters();
        }
    }

    public partial interface IConsentInformationOnConsentInfoUpdateSuccessListener
    {
        void OnConsentInfoUpdateSuccess();
    }

    public partial interface IConsentInformationOnConsentInfoUpdateFailureListener
    {
        void OnConsentInfoUpdateFailure(FormError error);
    }

    public partial interface IConsentFormOnConsentFormDismissedListener
    {
        void OnConsentFormDismissed(FormError error);
    }

    public partial interface IConsentForm
    {
        void Show(Activity activity, IConsentFormOnConsentFormDismissedListener listener);
    }

    public partial interface IConsentInformation
    {
        /// <summary>0 unknown, 1 not required, 2 required, 3 obtained.</summary>
        int ConsentStatus { get; }

        bool IsConsentFormAvailable { get; }

        void RequestConsentInfoUpdate(Activity activity, ConsentRequestParameters parameters, IConsentInformationOnConsentInfoUpdateSuccessListener onSuccess, IConsentInformationOnConsentInfoUpdateFailureListener onFailure);
    }

    public partial class UserMessagingPlatform : Java.Lang.Object
    {
        private static readonly ConsentInformation Information = new ConsentInformation();

        public static IConsentInformation GetConsentInformation(Context context) => Information;

        /// <summary>
        /// Always fails here; the library loads a form when one is available.
        /// </summary>
        public static void LoadConsentForm(Context context, IOnConsentFormLoadSuccessListener onSuccess, IOnConsentFormLoadFailureListener onFailure) =>
            new Handler(Looper.MainLooper).Post(() => onFailure.OnConsentFormLoadFailure(new FormError { Message = "No consent form is available." }));

        public partial interface IOnConsentFormLoadSuccessListener
        {
            void OnConsentFormLoadSuccess(IConsentForm consentForm);
        }

        public partial interface IOnConsentFormLoadFailureListener
        {
            void OnConsentFormLoadFailure(FormError error);
        }

        private sealed class ConsentInformation : Java.Lang.Object, IConsentInformation
        {
            public int ConsentStatus { get; private set; }

            public bool IsConsentFormAvailable => false;

            public void RequestConsentInfoUpdate(Activity activity, ConsentRequestParameters parameters, IConsentInformationOnConsentInfoUpdateSuccessListener onSuccess, IConsentInformationOnConsentInfoUpdateFailureListener onFailure) =>
                new Handler(Looper.MainLooper).Post(() =>
                {
                    // Always 1 here, whatever the arguments; the library's status depends on
                    // region and prior consent.
                    ConsentStatus = 1;
                    onSuccess.OnConsentInfoUpdateSuccess();
                });
        }
    }
}
