/*
 * Lists the member's green-fee payments as text rows. The first page is loaded once the activity
 * exists. An unauthorized error asks for login and then repeats the load, and any other error
 * shows a snackbar. Tapping a row starts SecondaryActivity for ReceiptDetailFragment with that
 * payment's id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Snackbar;
using SolsaVia.Core.Entities;
using SolsaVia.Services;

namespace SolsaVia.MyGolf.Mobile.UI.GreenFeePayments
{
    /// <summary>
    /// The member's green-fee payments, newest first; a payment opens its receipt.
    /// </summary>
    public class ReceiptsFragment : BaseFragment
    {
        /// <summary>
        /// Only one page is ever requested, so at most 20 payments are listed.
        /// </summary>
        private const int PageSize = 20;

        private ListView _receiptsListView;
        private ProgressBar _progressBar;
        /// <summary>
        /// Starts empty and stays unchanged when a load fails, so it is never null.
        /// </summary>
        private IList<FeePaymentReceipt> _receipts = new List<FeePaymentReceipt>();

        public ITeeBookingService TeeBookingService { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.layout_list, container, false);
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);
            _receiptsListView = view.FindViewById<ListView>(Resource.Id.list);
            _receiptsListView.ItemClick += OnReceiptClick;
            return view;
        }

        public override async void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            Activity.SetTitle(Resource.String.receipts_title);
            await LoadReceiptsAsync();
        }

        private async Task LoadReceiptsAsync()
        {
            _progressBar.Visibility = ViewStates.Visible;
            try
            {
                (_receipts, _) = await TeeBookingService.ListGreenFeePayments(null, PageSize, CancellationToken.None);
                // A payment with no amount or no paid date passes null into that part of the row
                // format.
                var rows = _receipts.Select(r => GetString(Resource.String.receipt_row, r.ClubName, r.PaidDate?.ToString("d MMM yyyy"), r.Amount?.ToString(GetString(Resource.String.booking_booking_fee_amount_format)))).ToList();
                _receiptsListView.Adapter = new ArrayAdapter<string>(Context, Android.Resource.Layout.SimpleListItem1, rows);
            }
            catch (SolsaVia.Services.UnauthorizedAccessException)
            {
                // The load is repeated only after login succeeds; the finally block hides the
                // progress bar first, and the new attempt shows it again.
                SecurityManager.RequireLogin(async () => await LoadReceiptsAsync());
            }
            catch (Exception ex)
            {
                // A service error shows its own message; any other error shows the general error
                // when online and the network message when offline.
                var message = ex is ServiceException ? ex.Message : GetString(((BaseActivity)Activity).IsConnected ? Resource.String.error_general : Resource.String.network_unavailable);
                Snackbar.Make(_receiptsListView, message, Snackbar.LengthLong).Show();
            }
            finally
            {
                _progressBar.Visibility = ViewStates.Gone;
            }
        }

        private void OnReceiptClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The rows were built in the same order as _receipts, so the tapped position picks the
            // matching payment; ReceiptDetailFragment reads the id from the same extra key.
            var intent = new Intent(Context, typeof(SecondaryActivity))
                .PutExtra("solsavia.greenFeePaymentId", _receipts[e.Position].UnattendedFeePaymentId)
                .PutExtra("ContentFragment", typeof(ReceiptDetailFragment).FullName);
            StartActivity(intent);
        }
    }
}
