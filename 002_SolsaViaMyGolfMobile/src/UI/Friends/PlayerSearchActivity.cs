/*
 * Android screen that lets the user search golf players by name, narrowed by a club or a country,
 * and then add or remove them as friends, open their dashboard, or return them to the caller as a
 * scorecard attester. Searches run in a retained, view-less WorkerFragment that waits a delay
 * before each request, cancels any earlier pending one, and reports back through RunOnUiThread
 * callbacks that show the progress bar, bind results or show an error snackbar. Because the
 * fragment outlives configuration changes, the activity finds it again by tag in OnCreate and
 * rebinds its stored Results, while the progress bar state travels in the saved instance bundle.
 * Club and country filters are picked in separate activities started for result, and their answers
 * flow back through OnActivityResult into the adapter and a new search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Autofac;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Interop;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.Environment.Configuration;
using SolsaVia.MobileAnalytics;
using SolsaVia.MyGolf.Mobile.DroidConfiguration;
using SolsaVia.MyGolf.Mobile.UI.Dashboard;
using SolsaVia.MyGolf.Mobile.Utils;
using SolsaVia.Services;
using Google.Android.Material.Snackbar;
using Macaron.Widgets;
using Newtonsoft.Json;

// ReSharper disable StringLiteralTypo
namespace SolsaVia.MyGolf.Mobile.UI.Friends
{
    [Activity(Theme = "@style/Theme.MyGolf.Search")]
    public class PlayerSearchActivity : SubActivity
    {
        /// <summary>
        /// Bundle key under which OnSaveInstanceState stores the progress bar's ViewStates as an
        /// int, read back in OnCreate.
        /// </summary>
        private const string ProgressBarVisibilityKey = "solsavia.progressBarVisibility";
        /// <summary>
        /// Tag used both to add the worker fragment and to find the retained instance again after
        /// the activity is recreated.
        /// </summary>
        private const string WorkerTag = "WorkerFragment";

        /// <summary>
        /// Request codes passed to StartActivityForResult; OnActivityResult switches on them to
        /// tell a club pick (0) from a country pick (1).
        /// </summary>
        private const int SearchRequest = 0;
        /// <summary>
        /// Custom snackbar duration in milliseconds, so the undo prompt stays up for three seconds.
        /// </summary>
        private const int UndoDuration = 3000;
        private const int CountrySearchRequest = 1;

        private ImageButton _clearButton;
        private Snackbar _errorSnackbar;
        private Snackbar _undoSnackbar;
        private ViewGroup _mainLayout;
        private ProgressBar _progressBar;
        private EditText _searchEditText;
        private RecyclerView _searchRecyclerView;
        private WorkerFragment _workerFragment;
        /// <summary>
        /// Club filter; OnStart fills it with the user's home club unless the profile country is
        /// Norway, and a club search result replaces it.
        /// </summary>
        private Club _selectedClub;

        /// <summary>
        /// Country filter; defaults in OnStart to the profile's country and is replaced by a
        /// country search result. Its Code is sent with every name search.
        /// </summary>
        private InteropCountry _selectedCountry;

        /// <summary>
        /// Read from the launching intent; when true the screen works as an attester picker for
        /// scorecards instead of a friends search.
        /// </summary>
        private bool _disableFriends;
        private bool _enableCountryFilter;

        /// <summary>
        /// View-less fragment holding the search state and the service calls, so an in-flight
        /// request and its Results survive activity recreation. It reaches back into the activity
        /// only through the Activity property, which may be null while detached.
        /// </summary>
        class WorkerFragment : BaseFragment
        {
            /// <summary>
            /// Shared between FindPlayersAsync and FindInteropPlayerAsync: starting either one
            /// cancels the pending request of the other.
            /// </summary>
            private Task<FindPlayersResponse> _findTask;
            private CancellationTokenSource _findTaskCancellation;

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);

                // Keeps this instance across configuration changes; without it Results and the
                // pending task would be lost on rotation and OnCreate could not rebind them.
                RetainInstance = true;
            }

            public override void OnDestroy()
            {
                base.OnDestroy();

                // Cancels any pending search when the fragment is finally destroyed, so no
                // callback is posted to a gone activity.
                _findTaskCancellation?.Cancel();
            }

            /// <summary>
            /// Called on every text edit, on the clear button and before a new search; a search
            /// still in its delay simply returns.
            /// </summary>
            public void CancelFindTask()
            {
                _findTaskCancellation?.Cancel();
            }

            /// <summary>
            /// Debounced name search: each call cancels the previous one, waits the profile's
            /// request delay, then queries the service and posts starting, completed and result or
            /// error callbacks to the UI thread in that order.
            /// </summary>
            public async Task FindPlayersAsync(string name, bool isCasualGolfer, int? clubId)
            {
                _findTaskCancellation?.Cancel();

                CancellationTokenSource findTaskCancellation = (_findTaskCancellation = new CancellationTokenSource());

                try
                {
                    // Falls back to 2000 ms when the user, profile or delay is missing. If a later
                    // call or CancelFindTask cancels the token here, the method returns before
                    // OnFindTaskStarting, so the progress bar is never shown for that call.
                    await Task.Delay(SecurityManager?.User?.Profile?.GetRequestDelay() ?? 2000, findTaskCancellation.Token);
                }
                catch (TaskCanceledException)
                {
                    return;
                }

                Activity?.RunOnUiThread(() =>
                {
                    Activity?.OnFindTaskStarting();
                });

                try
                {
                    // Country code is read from the activity at the moment the request is built,
                    // so a country chosen during the delay is still used.
                    SearchParameters searchParams = new SearchParameters
                    {
                        SearchText = name,
                        ClubId = clubId,
                        CountryCode = Activity._selectedCountry?.Code,
                        IsCasualGolferSearch = isCasualGolfer
                    };

                    // Task.Run unwraps the inner task, giving a Task<FindPlayersResponse>.
                    // Scorecard mode searches through ScorecardService; friends mode through
                    // MyGolfService.
                    _findTask = Task.Run(() =>
                    {
                        return Activity._disableFriends
                            ? ScorecardService.FindPlayersAsync(searchParams, findTaskCancellation.Token)
                            : MyGolfService.FindPlayersAsync(searchParams, findTaskCancellation.Token);
                    });

                    FindPlayersResponse results = await _findTask;

                    // Stays null when the service returns no response; the adapter is then bound
                    // to null results.
                    Results = results?.FriendSearchResults;
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (SolsaVia.Services.UnauthorizedAccessException)
                {
                    // Hands SecurityManager a callback that repeats the same search with the same
                    // arguments, and returns without touching Results.
                    SecurityManager.RequireLogin(async () => { await FindPlayersAsync(name, isCasualGolfer, clubId); });
                    return;
                }
                catch (Exception ex)
                {
                    Activity?.RunOnUiThread(() => Activity?.OnFindTaskError(ex));
                    return;
                }
                finally
                {
                    // Only clears the shared field if it still belongs to this call; a newer call
                    // may already have put its own source there, which must stay cancellable.
                    if (findTaskCancellation == _findTaskCancellation)
                    {
                        _findTaskCancellation = null;
                    }

                    findTaskCancellation.Dispose();

                    // Runs on every exit after the delay, including cancel, login and error paths,
                    // so the progress bar is always hidden once it was shown.
                    Activity?.RunOnUiThread(() =>
                    {
                        Activity?.OnFindTaskCompleted();
                    });
                }

                // Reached only on success. It is posted after OnFindTaskCompleted, so the UI hides
                // the progress bar first and then binds the new Results.
                Activity?.RunOnUiThread(() => Activity?.OnFindTaskResult());
            }

            /// <summary>
            /// Adds the player as a friend with no cancellation; on success the activity finishes
            /// with the player's name, errors show a snackbar, and an unauthorized answer retries
            /// after login.
            /// </summary>
            public async Task FriendsAsync(FriendSearchResult result)
            {
                try
                {
                    await Task.Run(() =>
                    {
                        return MyGolfService.FriendAsync(result.Id, CancellationToken.None);
                    });

                    Activity?.RunOnUiThread(() => Activity?.OnFriendTaskResult(result.Name));
                }
                catch (OperationCanceledException)
                {
                }
                catch (SolsaVia.Services.UnauthorizedAccessException)
                {
                    SecurityManager.RequireLogin(async () => await FriendsAsync(result));
                }
                catch (Exception ex)
                {
                    Activity?.RunOnUiThread(() => Activity?.OnFriendTaskError(ex));
                }
            }

            /// <summary>
            /// Mirror of FriendsAsync for removing a friend; success finishes the activity with
            /// isFriend set to false.
            /// </summary>
            public async Task UnfriendsAsync(FriendSearchResult result)
            {
                try
                {
                    await Task.Run(() =>
                    {
                        return MyGolfService.UnfriendAsync(result.Id, CancellationToken.None);
                    });

                    Activity?.RunOnUiThread(() => Activity?.OnUnfriendTaskResult(result.Name));
                }
                catch (OperationCanceledException)
                {
                }
                catch (SolsaVia.Services.UnauthorizedAccessException)
                {
                    SecurityManager.RequireLogin(async () => await UnfriendsAsync(result));
                }
                catch (Exception ex)
                {
                    Activity?.RunOnUiThread(() => Activity?.OnUnfriendTaskError(ex));
                }
            }

            /// <summary>
            /// Same debounce, cancel and callback flow as FindPlayersAsync, but looks one player up
            /// by membership number in the given country through InteropService.
            /// </summary>
            public async Task FindInteropPlayerAsync(string membershipNumber, InteropCountry country)
            {
                _findTaskCancellation?.Cancel();

                CancellationTokenSource findTaskCancellation = (_findTaskCancellation = new CancellationTokenSource());

                try
                {
                    await Task.Delay(SecurityManager?.User?.Profile?.GetRequestDelay() ?? 2000, findTaskCancellation.Token);
                }
                catch (TaskCanceledException)
                {
                    return;
                }

                Activity?.RunOnUiThread(() =>
                {
                    Activity?.OnFindTaskStarting();
                });

                try
                {
                    _findTask = Task.Run(() => InteropService.GetPlayerByLocationAndCode(country.Code, membershipNumber, findTaskCancellation.Token));

                    FindPlayersResponse results = await _findTask;
                    Results = results?.FriendSearchResults;
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (SolsaVia.Services.UnauthorizedAccessException)
                {
                    SecurityManager.RequireLogin(async () => { await FindInteropPlayerAsync(membershipNumber, country); });
                    return;
                }
                catch (Exception ex)
                {
                    Activity?.RunOnUiThread(() => Activity?.OnFindTaskError(ex));
                    return;
                }
                finally
                {
                    if (findTaskCancellation == _findTaskCancellation)
                    {
                        _findTaskCancellation = null;
                    }

                    findTaskCancellation.Dispose();

                    Activity?.RunOnUiThread(() =>
                    {
                        Activity?.OnFindTaskCompleted();
                    });
                }

                Activity?.RunOnUiThread(() => Activity?.OnFindTaskResult());
            }

            /// <summary>
            /// Hides the base property with a typed one; it is null when the fragment is detached,
            /// which is why most callbacks use ?. on it.
            /// </summary>
            private new PlayerSearchActivity Activity => base.Activity as PlayerSearchActivity;
            
            public IList<FriendSearchResult> Results
            {
                get; private set;
            }

            /// <summary>
            /// True only when the configured rule for searching outside the home club is ByCountry;
            /// any missing link in the chain gives false.
            /// </summary>
            public bool ShowSearchHint => (Configurator?.Profile?.Features as MyGolfAppFeatures)?.MemberSearchRules
                ?.SearchOutsideHomeClubRestriction == SearchRestriction.ByCountry;

            public IMyGolfService MyGolfService
            {
                get; set;
            }

            public IInteropService InteropService
            {
                get; set;
            }

            public IScorecardService ScorecardService
            {
                get; set;
            }

            public IDroidConfigurator Configurator
            {
                get; set;
            }
        }

        /// <summary>
        /// Adapts RecyclerView's scroll callback to a delegate so the activity can handle it in a
        /// plain method.
        /// </summary>
        private class RecyclerViewOnScrollListener : RecyclerView.OnScrollListener
        {
            private readonly Action<RecyclerView, int, int> _handler;

            public RecyclerViewOnScrollListener(Action<RecyclerView, int, int> handler)
            {
                _handler = handler;
            }

            public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
            {
                base.OnScrolled(recyclerView, dx, dy);

                _handler?.Invoke(recyclerView, dx, dy);
            }
        }

        /// <summary>
        /// Reads the mode flags, finds or creates the retained worker, inflates the search toolbar
        /// and wires the views. Restored progress state and any retained Results are applied last,
        /// after all views exist.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _disableFriends = Intent.GetBooleanExtra("solsavia.disableFriends", false);

            // The extra disables the filter, so the flag is inverted; it defaults to enabled when
            // the extra is absent.
            _enableCountryFilter = !Intent.GetBooleanExtra("solsavia.disableCountryFilter", false);

            _workerFragment = SupportFragmentManager.FindFragmentByTag(WorkerTag) as WorkerFragment;

            if (_workerFragment == null)
            {
                _workerFragment = new WorkerFragment();

                // Commit is asynchronous, but the instance is already kept in _workerFragment, so
                // the code below can use it at once.
                SupportFragmentManager
                    .BeginTransaction()
                    .Add(_workerFragment, WorkerTag)
                    .Commit();
            }

            SetContentView(Resource.Layout.activity_player_search);

            var toolbar = InitializeToolbar();

            LayoutInflater.FromContext(toolbar.Context).Inflate(Resource.Layout.toolbar_search, toolbar);

            _clearButton = FindViewById<ImageButton>(Resource.Id.player_search_clear_button);
            _clearButton.Click += OnClearButtonClick;

            _mainLayout = FindViewById<ViewGroup>(Resource.Id.player_search_main_layout);
            _progressBar = FindViewById<ProgressBar>(Resource.Id.player_search_progress_bar);

            _searchRecyclerView = FindViewById<RecyclerView>(Resource.Id.player_search_recycler_view);
            _searchRecyclerView.SetLayoutManager(new LinearLayoutManager(this));
            _searchRecyclerView.AddItemDecoration(new SkippingLastDividerItemDecoration(this, Orientation.Vertical));
            _searchRecyclerView.AddOnScrollListener(
                new RecyclerViewOnScrollListener(OnSearchRecyclerViewScrolled));

            _searchEditText = FindViewById<EditText>(Resource.Id.player_search_edit_text);
            _searchEditText.SetSingleLine(true);
            _searchEditText.InputType = InputTypes.ClassText;
            _searchEditText.ImeOptions = ImeAction.Search;
            _searchEditText.EditorAction += OnSearchEditTextEditorAction;
            _searchEditText.TextChanged += OnSearchEditTextTextChanged;
            _searchEditText.RequestFocus();

            if (savedInstanceState != null)
            {
                // Defaults to the bar's current visibility when the key is missing.
                ViewStates progressBarVisibility = (ViewStates)savedInstanceState.GetInt(ProgressBarVisibilityKey,
                    (int)_progressBar.Visibility);

                SetProgressBarVisibilityInternal(progressBarVisibility == ViewStates.Visible);
            }

            // After a rotation the retained fragment may already hold results from before, so they
            // are shown without a new request.
            if (_workerFragment.Results != null)
            {
                OnFindTaskResult();
            }
        }

        /// <summary>
        /// Builds the adapter on first start, fills in default club and country filters, and pushes
        /// the current filters and retained Results into it on every start.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();

            var searchResultsAdapter = CreateAdapterIfNeeded();
            
             var unionCountry = new InteropCountry
            {
                 Name = _workerFragment.Configurator.Profile.Country.ToString(),
                Code = _workerFragment.Configurator.Profile.CountryCode
            };
            // Parses the country name back into the Country enum; for every country except Norway,
            // an empty club filter defaults to the user's first club marked IsHomeClub.
            if (Enum.Parse<Country>(unionCountry.Name) != Country.Norway
                && _selectedClub == null)
            {
                _selectedClub = SecurityManager?.User?.Profile?.Clubs?.FirstOrDefault(c => c.IsHomeClub ?? false);
            }

            if (_selectedCountry == null)
            {
                _selectedCountry = unionCountry;
            }

            searchResultsAdapter.SetClub(_selectedClub, _workerFragment.ShowSearchHint);
            // The second argument is true when the chosen country differs from the profile's
            // country, for example a foreign country code versus the home one.
            searchResultsAdapter.SetSelectedCountry(_selectedCountry,
                _selectedCountry.Code != BaseApp.Profile.CountryCode);
            searchResultsAdapter.SetResults(_workerFragment.Results);
        }

        protected override void OnResume()
        {
            base.OnResume();

            ((App)Application).ComponentContext.Resolve<IMobileAnalytics>().LogScreenView("player_search", "PlayerSearchActivity");
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            outState.PutInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
        }

        /// <summary>
        /// Overridden with an empty body so the base class's implementation is not run for this
        /// screen.
        /// </summary>
        protected override void SetHomeAsCloseIndicator()
        {
        }

        /// <summary>
        /// Cancelled or failed picks are ignored; only Result.Ok is forwarded to the matching
        /// handler.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            switch (requestCode)
            {
                case SearchRequest:
                    if (resultCode == Result.Ok)
                    {
                        OnSearchRequestResult(data);
                    }

                    break;
                case CountrySearchRequest:
                    if (resultCode == Result.Ok)
                    {
                        OnCountrySearchRequestResult(data);
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Applies a club picked in the club search: it is taken only when the result type name
        /// resolves to Club, and then the current text is searched again under the new club.
        /// </summary>
        private async void OnSearchRequestResult(Intent data)
        {
            if (data == null)
            {
                return;
            }

            string resultType = data.GetStringExtra("solsavia.clubSearchResultType");

            if (resultType != null && Type.GetType(resultType) == typeof(Club))
            {
                string name = _searchEditText.Text;

                _selectedClub = JsonConvert.DeserializeObject<Club>(data.GetStringExtra("solsavia.clubSearchResult"));

                CreateAdapterIfNeeded().SetClub(_selectedClub, _workerFragment.ShowSearchHint);

                await _workerFragment.FindPlayersAsync(name, _selectedClub.IsCasualGolfer, _selectedClub?.Id);
            }
        }

        /// <summary>
        /// Applies a country picked in the country search, switches the hint between home-country
        /// and general text, and re-runs a lookup for longer queries.
        /// </summary>
        private async void OnCountrySearchRequestResult(Intent data)
        {
            if (data?.GetStringExtra("solsavia.interopCountry") != null)
            {
                string name = _searchEditText.Text;

                _selectedCountry = JsonConvert.DeserializeObject<InteropCountry>(data.GetStringExtra("solsavia.interopCountry"));

                _searchEditText.Hint = GetString(_selectedCountry.Code == BaseApp.Profile.CountryCode ? Resource.String.player_search_home_country_search_hint : Resource.String.player_search_search_hint);

                CreateAdapterIfNeeded().SetSelectedCountry(_selectedCountry, _selectedCountry.Code != BaseApp.Profile.CountryCode);

                // The membership lookup only runs for text longer than three characters: "1234" is
                // searched, "123" is not.
                if (!string.IsNullOrEmpty(name) && name.Length > 3)
                {
                    await _workerFragment.FindInteropPlayerAsync(name, _selectedCountry);
                }
            }
        }

        /// <summary>
        /// Creates the adapter once and attaches it to the list; later calls return that same
        /// adapter, so its event handlers are subscribed only once.
        /// </summary>
        private PlayerSearchAdapter CreateAdapterIfNeeded()
        {
            var searchResultsAdapter = _searchRecyclerView.GetAdapter() as PlayerSearchAdapter;

            if (searchResultsAdapter != null)
            {
                return searchResultsAdapter;
            }

            searchResultsAdapter = new PlayerSearchAdapter();
            searchResultsAdapter.DisableFriends = _disableFriends;
            searchResultsAdapter.EnableCountryFilter = _enableCountryFilter;
            searchResultsAdapter.Friended += OnPlayerSearchAdapterFriended;
            searchResultsAdapter.PlayerClicked += OnPlayerSearchAdapterPlayerClicked;
            searchResultsAdapter.ClubFilterClicked += OnClubFilterClicked;
            searchResultsAdapter.CountryFilterClicked += Adapter_CountryFilterClicked;

            _searchRecyclerView.SetAdapter(searchResultsAdapter);

            return searchResultsAdapter;
        }

        private void Adapter_CountryFilterClicked(object sender, EventArgs e)
        {
            Intent intent = new Intent(ApplicationContext, typeof(Clubs.CountrySearchActivity));
            StartActivityForResult(intent, CountrySearchRequest);
        }

        /// <summary>
        /// Clearing the text also raises TextChanged, which cancels as well; the explicit cancel
        /// here does the same directly.
        /// </summary>
        private void OnClearButtonClick(object sender, EventArgs e)
        {
            _searchEditText.Text = null;
            _searchEditText.RequestFocus();

            _workerFragment.CancelFindTask();
        }

        /// <summary>
        /// The snackbar action only writes to the console; the removal callback goes to
        /// UndoRemoveFriendSnackbarCallback along with the snackbar.
        /// </summary>
        private void ShowUndoRemoveFriendSnackbar(int duration, FriendSearchResult friendSearchResult, Action removeFriendCallback)
        {
            _undoSnackbar = Snackbar.Make(_mainLayout, GetString(Resource.String.player_search_popup_confirm_remove, friendSearchResult.Name), duration)
                .SetAction(Resource.String.player_search_popup_undo_remove_button, view =>
            {
                Console.WriteLine("Undo remove friend clicked!");
            })
                .SetActionTextColor(ContextCompat.GetColor(this, Resource.Color.color_dg_green));

            _undoSnackbar.AddCallback(new UndoRemoveFriendSnackbarCallback(removeFriendCallback));
            _undoSnackbar.Show();
        }

        /// <summary>
        /// The adapter's toggle: an existing friend gets an undo snackbar whose callback removes
        /// the friendship, anyone else is added as a friend on a thread-pool task.
        /// </summary>
        private void OnPlayerSearchAdapterFriended(object sender, PlayerSearchAdapter.ResultEventArgs e)
        {
            if (e.Result.IsFriend)
            {
                ShowUndoRemoveFriendSnackbar(UndoDuration, e.Result, () =>
                {
                    _workerFragment.UnfriendsAsync(e.Result).ConfigureAwait(false);
                });
            }
            else
            {
                Task.Run(() =>
                {
                    return _workerFragment.FriendsAsync(e.Result);
                });
            }
        }

        /// <summary>
        /// With a country code set, friends mode opens the player's dashboard and scorecard mode
        /// returns an attester; an empty code just returns Ok with no data.
        /// </summary>
        private void OnPlayerSearchAdapterPlayerClicked(object sender, PlayerSearchAdapter.ResultEventArgs e)
        {
            if (!string.IsNullOrEmpty(_selectedCountry.Code))
            {
                if ((!_disableFriends))
                {
                    // Players whose profile may not be viewed are ignored, and the screen stays
                    // open.
                    if (!e.Result.AllowProfileView)
                    {
                        return;
                    }
                    Intent resultIntent = new Intent(this, typeof(DashboardActivity))
                        .PutExtra("solsavia.isFriend", e.Result.IsFriend)
                        .PutExtra("solsavia.userId", e.Result.Id);

                    InteropHelper.ResetBackToCurrentUnionCountry();

                    this.StartActivity(resultIntent); //the previous friend/scorecard page is consider intentional hence moved to front in backstack
                    this.Finish();
                }
                else //scorecard mode only
                {
                    Attester attester = new Attester();
                    // For a foreign player the passport id is 0 and the result Id is the member id.
                    // For a home-country player the Id is the passport id, and a missing member id
                    // becomes 0.
                    if (_selectedCountry.Code != BaseApp.Profile.CountryCode)
                    {
                        attester = new Attester
                        {
                            PassportId = 0,
                            MemberOrNonAffiliateId = e.Result.Id,
                            Name = e.Result.Name,
                            IsInternationalGolfer = e.Result.IsInternationalGolfer
                        };
                    }
                    else
                    {
                        attester = new Attester
                        {
                            PassportId = e.Result.Id,
                            MemberOrNonAffiliateId = e.Result.MemberOrNonAffiliateId ?? 0,
                            Name = e.Result.Name
                        };
                    }

                    // The attester travels back to the caller as JSON under this key.
                    Intent resultIntent = new Intent()
                        .PutExtra("solsavia.player", JsonConvert.SerializeObject(attester));

                    InteropHelper.ResetBackToCurrentUnionCountry();

                    SetResult(Result.Ok, resultIntent);
                    Finish();
                }
            }
            else
            {
                InteropHelper.ResetBackToCurrentUnionCountry();

                SetResult(Result.Ok);
                Finish();
            }
        }

        private void OnClubFilterClicked(object sender, EventArgs e)
        {
            Intent intent = new Intent(this, typeof(Clubs.ClubSearchActivity));
            StartActivityForResult(intent, SearchRequest);
        }

        /// <summary>
        /// Any edit drops a pending search, so a search started by an earlier Search action is
        /// discarded if the user keeps typing during its delay.
        /// </summary>
        private void OnSearchEditTextTextChanged(object sender, TextChangedEventArgs e)
        {
            _workerFragment.CancelFindTask();

            string searchText = _searchEditText.Text;

            // Invisible rather than Gone, so the clear button keeps its space in the toolbar.
            _clearButton.Visibility = string.IsNullOrEmpty(searchText) ? ViewStates.Invisible : ViewStates.Visible;
        }

        /// <summary>
        /// Runs a search only for the keyboard's Search action; it hides the keyboard and clears
        /// focus first.
        /// </summary>
        private void OnSearchEditTextEditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            if (e.ActionId != ImeAction.Search)
                return;

            using (InputMethodManager inputMethodMgr = InputMethodManager.FromContext(this))
            {
                inputMethodMgr.HideSoftInputFromWindow(_searchEditText.WindowToken, HideSoftInputFlags.NotAlways);
            }

            _searchEditText.ClearFocus();

            var searchResultsAdapter = CreateAdapterIfNeeded();

            _workerFragment.CancelFindTask();

            // Fewer than three characters clears the results instead of searching: "ab" clears the
            // list, "abc" starts a search.
            if (string.IsNullOrEmpty(_searchEditText.Text) || _searchEditText.Text.Length < 3)
            {
                searchResultsAdapter.SetResults(null, null);
            }
            else
            {
                searchResultsAdapter.SetQuery(_searchEditText.Text);

                bool isCasualGolfer = _selectedClub != null && _selectedClub.IsCasualGolfer;
                // Runs on the thread pool; the fragment posts its UI callbacks back through
                // RunOnUiThread.
                Task.Run(() =>
                {
                    return _workerFragment.FindPlayersAsync(_searchEditText.Text, isCasualGolfer, _selectedClub?.Id);
                });
            }
        }

        /// <summary>
        /// Hides the keyboard once the user drags the list vertically while a text field has focus;
        /// scrolls made by code are not in the dragging state and are ignored.
        /// </summary>
        private void OnSearchRecyclerViewScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            if (dy != 0 && CurrentFocus is EditText && recyclerView.ScrollState == RecyclerView.ScrollStateDragging)
            {
                using (InputMethodManager imm = InputMethodManager.FromContext(this))
                {
                    imm.HideSoftInputFromWindow(CurrentFocus.WindowToken, HideSoftInputFlags.NotAlways);
                }

                CurrentFocus.ClearFocus();
            }
        }

        private void SetProgressBarVisibilityInternal(bool visible)
        {
            _progressBar.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }

        private void OnFindTaskCompleted()
        {
            SetProgressBarVisibilityInternal(false);
        }

        /// <summary>
        /// API errors show the server's message for longer; unreachable-service errors choose
        /// between service-offline and device-offline text using IsConnected; anything else gets a
        /// generic message.
        /// </summary>
        private void OnFindTaskError(Exception ex)
        {
            if (ex is ApiServiceException)
            {
                _errorSnackbar = Snackbar.Make(_mainLayout, ex.Message, Snackbar.LengthLong);
                _errorSnackbar.Show();
            }
            else if (ex is ServiceUnreachableException)
            {
                // An unreachable error caused by a socket exception shows nothing.
                if (ex?.InnerException?.GetType()?.FullName == "Java.Net.SocketException")
                {
                    return;
                }

                int messageResource = IsConnected ? Resource.String.message_service_offline : Resource.String.message_device_offline;

                _errorSnackbar = Snackbar.Make(_mainLayout, messageResource, Snackbar.LengthShort);
                _errorSnackbar.Show();
            }
            else
            {
                _errorSnackbar = Snackbar.Make(_mainLayout, Resource.String.message_unexpected_error, Snackbar.LengthShort);
                _errorSnackbar.Show();
            }
        }

        /// <summary>
        /// Also called from OnCreate to rebind results the retained fragment kept across a
        /// rotation.
        /// </summary>
        private void OnFindTaskResult()
        {
            CreateAdapterIfNeeded().SetResults(_workerFragment.Results);
        }

        private void OnFindTaskStarting()
        {
            SetProgressBarVisibilityInternal(true);
        }

        /// <summary>
        /// Same choice of message as OnFindTaskError, except the fallback text is specific to
        /// adding a friend and socket causes are not silenced.
        /// </summary>
        private void OnFriendTaskError(Exception ex)
        {
            if (ex is ApiServiceException)
            {
                _errorSnackbar = Snackbar.Make(_mainLayout, ex.Message, Snackbar.LengthLong);
                _errorSnackbar.Show();
            }
            else if (ex is ServiceUnreachableException)
            {
                int messageResource = IsConnected ? Resource.String.message_service_offline : Resource.String.message_device_offline;

                _errorSnackbar = Snackbar.Make(_mainLayout, messageResource, Snackbar.LengthShort);
                _errorSnackbar.Show();
            }
            else
            {
                _errorSnackbar = Snackbar.Make(_mainLayout, Resource.String.player_search_error_friend, Snackbar.LengthShort);
                _errorSnackbar.Show();
            }
        }

        /// <summary>
        /// Adding a friend ends the screen and tells the caller who was added.
        /// </summary>
        private void OnFriendTaskResult(string name)
        {
            Intent resultIntent = new Intent()
                .PutExtra("solsavia.isFriend", true)
                .PutExtra("solsavia.playerName", name);

            SetResult(Result.Ok, resultIntent);
            Finish();
        }

        /// <summary>
        /// No branch for API errors here, so they get the generic unfriend message.
        /// </summary>
        private void OnUnfriendTaskError(Exception ex)
        {
            if (ex is ServiceUnreachableException)
            {
                int messageResource = IsConnected ? Resource.String.message_service_offline : Resource.String.message_device_offline;

                _errorSnackbar = Snackbar.Make(_mainLayout, messageResource, Snackbar.LengthShort);
                _errorSnackbar.Show();
            }
            else
            {
                _errorSnackbar = Snackbar.Make(_mainLayout, Resource.String.player_search_error_unfriend, Snackbar.LengthShort);
                _errorSnackbar.Show();
            }
        }

        private void OnUnfriendTaskResult(string name)
        {
            Intent resultIntent = new Intent()
                .PutExtra("solsavia.isFriend", false)
                .PutExtra("solsavia.playerName", name);

            SetResult(Result.Ok, resultIntent);
            Finish();
        }
    }
}
