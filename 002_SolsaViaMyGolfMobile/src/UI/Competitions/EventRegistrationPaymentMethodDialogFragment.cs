/*
 * Shows a payment-method dialog for an event registration. Create serializes the registration
 * state to JSON in the fragment arguments, and OnCreateDialog reads it back to fill a
 * payment-method list, a per-player fee list, and the total and booking-fee labels. Callers chain
 * SetHandler and SetSelectionHandler onto the created fragment. The dismiss button calls the first
 * handler; clicking a payment method closes the dialog and calls the second with whether a member
 * account was chosen.
 */
using System;
using Android.OS;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Competitions;
using Newtonsoft.Json;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using EventHandler = System.EventHandler;
using View = Android.Views.View;

namespace SolsaVia.MyGolf.Mobile.UI.Competitions
{
    public class EventRegistrationPaymentMethodDialogFragment : BaseDialogFragment
    {
        private const string PaymentMethodKey = "solsavia.paymentMethod";
        private const string PaymentMethodMemberAccountKey = "solsavia.paymentMethodMemberAccount";
        private const string BookingStateKey = "solsavia.paymentMethodMemberAccount";

        private Action _handler;
        private Action<bool> _selectionHandler;

        /// <summary>
        /// A null state leaves the arguments empty, so the dialog is built with no state: it shows
        /// no total and a booking fee of 0. RetainInstance keeps this fragment object, and with it
        /// the handler fields set after Create, across configuration changes.
        /// </summary>
        public static EventRegistrationPaymentMethodDialogFragment Create(EventRegistrationState bookingState)
        {
            var args = new Bundle();

            if (bookingState != null)
                args.PutString(PaymentMethodMemberAccountKey, JsonConvert.SerializeObject(bookingState));

            return new EventRegistrationPaymentMethodDialogFragment
            {
                Arguments = args,
                RetainInstance = true
            };
        }

        public override Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            EventRegistrationState bookingState = null;

            if (Arguments.ContainsKey(PaymentMethodMemberAccountKey))
            {
                bookingState = JsonConvert.DeserializeObject<EventRegistrationState>(Arguments.GetString(PaymentMethodMemberAccountKey));
            }

            var feeAdapter = new LineItemFeeAdapter(bookingState);
            // The payment-method adapter gets a one-element card array only when a card is stored,
            // otherwise null, together with the account.
            var adapter = new EventRegistrationPaymentMethodAdapter(bookingState?.Card != null ? new[] { bookingState?.Card } : null, bookingState?.Account);

            var view = (LinearLayout)View.Inflate(Context, Resource.Layout.dialog_starttee_paymentmethod, null);
            var paymentMethodList = view.FindViewById<RecyclerView>(Resource.Id.paymentMethodList);
            var lineItemFeeList = view.FindViewById<RecyclerView>(Resource.Id.lineItemFeeList);
            var totalFeeText = view.FindViewById<TextView>(Resource.Id.totalFeeText);
            var bookingFeeText = view.FindViewById<TextView>(Resource.Id.bookingFeeText);

            var dlg = new AlertDialog.Builder(Context)
                .SetTitle(Resource.String.title_payment_method)
                .SetView(view)                
                .SetNeutralButton(Resource.String.btn_dismiss, (sender, args) =>
                {
                    _handler?.Invoke();
                })
                .Create();

            // Create has to run before GetButton, because an AlertDialog's buttons exist only
            // after it has been created; without this call the button lookup below would find
            // nothing.
            dlg.Create();

            // The dismiss button stays enabled only when AllowOnlinePayment is true; false, null
            // or a missing state all disable it.
            if (bookingState?.AllowOnlinePayment != true)
                dlg.GetButton((int)Android.Content.DialogButtonType.Neutral).Enabled = false;

            adapter.ItemClicked += OnPaymentMethodAdapterItemClicked;

            // The total is charges plus booking fee, with each counted as 0 when absent. For
            // example, charges of 40 and a booking fee of 2.5 show as the currency symbol followed
            // by 42.5. A total within float.Epsilon of zero leaves the label empty.
            var totalFee = (float)((bookingState?.TotalCharges ?? 0) + (bookingState?.BookingFee ?? 0m));
            totalFeeText.Text = Math.Abs(totalFee) < float.Epsilon ? null : string.Format("{0} {1}", BaseApp.Profile.CurrencySymbol, totalFee);
            // Unlike the total, the booking-fee label is always filled in and falls back to 0 when
            // there is no state.
            bookingFeeText.Text = string.Format(GetString(Resource.String.fmt_bookingfee1), string.Format("{0} {1}", BaseApp.Profile.CurrencySymbol, (float)(bookingState?.BookingFee ?? 0m)));

            paymentMethodList.SetAdapter(adapter);
            paymentMethodList.SetLayoutManager(new LinearLayoutManager(paymentMethodList.Context));

            lineItemFeeList.SetAdapter(feeAdapter);
            lineItemFeeList.SetLayoutManager(new LinearLayoutManager(lineItemFeeList.Context));

            return dlg;
        }

        public EventRegistrationPaymentMethodDialogFragment SetHandler(Action handler)
        {
            _handler = handler;

            return this;
        }

        public EventRegistrationPaymentMethodDialogFragment SetSelectionHandler(Action<bool> handler)
        {
            _selectionHandler = handler;

            return this;
        }

        /// <summary>
        /// The dialog closes before the caller is notified whether the member account was picked.
        /// </summary>
        private void OnPaymentMethodAdapterItemClicked(object sender, EventRegistrationPaymentMethodAdapter.ItemClickedEventArgs e)
        {
            Dismiss();
            _selectionHandler?.Invoke(e.MemberAccount != null);
        }

    }
}
