/*
 * Shows an alert dialog with a fixed title and an inflated layout holding a check-in notice and
 * two buttons, and reports the user's choice through a callback. SetHandler stores an Action<bool>
 * and returns the fragment so the call can be chained. The check-in button calls the handler with
 * true and the continue button calls it with false. Until SetHandler is called, the handler is
 * null and button taps do nothing.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Java.Lang;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace SolsaVia.MyGolf.Mobile.UI.Bookings
{
    public class AnnouncementDialogFragment : BaseDialogFragment
    {
        TextView _primaryText, _secondaryText;
        Button _checkInButton, _continueButton;
        Action<bool> _handler;
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var viewMessage = View.Inflate(Context, Resource.Layout.dlgCheckInAnnouncement, null);


            var builder = new AlertDialog.Builder(Context)
                .SetTitle(Resource.String.label_announcement) //title
                .SetView(viewMessage);


            // The dialog is created before its views are looked up, which works because SetView
            // has already attached viewMessage, so wiring those views afterwards still affects the
            // shown dialog.
            var dialog = builder.Create();

            _primaryText = viewMessage.FindViewById<TextView>(Resource.Id.primaryText);
            _primaryText.Text = "To operate safely within public health guidelines, we require you to check-in and register your details upon arrival on-site at a golf club.\n\nThis conforms with the guidelines set by government in response to COVID-19. Keep safe, stay healthy.";

            _secondaryText = viewMessage.FindViewById<TextView>(Resource.Id.secondaryText);
            _secondaryText.Text = "I am not visiting a golf club, I am just using the app.";

            // The check-in choice is wired to the button with the saveButton id.
            _checkInButton = viewMessage.FindViewById<Button>(Resource.Id.saveButton);
            _checkInButton.Click += OnSaveButtonClick;

            _continueButton = viewMessage.FindViewById<Button>(Resource.Id.continueButton);
            _continueButton.Click += OnContinueButtonClick;

            return dialog;
        }

        private void OnPositiveButtonClick(object sender, EventArgs e)
        {
            _handler?.Invoke(true);
        }

        void OnSaveButtonClick(object sender, EventArgs e)
        {
            _handler?.Invoke(true);
        }

        void OnContinueButtonClick(object sender, EventArgs e)
        {
            _handler?.Invoke(false);
        }

        public AnnouncementDialogFragment SetHandler(Action<bool> handler)
        {
            _handler = handler;
            return this;
        }
    }
}
