/*
 * Books or changes a tee time passed in as a JSON Booking. On first start the timeslot is locked,
 * and OnDestroy unlocks it. Adding a player or changing a payee recalculates the fee, which sets
 * the entries, the ticket id and the member's total. Saving may confirm at once, ask for payment
 * through NewPaymentMethodActivity, or show a reason for failure. The payment page and the payee
 * picker both report back through OnActivityResult, told apart by request code.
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
using Macaron.Utilities;
using AndroidX.RecyclerView.Widget;
using Newtonsoft.Json;
using SolsaVia.Core.Entities;
using SolsaVia.Services;

namespace SolsaVia.MyGolf.Mobile.UI.Bookings
{
    /// <summary>
    /// A signed-in member books a tee time, or changes a booking: the member plays in the first
    /// free place, other players are found by name for the empty places, and where the club lets
    /// players pay for each other the payee of each fee is chosen. Saving pays with the stored card,
    /// or in the payment page when there is none.
    /// </summary>
    public class MemberBookingFragment : BaseFragment
    {
        /// <summary>
        /// Request codes that OnActivityResult uses to tell the payment page's result from the
        /// payee picker's.
        /// </summary>
        private const int NewPaymentMethodRequest = 1;
        private const int PayeeRequest = 2;
        private const string BookingAlertDialogTag = "solsavia.bookingAlertDialog";

        private Booking _booking;
        /// <summary>
        /// Null until the first fee calculation, and replaced on each later one; payee choices and
        /// the total come from it.
        /// </summary>
        private BookingFee _fee;
        private BookingEntryAdapter _adapter;
        private TextView _dateText;
        private TextView _totalText;
        private Button _bookButton;
        private ProgressBar _progressBar;
        private RecyclerView _recyclerView;

        public ITeeBookingService TeeBookingService { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The "solsavia.booking" extra must be present, and a booking without entries starts
            // with an empty list.
            _booking = JsonConvert.DeserializeObject<Booking>(Activity.Intent.GetStringExtra("solsavia.booking"));
            _booking.Entries = _booking.Entries ?? new List<BookingEntry>();

            // A new booking has no place the member may change yet: the member takes the first free one.
            var profile = SecurityManager.User.Profile;
            if (!_booking.Entries.Any(e => e.IsEditable))
                AddEntry(int.Parse(SecurityManager.User.UserId), profile.Name, profile.FirstName, profile.LastName, profile.Email);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_member_booking, container, false);

            _dateText = view.FindViewById<TextView>(Resource.Id.date_textView);
            _totalText = view.FindViewById<TextView>(Resource.Id.total_value);
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);
            _bookButton = view.FindViewById<Button>(Resource.Id.book_button);
            _bookButton.Click += OnBookButtonClick;

            // One row per place up to MaxPlayerCount; empty rows start a player search.
            _adapter = new BookingEntryAdapter(_booking.MaxPlayerCount);
            _adapter.ItemClicked += OnEmptyEntryClicked;
            _adapter.PayeeItemClicked += OnPayeeItemClicked;
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            _recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            _recyclerView.SetAdapter(_adapter);

            return view;
        }

        public override async void OnStart()
        {
            base.OnStart();

            _dateText.Text = GetString(Resource.String.booking_date, _booking.Date.ToJavaDate());
            // Rebinding on every start shows entries and fees that changed while the fragment was
            // stopped.
            _adapter.SetBookingEntries(_booking.Entries, _fee);

            // Locking and pricing happen once; a later start with a fee already known does
            // neither.
            if (IsFirstRun && _fee == null)
            {
                // Locks only this timeslot; the next line prices the booking whether or not the
                // lock succeeded.
                await ServiceCalls.RunAsync(View, SecurityManager, () => TeeBookingService.LockTimeslotsAsync(new[] { _booking.TimeslotId }, _booking.ClubId, null, null, CancellationToken.None));
                await CalculateFeeAsync();
            }
        }

        public override async void OnDestroy()
        {
            base.OnDestroy();

            // Leaving the screen releases the tee time for others.
            try
            {
                // Any failure here is ignored, because the screen is already gone and has nowhere
                // to show it.
                await TeeBookingService.UnlockTimeslotsAsync(_booking.ClubId, null, CancellationToken.None);
            }
            catch (Exception)
            {
            }
        }

        public override async void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // A cancelled activity or one with no data changes nothing.
            if (resultCode != (int)Result.Ok || data == null)
                return;

            if (requestCode == PayeeRequest)
            {
                var payee = JsonConvert.DeserializeObject<Payee>(data.GetStringExtra("solsavia.payee"));
                // _payeePlayerNumber was set by OnPayeeItemClicked just before the picker opened,
                // so it names the row being changed.
                var entry = TeebookingHelper.ResolveAndAssignPayee(_booking, _fee, payee, _payeePlayerNumber);
                // An email already on the entry is kept; otherwise it takes the payee's email.
                entry.PlayerEmail = entry.PlayerEmail ?? payee.Email;
                await CalculateFeeAsync();
            }
            else if (requestCode == NewPaymentMethodRequest)
            {
                var url = data.GetStringExtra("solsavia.url");
                var signature = data.GetStringExtra("solsavia.signature");
                // The second save, with the url and signature from the payment page; its result
                // goes through SaveAsync like the first.
                await SaveAsync(() => TeeBookingService.SaveBookingAsync(_booking, url, signature, CancellationToken.None));
            }
        }

        /// <summary>
        /// The 1-based player number of the row whose payee is being chosen, kept until the picker
        /// returns.
        /// </summary>
        private int _payeePlayerNumber;

        private void OnPayeeItemClicked(object sender, BookingEntryAdapter.ItemClickedEventArgs e)
        {
            _payeePlayerNumber = e.Position + 1;
            // Uses the payees from the last fee calculation, so it needs _fee to be loaded.
            var intent = new Intent(Context, typeof(AddBookingEntryPayeeActivity))
                .PutExtra("solsavia.eligiblePayees", JsonConvert.SerializeObject(_fee.EligiblePayees))
                .PutExtra("solsavia.playerNumber", _payeePlayerNumber);
            StartActivityForResult(intent, PayeeRequest);
        }

        private void OnEmptyEntryClicked(object sender, BookingEntryAdapter.ItemClickedEventArgs e)
        {
            var index = e.Position + 1;
            // The found player takes the tapped place, e.g. row 2 becomes Index 3, and the fee is
            // recalculated for the new line-up.
            PlayerSearchDialog.Show(this, name => TeeBookingService.FindPlayersAsync(name, _booking.TimeslotId, 10, CancellationToken.None), async player =>
            {
                AddEntry(player.Id, player.Name, player.FirstName, player.LastName, null, index);
                await CalculateFeeAsync();
            });
        }

        /// <summary>
        /// Without an index, the entry takes the lowest free index from 1 to MaxPlayerCount: with
        /// Index 1 and 3 taken and a maximum of 4, it gets 2. A booking with no nine-hole setting
        /// is entered as eighteen holes.
        /// </summary>
        private void AddEntry(int playerId, string name, string firstName, string lastName, string email, int? index = null)
        {
            _booking.Entries.Add(new BookingEntry
            {
                Booked = true,
                Index = index ?? Enumerable.Range(1, _booking.MaxPlayerCount).First(i => _booking.Entries.All(e => e.Index != i)),
                IsEditable = true,
                IsNineHole = _booking.IsNineHole ?? false,
                IsPlayerNameAllowed = true,
                PlayerId = playerId,
                PlayerName = name,
                PlayerFirstName = firstName,
                PlayerLastName = lastName,
                PlayerEmail = email,
            });
        }

        private async Task CalculateFeeAsync()
        {
            _adapter.SetFeeUpdating(-1);
            await ServiceCalls.RunAsync(View, SecurityManager, async () =>
            {
                _fee = await TeeBookingService.CalculateBookingFeeAsync(_booking, CancellationToken.None);
                // The ticket id is kept on the booking, and SaveAsync passes it on to the payment
                // page.
                _booking.TicketId = _fee.TicketId;
            });

            // The fragment may be detached during the await, and then the adapter and views are
            // left as they are.
            if (!IsAdded)
                return;

            _adapter.SetBookingEntries(_booking.Entries, _fee);
            // The member pays the booking fee and the fees charged to them, less what is paid already.
            var charged = _fee?.Entries?.Where(e => e.Charge == null || e.Charge.PayeeKey == BookingFeeEntry.CurrentUserPayeeKey).Sum(e => e.Amount * e.Quantity) ?? 0;
            // Example: fee 10, an uncharged entry of 30 × 1, one charged to the member of 25 × 2
            // and one of 40 charged to someone else give 10 + 80 − paid 20 = 70. A missing fee
            // counts as 0.
            _totalText.Text = ((_fee?.Fee ?? 0) + charged - (_fee?.PaidFee ?? 0)).ToString(GetString(Resource.String.booking_booking_fee_amount_format));
        }

        private async void OnBookButtonClick(object sender, EventArgs e)
        {
            // The first save; when payment is needed, it continues through
            // NewPaymentMethodActivity and OnActivityResult.
            await SaveAsync(() => TeeBookingService.SaveBookingAsync(_booking, true, CancellationToken.None));
        }

        private async Task SaveAsync(Func<Task<BookingState>> save)
        {
            BookingState state = null;
            _progressBar.Visibility = ViewStates.Visible;
            _bookButton.Enabled = false;
            // state stays null when the call fails, because the assignment runs only on success.
            await ServiceCalls.RunAsync(View, SecurityManager, async () => state = await save());

            if (!IsAdded)
                return;

            _progressBar.Visibility = ViewStates.Gone;
            _bookButton.Enabled = true;

            // Only the first entry with a failure reason is shown.
            var failed = state?.Entries?.FirstOrDefault(x => x.BookingFailReason != null);
            if (state == null || failed != null)
            {
                if (failed != null)
                    AlertDialogFragment.Create(failed.BookingFailReason).SetPositiveButton(Android.Resource.String.Ok).Show(FragmentManager, BookingAlertDialogTag);
                // With a null state, the service call's own error handling has already informed
                // the user, so this just returns.
                return;
            }

            // Checked before IsPaymentRequired: a confirmed booking finishes even if payment was
            // flagged.
            if (state.Confirmed)
            {
                var result = new Intent().PutExtra("solsavia.message", Resource.String.book_confirmation);
                Activity.SetResult(Result.Ok, result);
                Activity.Finish();
            }
            else if (state.IsPaymentRequired)
            {
                // The payment page receives the whole booking with the state the service returned.
                state.ClubId = _booking.ClubId;
                state.Date = _booking.Date;
                state.Entries = _booking.Entries;
                state.MaxPlayerCount = _booking.MaxPlayerCount;
                state.TicketId = _booking.TicketId;
                state.TimeslotId = _booking.TimeslotId;

                // The payment page's result comes back as NewPaymentMethodRequest with the url and
                // signature for the second save.
                var intent = new Intent(Context, typeof(NewPaymentMethodActivity)).PutExtra("solsavia.bookingState", JsonConvert.SerializeObject(state));
                StartActivityForResult(intent, NewPaymentMethodRequest);
            }
            else
            {
                // Neither confirmed nor needing payment: the service's message is shown under the
                // payment error title.
                AlertDialogFragment.Create(state.Message).SetTitle(Resource.String.booking_paymentError_title).SetPositiveButton(Android.Resource.String.Ok).Show(FragmentManager, BookingAlertDialogTag);
            }
        }
    }
}
