/*
 * Main screen built on DrawerActivity, with bottom navigation that swaps tab fragments in one
 * container. The previous fragment is hidden and the next one shown, or added if absent, under a
 * tag equal to its type's full name, so each tab fragment is created once and reused. Local
 * broadcasts can switch to the dashboard, clubs or scorecards tab from elsewhere, and those
 * receivers are unregistered in OnDestroy. A bottom sheet with a pager of digital member cards
 * opens when the drawer raises DigitalMemberCardClicked. The current tag and selected item are
 * saved in instance state; each resume checks Google Play services.
 */
using System;
using System.Linq;

using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;

using AndroidX.AppCompat.App;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.VectorDrawable.Graphics.Drawable;
using AndroidX.ViewPager.Widget;

using SolsaVia.Ads;
using SolsaVia.Core.Entities;
using SolsaVia.Environment.Configuration;
using SolsaVia.MyGolf.Mobile.Configuration;
using SolsaVia.MyGolf.Mobile.DroidConfiguration;
using SolsaVia.MyGolf.Mobile.UI.Account;
using SolsaVia.MyGolf.Mobile.UI.Bookings.Clubs;
using SolsaVia.MyGolf.Mobile.UI.Competitions;
using SolsaVia.MyGolf.Mobile.UI.Dashboard;
using SolsaVia.MyGolf.Mobile.UI.Friends;
using SolsaVia.MyGolf.Mobile.UI.Notifications;
using SolsaVia.MyGolf.Mobile.UI.Scorecards;
using SolsaVia.Security;

using Google.Android.Material.BottomNavigation;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.Snackbar;

using Macaron.Content;

namespace SolsaVia.MyGolf.Mobile.UI {

    /// <summary>
    /// AdjustNothing leaves the window layout unchanged when the soft keyboard appears.
    /// </summary>
    [Android.App.Activity(Theme = "@style/Theme.MyGolf.WithNavDrawer", WindowSoftInputMode = SoftInput.AdjustNothing)]
    public class MainActivity : DrawerActivity {
        /// <summary>
        /// Bundle keys under which the visible fragment's tag and the selected bottom item are
        /// saved.
        /// </summary>
        const string CurrentFragmentTag = "solsavia.currentFragment";
        const string SelectedIdKey = "solsavia.selectedId";
        /// <summary>
        /// Request code passed to the Play services error dialog.
        /// </summary>
        const int GooglePlayServicesResolutionRequest = 9000;
        /// <summary>
        /// Request code matched in OnRequestPermissionsResult for the notification permission.
        /// </summary>
        const int PostNotificationRequest = 1001;

        /// <summary>
        /// Used at the end of OnCreate to request ads consent, so it must be set by then.
        /// </summary>
        public IAdRepository AdRepository { get; set; }
        public BottomNavigationView _bottomNavigation;
        BottomSheetBehavior _bottomSheetBehavior;
        ConstraintLayout _bottomSheetLayout;
        ImageButton _bottomSheetCloseButton;
        ViewPager _viewPager;
        Snackbar _snackbar;
        /// <summary>
        /// Full type name of the fragment currently shown; null until the first SetFragment call.
        /// </summary>
        string _currentFragmentTag;
        /// <summary>
        /// Id of the checked bottom navigation item; used to ignore reselecting the current tab.
        /// </summary>
        int _selectedItemId;

        SimpleBroadcastReceiver _dashboardNavigationReceiver;
        SimpleBroadcastReceiver _clubNavigationReceiver;
        SimpleBroadcastReceiver _scorecardsNavigationReceiver;

        /// <summary>
        /// Order matters: the layout must be set before InitializeDrawer looks up views, and the
        /// drawer must exist before InitializeBottomSheet subscribes to DigitalMemberCardClicked.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.layout_main);
            InitializeDrawer();

            // On a fresh start the dashboard is shown. On recreation the fragment manager restores
            // the added fragments itself, so only the tag and selected id are read back and no
            // fragment is added again.
            if (savedInstanceState == null) {
                _selectedItemId = Resource.Id.navigation_dashboard;
                SetFragment(typeof(DashboardFragment));
            }
            else {
                _currentFragmentTag = savedInstanceState.GetString(CurrentFragmentTag);
                // The fallback is the field's current value, which is still 0 at this point.
                _selectedItemId = savedInstanceState.GetInt(SelectedIdKey, _selectedItemId);
            }

            _bottomNavigation = FindViewById<BottomNavigationView>(Resource.Id.navigation);
            _bottomNavigation.NavigationItemSelected += OnBottomNavigationNavigationItemSelected;
            // Null-conditional because the restored id may not match an item in the menu.
            _bottomNavigation.Menu.FindItem(_selectedItemId)?.SetChecked(true);

                // Receivers check the tab and pass the broadcast intent on, so SetFragment can
                // forward its "solsavia.message" extra.
                _dashboardNavigationReceiver = new SimpleBroadcastReceiver((intent) => {
                    _selectedItemId = Resource.Id.navigation_dashboard;
                    _bottomNavigation.Menu.FindItem(Resource.Id.navigation_dashboard).SetChecked(true);
                    SetFragment(typeof(DashboardFragment), intent);
                });
                _scorecardsNavigationReceiver = new SimpleBroadcastReceiver((intent) => {
                    _selectedItemId = Resource.Id.navigation_scorecards;
                    _bottomNavigation.Menu.FindItem(_selectedItemId).SetChecked(true);
                    SetFragment(typeof(ScorecardsDashboardFragment), intent);
                });

                // The second bottom item counts as the booking tab only when its title equals
                // "Book " plus the bookrecords string, and only then is the clubs receiver
                // created.
                IMenuItem teeBookingMenuItem = _bottomNavigation.Menu.GetItem(1);
                if (teeBookingMenuItem.TitleFormatted.ToString().Equals($"Book {GetString(Resource.String.text_activity_title_bookrecords)}")) {
                    _clubNavigationReceiver = new SimpleBroadcastReceiver((intent) => {
                        teeBookingMenuItem.SetChecked(true);
                        _selectedItemId = teeBookingMenuItem.ItemId;
                        SetFragment(typeof(ClubsFragment), intent);
                    });
                }

        // Registers the three receivers on the app-local broadcast manager for their navigation
        // actions.
        var localBroadcastManager = AndroidX.LocalBroadcastManager.Content.LocalBroadcastManager.GetInstance(this);
            localBroadcastManager.RegisterReceiver(_dashboardNavigationReceiver, new IntentFilter(SolsaViaConstants.BroadcastActions.NavigateToDashboard));
            localBroadcastManager.RegisterReceiver(_clubNavigationReceiver, new IntentFilter(SolsaViaConstants.BroadcastActions.NavigateToClubs));
            localBroadcastManager.RegisterReceiver(_scorecardsNavigationReceiver, new IntentFilter(Utils.IntentConstants.NavigateToScorecards));

            InitializeBottomSheet();

            var configurator = BaseApp.GetInstance() as IDroidConfigurator;
            // The configurator returns the navigation view to keep, which replaces the field.
            _bottomNavigation = configurator.ApplyBrandingFor(SecurityManager?.User?.AppUITheme, SecurityManager.User.Profile.IsCasualGolfer, _bottomNavigation, ApplicationContext);
            // Xamarin.Essentials needs this initialisation before its APIs, such as the Browser
            // call used by the drawer, are used from this activity.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            // Wrapper for checking if the permission is already granted
            RequestPostNotificationPermission();

            // Request user consent for this session
            AdRepository.RequestAdsConsent(this);
        }

        /// <summary>
        /// The notification permission is only requested at runtime on API level 33 and above, and
        /// only when not already granted.
        /// </summary>
        void RequestPostNotificationPermission() {
            if ((int) Android.OS.Build.VERSION.SdkInt >= 33) {
                
                if (CheckSelfPermission(Android.Manifest.Permission.PostNotifications) != Permission.Granted) {
                    RequestPermissions(new string[] { Android.Manifest.Permission.PostNotifications }, PostNotificationRequest);
                }
            }
        }

        /// <summary>
        /// Results are only looked at for the notification request code and when the results array
        /// is non-empty.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            if (requestCode == PostNotificationRequest && grantResults.Length > 0) {
                if (grantResults[0] == Permission.Granted) {
                    // Permission Granted
                }
                else {
                    // Permission Denied
                }
            }
        }

        /// <summary>
        /// The toolbar's home button opens the drawer instead of navigating up.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item) {
            if (item.ItemId == Android.Resource.Id.Home) {
                DrawerLayout.OpenDrawer(GravityCompat.Start);
                return true;
            }
            else {
                return base.OnOptionsItemSelected(item);
            }
        }

        /// <summary>
        /// Synchronises the drawer indicator with the restored open or closed state once creation
        /// has finished.
        /// </summary>
        protected override void OnPostCreate(Bundle savedInstanceState) {
            base.OnPostCreate(savedInstanceState);
            DrawerToggle.SyncState();
        }

        protected override void OnResume() {
            base.OnResume();

            // Checked on every resume, so a resolvable problem shows its dialog again each time
            // the screen comes back.
            CheckGooglePlayServices();
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            var localBroadcastManager = AndroidX.LocalBroadcastManager.Content.LocalBroadcastManager.GetInstance(this);
            localBroadcastManager.UnregisterReceiver(_dashboardNavigationReceiver);
            localBroadcastManager.UnregisterReceiver(_clubNavigationReceiver);
            localBroadcastManager.UnregisterReceiver(_scorecardsNavigationReceiver);
        }

        protected override void OnSaveInstanceState(Bundle outState) {
            base.OnSaveInstanceState(outState);

            outState.PutString(CurrentFragmentTag, _currentFragmentTag);
            outState.PutInt(SelectedIdKey, _selectedItemId);
        }

        void CheckGooglePlayServices() {
            var availability = GoogleApiAvailability.Instance;
            var resultCode = availability.IsGooglePlayServicesAvailable(this);
            // A dialog appears only for errors the user can resolve; success and unresolvable
            // errors show nothing.
            if (resultCode != ConnectionResult.Success && availability.IsUserResolvableError(resultCode)) {
                availability.GetErrorDialog(this, resultCode, GooglePlayServicesResolutionRequest).Show();
            }
        }

        /// <summary>
        /// Hides the sheet and dismisses the swipe hint if one was shown.
        /// </summary>
        void HideDigitalMemberCard() {
            _bottomSheetBehavior.State = BottomSheetBehavior.StateHidden;
            _snackbar?.Dismiss();
        }

        void OnDigitalMemberCardClicked(object sender, EventArgs e) {
            OpenDigitalMemberCard();
        }

        /// <summary>
        /// Does nothing when the user has no clubs. Otherwise it scrolls the pager back to the
        /// first card, expands the sheet and, with more than one club, shows a swipe hint for 3000
        /// ms. For example, with 3 clubs the hint appears; with 1 club only the card opens.
        /// </summary>
        public void OpenDigitalMemberCard() {
            var clubCount = SecurityManager.User?.Profile?.Clubs?.Count ?? 0;
            if (clubCount == 0) {
                return;
            }

            _viewPager.SetCurrentItem(0, true);
            if (_bottomSheetBehavior.State != BottomSheetBehavior.StateExpanded) {
                _bottomSheetBehavior.State = BottomSheetBehavior.StateExpanded;
            }

            if (clubCount > 1) {
                // Make the snackbar message to swipe for the next card only if there is more than 1 card to swipe
                _snackbar = Snackbar.Make(_bottomSheetLayout, "Swipe to the left to view the next card", 3000);
                _snackbar.Show();
            }
        }

        /// <summary>
        /// The sheet starts hidden and is allowed to hide again. Its rounded background is tinted
        /// with the configured top-bar colour, and its close button hides it. The pager's adapter
        /// gets a PlayerProfile built from the signed-in user's clubs.
        /// </summary>
        void InitializeBottomSheet() {
            _bottomSheetLayout = FindViewById<ConstraintLayout>(Resource.Id.constraintLayout_digitalMemberCardContainer);
            _bottomSheetBehavior = BottomSheetBehavior.From(_bottomSheetLayout);
            _bottomSheetBehavior.Hideable = true;
            _bottomSheetBehavior.State = BottomSheetBehavior.StateHidden;

            var configurator = BaseApp.GetInstance() as IDroidConfigurator;
            if (_bottomSheetLayout.Background is GradientDrawable gradient) {
                gradient.SetColor(ContextCompat.GetColor(ApplicationContext, configurator.DigitalMemberCardTopBarColor));
            }

            _viewPager = _bottomSheetLayout.FindViewById<ViewPager>(Resource.Id.viewPager_memberCard);
            _bottomSheetCloseButton = _bottomSheetLayout.FindViewById<ImageButton>(Resource.Id.imageButton_dmc_close);
            _bottomSheetCloseButton.Click += (s, e) => HideDigitalMemberCard();

            DigitalMemberCardClicked += OnDigitalMemberCardClicked;
            PlayerProfile playerProfile = null;
            var userProfile = SecurityManager.User.Profile;
            // playerProfile stays null when the profile or its club list is null, and the adapter
            // receives that null. A club without a membership category gets CategoryId -1.
            if (userProfile != null && userProfile.Clubs != null) {
                playerProfile = new PlayerProfile() {
                    Name = userProfile.Name,
                    MemberNumber = userProfile.HomeClub?.MemberCode,
                    Clubs = userProfile?.Clubs.Select(cl => new PlayerProfile.ClubMembershipRec {
                        ClubId = cl.Id,
                        ClubName = cl.Name,
                        CategoryId = cl.MembershipCategory?.CategoryId ?? -1,
                        Category = cl.MembershipCategory?.Name,
                        DisplayQRCode = cl.DisplayQRCode,
                        IsHomeClub = cl.IsHomeClub.GetValueOrDefault(),
                        LogoImageUrl = cl.LogoImageUrl,
                        MemberCodeImageBase64 = cl.MemberCodeImageBase64,
                        MemberNumber = cl.MemberCode
                    }).ToList()
                };
            }

            // An existing adapter on the pager is kept; a new one is only created when none is
            // attached.
            var adapter = _viewPager.Adapter as DigitalMemberCardAdapter;
            if (adapter == null) {
                adapter = new DigitalMemberCardAdapter(SupportFragmentManager, playerProfile);
                _viewPager.Adapter = adapter;
            }
        }

        /// <summary>
        /// Tabs are matched by their lowercased title, not by item id. Reselecting the current tab
        /// returns early, and a title that matches none of the strings leaves the shown fragment
        /// unchanged.
        /// </summary>
        void OnBottomNavigationNavigationItemSelected(object sender, BottomNavigationView.NavigationItemSelectedEventArgs e) {
            if (_selectedItemId == e.Item.ItemId) {
                return;
            }

            Type fragmentType = null;
            _selectedItemId = e.Item.ItemId;
            var itemTitle = e.Item.TitleFormatted?.ToString().ToLower();
            if (itemTitle == GetString(Resource.String.text_activity_title_dashboard).ToLower()) {
                fragmentType = typeof(DashboardFragment);
            }
            else if (itemTitle == GetString(Resource.String.text_activity_title_gameandscorecards).ToLower()) {
                fragmentType = typeof(ScorecardsDashboardFragment);
            }
            else if (itemTitle == GetString(Resource.String.text_activity_title_friends).ToLower()) {
                fragmentType = typeof(FriendsFragment);
            }
            else if (itemTitle == GetString(Resource.String.text_navigation_competitions).ToLower()) {
                fragmentType = typeof(ClubEventsFragment);
            }
            else if (itemTitle == GetString(Resource.String.text_activity_title_notifications).ToLower()) {
                fragmentType = typeof(NotificationsFragment);
            }
            else if (itemTitle == $"Book {GetString(Resource.String.text_activity_title_bookrecords)}".ToLower()) {
                fragmentType = typeof(ClubsFragment);
            }

            if (fragmentType != null) {
                SetFragment(fragmentType);
            }
        }

        /// <summary>
        /// The previous fragment is only hidden, never removed, so each tab keeps its state while
        /// other tabs are shown.
        /// </summary>
        void SetFragment(Type fragmentType, Intent receivedIntent = null) {
            var transaction = SupportFragmentManager.BeginTransaction()
                .SetCustomAnimations(Resource.Animation.fragment_fade_enter, Resource.Animation.fragment_fade_exit, Resource.Animation.fragment_fade_enter, Resource.Animation.fragment_fade_exit);

            if (_currentFragmentTag != null) {
                var prevFragment = SupportFragmentManager.FindFragmentByTag(_currentFragmentTag);
                if (prevFragment != null) {
                    transaction.Hide(prevFragment);
                }
            }

            // The tag is the type's full name, so at most one fragment per type is held, and a
            // later switch to the same type finds it again.
            _currentFragmentTag = fragmentType.FullName;
            var curFragment = SupportFragmentManager.FindFragmentByTag(_currentFragmentTag);
            if (curFragment == null) {
                // Activator.CreateInstance needs the fragment type to have a public parameterless
                // constructor.
                curFragment = (Fragment) Activator.CreateInstance(fragmentType);

                if (receivedIntent != null && receivedIntent.HasExtra("solsavia.message")) {
                    // The int message extra is copied onto this activity's own Intent, not onto
                    // the fragment, with 0 as the default if it cannot be read.
                    Intent.PutExtra("solsavia.message", receivedIntent.GetIntExtra("solsavia.message", 0));
                }

                transaction.Add(Resource.Id.frameLayout_fragmentContainer, curFragment, _currentFragmentTag);
            }
            else {
                // Invalidating the options menu rebuilds the menu for the fragment being shown
                // again.
                curFragment.Activity.InvalidateOptionsMenu();

                if (receivedIntent != null && receivedIntent.HasExtra("solsavia.message")) {
                    Intent.PutExtra("solsavia.message", receivedIntent.GetIntExtra("solsavia.message", 0));
                }

                transaction.Show(curFragment);
            }

            // Allowing state loss lets the switch happen after OnSaveInstanceState, for example
            // when a broadcast arrives while the activity is stopped. A change made then may not
            // be restored after recreation.
            transaction.CommitAllowingStateLoss();
        }
    }

}
