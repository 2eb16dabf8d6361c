/*
 * Sends the current and new password to the authentication service when both fields are filled,
 * and disables the button and shows a spinner while the call runs. On success a toast confirms the
 * change and the screen closes. If the service refuses the session, the user is asked to sign in
 * again and the change is retried. Any other failure shows a snackbar and leaves the fields as
 * typed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Snackbar;
using SolsaVia.Services;

namespace SolsaVia.MyGolf.Mobile.UI.Account
{
    /// <summary>
    /// Changes the signed-in member's password: the current one and the new one go to the
    /// authentication service, which checks both; its message is shown when it refuses.
    /// </summary>
    [Activity(Theme = "@style/Theme.MyGolf")]
    public class PasswordActivity : SubActivity
    {
        /// <summary>
        /// Looked up in OnCreate; ChangePasswordAsync and SetBusy read them, so a click can only
        /// come after OnCreate has run.
        /// </summary>
        private EditText _currentPasswordField;
        private EditText _newPasswordField;
        private Button _changePasswordButton;
        private ProgressBar _progressBar;

        /// <summary>
        /// Assigned from outside this class, and must be set before the button is clicked.
        /// </summary>
        public IAuthenticationService AuthenticationService { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetTitle(Resource.String.password_title);
            SetContentView(Resource.Layout.activity_password);
            InitializeToolbar();

            _currentPasswordField = FindViewById<EditText>(Resource.Id.currentPasswordField);
            _newPasswordField = FindViewById<EditText>(Resource.Id.newPasswordField);
            _progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            _changePasswordButton = FindViewById<Button>(Resource.Id.changePasswordButton);
            // Each click starts one change; SetBusy turns the button off until that change ends,
            // so a second click can't send a second request.
            _changePasswordButton.Click += async (sender, e) => await ChangePasswordAsync();
        }

        private async Task ChangePasswordAsync()
        {
            // Both fields are needed; an empty one does nothing, as on the sign-in screen.
            if (string.IsNullOrEmpty(_currentPasswordField.Text) || string.IsNullOrEmpty(_newPasswordField.Text))
                return;

            SetBusy(true);
            try
            {
                await AuthenticationService.ChangePasswordAsync(_currentPasswordField.Text, _newPasswordField.Text, CancellationToken.None);
            }
            catch (SolsaVia.Services.UnauthorizedAccessException)
            {
                // The retry callback runs the whole method again and reads the fields afresh; the
                // finally block still clears the busy state after this return.
                SecurityManager.RequireLogin(async () => await ChangePasswordAsync());
                return;
            }
            catch (Exception ex)
            {
                // A ServiceException's own message is shown as it is; any other error shows the
                // general error while online and the network message while offline.
                var message = ex is ServiceException ? ex.Message : GetString(IsConnected ? Resource.String.error_general : Resource.String.network_unavailable);
                Snackbar.Make(_changePasswordButton, message, Snackbar.LengthLong).Show();
                return;
            }
            finally
            {
                SetBusy(false);
            }

            // Reached only when the call threw nothing, because every catch returns.
            Toast.MakeText(this, Resource.String.password_changed, ToastLength.Long).Show();
            Finish();
        }

        private void SetBusy(bool busy)
        {
            _progressBar.Visibility = busy ? ViewStates.Visible : ViewStates.Gone;
            _changePasswordButton.Enabled = !busy;
        }
    }
}
