/*
 * Shows a dialog with two actions for an event registration: create a scorecard, or view the
 * registration details. The registration is serialized to JSON into the fragment arguments by the
 * constructor and read back in OnCreateDialog, so the dialog survives recreation. The create
 * button is enabled only when the registration allows it; otherwise a message explaining why is
 * shown. Each button passes the chosen option and the registration to a handler set through
 * SetHandler. Neither click closes the dialog.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using SolsaVia.Core.Entities.Competitions;
using System;
using Newtonsoft.Json;

namespace SolsaVia.MyGolf.Mobile.UI.Dashboard {
    public class ManageBookingDialogFragment : BaseDialogFragment {
        /// <summary>
        /// The argument key that holds the registration's JSON.
        /// </summary>
        private const string EventRegistrationKey = "solsavia.eventRegistration";
        private EventRegistrationRec _eventRegistration;
        private Button _createScorecardButton;
        private Button _registrationDetailsButton;
        private TextView _createScorecardMessageTextView;
        /// <summary>
        /// This is not saved in the arguments; a recreated dialog has no handler until SetHandler
        /// is called again, and its buttons then do nothing.
        /// </summary>
        private Action<ManageBookingEventArgs> _handler;

        public override Dialog OnCreateDialog(Bundle savedInstanceState) {
            // This reads the arguments from the constructor, or the ones the framework restored.
            _eventRegistration = JsonConvert.DeserializeObject<EventRegistrationRec>(Arguments.GetString(EventRegistrationKey));
            var view = View.Inflate(Context, Resource.Layout.dialog_fragment_manage_booking, null);

            _createScorecardButton = view.FindViewById<Button>(Resource.Id.dialogFragmentManageBookingCreateScorecard);
            _createScorecardButton.Enabled = _eventRegistration.AllowCreateScorecard;
            _createScorecardButton.Click += OnCreateScorecardOptionClicked;

            _createScorecardMessageTextView = view.FindViewById<TextView>(Resource.Id.dialogFragmentManageBookingCreateScorecardMsg);
            // The message text and its visibility both follow the button's enabled state: disabled
            // shows the message, enabled hides it and clears the text.
            _createScorecardMessageTextView.Text = _createScorecardButton.Enabled ? null : GetString(Resource.String.create_scorecard_event_not_active_message);
            _createScorecardMessageTextView.Visibility = _createScorecardButton.Enabled ? ViewStates.Gone : ViewStates.Visible;

            _registrationDetailsButton = view.FindViewById<Button>(Resource.Id.dialogFragmentManageBookingRegistrationDetails);
            _registrationDetailsButton.Click += OnRegistrationDetailsClicked;

            var title = GetString(Resource.String.manage_booking);

            // The inflated layout becomes the body of an AppCompat alert dialog. The dialog has no
            // buttons of its own, only the ones in the layout.
            return new AndroidX.AppCompat.App.AlertDialog.Builder(Context)
                .SetTitle(title)
                .SetView(view)
                .Create();
        }

        /// <summary>
        /// The framework recreates the dialog through this constructor; the registration comes
        /// back from the arguments.
        /// </summary>
        public ManageBookingDialogFragment() {
        }

        /// <summary>
        /// The registration is kept in the arguments, so a framework recreation of the dialog gets
        /// it back.
        /// </summary>
        public ManageBookingDialogFragment(EventRegistrationRec eventRegistration) {
            Arguments = new Bundle();
            Arguments.PutString(EventRegistrationKey, JsonConvert.SerializeObject(eventRegistration));
        }

        /// <summary>
        /// It returns this so it can be chained after the constructor, for example new
        /// ManageBookingDialogFragment(reg).SetHandler(h).
        /// </summary>
        public ManageBookingDialogFragment SetHandler(Action<ManageBookingEventArgs> handler) {
            _handler = handler;
            return this;
        }
        
        private void OnCreateScorecardOptionClicked(object sender, System.EventArgs e) { 
            // The handler gets the registration that was deserialized from the arguments, not the
            // object passed to the constructor.
            _handler?.Invoke(new ManageBookingEventArgs(DialogOptions.CreateScorecard){EventRegistration = _eventRegistration});
        }
        
        private void OnRegistrationDetailsClicked(object sender, System.EventArgs e) { 
            _handler?.Invoke(new ManageBookingEventArgs(DialogOptions.RegistrationDetails){EventRegistration = _eventRegistration});
        }

        public enum DialogOptions {
            CreateScorecard,
            RegistrationDetails
        }

        /// <summary>
        /// This carries which button was pressed and the registration it applies to.
        /// </summary>
        public class ManageBookingEventArgs : System.EventArgs {
            public ManageBookingEventArgs(DialogOptions selected) {
                SelectedOption = selected;
            }

            public DialogOptions SelectedOption { get; set; }
            public EventRegistrationRec EventRegistration { get; set; }
        }
    }
}
