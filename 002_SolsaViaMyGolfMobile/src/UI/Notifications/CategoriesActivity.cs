/*
 * Shows the member's message categories and sends each switch change to the message service. The
 * list is loaded once in OnCreate, and the adapter's ItemChecked handler is attached only after
 * that load. Both load and update failures go through OnError, which either asks for login and
 * retries the failed call or shows a snackbar.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Snackbar;
using SolsaVia.Services;

namespace SolsaVia.MyGolf.Mobile.UI.Notifications
{
    /// <summary>
    /// The message categories the member receives; each switch turns one category on or off.
    /// </summary>
    [Activity(Theme = "@style/Theme.MyGolf")]
    public class CategoriesActivity : SubActivity
    {
        private RecyclerView _categoriesRecyclerView;
        private ProgressBar _progressBar;
        /// <summary>
        /// The load fills this adapter, and its ItemChecked event drives the per-category updates.
        /// </summary>
        private CategoryAdapter _adapter;

        public IMessageService MessageService { get; set; }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetTitle(Resource.String.categories_title);
            SetContentView(Resource.Layout.activity_categories);
            InitializeToolbar();

            _progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            _categoriesRecyclerView = FindViewById<RecyclerView>(Resource.Id.list_categories);
            _categoriesRecyclerView.SetLayoutManager(new LinearLayoutManager(this));
            _adapter = new CategoryAdapter();
            _categoriesRecyclerView.SetAdapter(_adapter);

            await LoadCategoriesAsync();
            // Subscribed after the first binding, so showing the stored states sends nothing.
            _adapter.ItemChecked += async (sender, e) => await SetCategoryEnabledAsync(e.CategoryId, e.Checked);
        }

        private async Task LoadCategoriesAsync()
        {
            _progressBar.Visibility = ViewStates.Visible;
            try
            {
                // The service result replaces the adapter's categories in one call.
                _adapter.SetCategories(await MessageService.GetMessageCategoriesAsync(CancellationToken.None));
            }
            catch (Exception ex)
            {
                // The retry passes this method itself, so after login the whole list is reloaded.
                OnError(ex, LoadCategoriesAsync);
            }
            finally
            {
                // The spinner is hidden whether the load succeeded, failed or was handed to login.
                _progressBar.Visibility = ViewStates.Gone;
            }
        }

        private async Task SetCategoryEnabledAsync(int categoryId, bool enabled)
        {
            try
            {
                await MessageService.SetMessageCategoryEnabledAsync(enabled, categoryId, CancellationToken.None);
            }
            catch (Exception ex)
            {
                // The retry captures this change's id and value, so after login the same switch
                // state is sent again.
                OnError(ex, () => SetCategoryEnabledAsync(categoryId, enabled));
            }
        }

        private void OnError(Exception ex, Func<Task> retry)
        {
            // An unauthorized error is not shown to the member; it leads to login followed by the
            // retry.
            if (ex is SolsaVia.Services.UnauthorizedAccessException)
            {
                SecurityManager.RequireLogin(async () => await retry());
                return;
            }

            // A ServiceException supplies its own message. Otherwise the text depends on whether
            // the device is connected.
            var message = ex is ServiceException ? ex.Message : GetString(IsConnected ? Resource.String.error_general : Resource.String.network_unavailable);
            Snackbar.Make(_categoriesRecyclerView, message, Snackbar.LengthLong).Show();
        }
    }
}
