/*
 * Builds a green-fee payment from JSON passed in the starting intent. The club's fees are loaded
 * once, and each tap on a fee adds a numbered player entry, after which the service recalculates
 * the total. PayAsync handles both the direct save and the save that follows the payment page. It
 * finishes the activity with the payment id when the result is confirmed. It opens
 * NewPaymentMethodActivity when payment is still required, and the result of that page comes back
 * through OnActivityResult. Any other outcome shows the service's message in a dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using SolsaVia.Core.Entities;
using SolsaVia.MyGolf.Mobile.UI.Bookings;
using SolsaVia.Services;

namespace SolsaVia.MyGolf.Mobile.UI.GreenFeePayments
{
    /// <summary>
    /// Pays green fees at a club that takes them without a booking: each tap on one of the club's
    /// fees adds a player paying it, up to the most players allowed. Paying uses the stored card, or
    /// the payment page when there is none; the result names the payment.
    /// </summary>
    public class GreenFeePaymentDetailsFragment : BaseFragment
    {
        /// <summary>
        /// Request code passed to StartActivityForResult in PayAsync and checked in
        /// OnActivityResult.
        /// </summary>
        private const int NewPaymentMethodRequest = 1;

        private GreenFeePayment _payment;
        private IList<ClubFeeDetail> _fees;
        private ListView _feeList;
        private TextView _playersText;
        private TextView _totalText;
        private Button _payButton;
        private ProgressBar _progressBar;

        public ITeeBookingService TeeBookingService { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // _payment must be set here because OnCreateView reads its date right away.
            _payment = JsonConvert.DeserializeObject<GreenFeePayment>(Activity.Intent.GetStringExtra("solsavia.greenFeePayment"));
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_green_fee_payment, container, false);

            // Shows the payment date as weekday, day and month name, with no year.
            view.FindViewById<TextView>(Resource.Id.date_textView).Text = _payment.Date.ToString("dddd d MMMM");
            _feeList = view.FindViewById<ListView>(Resource.Id.fee_list);
            _feeList.ItemClick += OnFeeItemClick;
            _playersText = view.FindViewById<TextView>(Resource.Id.players_text);
            _totalText = view.FindViewById<TextView>(Resource.Id.total_value);
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);
            _payButton = view.FindViewById<Button>(Resource.Id.pay_button);
            _payButton.Click += OnPayButtonClick;

            return view;
        }

        public override async void OnStart()
        {
            base.OnStart();
            Activity.SetTitle(Resource.String.greenFee_title);

            // OnStart runs each time the fragment becomes visible; fees that are already loaded
            // are not fetched again.
            if (_fees != null)
                return;

            await ServiceCalls.RunAsync(View, SecurityManager, async () =>
            {
                _fees = await TeeBookingService.GetClubFeesAsync(_payment.Date, _payment.ClubId, _payment.CourseId, null, null, null, false, CancellationToken.None);
                var format = GetString(Resource.String.booking_booking_fee_amount_format);
                // The rows are built from _fees in order, so a list position indexes _fees
                // directly in OnFeeItemClick.
                _feeList.Adapter = new ArrayAdapter(Context, Android.Resource.Layout.SimpleListItem1, _fees.Select(f => $"{f.Name} {f.GreenFee.ToString(format)}").ToList());
            });
        }

        public override async void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Only a successful return that carries data leads to a payment; the url and signature
            // from the payment page go to the second save overload.
            if (requestCode == NewPaymentMethodRequest && resultCode == (int)Result.Ok && data != null)
                await PayAsync(() => TeeBookingService.SaveGreenFeePaymentAsync(_payment, data.GetStringExtra("solsavia.url"), data.GetStringExtra("solsavia.signature"), CancellationToken.None));
        }

        private async void OnFeeItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // With a limit of 4 and 4 entries already added, a fifth tap only shows the toast and
            // adds nothing.
            if (_payment.Entries.Count >= _payment.MaxPlayerCount)
            {
                Toast.MakeText(Context, GetString(Resource.String.greenFee_max_players, _payment.MaxPlayerCount), ToastLength.Short).Show();
                return;
            }

            var fee = _fees[e.Position];
            // Index is 1-based and follows the order of taps, so the third fee tapped becomes
            // entry 3.
            _payment.Entries.Add(new GreenFeePaymentEntry
            {
                Index = _payment.Entries.Count + 1,
                Booked = true,
                FeeId = fee.ClubFeeDetailId,
                Amount = fee.GreenFee,
                ClubFeeDescription = fee.Name,
                IsNineHole = !fee.IsEighteenHoles,
            });
            // The whole player list is rebuilt on each tap, one line per entry such as "1. "
            // followed by the fee name.
            _playersText.Text = string.Join("\n", _payment.Entries.Select(x => $"{x.Index}. {x.ClubFeeDescription}"));

            await ServiceCalls.RunAsync(View, SecurityManager, async () =>
            {
                var calculation = await TeeBookingService.CalculatePlayerGreenFees(_payment, CancellationToken.None);
                // A missing fee from the calculation is shown as a zero amount.
                _totalText.Text = (calculation.Fee ?? 0).ToString(GetString(Resource.String.booking_booking_fee_amount_format));
            });
        }

        private async void OnPayButtonClick(object sender, EventArgs e)
        {
            // With no players added, the pay button does nothing.
            if (_payment.Entries.Count == 0)
                return;

            await PayAsync(() => TeeBookingService.SaveGreenFeePaymentAsync(_payment, true, CancellationToken.None));
        }

        private async Task PayAsync(Func<Task<GreenFeePaymentState>> pay)
        {
            // Stays null unless the delegate completes and assigns it; with null, none of the
            // branches below runs.
            GreenFeePaymentState state = null;
            _progressBar.Visibility = ViewStates.Visible;
            _payButton.Enabled = false;
            await ServiceCalls.RunAsync(View, SecurityManager, async () => state = await pay());
            // The fragment may have been detached during the call, and its views and Activity must
            // not be touched then.
            if (!IsAdded)
                return;

            _progressBar.Visibility = ViewStates.Gone;
            _payButton.Enabled = true;

            if (state?.Confirmed == true)
            {
                // A confirmed payment with no id still returns 0 under the id extra.
                Activity.SetResult(Result.Ok, new Intent().PutExtra("solsavia.greenFeePaymentId", state.PaymentId ?? 0));
                Activity.Finish();
            }
            else if (state?.IsPaymentRequired == true)
            {
                // The payment page receives the payment with the state the service returned.
                state.ClubId = _payment.ClubId;
                state.CourseId = _payment.CourseId;
                state.Date = _payment.Date;
                state.Entries = _payment.Entries;
                var intent = new Intent(Context, typeof(NewPaymentMethodActivity))
                    .PutExtra("solsavia.feePaymentType", (int)FeePaymentType.GreenFee)
                    .PutExtra("solsavia.greenfeepaymentState", JsonConvert.SerializeObject(state));
                // The page's answer arrives in OnActivityResult, which saves again with the
                // returned url and signature.
                StartActivityForResult(intent, NewPaymentMethodRequest);
            }
            else if (state != null)
            {
                // Any state that is neither confirmed nor requiring payment is treated as a
                // refusal and its message is shown.
                AlertDialogFragment.Create(state.Message).SetPositiveButton(Android.Resource.String.Ok).Show(FragmentManager, "solsavia.greenFeeAlertDialog");
            }
        }
    }
}
