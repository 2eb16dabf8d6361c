/*
 * Sends a visitor check-in for the club chosen in a spinner. Name, phone and email are filled in
 * from the user's profile when the view is first created and can then be edited. The club list
 * loads once from the tee booking service. On save, a non-blank name is required; the check-in
 * goes to the registration service, and on success a confirmation message is returned to the
 * calling activity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.TextField;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.CheckIns;
using SolsaVia.Services;

namespace SolsaVia.MyGolf.Mobile.UI.Bookings
{
    /// <summary>
    /// Registers a visit at a club, as the check-in notice asks, with the details filled in from
    /// the member's profile.
    /// </summary>
    public class CheckInFragment : BaseFragment
    {
        /// <summary>
        /// Null until loaded; spinner position i is _clubs[i], because the spinner is built from
        /// this list in the same order.
        /// </summary>
        private IList<Club> _clubs;
        private Spinner _clubSpinner;
        private EditText _nameEditText;
        private TextInputLayout _nameLayout;
        private EditText _phoneEditText;
        private EditText _emailEditText;
        private Button _saveButton;

        public ITeeBookingService TeeBookingService { get; set; }

        public IRegistrationService RegistrationService { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_check_in, container, false);

            _clubSpinner = view.FindViewById<Spinner>(Resource.Id.club_spinner);
            _nameEditText = view.FindViewById<EditText>(Resource.Id.name_editText);
            _nameLayout = view.FindViewById<TextInputLayout>(Resource.Id.name_layout);
            _phoneEditText = view.FindViewById<EditText>(Resource.Id.phone_editText);
            _emailEditText = view.FindViewById<EditText>(Resource.Id.email_editText);
            _saveButton = view.FindViewById<Button>(Resource.Id.saveButton);
            _saveButton.Click += OnSaveButtonClick;

            var profile = SecurityManager.User?.Profile;
            // Fills the fields only on a fresh creation, so text the user typed and Android
            // restored is not overwritten; with no signed-in profile the fields stay empty.
            if (savedInstanceState == null && profile != null)
            {
                _nameEditText.Text = profile.Name;
                _phoneEditText.Text = profile.PhoneNumber;
                _emailEditText.Text = profile.Email;
            }

            return view;
        }

        public override async void OnStart()
        {
            base.OnStart();
            Activity.SetTitle(Resource.String.checkIn_title);

            // Loads the clubs once, and later starts keep the list and the selected club.
            if (_clubs != null)
                return;

            await ServiceCalls.RunAsync(View, SecurityManager, async () =>
            {
                _clubs = await TeeBookingService.GetAllClubsAsync(CancellationToken.None);
                _clubSpinner.Adapter = new ArrayAdapter(Context, Android.Resource.Layout.SimpleSpinnerItem, _clubs.Select(c => c.Name).ToList());
            });
        }

        private async void OnSaveButtonClick(object sender, EventArgs e)
        {
            // Whitespace-only counts as missing. The error is set on the layout, and it is cleared
            // once the name is valid.
            var valid = !string.IsNullOrWhiteSpace(_nameEditText.Text);
            _nameLayout.Error = valid ? null : GetString(Resource.String.firstName_required);
            // Without the club list there is nothing to pick from, so the save does nothing.
            if (!valid || _clubs == null)
                return;

            // Takes CourseId from the club itself, because this form has no course choice.
            var club = _clubs[_clubSpinner.SelectedItemPosition];
            var checkIn = new VisitorCheckIn
            {
                ClubId = club.Id,
                CourseId = club.CourseId,
                Name = _nameEditText.Text,
                PhoneNumber = _phoneEditText.Text,
                EmailAddress = _emailEditText.Text,
                Purpose = GetString(Resource.String.checkIn_purpose),
            };

            // Disabled during the call so that one tap sends one check-in.
            _saveButton.Enabled = false;
            var saved = await ServiceCalls.RunAsync(View, SecurityManager, () => RegistrationService.CheckIn(checkIn, CancellationToken.None));
            // After the await the fragment may be detached, and then no view or Activity is
            // touched.
            if (!IsAdded)
                return;

            _saveButton.Enabled = true;
            // When the call fails, the button is enabled again and the form stays as typed, ready
            // for another try.
            if (saved)
            {
                Activity.SetResult(Result.Ok, new Intent().PutExtra("solsavia.message", Resource.String.checkIn_confirmation));
                Activity.Finish();
            }
        }
    }
}
