/*
 * Shows one green-fee receipt as a single block of text. The payment id comes from the starting
 * intent, where ReceiptsFragment puts it. The service loads the details once, and each fee becomes
 * one formatted line under the club name and paid date. A total line follows with card type and
 * status, then the activation code.
 */
using System.Linq;
using System.Threading;
using Android.OS;
using Android.Views;
using Android.Widget;
using SolsaVia.Core.Entities;
using SolsaVia.MyGolf.Mobile.UI.Bookings;
using SolsaVia.Services;

namespace SolsaVia.MyGolf.Mobile.UI.GreenFeePayments
{
    /// <summary>
    /// One green-fee payment: club, date, fees, total and the activation code for a digital
    /// scorecard.
    /// </summary>
    public class ReceiptDetailFragment : BaseFragment
    {
        private FeePaymentReceipt _receipt;
        private TextView _receiptText;

        public ITeeBookingService TeeBookingService { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_receipt_detail, container, false);
            _receiptText = view.FindViewById<TextView>(Resource.Id.receipt_text);
            return view;
        }

        public override async void OnStart()
        {
            base.OnStart();
            Activity.SetTitle(Resource.String.receipt_title);

            // Reloading is skipped on later OnStart calls once the receipt has been fetched.
            if (_receipt != null)
                return;

            // A missing extra gives payment id 0, and that value is still sent to the service.
            var paymentId = Activity.Intent.GetIntExtra("solsavia.greenFeePaymentId", 0);
            await ServiceCalls.RunAsync(View, SecurityManager, async () =>
            {
                _receipt = await TeeBookingService.GetFeePaymentReceiptDetails(paymentId, CancellationToken.None);
                var format = GetString(Resource.String.booking_booking_fee_amount_format);
                // A fee with no quantity counts as 1 and a missing amount shows as 0; a receipt
                // with no fee list gives no fee lines.
                var fees = _receipt.Fees?.Select(f => GetString(Resource.String.receipt_fee_line, f.Quantity ?? 1, f.Description, (f.Amount ?? 0).ToString(format))) ?? Enumerable.Empty<string>();
                // string.Join writes null parts as empty text, so a missing paid date leaves an
                // empty line instead of failing.
                _receiptText.Text = string.Join("\n", new[]
                {
                    _receipt.ClubName,
                    _receipt.PaidDate?.ToString("d MMMM yyyy HH:mm"),
                    string.Join("\n", fees),
                    GetString(Resource.String.receipt_total, (_receipt.Amount ?? 0).ToString(format), _receipt.CardType, _receipt.Status),
                    GetString(Resource.String.receipt_activation_code, _receipt.DigitalScorecardActivationCode),
                });
            });
        }
    }
}
