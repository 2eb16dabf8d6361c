/*
 * Shows golf clubs with availability for a chosen date, searched near the device's position,
 * around the user's home clubs, around a picked place or within a region. ClubsFragment handles
 * the location permission, the Google API connection, reverse geocoding, menu actions and the
 * results of the screens it opens. A retained child WorkerFragment runs the service queries and
 * keeps their results across recreation. That worker reports back through OnClubsTaskStarting,
 * OnClubsTaskCompleted, OnClubsTaskResult and the two error handlers, and ClubsFragment then fills
 * a ClubAdapter. Search state such as date, coordinates, region and search mode lives on
 * ClubsFragment, and the worker reads it at the moment a query starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using AndroidX.LocalBroadcastManager.Content;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolsaVia.Core.Entities;
using SolsaVia.MyGolf.Mobile.UI.GreenFeePayments;
using SolsaVia.Security;
using SolsaVia.Services;
using SolsaVia.TeeBooking.Mobile.UI.Adapters;
using Android.Gms.Common;
using Android.Gms.Common.Api;
using Android.Gms.Common.Apis;
using Android.Gms.Location;
using Android.Gms.Maps.Model;
using Android.Gms.Location.Places;
using Google.Android.Material.Snackbar;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;

namespace SolsaVia.MyGolf.Mobile.UI.Bookings.Clubs
{
    public class ClubsFragment : BaseFragment, GoogleApiClient.IConnectionCallbacks, GoogleApiClient.IOnConnectionFailedListener
    {
        /// <summary>
        /// Request codes tell apart the activity results handled in OnActivityResult. The string
        /// keys are used both in the saved instance state bundle and as intent extra names.
        /// </summary>
        private const int BookingRequest = 3;
        private const string DateKey = "solsavia.date";
        /// <summary>
        /// GoogleApiResolutionRequest and LocationPermissionRequest share the value 1. They do not
        /// clash, because one arrives in OnActivityResult and the other in
        /// OnRequestPermissionsResult.
        /// </summary>
        private const int GoogleApiResolutionRequest = 1;
        private const string LocationKey = "solsavia.location";
        private const int LocationPermissionRequest = 1;
        private const int MapViewRequest = 4;        
        private const string ProgressBarVisibilityKey = "solsavia.progressBarVisibility";
        private const int SearchRequest = 2;
        private const string SwipeRefreshingKey = "solsavia.swipeRefreshing";
        private const string WorkerTag = "WorkerFragment";
        private const int GreenFeePaymentRequest = 5;
        private const int CheckInRequest = 6;
        private const string CheckInAnnouncementDialog = "solsavia.checkInAnnouncementDialog";

        /// <summary>
        /// View references are set in OnCreateView and are null before it runs; OnSaveInstanceState
        /// checks _progressBar for this reason.
        /// </summary>
        private RecyclerView _clubRecyclerView;
        /// <summary>
        /// Locality name from the last reverse-geocoded device position. It is sent to
        /// SearchActivity and used as the location label.
        /// </summary>
        private string _currentLocation;
        private DateTime _date;
        private Snackbar _errorSnackbar;
        private Geocoder _geocoder;
        private GoogleApiClient _googleApiClient;
        private Snackbar _locationRationaleSnackbar;
        private TextView _noDataTextView;
        private ProgressBar _progressBar;
        /// <summary>
        /// Coordinates the worker's coordinate-based queries use; null means no position is known,
        /// and the queries then get null latitude and longitude.
        /// </summary>
        private LatLng _selectedCoords;
        /// <summary>
        /// Label last passed to SetLocation and saved across recreation. When it is non-null,
        /// OnConnected returns early and does not geocode the position again.
        /// </summary>
        private string _selectedLocation;
        /// <summary>
        /// When this is non-null, FindClubsAsync queries by region id instead of by coordinates.
        /// Every other search path resets it to null.
        /// </summary>
        private Region _selectedRegion;
        private SwipeRefreshLayout _swipeRefreshLayout;        
        private WorkerFragment _workerFragment;
        private AnnouncementDialogFragment _announcementDialog;
        private SearchMode _searchMode;

        /// <summary>
        /// _googleApiClient is built in OnCreate, which runs before this method, so it can be
        /// connected here. Without the permission, the user is asked for it: through a rationale
        /// snackbar when Android says one should be shown, or directly otherwise. The answer
        /// arrives in OnRequestPermissionsResult.
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            Activity.SetTitle(Resource.String.index_clubs);

            if (ContextCompat.CheckSelfPermission(Context, Manifest.Permission.AccessFineLocation) == Permission.Denied)
            {
                if (ShouldShowRequestPermissionRationale(Manifest.Permission.AccessFineLocation))
                {
                    _locationRationaleSnackbar = Snackbar
                        .Make(View, Resource.String.location_rationale, Snackbar.LengthIndefinite)
                        .SetAction(Android.Resource.String.Ok, (_) =>
                        {
                            RequestPermissions(new[] { Manifest.Permission.AccessFineLocation }, LocationPermissionRequest);
                        })
                        .SetActionTextColor(ContextCompat.GetColor(Context, Resource.Color.accent));

                    _locationRationaleSnackbar.Show();
                }
                else
                {
                    RequestPermissions(new[] { Manifest.Permission.AccessFineLocation }, LocationPermissionRequest);
                }
            }
            else
            {
                _googleApiClient.Connect();
            }
        }

        /// <summary>
        /// Each branch reacts only to Result.Ok, so cancelled screens change nothing. Booking and
        /// check-in results carry a message resource id that OnBookingUpdateResult shows.
        /// </summary>
        public override async void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == BookingRequest && resultCode == (int)Result.Ok)
            {
                OnBookingUpdateResult(data);
            }
            else if (requestCode == CheckInRequest && resultCode == (int)Result.Ok)
            {
                // Returning from check-in makes the announcement dialog that led there obsolete,
                // so it is closed before the message is shown.
                if (_announcementDialog != null && _announcementDialog.ShowsDialog)
                {
                    _announcementDialog.Dismiss();
                }
                OnBookingUpdateResult(data);
            }
            else if (requestCode == GoogleApiResolutionRequest && resultCode == (int)Result.Ok)
            {
                // The user has fixed the Play services problem, so the connection is tried again
                // with the progress bar showing. OnConnected then drives the rest.
                SetProgressBarVisibility(true);
                _googleApiClient.Connect();
            }
            else if (requestCode == MapViewRequest && resultCode == (int)Result.Ok)
            {
                OnMapViewRequestResult(data);
            }
            else if (requestCode == SearchRequest && resultCode == (int)Result.Ok)
            {
                OnSearchRequestResult(data);
            }
            else if (requestCode == GreenFeePaymentRequest && resultCode == (int)Result.Ok)
            {
                OnGreenFeePaymentResult(data);
            }
        }        

        /// <summary>
        /// Runs before the views exist. It creates the geocoder and the API client, and it looks up
        /// the worker by tag, so a retained worker from before recreation is reused instead of
        /// replaced.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _geocoder = new Geocoder(Context, Java.Util.Locale.Default);

            _googleApiClient = new GoogleApiClient.Builder(Context)
                .AddApi(LocationServices.API)
                .AddApi(PlacesClass.GEO_DATA_API)
                .AddConnectionCallbacks(this)
                .AddOnConnectionFailedListener(this)
                .Build();

            _workerFragment = ChildFragmentManager.FindFragmentByTag(WorkerTag) as WorkerFragment;
            if (_workerFragment == null)
            {
                _workerFragment = new WorkerFragment();
                ChildFragmentManager.BeginTransaction().Add(_workerFragment, WorkerTag).Commit();
            }

            if (savedInstanceState != null)
            {
                // The date is stored as ticks in OnSaveInstanceState; a missing key yields tick
                // value 0.
                _date = new DateTime(savedInstanceState.GetLong(DateKey, 0));
                _selectedLocation = savedInstanceState.GetString(LocationKey);
            }
            else
            {
                // With no saved state, the search starts at the current UTC time.
                _date = DateTime.UtcNow;
            }

            HasOptionsMenu = true;
        }

        /// <summary>
        /// Falls back from home-club search to location search when the user has no profile clubs.
        /// For example, a signed-out user or a profile with 0 clubs gets SearchMode.Location even
        /// when HomeClub is requested. Other modes are stored as given.
        /// </summary>
        private void SetSearchMode(SearchMode searchMode)
        {
            var clubCount = _workerFragment.SecurityManager.User?.Profile?.Clubs?.Count() ?? 0;

            if (searchMode == SearchMode.HomeClub)
            {
                _searchMode = clubCount > 0 ? SearchMode.HomeClub : SearchMode.Location;
                return;
            }

            _searchMode = searchMode;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.fragment_clubs, menu);
        }

        /// <summary>
        /// Inflates the list screen and hooks swipe-to-refresh. On recreation it puts back the
        /// refresh indicator and progress bar state saved in OnSaveInstanceState, so a query still
        /// running in the retained worker keeps its indicator.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_clubs, container, false);
            _noDataTextView = view.FindViewById<TextView>(Resource.Id.noDataTextView);
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);
            _swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swipeRefreshLayout);
            _swipeRefreshLayout.SetColorSchemeColors(Resources.GetIntArray(Resource.Array.swipeRefreshColorScheme));
            _swipeRefreshLayout.Refresh += OnSwipeRefresh;

            _clubRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            _clubRecyclerView.AddItemDecoration(new DividerItemDecoration(Context, DividerItemDecoration.Vertical));
            _clubRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));

            if (savedInstanceState != null)
            {
                _swipeRefreshLayout.Refreshing = savedInstanceState.GetBoolean(SwipeRefreshingKey, false);
                // If no value was saved, the layout's own progress bar visibility is used as the
                // default.
                var visibility = (ViewStates)savedInstanceState.GetInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
                SetProgressBarVisibility(visibility == ViewStates.Visible);
            }

            return view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            _errorSnackbar?.Dismiss();
            _locationRationaleSnackbar?.Dismiss();
        }

        /// <summary>
        /// When the fragment is shown again, clubs are reloaded. The progress bar is shown only
        /// when nothing was loaded before; otherwise the old list stays visible while the new one
        /// loads.
        /// </summary>
        public override async void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);

            if (hidden)
            {
                _errorSnackbar?.Dismiss();
            }
            else
            {
                Activity.SetTitle(Resource.String.index_clubs);
                await _workerFragment.FindClubsAsync((_workerFragment.Clubs?.Count ?? 0) == 0);
            }
        }

        /// <summary>
        /// The map receives the loaded availabilities as JSON, plus the date and the coordinates,
        /// and returns a club id to OnMapViewRequestResult. Search receives the date and the
        /// current locality, and returns to OnSearchRequestResult.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.itemMap)
            {
                var intent = new Intent(Context, typeof(MapActivity))
                    .PutExtra("solsavia.clubAvailabilities", JsonConvert.SerializeObject(_workerFragment.Clubs))
                    .PutExtra(DateKey, _date.Ticks)
                    .PutExtra(LocationKey, _selectedCoords);

                StartActivityForResult(intent, MapViewRequest);

                return true;
            }
            else if (item.ItemId == Resource.Id.itemSearch)
            {
                var intent = new Intent(Context, typeof(SearchActivity))
                    .PutExtra(DateKey, _date.Ticks)
                    .PutExtra(LocationKey, _currentLocation);

                StartActivityForResult(intent, SearchRequest);

                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// The same request code covers only the location permission asked for in
        /// OnActivityCreated.
        /// </summary>
        public override async void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            if (requestCode == LocationPermissionRequest)
            {
                // An empty grantResults array counts as not granted.
                if (grantResults?.Length > 0 && grantResults[0] == Permission.Granted)
                {
                    SetProgressBarVisibility(true);
                    _googleApiClient.Connect();
                }
                else
                {
                    // When the permission is refused, the adapter is built first, so the error
                    // label has a list to show in. Clubs are then loaded without device
                    // coordinates.
                    OnClubsTaskResult();
                    SetLocation(GetString(Resource.String.location_error));
                    LogLocationError(nameof(ClubsFragment), nameof(OnRequestPermissionsResult), GetString(Resource.String.location_permission_denied));
                    await _workerFragment.FindClubsAsync(true);
                }
            }
        }

        /// <summary>
        /// If the view was never created, nothing is saved; the date and location then come back at
        /// their defaults on recreation.
        /// </summary>
        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            if (_progressBar == null)
            {
                return;
            }

            outState.PutLong(DateKey, _date.Ticks);
            outState.PutString(LocationKey, _selectedLocation);
            outState.PutInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
            outState.PutBoolean(SwipeRefreshingKey, _swipeRefreshLayout.Refreshing);
        }

        /// <summary>
        /// Undoes the registration made in OnStart. Exceptions from the client are ignored, so
        /// stopping always completes.
        /// </summary>
        public override void OnStop()
        {
            base.OnStop();

            try
            {
                _googleApiClient.UnregisterConnectionCallbacks(this);
                _googleApiClient.UnregisterConnectionFailedListener(this);
                _googleApiClient.Disconnect();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Registers the callbacks again each time the fragment starts, to pair with OnStop. It
        /// connects only when the permission is already granted; otherwise OnActivityCreated
        /// handles the request.
        /// </summary>
        public override async void OnStart()
        {
            base.OnStart();

            _googleApiClient.RegisterConnectionCallbacks(this);
            _googleApiClient.RegisterConnectionFailedListener(this);
            if (ContextCompat.CheckSelfPermission(Context, Manifest.Permission.AccessFineLocation) == Permission.Granted)
            {
                _googleApiClient.Connect();
            }

            // A message passed in by the host activity is shown once. The extra is then removed so
            // that a later start does not show it again.
            if (Activity.Intent.HasExtra("solsavia.message"))
            {
                OnBookingUpdateResult(Activity.Intent);
                Activity.Intent.RemoveExtra("solsavia.message");
            }

            // A list that already has items is kept as it is, so returning to the screen does not
            // reload it.
            if ((_clubRecyclerView.GetAdapter()?.ItemCount ?? 0) != 0)
            {
                return;
            }

            // The last known position is used only if the client is already connected; otherwise
            // the coordinates stay null until OnConnected sets them.
            var location = _googleApiClient.IsConnected ? LocationServices.FusedLocationApi.GetLastLocation(_googleApiClient) : null;
            _selectedCoords = location == null ? null : new LatLng(location.Latitude, location.Longitude);
            SetLocation(_currentLocation);
            SetSearchMode(SearchMode.HomeClub);

            // Results kept by the retained worker are shown directly, for example after a
            // rotation. A new query starts only when one of the three lists is missing and no
            // query is already running.
            if (_workerFragment.Clubs == null || _workerFragment.GFClubs == null || _workerFragment.FeePaymentReceipts == null)
            {
                if (!_workerFragment.IsRunningClubsTask)
                {
                    await _workerFragment.FindClubsAsync(true);
                }
            }
            else
            {
                OnClubsTaskResult();
            }
        }

        /// <summary>
        /// The announcement dialog is closed when the fragment pauses; OnResume creates a new one
        /// if it is still due.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();

            if (_announcementDialog?.ShowsDialog ?? false)
            {
                _announcementDialog.Dismiss();
                _announcementDialog = null;
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            // The check for whether the announcement is still due is made by the security manager;
            // HandleDialogResult marks it as viewed.
            if (SecurityManager.ShowAnnouncement())
            {
                // An existing dialog that is added or visible is left alone, so there are never
                // two.
                if ((_announcementDialog?.IsAdded ?? false) || (_announcementDialog?.IsVisible ?? false))
                {
                    return;
                }

                var baseActivity = (BaseActivity)Activity;
                _announcementDialog = new AnnouncementDialogFragment();
                _announcementDialog.SetHandler(HandleDialogResult);

                // When the host activity has saved its state, the dialog goes to the worker's
                // SetPendingDialog and is not shown here.
                if (baseActivity.HasSavedInstanceState)
                {
                    _workerFragment.SetPendingDialog(_announcementDialog, CheckInAnnouncementDialog);
                }
                else
                {
                    _announcementDialog.Show(FragmentManager, CheckInAnnouncementDialog);
                }
            }
        }

        /// <summary>
        /// The announcement counts as viewed whichever button was chosen. Only the check-in choice
        /// opens the check-in screen, whose result returns under CheckInRequest.
        /// </summary>
        private void HandleDialogResult(bool viewCheckIn)
        {
            SecurityManager.ViewedAnnouncement();
            if (viewCheckIn)
            {
                NavigateToCheckInScreen();
            }
            else
            {
                _announcementDialog.Dismiss();
            }
        }

        private void NavigateToCheckInScreen()
        {
            var intent = new Intent(Context, typeof(SecondaryActivity))
                .PutExtra("ContentFragment", typeof(CheckInFragment).FullName);
            StartActivityForResult(intent, CheckInRequest);
        }

        /// <summary>
        /// The message extra holds a string resource id; a missing extra gives 0.
        /// </summary>
        private void OnBookingUpdateResult(Intent data)
        {
            Snackbar
                .Make(View, data.GetIntExtra("solsavia.message", 0), Snackbar.LengthLong)
                .Show();
        }

        /// <summary>
        /// A new day makes the loaded results stale. The running query is cancelled, the green-fee
        /// and receipt lists are cleared and the list is redrawn before a fresh query runs with the
        /// progress bar.
        /// </summary>
        private async void OnClubAdapterDayChanged(object sender, DayAdapter.DayChangedEventArgs e)
        {
            _date = e.Date;
            _workerFragment.CancelClubsTask();
            _workerFragment?.FeePaymentReceipts?.Clear();
            _workerFragment?.GFClubs?.Clear();
            (_clubRecyclerView.GetAdapter() as ClubAdapter)?.NotifyDataSetChanged();

            await _workerFragment.FindClubsAsync(true);
        }

        /// <summary>
        /// The missing-club case is logged to analytics but still navigates, with a null club.
        /// </summary>
        private void OnClubAdapterItemClicked(object sender, ClubAdapter.ItemClickedEventArgs e)
        {
            if (e.Item.Club == null)
            {
                Analytics.TrackEvent("NoClubForTimeslot", new Dictionary<string, string>()
                {
                    { "Fragment", $"{nameof(ClubsFragment)}.{nameof(OnClubAdapterItemClicked)}" },
                    { "Date", $"{_date.ToShortDateString()}" },
                    { "User", $"{SecurityManager.User.Identity.Name}" }
                });
            }

            NavigateToTimeslots(e.Item.Club, e.Item.CourseId, e.Item.IsNineHole, e.Item.IsSpecial);
        }

        private void OnClubAdapterGreenFeeClubItemClicked(object sender, ClubAdapter.ItemClickedEventArgs e)
        {
            if (e.Item.Club == null)
            {
                Analytics.TrackEvent("NoClubForTimeslot", new Dictionary<string, string>()
                {
                    { "Fragment", $"{nameof(ClubsFragment)}.{nameof(OnClubAdapterGreenFeeClubItemClicked)}" },
                    { "Date", $"{_date.ToShortDateString()}" },
                    { "User", $"{SecurityManager.User.Identity.Name}" }
                });
            }

            NavigateToGreenFeePaymentDetails(e.Item.Club, e.Item.CourseId, e.Item.IsNineHole, e.Item.IsSpecial);
        }

        private void OnClubAdapterViewPaymentsItemClicked(object sender, ClubAdapter.ViewPaymentsClickedEventArgs e)
        {
            NavigateToGreenFeePayments();
        }

        /// <summary>
        /// A missing club id extra becomes 0. If no loaded availability has that club id, nothing
        /// happens.
        /// </summary>
        private void OnMapViewRequestResult(Intent data)
        {
            if (data == null)
            {
                return;
            }

            var clubId = data.GetIntExtra("solsavia.clubId", 0);
            // The first availability with a matching club id is taken; availabilities without a
            // club do not match.
            var availability = _workerFragment.Clubs?.FirstOrDefault(c => c.Club?.Id == clubId);

            if (availability != null)
            {
                if (availability.Club == null)
                {
                    Analytics.TrackEvent("NoClubForTimeslot", new Dictionary<string, string>()
                    {
                        { "Fragment", $"{nameof(ClubsFragment)}.{nameof(OnMapViewRequestResult)}" },
                        { "Date", $"{_date.ToShortDateString()}" },
                        { "User", $"{SecurityManager.User.Identity.Name}" }
                    });
                }

                NavigateToTimeslots(availability.Club, availability.CourseId, availability.IsNineHole, availability.IsSpecial);
            }
        }
        
        /// <summary>
        /// A swipe during a running query only clears the spinner. Otherwise the query runs without
        /// the progress bar, and OnClubsTaskCompleted clears the spinner.
        /// </summary>
        private async void OnSwipeRefresh(object sender, EventArgs e)
        {
            if (_workerFragment.IsRunningClubsTask)
            {
                _swipeRefreshLayout.Refreshing = false;
                return;
            }

            await _workerFragment.FindClubsAsync(false);
        }

        /// <summary>
        /// The result type extra chooses the action. No type means a return to the current position
        /// with the chosen home-club or location mode. A Club opens that club directly, a JObject
        /// is a place whose coordinates are then looked up, and a Region searches by region id.
        /// </summary>
        private async void OnSearchRequestResult(Intent data)
        {
            if (data == null)
            {
                return;
            }

            var type = data.GetStringExtra("solsavia.clubSearchResultType");

            if (type == null)
            {
                _selectedRegion = null;
                var searchMode = data.GetStringExtra("solsavia.searchMode") == "solsavia.searchMode.homeClub" ? SearchMode.HomeClub : SearchMode.Location;
                SetSearchMode(searchMode);
                var location = _googleApiClient.IsConnected ? LocationServices.FusedLocationApi.GetLastLocation(_googleApiClient) : null;
                _selectedCoords = location == null ? null : new LatLng(location.Latitude, location.Longitude);
                SetLocation(_currentLocation);
                await _workerFragment.FindClubsAsync(true);
            }
            else if (Type.GetType(type) == typeof(Club))
            {
                var club = JsonConvert.DeserializeObject<Club>(data.GetStringExtra("solsavia.clubSearchResult"));

                if (club == null)
                {
                    Analytics.TrackEvent("NoClubForTimeslot", new Dictionary<string, string>()
                    {
                        { "Fragment", $"{nameof(ClubsFragment)}.{nameof(OnSearchRequestResult)}" },
                        { "Date", $"{_date.ToShortDateString()}" },
                        { "User", $"{SecurityManager.User.Identity.Name}" }
                    });
                    return;
                }

                // The selected date counts as reached once the current UTC time is at or past it.
                // For example, a date picked for tomorrow is not reached yet.
                var isSelectedDateReached = DateTime.UtcNow >= _date;

                // Only a club with HasUFP and without HasTBP, on a reached date, goes to green-fee
                // payment. Every other club goes to the timeslots screen.
                if (club.HasUFP && !club.HasTBP && isSelectedDateReached)
                {
                    NavigateToGreenFeePaymentDetails(club, club?.CourseId, false, false);
                    return;
                }
                NavigateToTimeslots(club, club?.CourseId, null, null);
            }
            else if (Type.GetType(type) == typeof(JObject))
            {
                _selectedRegion = null;
                var obj = (JObject)JsonConvert.DeserializeObject(data.GetStringExtra("solsavia.clubSearchResult"));
                SetSearchMode(SearchMode.Location);
                // The place name is shown straight away. The coordinates come later from
                // GetPlaceById, whose result handler then loads clubs.
                SetLocation(obj["PlaceName"].ToString());
                _workerFragment.CancelPlaceTask();
                await _workerFragment.GetPlaceById(obj["PlaceId"].ToString());
            }
            else if (Type.GetType(type) == typeof(Region))
            {
                _selectedRegion = JsonConvert.DeserializeObject<Region>(data.GetStringExtra("solsavia.clubSearchResult"));
                SetSearchMode(SearchMode.Region);
                SetLocation(_selectedRegion.Name);
                await _workerFragment.FindClubsAsync(true);
            }
        }

        /// <summary>
        /// After a completed payment a confirmation is shown and the receipt for the returned
        /// payment id opens; a missing id extra gives 0.
        /// </summary>
        private void OnGreenFeePaymentResult(Intent data)
        {
            Snackbar.Make(View, GetString(Resource.String.green_fee_payment_completed), Snackbar.LengthShort).Show();

            var i = new Intent(Context, typeof(SecondaryActivity))
                .PutExtra("solsavia.greenFeePaymentId", data.GetIntExtra("solsavia.greenFeePaymentId", 0))
                .PutExtra("ContentFragment", typeof(ReceiptDetailFragment).FullName);
            StartActivity(i);
        }

        /// <summary>
        /// Called by the Google API client once connected. It stores the device position, starts a
        /// club query if none has been loaded or is running, and then reverse-geocodes the position
        /// into a locality label. A label already set, whether restored or chosen in search, skips
        /// all of this.
        /// </summary>
        public void OnConnected(Bundle connectionHint)
        {
            if (_selectedLocation != null)
            {
                return;
            }

            Android.Locations.Location location = null;

            try
            {
                // GetLastLocation can throw a Java exception. It is logged, and the code goes on
                // with a null location.
                location = LocationServices.FusedLocationApi.GetLastLocation(_googleApiClient);
            }
            catch (Java.Lang.Exception e)
            {
                Crashes.TrackError(e);               
                LogLocationError(nameof(ClubsFragment), nameof(OnConnected), e);
            }

            _selectedCoords = location == null ? null : new LatLng(location.Latitude, location.Longitude);

            if ((_workerFragment.Clubs?.Count ?? 0) == 0 && !_workerFragment.IsRunningClubsTask)
            {
                // The query starts on the UI thread because its callbacks touch views.
                Activity.RunOnUiThread(async () =>
                {
                    await _workerFragment.FindClubsAsync(true);
                });
            }

            if (location == null)
            {
                SetLocation(GetString(Resource.String.location_error));
                return;
            }

            Activity.RunOnUiThread(async () =>
            {
                IList<Address> addresses = null;

                try
                {
                    // Geocoding runs through Task.Run, and only the first address is asked for. A
                    // failure leaves addresses null, so the label stays unchanged.
                    addresses = await Task.Run(() => _geocoder.GetFromLocationAsync(location.Latitude, location.Longitude, 1));
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }

                if (addresses?.Count() > 0)
                {
                    _currentLocation = addresses?.First()?.Locality;
                    // The locality is broadcast locally with the location key as action and extra
                    // name, so any registered receiver can use it.
                    var i = new Intent(LocationKey).PutExtra(LocationKey, _currentLocation);
                    LocalBroadcastManager.GetInstance(Context).SendBroadcast(i);
                    SetLocation(_currentLocation);
                }
            });
        }

        /// <summary>
        /// A resolvable failure starts the Play services resolution; a successful result reconnects
        /// in OnActivityResult. Otherwise the location error is shown and clubs are loaded without
        /// coordinates, unless some are already loaded or a query is running.
        /// </summary>
        public async void OnConnectionFailed(ConnectionResult result)
        {
            if (result.HasResolution)
            {
                result.StartResolutionForResult(Activity, GoogleApiResolutionRequest);
            }
            else
            {
                SetLocation(GetString(Resource.String.location_error));
                LogLocationError(nameof(ClubsFragment), nameof(OnConnectionFailed), result.ErrorMessage);
                if ((_workerFragment.Clubs?.Count ?? 0) == 0 && !_workerFragment.IsRunningClubsTask)
                {
                    await _workerFragment.FindClubsAsync(true);
                }
            }
        }

        /// <summary>
        /// A suspended connection needs no handling here.
        /// </summary>
        public void OnConnectionSuspended(int cause)
        {
        }

        /// <summary>
        /// Called from the worker's finally block for every query, including cancelled and failed
        /// ones. If a newer query has already started, the indicators are left on for that query to
        /// clear.
        /// </summary>
        private void OnClubsTaskCompleted(bool showProgress)
        {
            if (!IsAdded || IsDetached || _workerFragment.IsRunningClubsTask)
            {
                return;
            }

            if (showProgress)
            {
                SetProgressBarVisibility(false);
            }

            if (_swipeRefreshLayout.Refreshing)
            {
                _swipeRefreshLayout.Refreshing = false;
            }
        }

        /// <summary>
        /// With an empty list the error shows in the no-data text; otherwise a snackbar shows it
        /// over the list that is already there.
        /// </summary>
        private void OnClubsTaskError()
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                return;
            }

            var messageId = Resource.String.download_error;

            if ((_clubRecyclerView.GetAdapter()?.ItemCount ?? 0) == 0)
            {
                _noDataTextView.SetText(messageId);
                _noDataTextView.Visibility = ViewStates.Visible;
            }
            else
            {
                _errorSnackbar = Snackbar.Make(View, messageId, Snackbar.LengthLong);
                _errorSnackbar.Show();
            }
        }

        /// <summary>
        /// Used when the service is unreachable. The message depends on the activity's IsConnected
        /// flag, and the Retry action runs the callback, which starts the same query again.
        /// </summary>
        private void OnClubTaskError(Action callback)
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                return;
            }

            var messageId = ((BaseActivity)Activity).IsConnected
                ? Resource.String.location_error_dialog_message
                : Resource.String.solsavia_service_error;

            _errorSnackbar = Snackbar
                .Make(View, messageId, Snackbar.LengthLong)
                .SetAction(Resource.String.retry, (_) =>
                {
                    callback();
                })
                .SetActionTextColor(ContextCompat.GetColor(Context, Resource.Color.accent));

            _errorSnackbar.Show();
        }

        /// <summary>
        /// Creates the adapter the first time, wiring its day, item and green-fee events, and then
        /// gives it the worker's three lists. The no-data text depends on whether clubs came back
        /// and on the search mode.
        /// </summary>
        private void OnClubsTaskResult()
        {
            if (!IsAdded || IsDetached)
            {
                return;
            }

            var adapter = _clubRecyclerView.GetAdapter() as ClubAdapter;

            if (adapter == null)
            {
                adapter = new ClubAdapter(_date, SecurityManager.User?.Identity?.IsAuthenticated ?? false);
                adapter.DayChanged += OnClubAdapterDayChanged;
                adapter.ItemClicked += OnClubAdapterItemClicked;
                adapter.GreenFeeClubItemClicked += OnClubAdapterGreenFeeClubItemClicked;
                adapter.ViewGreenFeePaymentItemsClicked += OnClubAdapterViewPaymentsItemClicked;
                _clubRecyclerView.SetAdapter(adapter);

                // In home-club mode the adapter shows a fixed label instead of a place name.
                var location = _searchMode == SearchMode.HomeClub ? Context.GetString(Resource.String.search_mode_index_location) : _currentLocation;

                if (location != null)
                {
                    adapter.SetLocation(location);
                }
            }

            // While the progress bar is showing, null is passed for the clubs, so the list stays
            // empty until loading ends.
            adapter.SetAdapterData(_progressBar.Visibility == ViewStates.Visible ? null : _workerFragment.Clubs, _workerFragment.GFClubs, _workerFragment.FeePaymentReceipts);

            if ((_workerFragment.Clubs?.Count ?? 0) == 0)
            {
                if (_searchMode == SearchMode.HomeClub)
                    _noDataTextView.Text = Context.GetString(Resource.String.search_results_empty, Context.GetString(Resource.String.index_clubs_home_club_label));
                else if(_searchMode == SearchMode.Region)
                    _noDataTextView.Text = Context.GetString(Resource.String.search_results_empty, Context.GetString(Resource.String.search_results_empty_region, _selectedRegion?.Name));
                else
                    _noDataTextView.Text = Context.GetString(Resource.String.search_results_empty, Context.GetString(Resource.String.index_clubs_location_label));

                _noDataTextView.Visibility = ViewStates.Visible;
            }
            else
            {
                _noDataTextView.Visibility = ViewStates.Gone;
            }
        }

        private void OnClubsTaskStarting(bool showProgress)
        {
            if (showProgress)
            {
                SetProgressBarVisibility(true);
            }
        }

        private void OnPlaceTaskCompleted()
        {
            if (!IsAdded || IsDetached)
            {
                return;
            }

            SetProgressBarVisibility(false);
        }

        private async void OnPlaceTaskResult(PlaceBuffer placeBuffer)
        {
            if (!IsAdded || IsDetached)
            {
                return;
            }

            var place = placeBuffer?.FirstOrDefault();
            _selectedCoords = place?.LatLng;
            await _workerFragment.FindClubsAsync(true);
        }

        private void OnPlaceTaskStarting()
        {
            SetProgressBarVisibility(true);
        }

        /// <summary>
        /// Members of the club open the timeslots screen without waiting for a result. Non-members
        /// open it for a result, so a booking confirmation can come back under BookingRequest.
        /// </summary>
        private void NavigateToTimeslots(Club club, int? courseId, bool? isNineHole, bool? isSpecial)
        {
            // Membership needs a signed-in user whose profile clubs include this club's id. A null
            // club or null profile counts as not a member.
            var isMember = SecurityManager.User.Identity.IsAuthenticated && SecurityManager.User.Profile?.Clubs?.Any(c => c.Id == club?.Id) == true;

            var bookingIntent = new Intent(Context, typeof(SecondaryActivity))
                .PutExtra("solsavia.isMember", isMember)
                .PutExtra("solsavia.club", JsonConvert.SerializeObject(club))
                .PutExtra("solsavia.courseId", courseId ?? 0)
                .PutExtra(DateKey, _date.Ticks)
                .PutExtra("solsavia.isNineHole", isNineHole ?? false)
                .PutExtra("solsavia.isSpecial", isSpecial ?? false)
                .PutExtra("ContentFragment", typeof(TimeslotsFragment).FullName);

            if (isMember)
            {
                StartActivity(bookingIntent);
                return;
            }

            StartActivityForResult(bookingIntent, BookingRequest);
        }

        /// <summary>
        /// Opens green-fee payment with a new, empty payment for the club and the selected date. It
        /// does not read the nine-hole and special arguments; IsNineHole is always false and
        /// MaxPlayerCount is 4.
        /// </summary>
        private void NavigateToGreenFeePaymentDetails(Club club, int? courseId, bool? isNineHole, bool? isSpecial)
        {
            var payment = new GreenFeePayment()
            {
                ClubId = club.Id,
                CourseId = courseId ?? 0,
                Entries = new List<GreenFeePaymentEntry>(),
                Date = _date,
                IsNineHole = false,
                MaxPlayerCount = 4
            };

            var i = new Intent(Context, typeof(SecondaryActivity))
                .PutExtra("solsavia.greenFeePayment", JsonConvert.SerializeObject(payment))                
                .PutExtra("ContentFragment", typeof(GreenFeePaymentDetailsFragment).FullName);
            StartActivityForResult(i, GreenFeePaymentRequest);
        }

        private void NavigateToGreenFeePayments()
        {
            var i = new Intent(Context, typeof(SecondaryActivity))
                .PutExtra("ContentFragment", typeof(ReceiptsFragment).FullName);
            StartActivity(i);
        }

        /// <summary>
        /// Stores the label and passes it to the adapter if one exists. In home-club mode the
        /// adapter gets the fixed home-club label instead.
        /// </summary>
        private void SetLocation(string name)
        {
            _selectedLocation = name;
            var location = _searchMode == SearchMode.HomeClub ? Context.GetString(Resource.String.search_mode_index_location) : _selectedLocation;
            (_clubRecyclerView.GetAdapter() as ClubAdapter)?.SetLocation(location);
        }

        /// <summary>
        /// Showing the progress bar empties the adapter's club list. A no-data text that is Gone
        /// stays Gone; otherwise it switches between Invisible and Visible. For example, a Visible
        /// text becomes Invisible while loading and Visible again afterwards.
        /// </summary>
        private void SetProgressBarVisibility(bool visible)
        {
            if (visible)
            {
                (_clubRecyclerView.GetAdapter() as ClubAdapter)?.SetClubs(null);
            }

            if (_noDataTextView.Visibility != ViewStates.Gone)
            {
                _noDataTextView.Visibility = visible ? ViewStates.Invisible : ViewStates.Visible;
            }

            _progressBar.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Kept alive across configuration changes, so running queries and their results survive
        /// recreation of ClubsFragment. It reads search state from the parent when a query starts
        /// and hands results back through the parent's callbacks.
        /// </summary>
        private class WorkerFragment : BaseFragment
        {
            /// <summary>
            /// Each running task has its own cancellation source; a source is set to null once its
            /// query ends.
            /// </summary>
            private Task<IList<ClubAvailability>> _clubsTask;
            private Task<IList<ClubAvailability>> _gfClubsTask;
            private Task<IList<FeePaymentReceipt>> _feePaymentsTask;
            private CancellationTokenSource _clubsTaskCancellation;
            private CancellationTokenSource _gfClubsTaskCancellation;
            private CancellationTokenSource _feePaymentsTaskCancellation;
            private Task<PlaceBuffer> _placeTask;
            private CancellationTokenSource _placeTaskCancellation;

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                RetainInstance = true;
            }

            /// <summary>
            /// Cancels outstanding work when the retained worker itself is finally destroyed.
            /// </summary>
            public override void OnDestroy()
            {
                base.OnDestroy();
                CancelClubsTask();
                CancelPlaceTask();
            }

            /// <summary>
            /// Clears the green-fee and receipt lists and cancels the clubs and green-fee sources.
            /// The cancelled query then returns without calling OnClubsTaskResult.
            /// </summary>
            public void CancelClubsTask()
            {
                FeePaymentReceipts?.Clear();
                GFClubs?.Clear();
                _clubsTaskCancellation?.Cancel();
                _gfClubsTaskCancellation?.Cancel();
            }

            public void CancelPlaceTask()
            {
                _placeTaskCancellation?.Cancel();
            }

            /// <summary>
            /// Runs three queries one after another: available clubs, unattended green-fee clubs,
            /// then fee payment receipts for the date. A failure at any stage skips the later
            /// stages and the result callback. OnClubsTaskCompleted runs in every case, and
            /// OnClubsTaskResult only after all three succeed.
            /// </summary>
            public async Task FindClubsAsync(bool showProgress)
            {
                // A second call returns while the clubs stage runs, unless that run has been
                // cancelled; a cancelled run may be replaced at once.
                if (IsRunningClubsTask && _clubsTaskCancellation?.IsCancellationRequested == false)
                {
                    return;
                }

                // Each call keeps its own sources in locals. The finally block then disposes
                // exactly these, and clears a field only if a newer call has not replaced it.
                var clubsTaskCancellation = _clubsTaskCancellation = new CancellationTokenSource();
                var gfClubsTaskCancellation = _gfClubsTaskCancellation = new CancellationTokenSource();
                var feePaymentsTaskCancellation = _feePaymentsTaskCancellation = new CancellationTokenSource();
                ParentFragment?.OnClubsTaskStarting(showProgress);

                try
                {
                    // A selected region means a query by region id; otherwise the coordinates are
                    // used, which may both be null.
                    _clubsTask = ParentFragment?._selectedRegion == null
                                ? Task.Run(() => TeeBookingService.FindAvailableClubsAsync(ParentFragment._date, ParentFragment._selectedCoords?.Latitude, ParentFragment._selectedCoords?.Longitude, ParentFragment._searchMode, clubsTaskCancellation.Token))
                                : Task.Run(() => TeeBookingService.FindAvailableClubsAsync(ParentFragment._date, ParentFragment._selectedRegion.Id, ParentFragment._searchMode, clubsTaskCancellation.Token));

                    Clubs = await _clubsTask;

                    _gfClubsTask = Task.Run(() => TeeBookingService.FindUnattendedGreenFeePaymentClubs(ParentFragment._date, ParentFragment._selectedCoords?.Latitude, ParentFragment._selectedCoords?.Longitude, gfClubsTaskCancellation.Token));
                    GFClubs = await _gfClubsTask;

                    _feePaymentsTask = Task.Run(() => TeeBookingService.GetFeePaymentReceipts(ParentFragment._date, feePaymentsTaskCancellation.Token));
                    FeePaymentReceipts = await _feePaymentsTask;
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (SolsaVia.Services.UnauthorizedAccessException)
                {
                    // After a successful login the whole query runs again with the same progress
                    // setting.
                    SecurityManager.RequireLogin(async() =>
                    {
                        await FindClubsAsync(showProgress);
                    });
                    return;
                }
                catch (ServiceUnreachableException)
                {
                     ParentFragment?.OnClubTaskError(async () =>
                     {
                          await FindClubsAsync(showProgress);
                     });
                     return;
                }
                catch (Exception)
                {
                    ParentFragment?.OnClubsTaskError();
                    return;
                }
                finally
                {
                    // The return statements in the catch blocks still pass through here, so
                    // sources are always disposed and the parent is told the query ended.
                    if (clubsTaskCancellation == _clubsTaskCancellation)
                    {
                        _clubsTaskCancellation = null;
                    }
                    clubsTaskCancellation.Dispose();

                    if (gfClubsTaskCancellation == _gfClubsTaskCancellation)
                    {
                        _gfClubsTaskCancellation = null;
                    }
                    gfClubsTaskCancellation.Dispose();

                    if (feePaymentsTaskCancellation == _feePaymentsTaskCancellation)
                    {
                        _feePaymentsTaskCancellation = null;
                    }
                    feePaymentsTaskCancellation.Dispose();

                    ParentFragment?.OnClubsTaskCompleted(showProgress);
                }

                // Reached only when all three stages succeed.
                ParentFragment?.OnClubsTaskResult();
            }

            /// <summary>
            /// Looks up a place's coordinates by id for the place search result. A lookup already
            /// running makes a second call return at once.
            /// </summary>
            public async Task GetPlaceById(string placeId)
            {
                if (_placeTask?.IsCompleted == false)
                {
                    return;
                }

                var placeTaskCancellation = _placeTaskCancellation = new CancellationTokenSource();
                PlaceBuffer placeBuffer = null;
                ParentFragment?.OnPlaceTaskStarting();

                try
                {
                    // The place lookup uses the parent's API client, which must be connected for
                    // the query to work.
                    _placeTask = Task.Run(() => PlacesClass.GeoDataApi.GetPlaceByIdAsync(ParentFragment._googleApiClient, placeId), placeTaskCancellation.Token);
                    placeBuffer = await _placeTask;
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (placeTaskCancellation == _placeTaskCancellation)
                    {
                        _placeTaskCancellation = null;
                    }
                    placeTaskCancellation.Dispose();
                    ParentFragment?.OnPlaceTaskCompleted();
                }

                ParentFragment?.OnPlaceTaskResult(placeBuffer);
            }

            /// <summary>
            /// The loaded lists stay null until the first successful query of each stage, and
            /// ClubsFragment treats null as not loaded.
            /// </summary>
            public IList<ClubAvailability> Clubs { get; private set; }
            public IList<ClubAvailability> GFClubs { get; private set; }
            public IList<FeePaymentReceipt> FeePaymentReceipts { get; private set; }
            /// <summary>
            /// Covers only the first stage; during the green-fee and receipt stages this is false.
            /// </summary>
            public bool IsRunningClubsTask => _clubsTask?.IsCompleted == false;
            
            /// <summary>
            /// Null when the worker is not attached under a ClubsFragment, so every call to the
            /// parent uses the null-conditional operator.
            /// </summary>
            private ClubsFragment ParentFragment => base.ParentFragment as ClubsFragment;
            public ITeeBookingService TeeBookingService { get; set; }
        }
    }
}
