/*
 * Loads the member's accounts when the screen is created and lists each one as a text row showing
 * name, type and balance. Tapping a row opens SecondaryActivity with TopUpFragment as its content
 * and passes the tapped account as JSON under "solsavia.account". An unauthorized error asks the
 * member to log in and reloads afterwards. Any other error is shown in a snackbar.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Snackbar;
using SolsaVia.Services;

namespace SolsaVia.MyGolf.Mobile.UI.MemberAccount
{
    /// <summary>
    /// The member's accounts at their clubs, each with its type and balance.
    /// </summary>
    [Activity(Theme = "@style/Theme.MyGolf")]
    public class MemberAccountsActivity : SubActivity
    {
        private ListView _accountsListView;
        private ProgressBar _progressBar;

        /// <summary>
        /// Nothing in this class assigns it, so it must be set before OnCreate reaches the load,
        /// which calls it at once.
        /// </summary>
        public IAccountService AccountService { get; set; }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetTitle(Resource.String.member_accounts_title);
            SetContentView(Resource.Layout.activity_list);
            InitializeToolbar();

            _accountsListView = FindViewById<ListView>(Resource.Id.list);
            _progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);

            await LoadAccountsAsync();
        }

        private async Task LoadAccountsAsync()
        {
            _progressBar.Visibility = ViewStates.Visible;
            try
            {
                var accounts = await AccountService.GetAccounts(null, CancellationToken.None);
                // Balances are formatted with two decimals, so 12.5 shows as 12.50.
                var rows = accounts.Select(a => GetString(Resource.String.member_account_row, a.DisplayName, a.AccountTypeDescription, a.AccountBalance.ToString("0.00"))).ToList();
                _accountsListView.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, rows);
                // e.Position indexes the same account sequence the rows were built from, so row n
                // opens account n.
                _accountsListView.ItemClick += (sender, e) => StartActivity(new Android.Content.Intent(this, typeof(SecondaryActivity)).PutExtra("ContentFragment", typeof(TopUpFragment).FullName).PutExtra("solsavia.account", Newtonsoft.Json.JsonConvert.SerializeObject(accounts.ElementAt(e.Position))));
            }
            catch (SolsaVia.Services.UnauthorizedAccessException)
            {
                // After a successful login the whole load runs again, rebuilding the adapter.
                SecurityManager.RequireLogin(async () => await LoadAccountsAsync());
            }
            catch (Exception ex)
            {
                // A ServiceException carries a message meant for the user. Otherwise the text
                // depends on whether the device is connected.
                var message = ex is ServiceException ? ex.Message : GetString(IsConnected ? Resource.String.error_general : Resource.String.network_unavailable);
                Snackbar.Make(_accountsListView, message, Snackbar.LengthLong).Show();
            }
            finally
            {
                // The spinner is hidden on success, on error and after handing off to login alike.
                _progressBar.Visibility = ViewStates.Gone;
            }
        }
    }
}
