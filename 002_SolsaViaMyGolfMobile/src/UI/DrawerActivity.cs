/*
 * Base activity for screens with a side navigation drawer. A subclass sets a layout with toolbar,
 * drawer_layout and nav_view views and then calls InitializeDrawer. That call brands the toolbar,
 * wires an ActionBarDrawerToggle, fills the drawer header with the signed-in user's name and
 * identity, and hides menu entries the profile does not qualify for. Picking a drawer item closes
 * the drawer and then starts another activity, opens a browser or store page, raises
 * DigitalMemberCardClicked for the subclass, or hands logout and profile fetching to a retained,
 * UI-less WorkerFragment. That fragment is kept across configuration changes, so its cached
 * profile and running fetch task persist through rotation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;

using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Browser.CustomTabs;
using AndroidX.Core.View;
using AndroidX.DrawerLayout.Widget;
using AndroidX.Fragment.App;

using Autofac;

using SolsaVia.Core;
using SolsaVia.Core.Entities;
using SolsaVia.Environment.Configuration;
using SolsaVia.MyGolf.Mobile.DroidConfiguration;
using SolsaVia.MyGolf.Mobile.UI.Account;
using SolsaVia.MyGolf.Mobile.UI.Clubs;
using SolsaVia.MyGolf.Mobile.UI.Dashboard;
using SolsaVia.MyGolf.Mobile.UI.Friends;
using SolsaVia.MyGolf.Mobile.UI.GreenFeePayments;
using SolsaVia.MyGolf.Mobile.UI.MemberAccount;
using SolsaVia.MyGolf.Mobile.UI.Notifications;
using SolsaVia.MyGolf.Mobile.UI.Scorecards;
using SolsaVia.MobileAnalytics;
using SolsaVia.Services;

using Google.Android.Material.Navigation;

using Debug = System.Diagnostics.Debug;
using Uri = Android.Net.Uri;

namespace SolsaVia.MyGolf.Mobile.UI {

    /// <summary>
    /// DrawerLayout, DrawerToggle and NavigationView are only assigned in InitializeDrawer, so a
    /// subclass must call it before back presses or configuration changes reach the overrides
    /// below, which dereference them without null checks.
    /// </summary>
    public abstract class DrawerActivity : BaseActivity {
        /// <summary>
        /// Tag used to find the retained worker fragment again after the activity is recreated.
        /// </summary>
        const string WorkerTag = "WorkerFragment";
        const string BrowserAlertErroDialogTag = "BrowserAlertErroDialogTag";
        /// <summary>
        /// Package ids passed to GetLaunchIntentForPackage and also formatted into the store URLs
        /// used when the app cannot be launched.
        /// </summary>
        const string TeeBookingAppId = "com.example.teebooking";
        const string RandaAppId = "com.randa.android";

        protected DrawerLayout DrawerLayout;
        protected ActionBarDrawerToggle DrawerToggle;
        protected NavigationView NavigationView;
        /// <summary>
        /// Read from the user in InitializeDrawer; it picks the toolbar branding and decides
        /// whether the header gets a plain white background.
        /// </summary>
        protected string AppUITheme;

        WorkerFragment _workerFragment;

        /// <summary>
        /// Public delegate field raised when the digital member card drawer item is picked; the
        /// base class only invokes it, and a subclass attaches the handler that actually shows the
        /// card.
        /// </summary>
        public EventHandler<EventArgs> DigitalMemberCardClicked;

        /// <summary>
        /// Must be assigned before InitializeDrawer runs, because SetVisibilityMenuItems reads its
        /// Version for the version menu entry.
        /// </summary>
        public IAppContext AppContext { get; set; }

        /// <summary>
        /// Back first closes an open drawer and only leaves the screen when the drawer is already
        /// closed.
        /// </summary>
        public override void OnBackPressed() {
            if (DrawerLayout.IsDrawerOpen(GravityCompat.Start)) {
                DrawerLayout.CloseDrawer(GravityCompat.Start);
            }
            else {
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// Forwarded to the toggle so the drawer indicator is recomputed for the new configuration.
        /// </summary>
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) {
            base.OnConfigurationChanged(newConfig);
            DrawerToggle.OnConfigurationChanged(newConfig);
        }

        /// <summary>
        /// Every drawer activity gets exactly one worker fragment under WorkerTag.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);

            // After recreation the fragment manager has already restored the retained worker, so
            // it is looked up by tag instead of adding a second instance.
            _workerFragment = SupportFragmentManager.FindFragmentByTag(WorkerTag) as WorkerFragment;
            if (_workerFragment == null) {
                _workerFragment = new WorkerFragment();
                // Commit only schedules the add, so the fragment is attached on a later main-loop
                // pass rather than before this method returns.
                SupportFragmentManager.BeginTransaction().Add(_workerFragment, WorkerTag).Commit();
            }
        }

        /// <summary>
        /// Each resume of any drawer activity logs a screen view under the fixed name "more_menu".
        /// </summary>
        protected override void OnResume() {
            base.OnResume();

            // Track screen views
            ((App) Application).ComponentContext.Resolve<IMobileAnalytics>().LogScreenView("more_menu", nameof(DrawerActivity), null);
        }

        /// <summary>
        /// Requires a signed-in user: SecurityManager.User.Profile and Identity are dereferenced
        /// without null checks further down.
        /// </summary>
        protected virtual void InitializeDrawer() {
            AppUITheme = SecurityManager?.User?.AppUITheme;
            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            // The configurator returns the toolbar to use, which replaces the one found in the
            // layout before it becomes the action bar; the cast assumes the app instance
            // implements IDroidConfigurator.
            toolbar = ((BaseApp.GetInstance() as IDroidConfigurator)).ApplyBrandingFor(AppUITheme, SecurityManager.User.Profile.IsCasualGolfer, toolbar);
            SetSupportActionBar(toolbar);

            // Shows the home indicator that the toggle drives; MainActivity opens the drawer when
            // it is tapped.
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);

            DrawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            // With the slide animation off, the indicator stays the same while the drawer is
            // dragged instead of morphing as it opens.
            DrawerToggle = new ActionBarDrawerToggle(this, DrawerLayout, Resource.String.openNavMenu, Resource.String.closeNavMenu) {
                DrawerSlideAnimationEnabled = false
            };
            // Registering the toggle as listener keeps the indicator state in step with the drawer
            // opening and closing.
            DrawerLayout.AddDrawerListener(DrawerToggle);

            NavigationView = FindViewById<NavigationView>(Resource.Id.nav_view);
            // The handler is attached before the menu is inflated; every FindItem call below
            // depends on the inflated nav_menu.
            NavigationView.NavigationItemSelected += OnNavigationItemSelected;
            NavigationView.InflateMenu(Resource.Menu.nav_menu);

            // Index 0 is the first header view of the navigation view, which holds the account and
            // email text views.
            var header = NavigationView.GetHeaderView(0);

            // The theme check comes first, so an iGolf-themed casual golfer still gets the white
            // header rather than the golfer-indicator background.
            if (AppUITheme == AppUIThemes.iGolf) {
                header.SetBackgroundResource(Android.Resource.Color.White);
            }
            else if (SecurityManager.User?.Profile?.IsCasualGolfer == true) {
                header.SetBackgroundResource(Resource.Drawable.drawer_background_golferindicator);
            }

            var nameTextView = header.FindViewById<TextView>(Resource.Id.text_account);
            var emailTextView = header.FindViewById<TextView>(Resource.Id.text_email);
            nameTextView.Text = SecurityManager.User.Profile.Name;
            emailTextView.Text = SecurityManager.User.Identity.Name;

            // The About title is a format string filled with the profile's union name.
            NavigationView.Menu.FindItem(Resource.Id.nav_about).SetTitle(GetString(Resource.String.nav_about, BaseApp.Profile.TermUnionName));
            Android.Views.IMenuItem friendsMenuItem = NavigationView.Menu.FindItem(Resource.Id.nav_friends);
            // Casual golfers see the partners label on the same friends entry; the entry itself
            // stays visible for everyone.
            var friendsTitle = SecurityManager.User.Profile.IsCasualGolfer ? GetString(Resource.String.nav_myPartners) : GetString(Resource.String.nav_playersAndFriends);
            friendsMenuItem.SetTitle(friendsTitle);

            // Runs last, after inflation and header setup, because it looks up items from the
            // inflated menu.
            SetVisibilityMenuItems();
        }

        /// <summary>
        /// async void because it is an event handler; the drawer is closed first so it is already
        /// sliding away while the chosen screen starts or an awaited step runs.
        /// </summary>
        protected virtual async void OnNavigationItemSelected(object sender, NavigationView.NavigationItemSelectedEventArgs e) {
            DrawerLayout.CloseDrawers();

            switch (e.MenuItem.ItemId) {
                case Resource.Id.nav_about:
                    var aboutIntent = new Intent(this, typeof(AboutActivity));
                    StartActivity(aboutIntent);
                    break;

                case Resource.Id.nav_logout:
                    // Listeners are notified before the worker's awaited logout begins; what
                    // happens after logout is left to SecurityManager.
                    SecurityManager.NotifyLoggingOut();
                    await _workerFragment.LogoutAsync();
                    break;

                case Resource.Id.nav_digitalmembercard:
                    DigitalMemberCardClicked?.Invoke(this, EventArgs.Empty);
                    break;

                case Resource.Id.nav_changePassword:
                    var intentChangePassword = new Intent(this, typeof(PasswordActivity));
                    StartActivity(intentChangePassword);
                    break;

                case Resource.Id.nav_myprofile:
                    var intentMyProfile = new Intent(this, typeof(MyProfileActivity));
                    StartActivity(intentMyProfile);
                    break;

                case Resource.Id.nav_membershipClubs:
                    // Both URLs come from the profile's link table; the clubs page is loaded in
                    // the in-app web screen with its web cache cleared, and the second URL goes
                    // under LogoutUrlKey.
                    var urlGroup = BaseApp.Profile.ResolveLinkUrl(UrlName.MembersClubs);
                    var cisUrl = BaseApp.Profile.ResolveLinkUrl(UrlName.CISClubs);
                    var intentMembershipClubs = new Intent(this, typeof(BrowseWebPageActivity))
                        .PutExtra(Notifications.WebActivityHelper.ScreenTitleKey, GetString(Resource.String.bpt_terms_groupOfClubs))
                        .PutExtra(Notifications.WebActivityHelper.UrlKey, urlGroup)
                        .PutExtra(Notifications.WebActivityHelper.LogoutUrlKey, cisUrl)
                        .PutExtra(Notifications.WebActivityHelper.ClearWebCacheKey, true);
                    StartActivity(intentMembershipClubs);
                    break;

                case Resource.Id.nav_membershipContribs:
                    var intentMemberAccounts = new Intent(this, typeof(MemberAccountsActivity));
                    StartActivity(intentMemberAccounts);
                    break;

                case Resource.Id.nav_competitions:
                    var intentCompetitions = new Intent(this, typeof(CompetitionsListingActivity));
                    StartActivity(intentCompetitions);
                    break;

                case Resource.Id.nav_friends:
                    // Passing false leaves the country filter of the player search enabled.
                    var intentPlayerSearch = new Intent(this, typeof(PlayerSearchActivity)).PutExtra(PlayerSearchFragment.DisableCountryFilterKey, false);
                    StartActivity(intentPlayerSearch);
                    break;

                case Resource.Id.nav_courseSearch:
                    // The course search is told not to include off-course facilities.
                    var intentCourses = new Intent(this, typeof(CoursesActivity)).PutExtra("solsavia.search.includeOffCourseFacilities", false);
                    StartActivity(intentCourses);
                    break;

                case Resource.Id.nav_notifications:
                    var intentNotifications = new Intent(this, typeof(NotificationsActivity));
                    StartActivity(intentNotifications);
                    break;

                case Resource.Id.nav_categories:
                    var intentCategories = new Intent(this, typeof(CategoriesActivity));
                    StartActivity(intentCategories);
                    break;

                case Resource.Id.nav_feedbackForm:
                    var feedbackUrl = BaseApp.Profile.ResolveLinkUrl(UrlName.FeedbackForm);
                    // Browser launch failures are only written to the debug log; the user gets no
                    // message.
                    try {
                        await Xamarin.Essentials.Browser.OpenAsync(feedbackUrl);
                    }
                    catch (Exception ex) {
                        Debug.WriteLine($"{nameof(DrawerActivity)}.{nameof(OnNavigationItemSelected)}: cant launch browser: {ex}");
                    }
                    break;

                case Resource.Id.nav_bookTeeTimes:
                    // GetLaunchIntentForPackage gives null when the app is not installed, so the
                    // fallback is a view intent on the store URL formatted with the package id.
                    var intentTeeBookingApp = PackageManager.GetLaunchIntentForPackage(TeeBookingAppId) ??
                        new Intent(Intent.ActionView).SetData(Uri.Parse(GetString(Resource.String.text_urlTeeBookingAppStore, TeeBookingAppId)));
                    // If the tee booking app is not installed redirect to its app store page
                    if (intentTeeBookingApp.ResolveActivity(PackageManager) == null) {
                        intentTeeBookingApp = new Intent(Intent.ActionView).SetData(Uri.Parse(GetString(Resource.String.text_urlTeeBookingPlayStore, TeeBookingAppId)));
                    }
                    StartActivity(intentTeeBookingApp);
                    break;

                case Resource.Id.nav_memberBenefits:
                    // The cached profile link is tried first; only when it is null or empty is a
                    // fresh profile fetched through the worker.
                    var benefitsLink = SecurityManager?.User?.Profile?.BenefitsLink;
                    if (string.IsNullOrEmpty(benefitsLink)) {
                        // If a fetch is already running this returns at once without waiting, so
                        // the worker's UserProfile may still be an older value or null.
                        await _workerFragment.GetUserProfileAsync();
                        benefitsLink = _workerFragment.UserProfile?.BenefitsLink;
                    }

                    // With no link after the fetch, the item does nothing and the user gets no
                    // message.
                    if (string.IsNullOrEmpty(benefitsLink)) {
                        return;
                    }

                    var intentBenefits = new Intent(this, typeof(BrowseWebPageActivity))
                        .PutExtra(Notifications.WebActivityHelper.ScreenTitleKey, GetString(Resource.String.text_navigation_memberBenefits))
                        .PutExtra(Notifications.WebActivityHelper.UrlKey, benefitsLink);
                    StartActivity(intentBenefits);
                    break;

                case Resource.Id.nav_randa:
                    // Same launch-or-store fallback as the tee booking entry, reusing the same
                    // store URL resources with RandaAppId.
                    var intentRanda = PackageManager.GetLaunchIntentForPackage(RandaAppId) ??
                        new Intent(Intent.ActionView).SetData(Uri.Parse(GetString(Resource.String.text_urlTeeBookingAppStore, RandaAppId)));
                    // If 'Randa' is not installed redirect to 'Randa' app store
                    if (intentRanda.ResolveActivity(PackageManager) == null) {
                        intentRanda = new Intent(Intent.ActionView).SetData(Uri.Parse(GetString(Resource.String.text_urlTeeBookingPlayStore, RandaAppId)));
                    }
                    StartActivity(intentRanda);
                    break;

                case Resource.Id.nav_gameandscorecards:
                    // SecondaryActivity is told which fragment to host by the fragment type's full
                    // name under "ContentFragment".
                    var intentGameScorecards = new Intent(this, typeof(SecondaryActivity))
                        .PutExtra("ContentFragment", typeof(ScorecardsDashboardFragment).FullName);
                    StartActivity(intentGameScorecards);
                    break;

                case Resource.Id.nav_receipts:
                    var intentReceipts = new Intent(this, typeof(SecondaryActivity))
                        .PutExtra("ContentFragment", typeof(ReceiptsFragment).FullName);
                    StartActivity(intentReceipts);
                    break;
            }
        }

        /// <summary>
        /// True only when the profile chain is present and the link is non-empty; used for both
        /// menu visibility here and by subclasses.
        /// </summary>
        protected bool IsMemberBenefitsVisible => !string.IsNullOrEmpty(SecurityManager?.User?.Profile?.BenefitsLink);

        /// <summary>
        /// Applies the profile and feature rules to the inflated menu and sets the version title,
        /// formatted as "Version {AppContext.Version} ({Profile.Location})". Member benefits needs
        /// a benefits link. The digital card needs a home-club member code image. Course search,
        /// member accounts and membership clubs are hidden for casual golfers. Member accounts also
        /// need the MyAccount feature, and membership clubs need PlayerStats. For example, a
        /// non-casual golfer with MyAccount on and PlayerStats off sees member accounts but not
        /// membership clubs.
        /// </summary>
        protected void SetVisibilityMenuItems() {
            NavigationView.Menu.FindItem(Resource.Id.nav_memberBenefits).SetVisible(IsMemberBenefitsVisible);
            NavigationView.Menu.FindItem(Resource.Id.nav_digitalmembercard).SetVisible(!string.IsNullOrEmpty(SecurityManager.User?.Profile?.HomeClub?.MemberCodeImageBase64));
            NavigationView.Menu.FindItem(Resource.Id.nav_courseSearch).SetVisible(!SecurityManager.User.Profile.IsCasualGolfer);
            NavigationView.Menu.FindItem(Resource.Id.nav_membershipContribs).SetVisible(!SecurityManager.User.Profile.IsCasualGolfer && BaseApp.Features.MyAccount);
            NavigationView.Menu.FindItem(Resource.Id.nav_membershipClubs).SetVisible(!SecurityManager.User.Profile.IsCasualGolfer && BaseApp.Features.PlayerStats);
            // menu version
            NavigationView.Menu.FindItem(Resource.Id.nav_version).SetTitle($"Version {AppContext.Version} ({BaseApp.Profile.Location})");
        }

        /// <summary>
        /// Fragment with no view that holds the logout and profile-fetch work for the drawer; its
        /// service properties are read without null checks, so they must be set before use.
        /// </summary>
        class WorkerFragment : BaseFragment {

            /// <summary>
            /// The last started fetch; checked to tell whether a fetch is still running.
            /// </summary>
            Task<UserProfile> _userProfileTask;
            CancellationTokenSource _userProfileTaskCancellation;

            /// <summary>
            /// Result of the latest successful fetch; a failed or cancelled fetch leaves the
            /// previous value.
            /// </summary>
            public UserProfile UserProfile { get; set; }

            public IMessageService MessageService { get; set; }
            public IScorecardService ScorecardService { get; set; }
            public IDroidConfigurator DroidUIConfigurator { get; set; }
            public IUserService UserService { get; set; }

            public override void OnCreate(Bundle savedInstanceState) {
                base.OnCreate(savedInstanceState);
                // Keeps this instance, and with it the cached task and profile, when the hosting
                // activity is recreated for a configuration change.
                RetainInstance = true;
            }

            /// <summary>
            /// Device unregistration is attempted before sign-out, each in its own try block, so a
            /// failure in the first is logged and the sign-out still runs; neither failure reaches
            /// the caller.
            /// </summary>
            public async Task LogoutAsync() {
                try {
                    // Un-register device at backend service
                    await MessageService.UnregisterAsync(CancellationToken.None);
                }
                catch (Exception ex) {
                    Debug.WriteLine("{0}.{1}: failed to unregister device uuid: {2}", nameof(DrawerActivity), nameof(LogoutAsync), ex.ToString());
                }
                try {
                    // Logout my-golf user
                    await SecurityManager.LogoutAsync();
                }
                catch (Exception ex) {
                    Debug.WriteLine("{0}.{1}: failed to logout: {2}", nameof(DrawerActivity), nameof(LogoutAsync), ex.ToString());
                }
            }

            /// <summary>
            /// Starts at most one fetch at a time: a call made while _userProfileTask is unfinished
            /// returns immediately instead of starting a second request or awaiting the first.
            /// </summary>
            public async Task GetUserProfileAsync() {
                if (_userProfileTask?.IsCompleted == false) {
                    return;
                }

                // The new source is kept in a local as well as the field, so the finally block
                // disposes this call's own source even if a later call has replaced the field.
                var userProfileTaskCancellation = _userProfileTaskCancellation = new CancellationTokenSource();
                try {
                    // Task.Run starts the service call on the thread pool rather than on the UI
                    // thread.
                    _userProfileTask = Task.Run(() => UserService.GetUserProfileAsync(userProfileTaskCancellation.Token));
                    // Cancellation and other failures are caught below and only logged, so the
                    // caller sees a completed task either way.
                    UserProfile = await _userProfileTask;
                }
                catch (OperationCanceledException ex) {
                    Debug.WriteLine("{0}.{1}: task cancelled: {2}", nameof(MainActivity), nameof(GetUserProfileAsync), ex.ToString());
                }
                catch (Exception ex) {
                    Debug.WriteLine("{0}.{1}: task failed: {2}", nameof(MainActivity), nameof(GetUserProfileAsync), ex.ToString());
                }
                finally {
                    // The field is cleared only if it still refers to this call's source, so a
                    // newer call's source is not dropped.
                    if (userProfileTaskCancellation == _userProfileTaskCancellation) {
                        _userProfileTaskCancellation = null;
                    }
                    userProfileTaskCancellation.Dispose();
                }
            }
        }
    }

}
