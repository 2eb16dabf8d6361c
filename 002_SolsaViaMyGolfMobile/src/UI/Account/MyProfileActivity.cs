/*
 * Lets the signed-in member see their profile and change contact and address details. OnCreate
 * finds the views, wires the save button and then loads the profile. The fields are filled only
 * after a successful load, and saving does nothing until one has happened. A save copies the
 * fields into the loaded profile and sends it. It then reloads the user's profile into the
 * security manager, shows a toast and closes the screen. Load and save share one error path, which
 * can run the failed step again after a new login.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Snackbar;
using SolsaVia.Core.Entities;
using SolsaVia.Services;

namespace SolsaVia.MyGolf.Mobile.UI.Account
{
    /// <summary>
    /// The signed-in member's own profile: name, handicap and home club as the union holds them,
    /// and the contact details the member may change. Saving sends them and reloads the user.
    /// </summary>
    [Activity(Theme = "@style/Theme.MyGolf")]
    public class MyProfileActivity : SubActivity
    {
        /// <summary>
        /// Null until the first load succeeds; SaveAsync uses that as its guard.
        /// </summary>
        private PlayerProfile _profile;
        private TextView _nameText;
        private TextView _handicapText;
        private TextView _clubText;
        private EditText _emailField;
        private EditText _phoneField;
        private EditText _address1Field;
        private EditText _address2Field;
        private EditText _cityField;
        private EditText _postalCodeField;
        private Button _saveButton;
        private ProgressBar _progressBar;

        public IMyGolfService MyGolfService { get; set; }
        public IUserService UserService { get; set; }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetTitle(Resource.String.my_profile_title);
            SetContentView(Resource.Layout.activity_my_profile);
            InitializeToolbar();

            _nameText = FindViewById<TextView>(Resource.Id.text_profile_name);
            _handicapText = FindViewById<TextView>(Resource.Id.text_profile_handicap);
            _clubText = FindViewById<TextView>(Resource.Id.text_profile_club);
            _emailField = FindViewById<EditText>(Resource.Id.emailField);
            _phoneField = FindViewById<EditText>(Resource.Id.phoneField);
            _address1Field = FindViewById<EditText>(Resource.Id.address1Field);
            _address2Field = FindViewById<EditText>(Resource.Id.address2Field);
            _cityField = FindViewById<EditText>(Resource.Id.cityField);
            _postalCodeField = FindViewById<EditText>(Resource.Id.postalCodeField);
            _progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            _saveButton = FindViewById<Button>(Resource.Id.saveButton);
            _saveButton.Click += async (sender, e) => await SaveAsync();

            await LoadAsync();
        }

        private async Task LoadAsync()
        {
            SetBusy(true);
            try
            {
                // The screen density in dpi is sent along with the request.
                _profile = await MyGolfService.GetPlayerProfileAsync((int)Resources.DisplayMetrics.DensityDpi, CancellationToken.None);
            }
            catch (Exception ex)
            {
                // The finally block still hides the spinner, and the return leaves the fields
                // empty or as they were.
                OnError(ex, LoadAsync);
                return;
            }
            finally
            {
                SetBusy(false);
            }

            _nameText.Text = _profile.Name;
            _handicapText.Text = GetString(Resource.String.dashboard_handicap_index, _profile.HandicapLabel);
            _clubText.Text = _profile.HomeClubName;
            _emailField.Text = _profile.Email;
            _phoneField.Text = _profile.MobilePhone;
            _address1Field.Text = _profile.Address1;
            _address2Field.Text = _profile.Address2;
            _cityField.Text = _profile.City;
            _postalCodeField.Text = _profile.PostalCode;
        }

        private async Task SaveAsync()
        {
            if (_profile == null)
                return;

            // The edits go into the loaded profile before sending, so after a failed save the
            // object keeps them and a retry sends the same values.
            _profile.Email = _emailField.Text;
            _profile.MobilePhone = _phoneField.Text;
            _profile.Address1 = _address1Field.Text;
            _profile.Address2 = _address2Field.Text;
            _profile.City = _cityField.Text;
            _profile.PostalCode = _postalCodeField.Text;

            SetBusy(true);
            try
            {
                await MyGolfService.UpdatePlayerProfileAsync(_profile, CancellationToken.None);
                // The cached profile is stale now; the user loaded again carries the new details.
                SecurityManager.ExpireCache();
                SecurityManager.User.Profile = await UserService.GetUserProfileAsync(CancellationToken.None);
            }
            catch (Exception ex)
            {
                OnError(ex, SaveAsync);
                return;
            }
            finally
            {
                SetBusy(false);
            }

            Toast.MakeText(this, Resource.String.my_profile_saved, ToastLength.Long).Show();
            // The screen closes only after both the update and the reload succeed.
            Finish();
        }

        private void OnError(Exception ex, Func<Task> retry)
        {
            // Fully qualified because the imported System namespace has a type of the same name.
            // After a new login the failed step runs again.
            if (ex is SolsaVia.Services.UnauthorizedAccessException)
            {
                SecurityManager.RequireLogin(async () => await retry());
                return;
            }

            // A service error shows its own message. Anything else shows a general error, or a
            // no-network message when the device is offline.
            var message = ex is ServiceException ? ex.Message : GetString(IsConnected ? Resource.String.error_general : Resource.String.network_unavailable);
            Snackbar.Make(_saveButton, message, Snackbar.LengthLong).Show();
        }

        private void SetBusy(bool busy)
        {
            _progressBar.Visibility = busy ? ViewStates.Visible : ViewStates.Gone;
            // Disabled while busy, so no save can start during a load or another save.
            _saveButton.Enabled = !busy;
        }
    }
}
