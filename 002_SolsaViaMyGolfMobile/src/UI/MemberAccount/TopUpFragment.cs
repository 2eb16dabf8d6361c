/*
 * Collects a top-up amount for one member account and pays it with either the account's stored
 * card or a payment page. The account arrives as JSON in the hosting activity's intent, and
 * OnCreate reads it before OnCreateView uses it for the balance, hint and card list. Tapping a
 * payment option validates the amount, then either applies and completes the top-up directly or
 * starts NewPaymentMethodActivity, whose result returns through OnActivityResult. Both paths end
 * in CompleteAsync, which sends the completion call and shows the server's message in a dialog
 * whose OK button finishes the activity.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.TextField;
using Newtonsoft.Json;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.MemberAccounts;
using SolsaVia.MyGolf.Mobile.UI.Bookings;
using SolsaVia.Services;

namespace SolsaVia.MyGolf.Mobile.UI.MemberAccount
{
    using MemberAccount = SolsaVia.Core.Entities.MemberAccounts.MemberAccount;

    /// <summary>
    /// Tops up a member account: the amount, then the stored card or a new card in the payment
    /// page (which can save it for later).
    /// </summary>
    public class TopUpFragment : BaseFragment
    {
        /// <summary>
        /// The request code OnActivityResult checks to recognise the payment page's result.
        /// </summary>
        private const int NewPaymentMethodRequest = 1;

        private MemberAccount _account;
        private TextView _balanceText;
        private EditText _amountEditText;
        private TextInputLayout _amountLayout;
        private ProgressBar _progressBar;

        public IAccountService AccountService { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // This must run before OnCreateView, which reads the account's name, balance, minimum
            // amount and card.
            _account = JsonConvert.DeserializeObject<MemberAccount>(Activity.Intent.GetStringExtra("solsavia.account"));
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_top_up, container, false);

            _balanceText = view.FindViewById<TextView>(Resource.Id.balance_text);
            _balanceText.Text = GetString(Resource.String.topUp_balance, _account.DisplayName, _account.AccountBalance.ToString("0.00"));
            _amountEditText = view.FindViewById<EditText>(Resource.Id.amount_editText);
            _amountLayout = view.FindViewById<TextInputLayout>(Resource.Id.amount_layout);
            _amountLayout.Hint = GetString(Resource.String.topUp_amount_hint, _account.MinimumTopupAmount.ToString("0.00"));
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);

            // The adapter gets the account's stored card. Its clicks report whether to use that
            // card and whether to save a new one.
            var adapter = new TopUpConfirmAmountsAdapter(_account.PaymentCard);
            adapter.ItemClicked += OnPaymentMethodClicked;
            var recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            recyclerView.SetAdapter(adapter);

            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            Activity.SetTitle(Resource.String.topUp_title);
        }

        public override async void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Only an OK result that carries data continues, so a cancelled payment page leaves
            // the screen as it was. The URL and signature the page returns replace the apply step,
            // which is why apply is null here.
            if (requestCode == NewPaymentMethodRequest && resultCode == (int)Result.Ok && data != null)
                await CompleteAsync(null, data.GetStringExtra("solsavia.url"), data.GetStringExtra("solsavia.signature"));
        }

        private async void OnPaymentMethodClicked(object sender, TopUpConfirmAmountsAdapter.ItemClickedEventArgs e)
        {
            // The amount is parsed with invariant culture and must reach the account's minimum.
            // With a minimum of 10.00, "9.99" and "abc" show the error and "10" passes.
            if (!decimal.TryParse(_amountEditText.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out var amount) || amount < _account.MinimumTopupAmount)
            {
                _amountLayout.Error = GetString(Resource.String.topUp_amount_invalid, _account.MinimumTopupAmount.ToString("0.00"));
                return;
            }
            // Clears any error left from an earlier invalid attempt.
            _amountLayout.Error = null;

            // The state is built for both paths, but only the payment-page path serializes it for
            // NewPaymentMethodActivity.
            var state = new ApplyAccountTopUpState { AccountUID = _account.AccountUID, Amount = amount, UseStoredCard = e.UseStoredCard, SaveNewCard = e.SaveNewCard };
            if (e.UseStoredCard)
            {
                // The stored card pays when the top-up is completed without a payment page.
                await CompleteAsync(() => AccountService.ApplyAccountTopup(state.AccountUID, state.Amount, true, false, CancellationToken.None), null, null);
                return;
            }

            var intent = new Intent(Context, typeof(NewPaymentMethodActivity))
                .PutExtra("solsavia.feePaymentType", (int)FeePaymentType.ApplyAccountTopup)
                .PutExtra("solsavia.account.topupState", JsonConvert.SerializeObject(state));
            // The outcome comes back in OnActivityResult under NewPaymentMethodRequest.
            StartActivityForResult(intent, NewPaymentMethodRequest);
        }

        /// <summary>
        /// When apply is given, it runs first and supplies the signature. When apply is null, the
        /// signature passed in is used as is. paymentUri is null on the stored-card path.
        /// </summary>
        private async Task CompleteAsync(Func<Task<ApplyAccountTopUpState>> apply, string paymentUri, string signature)
        {
            // This is set only when both service calls inside the lambda finish. If it stays null,
            // no dialog is shown.
            CompleteTopupResponse response = null;
            _progressBar.Visibility = ViewStates.Visible;
            await ServiceCalls.RunAsync(View, SecurityManager, async () =>
            {
                // On the stored-card path, the signature comes from the apply response rather than
                // from a payment page.
                signature = apply == null ? signature : (await apply()).Signature;
                response = await AccountService.CompleteAccountTopup(_account.AccountUID, paymentUri, signature, CancellationToken.None);
            });
            // The fragment may have been detached during the awaits, so returning here keeps the
            // code from touching its views, FragmentManager or Activity.
            if (!IsAdded)
                return;

            _progressBar.Visibility = ViewStates.Gone;
            // The dialog shows the server's own message, and pressing OK finishes the hosting
            // activity.
            if (response != null)
                AlertDialogFragment.Create(response.Message)
                    .SetTitle(Resource.String.topUp_title)
                    .SetPositiveButton(Android.Resource.String.Ok)
                    .SetHandler((s, args) => Activity.Finish())
                    .Show(FragmentManager, "solsavia.topUpDialog");
        }
    }
}
