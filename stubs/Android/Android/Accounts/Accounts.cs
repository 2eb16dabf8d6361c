// Stands in for android.accounts (the account authenticator's response, which only a system account screen hands in).
namespace Android.Accounts
{
    public enum ErrorCode
    {
        Canceled = 4
    }

    public partial class AccountAuthenticatorResponse : Java.Lang.Object
    {
        public void OnRequestContinued() { }

        public void OnResult(Android.OS.Bundle result) { }

        public void OnError(ErrorCode errorCode, string errorMessage) { }
    }
}
