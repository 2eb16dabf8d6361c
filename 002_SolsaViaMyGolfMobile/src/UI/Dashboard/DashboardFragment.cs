/*
 * Runs a golf dashboard screen that shows either the signed-in player or another player, depending
 * on whether the "solsavia.userId" intent extra is 0 or absent. A retained, view-less
 * WorkerFragment does the network work on background tasks: profile, paged scores, top scores,
 * ads, bookings and friend actions. It keeps the results across activity recreation and reports
 * back through the parent's OnXxxStarting, Completed, Error and Result methods. Those methods
 * check that the fragment is still attached before they touch the RecyclerView adapter, snackbars
 * or menu. Filter choices for facility type, holes and casual scores clear the scores and reload
 * them. A fused location client and a geocoder track the device position, which is attached when a
 * scorecard is created from an event registration.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Autofac;
using SolsaVia.Ads;
using SolsaVia.Core;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Competitions;
using SolsaVia.Core.Entities.Friends;
using SolsaVia.MobileAnalytics;
using SolsaVia.MyGolf.Mobile.UI.Bookings;
using SolsaVia.MyGolf.Mobile.UI.Competitions;
using SolsaVia.MyGolf.Mobile.UI.Dashboard.Fragments;
using SolsaVia.MyGolf.Mobile.UI.Friends;
using SolsaVia.MyGolf.Mobile.UI.Scorecards;
using SolsaVia.MyGolf.Mobile.UI.Scores;
using SolsaVia.MyGolf.Mobile.Utils;
using SolsaVia.Security;
using SolsaVia.Services;
using Google.Android.Material.Snackbar;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Android.Locations;
using Android.Gms.Location;
using Android.Gms.Maps.Model;

namespace SolsaVia.MyGolf.Mobile.UI.Dashboard
{
    /// <summary>
    /// Screen fragment that owns the views, the filter state and the location tracking, and hands
    /// all service calls to its child WorkerFragment. It reuses the worker across recreation
    /// through WorkerTag.
    /// </summary>
    public class DashboardFragment : BaseFragment
    {
        /// <summary>
        /// Adapts RecyclerView scroll events to a delegate, so the dashboard can handle scrolling
        /// in an ordinary method instead of a subclass.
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

                // A null handler is tolerated. The base behaviour still runs and nothing else
                // happens.
                _handler?.Invoke(recyclerView, dx, dy);
            }
        }

        /// <summary>
        /// Child fragment with no view and RetainInstance set, so its properties and in-flight
        /// tasks outlive a configuration change of the parent. Each Get method calls the parent's
        /// Starting hook, then Completed from finally, then Result only on success. Cancellation
        /// returns quietly, and an UnauthorizedAccessException asks for login with a callback that
        /// repeats the same call.
        /// </summary>
        private class WorkerFragment : BaseFragment
        {
            /// <summary>
            /// Each cancellation source field holds the source of the most recent call of its kind.
            /// A call clears the field in finally only if the field still points to its own source,
            /// so a newer call's source is never dropped by an older one.
            /// </summary>
            private CancellationTokenSource _adTaskCancellation;
            private CancellationTokenSource _bookingsTaskCancellation;
            /// <summary>
            /// Kept only so that IsFriendTaskRunning can report whether a friend or unfriend
            /// request is still in flight.
            /// </summary>
            private Task _friendTask;
            private CancellationTokenSource _playerProfileTaskCancellation;
            /// <summary>
            /// Scores and top-scores tasks double as re-entry guards: while one is incomplete, a
            /// new call of the same kind returns immediately without any callbacks.
            /// </summary>
            private Task<GetScoresResponse> _scoresTask;
            private CancellationTokenSource _scoresTaskCancellation;
            private Task<(IList<Score> topScores, int? averageScore)> _topScoresTask;
            private CancellationTokenSource _topScoresTaskCancellation;

            public IList<Booking> Bookings { get; private set; }
            public IList<AutoBooking> AutoBookings { get; private set; }
            /// <summary>
            /// Booking and auto-booking suggestions merged into one list and sorted by date in
            /// GetBookingsAsync.
            /// </summary>
            public IList<IBookingSuggestion> BookingSuggestions { get; private set; }
            public IList<EventRegistrationRec> EventRegistrations { get; private set; }
            public IList<AdInfo> Ads { get; private set; }
            /// <summary>
            /// BottomAds and InlineAds have public setters because the parent derives them from Ads
            /// in OnAdsTaskResult.
            /// </summary>
            public IList<AdInfo> BottomAds { get; set; }
            public IList<AdInfo> InlineAds { get; set; }
            /// <summary>
            /// False both before any friend task has started and after it finishes. True only while
            /// _friendTask exists and is not completed.
            /// </summary>
            public bool IsFriendTaskRunning => _friendTask?.IsCompleted == false;
            public bool LastFriendRequestUpdateSucceeded { get; private set; }

            /// <summary>
            /// Typed view of the parent. It is null whenever the parent is not a DashboardFragment,
            /// which is why callers use ?. on it.
            /// </summary>
            private DashboardFragment ParentFragment => base.ParentFragment as DashboardFragment;
            public PlayerProfile Profile { get; private set; }
            public IList<Score> Scores { get; private set; }
            public IList<Score> TopScores { get; private set; }
            public int? AverageScore { get; private set; }
            public int TotalCount { get; private set; }
            /// <summary>
            /// Hole counts returned with the scores response. The holes filter screen opens only
            /// when this list is non-empty.
            /// </summary>
            public IList<int> NumberOfHolesFilter { get; private set; }
            /// <summary>
            /// Page number of the last scores request, starting at 1. It is reset to 1 on reload
            /// and advanced by one when more pages exist.
            /// </summary>
            public int PageIndex { get; private set; }
            public bool CanLoadMoreScores { get; private set; }

            public IAdRepository AdRepository { get; set; }
            public IMyGolfService MyGolfService { get; set; }
            public ICompetitionService CompetitionService { get; set; }

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                // Retaining the instance is what lets OnStart replay cached results instead of
                // fetching again after rotation.
                RetainInstance = true;
            }

            /// <summary>
            /// Adds or removes the viewed player as a friend, deciding by the parent's _isFriend.
            /// OnFriendTaskCompleted runs from finally on every exit, while OnFriendTaskResult runs
            /// only when the request succeeded. It is the Result handler that flips _isFriend.
            /// </summary>
            public async Task FriendAsync()
            {
                // The default of 0 is used when the extra is missing, which is the own-dashboard
                // case.
                var userId = Activity.Intent.GetIntExtra("solsavia.userId", 0);

                (ParentFragment as DashboardFragment)?.OnFriendTaskStarting();

                try
                {
                    // The friend-or-unfriend choice reads the parent's _isFriend when the task
                    // starts. The flag is not changed until OnFriendTaskResult, so a failure
                    // leaves it as it was.
                    _friendTask = Task.Run(() => ((DashboardFragment) ParentFragment)._isFriend
                        ? MyGolfService.UnfriendAsync(userId)
                        : MyGolfService.FriendAsync(userId));

                    await _friendTask;
                }
                catch (OperationCanceledException)
                {
                    // The return skips OnFriendTaskResult, but the finally block still calls
                    // OnFriendTaskCompleted.
                    return;
                }
                catch (SolsaVia.Services.UnauthorizedAccessException)
                {
                    // The login callback reruns the whole friend toggle. The current call still
                    // runs finally, which invalidates the options menu.
                    SecurityManager.RequireLogin(async () => await FriendAsync());
                    return;
                }
                catch (Exception ex)
                {
                    (ParentFragment as DashboardFragment)?.OnFriendTaskError(ex);
                    return;
                }
                finally
                {
                    (ParentFragment as DashboardFragment)?.OnFriendTaskCompleted();
                }

                (ParentFragment as DashboardFragment)?.OnFriendTaskResult();
            }

            /// <summary>
            /// Loads ads with no Starting or Completed hooks. Any failure other than an auth error
            /// is swallowed, so Ads keeps its previous value and the parent is not told.
            /// </summary>
            public async Task GetAdsAsync()
            {
                // The local copy lets finally dispose this call's own source even if a later call
                // has already replaced the field.
                var adTaskCancellation = _adTaskCancellation = new CancellationTokenSource();

                try
                {
                    // The first argument is passed as null together with this call's token.
                    Ads = await Task.Run(() => AdRepository.GetAdsAsync(null, adTaskCancellation.Token));
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (SolsaVia.Services.UnauthorizedAccessException ex)
                {
                    SecurityManager.RequireLogin(async () => { await GetAdsAsync(); });
                    return;
                }
                catch (Exception ex)
                {
                    return;
                }
                finally
                {
                    // Clears the field only when no newer call has replaced it.
                    if (adTaskCancellation == _adTaskCancellation)
                    {
                        _adTaskCancellation = null;
                    }

                    adTaskCancellation.Dispose();
                }

                // Reached only on success. It is skipped when the fragment is no longer under a
                // DashboardFragment.
                ParentFragment?.OnAdsTaskResult();
            }

            /// <summary>
            /// Fetches the profile of the signed-in player, or of the player in "solsavia.userId".
            /// The Starting hook shows the progress bar only when no profile is cached yet, and the
            /// Completed hook in finally hides it. Errors lead to an indefinite snackbar with a
            /// retry action.
            /// </summary>
            public async Task GetPlayerProfileAsync()
            {
                var playerProfileTaskCancellation = _playerProfileTaskCancellation =
                    new CancellationTokenSource();

                (ParentFragment as DashboardFragment)?.OnPlayerProfileTaskStarting();

                try
                {
                    // Read on the calling thread before Task.Run, so the background lambda
                    // captures only the integer value.
                    var screenDensity = (int) ParentFragment.Activity.Resources.DisplayMetrics.DensityDpi;
                    var userId = Activity.Intent.GetIntExtra("solsavia.userId", 0);

                    // A userId of 0 selects the overload that takes no player id. Any other value
                    // asks for that specific player.
                    Profile = await Task.Run(() => userId == 0
                        ? MyGolfService.GetPlayerProfileAsync(screenDensity, playerProfileTaskCancellation.Token)
                        : MyGolfService.GetPlayerProfileAsync(userId, screenDensity,
                            playerProfileTaskCancellation.Token));
                }  
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (SolsaVia.Services.UnauthorizedAccessException ex)
                {
                    // Before the login prompt, the auth failure is reported to App Center with the
                    // app's unique id, or "" if it has none, and the current UTC time in
                    // yyyy-MM-dd HH:mm:ss form.
                    Crashes.TrackError(new Exception("ERROR_GetPlayerProfile", ex),
                        new Dictionary<string, string>
                        {
                            { "AppUniqueId", ((App) Android.App.Application.Context).ComponentContext.Resolve<SolsaVia.Core.IAppContext>().UniqueId ?? "" },
                            { "AppCurrentTimeUtc", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") },
                        });
                    SecurityManager.RequireLogin(async () => { await GetPlayerProfileAsync(); });

                   
                    return;
                }
                catch (Exception ex)
                {
                    // Other failures are reported with the signed-in user id and the method name,
                    // then shown to the user through OnPlayerProfileTaskError.
                    Crashes.TrackError(ex,
                        new Dictionary<string, string>
                        {
                            {"UserId", SecurityManager?.User?.UserId },
                            {"Method", "GetPlayerProfileAsync" },
                        });
                    (ParentFragment as DashboardFragment)?.OnPlayerProfileTaskError(ex);
                    return;
                }
                finally
                {
                    if (playerProfileTaskCancellation == _playerProfileTaskCancellation)
                    {
                        _playerProfileTaskCancellation = null;
                    }

                    playerProfileTaskCancellation.Dispose();

                    (ParentFragment as DashboardFragment)?.OnPlayerProfileTaskCompleted();
                }

                // OnPlayerProfileTaskResult needs Profile to be set, which holds here because this
                // line runs only after a successful fetch.
                ParentFragment?.OnPlayerProfileTaskResult();
            }

            /// <summary>
            /// Fetches one page of scores using the parent's current filters. With reload set, page
            /// 1 replaces the list. Otherwise the next page is appended. forceRefresh is passed
            /// through to the service unchanged.
            /// </summary>
            public async Task GetScoresAsync(bool reload, bool forceRefresh)
            {
                // A call made while a scores fetch is still running is dropped entirely, including
                // a reload request from a filter change.
                if (_scoresTask?.IsCompleted == false)
                {
                    return;
                }

                // The cancellation source is created only after the guard, so a dropped call
                // leaves the running call's source in place.
                var scoresTaskCancellation = _scoresTaskCancellation = new CancellationTokenSource();

                (ParentFragment as DashboardFragment)?.OnScoresTaskStarting();

                try
                {
                    // With no "solsavia.userId" extra, the signed-in user's "passportId" claim is
                    // the default. Then int.Parse throws if the claim value is not numeric.
                    var userId = Activity.Intent.GetIntExtra("solsavia.userId",
                        int.Parse(SecurityManager.User.FindFirst("passportId").Value));

                    // Example: after page 2 with CanLoadMoreScores true, a call with reload false
                    // asks for page 3. With reload true it asks for page 1 whatever came before.
                    PageIndex = reload ? 1 :
                        CanLoadMoreScores ? PageIndex + 1 :
                        1;

                    // Filters are read from the parent when the call is made. A missing parent
                    // means no facility type, no hole count and casual-only false. PageSize is 30.
                    _scoresTask = Task.Run(() => MyGolfService.GetScoresAsync(userId, PageIndex, PageSize,
                        ParentFragment?._selectedFacilityType?.FacilityTypeId, ParentFragment?._selectedNumberOfHoles,
                        ParentFragment?._casualScoresOnly ?? false, forceRefresh,
                        scoresTaskCancellation.Token));

                    // The task is stored before it is awaited, so the re-entry guard sees it as
                    // running for the whole request.
                    var response = await _scoresTask;


                    var scores = response.Scores;
                    var totalCount = response.TotalCount;

                    // A null Scores in the response leaves the current list untouched, but
                    // TotalCount, the holes filter and the paging flag are still updated.
                    // Appending casts Scores to List<Score>, so the list the service returned must
                    // be a List<Score>.
                    if (!(scores is null))
                    {
                        if (Scores is null || reload)
                        {
                            Scores = scores;
                        }
                        else
                        {
                            ((List<Score>) Scores).AddRange(scores);
                        }
                    }
                    // TotalCount comes from the server and is not the number of items loaded so
                    // far.
                    TotalCount = totalCount;
                    NumberOfHolesFilter = response.HolesFilter;
                    // The server decides whether another page exists. The scroll handler asks for
                    // a new page only while this is true.
                    CanLoadMoreScores = response.CanLoadMoreScores;
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (SolsaVia.Services.UnauthorizedAccessException)
                {
                    // Login then repeats the call with the same reload and forceRefresh values.
                    SecurityManager.RequireLogin(async () => await GetScoresAsync(reload, forceRefresh));
                    return;
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex,
                        new Dictionary<string, string>
                        {
                            {"UserId", SecurityManager?.User?.UserId },
                            {"Method", "GetScoresAsync" },
                        });
                    (ParentFragment as DashboardFragment)?.OnScoresTaskError(ex);
                    return;
                }
                finally
                {
                    if (scoresTaskCancellation == _scoresTaskCancellation)
                    {
                        _scoresTaskCancellation = null;
                    }

                    scoresTaskCancellation.Dispose();

                    (ParentFragment as DashboardFragment)?.OnScoresTaskCompleted();
                }

                // The result callback runs only on success. It pushes the whole accumulated list
                // to the adapter.
                ParentFragment?.OnScoresTaskResult();
            }

            /// <summary>
            /// Loads the top scores and the average score under the same filters as GetScoresAsync,
            /// with the same re-entry guard on _topScoresTask.
            /// </summary>
            public async Task GetTopScoresAsync(bool forceRefresh)
            {
                if (_topScoresTask?.IsCompleted == false)
                {
                    return;
                }

                var topScoresTaskCancellation = _topScoresTaskCancellation = new CancellationTokenSource();

                // With no Activity, the intent cannot be read. The fragment's attach, detach and
                // hidden state is sent to analytics, and the call returns before the Starting hook
                // and before any fetch.
                if (Activity == null)
                {
                    Analytics.TrackEvent("GetTopScoresAsync",
                        new Dictionary<string, string>
                        {
                            { "ActivityIsNull", (Activity == null).ToString() },
                            { "Activity.Intent.IsNull", (Activity as Activity)?.Intent == null? true.ToString(): false.ToString() },
                            { "IsAdded", IsAdded.ToString() },
                            { "IsDetached", IsDetached.ToString() },
                            { "IsHidden", IsHidden.ToString()},
                        });

                    return;
                }

                (ParentFragment as DashboardFragment)?.OnTopScoresTaskStarting();

                try
                {
                    // A userId of 0 means the signed-in player, and then null is passed as the
                    // player id instead of 0.
                    var userId = Activity.Intent.GetIntExtra("solsavia.userId", 0);

                    _topScoresTask = Task.Run(() => userId != 0
                        ? MyGolfService.GetTopScoresAsync(userId, ParentFragment?._selectedFacilityType?.FacilityTypeId,
                            ParentFragment?._selectedNumberOfHoles,
                            ParentFragment?._casualScoresOnly ?? false, forceRefresh, topScoresTaskCancellation.Token)
                        : MyGolfService.GetTopScoresAsync(null, ParentFragment?._selectedFacilityType?.FacilityTypeId,
                            ParentFragment?._selectedNumberOfHoles,
                            ParentFragment?._casualScoresOnly ?? false, forceRefresh, topScoresTaskCancellation.Token));

                    var response = await _topScoresTask;
                    // The tuple's two parts are stored separately. Both are overwritten on each
                    // successful call.
                    TopScores = response.topScores;
                    AverageScore = response.averageScore;
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (SolsaVia.Services.UnauthorizedAccessException)
                {
                    SecurityManager.RequireLogin(async () =>
                        await GetTopScoresAsync(forceRefresh));
                    return;
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex,
                        new Dictionary<string, string>
                        {
                            {"UserId", SecurityManager?.User?.UserId },
                            {"Method", "GetTopScoresAsync" },
                        });
                    (ParentFragment as DashboardFragment)?.OnTopScoresTaskError(ex);
                    return;
                }
                finally
                {
                    if (topScoresTaskCancellation == _topScoresTaskCancellation)
                    {
                        _topScoresTaskCancellation = null;
                    }

                    topScoresTaskCancellation.Dispose();

                    (ParentFragment as DashboardFragment)?.OnTopScoresTaskCompleted();
                }

                ParentFragment?.OnTopScoresTaskResult();
            }

            /// <summary>
            /// Loads bookings, auto bookings, event registrations and suggestions for the signed-in
            /// player only. It returns at once when another player is shown. Unlike the scores
            /// methods it has no re-entry guard, so overlapping calls each write their own results
            /// when they finish.
            /// </summary>
            public async Task GetBookingsAsync()
            {
                // A non-zero userId means another player's profile, and bookings are not loaded
                // for it.
                if (Activity.Intent.GetIntExtra("solsavia.userId", 0) != 0)
                {
                    return;
                }

                var bookingsTaskCancellation = _bookingsTaskCancellation = new CancellationTokenSource();

                try
                {
                    // All bookings are requested (includeBookings true) with no club restriction
                    // and no suggestion count.
                    var result = await Task.Run(() => CompetitionService.GetBookings(clubId: null, includeBookings: true, suggestionCount: null, cancellationToken: bookingsTaskCancellation.Token));
                    Bookings = result.Bookings;
                    AutoBookings = result.AutoBookings;
                    EventRegistrations = result.EventRegistrations;
                    // Either suggestion list may be null. A null list simply adds nothing to the
                    // merged list.
                    var bookingSuggestions = new List<IBookingSuggestion>();
                    if (result.BookingSuggestions != null)
                    {
                        bookingSuggestions.AddRange(result.BookingSuggestions);
                    }
                    if (result.AutoBookingSuggestions !=null)
                    {
                        bookingSuggestions.AddRange(result.AutoBookingSuggestions);
                    }
                    // Sorted ascending by BookingSuggestion.Date, otherwise by
                    // AutoBookingSuggestion.StartDate. Any other IBookingSuggestion type would
                    // fail the cast. Example: a suggestion dated the 5th and an auto suggestion
                    // starting the 3rd end up with the auto suggestion first.
                    BookingSuggestions = bookingSuggestions.OrderBy(s => ((s as BookingSuggestion)?.Date) ?? ((AutoBookingSuggestion)s).StartDate).ToList();
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (SolsaVia.Services.UnauthorizedAccessException)
                {
                    SecurityManager.RequireLogin(async () => await GetBookingsAsync());
                    return;
                }
                catch (SolsaVia.Services.ServiceUnreachableException)
                {
                    // An unreachable service gets a snackbar whose Retry action runs this method
                    // again. Other failures get a message with no retry.
                    ParentFragment?.OnBookingsTaskError(async () => await GetBookingsAsync());
                    return;
                }
                catch (Exception ex)
                {
                    ParentFragment?.OnBookingsTaskError();
                    return;
                }
                finally
                {
                    if (bookingsTaskCancellation == _bookingsTaskCancellation)
                    {
                        _bookingsTaskCancellation = null;
                    }

                    bookingsTaskCancellation?.Dispose();

                    // Runs on every exit, including errors. It hides the progress bar and ends a
                    // pull-to-refresh.
                    ParentFragment?.OnBookingsTaskCompleted();
                }

                ParentFragment?.OnBookingsTaskResult();
            }

            /// <summary>
            /// Accepts or ignores a friend request. Callers read LastFriendRequestUpdateSucceeded
            /// after awaiting. Success and error callbacks are posted with RunOnUiThread and do
            /// nothing if Activity is null.
            /// </summary>
            public async Task UpdateFriendRequestStatus(int friendRequestId, FriendRequestAction action)
            {
                void Callback()
                {
                    ParentFragment?.OnFriendRequestUpdatedSuccessful(action);
                }

                // Reset before the request, so the flag reflects only this call. It stays false on
                // cancel, on auth failure and on error.
                LastFriendRequestUpdateSucceeded = false;

                try
                {
                    // CancellationToken.None is passed, so this request has no cancellation source
                    // of its own.
                    await Task.Run(() =>
                        MyGolfService.UpdateFriendRequestAsync(friendRequestId, action, CancellationToken.None));

                    LastFriendRequestUpdateSucceeded = true;

                    ((Android.App.Activity) Activity)?.RunOnUiThread(Callback);
                }
                catch (OperationCanceledException)
                {
                }
                catch (SolsaVia.Services.UnauthorizedAccessException)
                {
                    // The login retry runs later on its own. The current call returns with the
                    // flag still false, so the caller does not remove the item.
                    SecurityManager.RequireLogin(async () =>
                        await UpdateFriendRequestStatus(friendRequestId, action));
                }
                catch (Exception ex)
                {
                    void ErrorCallback()
                    {
                        ParentFragment?.OnFriendAddIgnoreError(ex);
                    }

                    ((Android.App.Activity) Activity)?.RunOnUiThread(ErrorCallback);
                }
            }

            /// <summary>
            /// Full refresh. Scores (page 1) and ads start at once, and bookings start too when the
            /// TeeBooking feature is on. The profile is then awaited. Only if a profile exists does
            /// it wait 100 ms, load top scores, and then await the tasks started earlier. If there
            /// is no profile, those tasks keep running and report through their own callbacks.
            /// </summary>
            public async Task GetDataAsync(
                bool forceRefresh)
            {
                // Calling the async methods here starts them, so they run alongside the profile
                // request rather than after it.
                var tasks = new List<Task>
                {
                    GetScoresAsync(true, forceRefresh),
                    GetAdsAsync()
                };

                if (BaseApp.Features.TeeBooking)
                {
                    tasks.Add(GetBookingsAsync());
                }

                await GetPlayerProfileAsync();

                if (!(Profile is null))
                {
                    await Task.Delay(100);

                    await GetTopScoresAsync(forceRefresh);
                    await Task.WhenAll(tasks);
                }
            }

            /// <summary>
            /// Clears the existing list instances in place and zeroes TotalCount. PageIndex and
            /// CanLoadMoreScores keep their values until the next reload sets them.
            /// </summary>
            public void ResetScores()
            {
                Scores?.Clear();
                TopScores?.Clear();
                TotalCount = 0;
            }
        }

        /// <summary>
        /// Bundle and fragment-tag keys. WorkerTag must stay the same so that OnCreate finds the
        /// retained worker again.
        /// </summary>
        private const string IsFriendKey = "solsavia.isFriend";
        private const string ProgressBarVisibilityKey = "solsavia.progressBarVisibility";
        private const string ManageBookingDialogKey = "solsavia.manageBookingDialog";
        private const string FilterScoresDialog = "solsavia.filterScoresHdcpDialog";
        private const string WorkerTag = "WorkerFragment";
        private const int PageSize = 30;
        /// <summary>
        /// Request codes for StartActivityForResult. ViewEventDetailRequest shares the value 3 with
        /// LocationPermissionRequest, but that one is matched only in OnRequestPermissionsResult.
        /// </summary>
        private const int BookingUpdateRequest = 1;
        private const int CreateScorecardRequest = 2;
        private const int ViewEventDetailRequest = 3;
        private const int FacilityTypeFilterRequest = 4;
        private const int NumberOfHolesFilterRequest = 5;

        private AdView _bottomAdView;
        private Snackbar _errorSnackbar;
        private Snackbar _friendSnackbar;
        /// <summary>
        /// Whether the viewed player is a friend. It comes from the intent on first creation and
        /// from saved state after recreation, and it is flipped only by a successful friend toggle.
        /// </summary>
        private bool _isFriend;
        /// <summary>
        /// Drawable id for profile pictures, picked from the signed-in user's gender in
        /// OnCreateView.
        /// </summary>
        private int _profilePicturePlaceholderId;
        private ProgressBar _progressBar;
        private RecyclerView _dashboradRecyclerView;
        private AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout _swipeRefreshLayout;
        private WorkerFragment _workerFragment;
        /// <summary>
        /// Cached in OnPrepareOptionsMenu. It stays null until the menu is prepared, so code that
        /// uses it checks for null first.
        /// </summary>
        private IMenuItem _friendButtonMenuItem;
        private Snackbar _undoSnackbar;
        private Snackbar _profileMessageSnackbar;
        private ManageBookingDialogFragment _manageBookingDialog;

        private const string locationPermission = Manifest.Permission.AccessFineLocation;
        /// <summary>
        /// Locality of the most recent geocoded address.
        /// </summary>
        private string _currentLocation;
        private Geocoder _geocoder;
        private Android.Gms.Location.FusedLocationProviderClient _fusedLocationProviderClient;
        /// <summary>
        /// Set just before location updates are requested and cleared in OnStop. It keeps OnStart
        /// and OnResume from registering the callback twice.
        /// </summary>
        private bool _isRequestingLocationUpdates;
        private LocationCallback _locationCallback;
        private LocationRequest _locationRequest;
        /// <summary>
        /// Most recent coordinates, from the last known location or from an update.
        /// NavigateToCreateScorecard attaches them to the intent when they are present.
        /// </summary>
        private LatLng _selectedCoords;
        /// <summary>
        /// Set through SetLocation, either to a locality name or to the permission-error text.
        /// Combined with _selectedCoords, it decides the wording and the action of the
        /// missing-location snackbar.
        /// </summary>
        private string _selectedLocation;
        private Snackbar _locationErrorSnackbar;

        /// <summary>
        /// Score filters. The worker reads them when each fetch starts, and they are passed to the
        /// adapter to show the active filters.
        /// </summary>
        private Core.Entities.FacilityType _selectedFacilityType;
        private int? _selectedNumberOfHoles;
        private bool _casualScoresOnly;
        private bool _bookingTabSelected;

        private const bool ShowBottomAds = false;
        private const int LocationPermissionRequest = 3;

        /// <summary>
        /// Reads the friend flag from the intent only on a fresh start. After recreation, the value
        /// that OnCreate restored from saved state is kept.
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            Activity.SetTitle(Resource.String.app_name);

            if (savedInstanceState is null)
            {
                _isFriend = ((Activity) Activity).Intent.GetBooleanExtra(IsFriendKey, false);
            }
        }

        /// <summary>
        /// Reuses the retained worker if the child FragmentManager still holds one. Otherwise it
        /// creates one and adds it with no view. It also sets up location only when Google Play
        /// services are present.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            HasOptionsMenu = true;

            _workerFragment = ChildFragmentManager.FindFragmentByTag(WorkerTag) as WorkerFragment;
            if (_workerFragment is null)
            {
                _workerFragment = new WorkerFragment();
                ChildFragmentManager.BeginTransaction().Add(_workerFragment, WorkerTag).Commit();
            }

            // A booking dialog that the framework recreated gets its handler again.
            _manageBookingDialog = FragmentManager?.FindFragmentByTag(ManageBookingDialogKey) as ManageBookingDialogFragment;
            _manageBookingDialog?.SetHandler(ManageBookingDialogHandler);

            // OnCreate runs before OnActivityCreated, so this restored value is the one that
            // stands after recreation.
            _isFriend = savedInstanceState?.GetBoolean(IsFriendKey, false) ?? false;

            // Without Play services, _fusedLocationProviderClient stays null, and
            // StartRequestingLocationUpdates and LoadLastLocationAsync then return early.
            if (SolsaVia.MyGolf.Mobile.Utils.LocationServicesUtil.IsGooglePlayServicesInstalled(Context))
            {
                _locationRequest = LocationServicesUtil.CreateLocationRequest(100, 300000, 120000);

                // The helper's result must be a FusedLocationProviderCallback. Otherwise the as
                // cast gives null and the event subscriptions below throw.
                _locationCallback = LocationServicesUtil.CreateLocationCallbackInstance() as FusedLocationProviderCallback;

                _locationCallback.LocationAvailability += OnLocationAvailability;
                _locationCallback.LocationResult += OnLocationResult;
                

                // This client and the geocoder are the two objects the location methods in the
                // LocationServices region depend on.
                _fusedLocationProviderClient = LocationServices.GetFusedLocationProviderClient(Activity);
                _geocoder = new Geocoder(Context);
                
            }
            else
            {
                //// If Google Play services is not available, we cannot proceed with location features.  
                Toast.MakeText(Context, Resource.String.webview_notavail_error, ToastLength.Long).Show();
            }


        }

        /// <summary>
        /// Only OK results for event details, facility type and number of holes get special
        /// handling. Every other result, including booking updates, scorecard creation and
        /// cancelled screens, reloads the currently selected adapter segment.
        /// </summary>
        public async override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == ViewEventDetailRequest && resultCode == (int) Result.Ok)
            {
                OnBookingUpdateResult(data);
            }
            else if (requestCode == FacilityTypeFilterRequest && resultCode == (int)Result.Ok)
            {
                await OnFacilityTypeFilterResult(data);
            }
            else if (requestCode == NumberOfHolesFilterRequest && resultCode == (int)Result.Ok)
            {
                await OnNumberOfHolesResult(data);
            }
            else
            {
                // _bookingTabSelected tells the adapter which segment to reload.
                CreateAdapterIfNeeded().ReloadSegment(_bookingTabSelected);
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);

            // The friend menu appears only when viewing another player, where userId is non-zero.
            if (((Activity) Activity).Intent.GetIntExtra("solsavia.userId", 0) != 0)
            {
                inflater.Inflate(Resource.Menu.fragment_dashboard, menu);
            }
        }

        /// <summary>
        /// Inflates the layout and connects its parts. Pull-to-refresh runs a forced full refresh,
        /// the divider decoration asks IsTopScoreLimit for each row, and the scroll listener drives
        /// the title and paging.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_dashboard, container, false);

            _bottomAdView = view.FindViewById<AdView>(Resource.Id.bottom_ad_view);
            _bottomAdView.BannerClicked += OnAdViewBannerClicked;
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.progress_bar);
            _swipeRefreshLayout = view.FindViewById<AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout>(Resource.Id.swipe_refresh_view);
            _swipeRefreshLayout.SetColorSchemeColors(Resources.GetIntArray(Resource.Array.swipe_refresh_layout_colour_scheme));
            // Pull-to-refresh passes forceRefresh true. OnStart and OnHiddenChanged pass false.
            _swipeRefreshLayout.Refresh += async (sender, e) => await _workerFragment.GetDataAsync(true) ;
            _dashboradRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.dashboard_recycler_view);
            _dashboradRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            _dashboradRecyclerView.AddItemDecoration(
                new ScoreDividerItemDecoration(Context, IsTopScoreLimit));
            _dashboradRecyclerView.AddOnScrollListener(
                new RecyclerViewOnScrollListener(OnDashboardRecyclerViewScrolled));
            // Uses the signed-in user's gender even when another player's profile is shown. Any
            // value other than Male gives the female placeholder.
            _profilePicturePlaceholderId =  (SecurityManager.User.Profile.Gender == Gender.Male)?
                Resource.Drawable.ic_golfer_male_placeholder : Resource.Drawable.ic_golfer_female_placeholder;

            return view;
        }

        /// <summary>
        /// Hiding dismisses the open snackbars and the booking dialog. Showing sets the title from
        /// the scroll position and reloads everything without forcing a refresh.
        /// </summary>
        public override async void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);

            if (hidden)
            {
                _errorSnackbar?.Dismiss();
                _friendSnackbar?.Dismiss();
                _profileMessageSnackbar?.Dismiss();
                _manageBookingDialog?.Dismiss();
            }
            else
            {
                // At the top of the list the app name is the title. Once scrolled, the player's
                // name is shown, which is empty when no profile is loaded.
                if (((LinearLayoutManager) _dashboradRecyclerView.GetLayoutManager()).FindFirstCompletelyVisibleItemPosition() == 0)
                {
                    Activity.SetTitle(Resource.String.app_name);
                }
                else
                {
                    Activity.Title = _workerFragment.Profile?.Name;
                }

                await _workerFragment.GetDataAsync(false);
            }
        }

        /// <summary>
        /// For a current friend, the menu item is hidden and a 3000 ms undo snackbar appears. The
        /// unfriend call is the callback given to UndoRemoveFriendSnackbarCallback, and Undo only
        /// shows the item again. A non-friend is added at once on the UI thread.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.menu_friend)
            {
                if (_isFriend)
                {
                    _friendButtonMenuItem.SetVisible(false);

                    ShowUndoRemoveFriendSnackbar(3000, _workerFragment.Profile,
                        () => _workerFragment.FriendAsync().ConfigureAwait(false));
                }
                else
                {
                    ((Android.App.Activity) Activity).RunOnUiThread(async () => await _workerFragment.FriendAsync());
                }

                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            base.OnPrepareOptionsMenu(menu);

            // The item is re-cached each time the menu is prepared, including after
            // InvalidateOptionsMenu from the friend task hooks.
            _friendButtonMenuItem = menu.FindItem(Resource.Id.menu_friend);
        }

        /// <summary>
        /// On grant, it shows the progress bar and then starts updates and reads the last location.
        /// On refusal, the error text is stored as the location name and logged.
        /// </summary>
        public override async void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            if (requestCode == LocationPermissionRequest)
            {
                // Only the first grant result is checked. An empty array counts as not granted,
                // so it falls through to the refusal branch.
                if (grantResults?.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
                {
                    SetProgressBarVisibility(true);
                    await StartRequestingLocationUpdates();
                    await LoadLastLocationAsync();
                }
                else
                {
                    SetLocation(this.GetString(Resource.String.location_error_access));
                    LogLocationError(nameof(DashboardFragment),
                        "OnRequestPermissionsResult", GetString(Resource.String.location_fired_permission_refused));
                }
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            outState.PutBoolean(IsFriendKey, _isFriend);
            // The visibility is stored as an int. OnViewStateRestored turns it back into a visible
            // or gone progress bar.
            outState.PutInt(ProgressBarVisibilityKey, (int) _progressBar.Visibility);
        }

        /// <summary>
        /// Starts location work, then either loads everything on the first run, or replays the
        /// worker's cached results into the fresh views. Replay happens only when a profile is
        /// cached. Without one, nothing is loaded or replayed.
        /// </summary>
        public override async void OnStart()
        {
            base.OnStart();

            if (!_isRequestingLocationUpdates)
            {
                await StartRequestingLocationUpdates();
            }

            await LoadLastLocationAsync();

            if (IsFirstRun)
            {
                await _workerFragment.GetDataAsync(false);
            }
            else if (!(_workerFragment.Profile is null))
            {
                // The profile is replayed first, and each other result only if the worker already
                // holds it, so a missing result leaves its section empty.
                OnPlayerProfileTaskResult();

                if (!(_workerFragment.Scores is null))
                {
                    OnScoresTaskResult();
                }

                if (!(_workerFragment.TopScores is null))
                {
                    OnTopScoresTaskResult();
                }

                if (!(_workerFragment.Ads is null))
                {
                    OnAdsTaskResult();
                }

                // Either bookings or event registrations being present is enough to replay the
                // bookings section.
                if (!(_workerFragment.Bookings is null) || !(_workerFragment.EventRegistrations is null))
                {
                    OnBookingsTaskResult();
                }
            }
        }

        /// <summary>
        /// Stops location updates. The flag is cleared in finally so the next OnStart or OnResume
        /// registers again, even if stopping threw.
        /// </summary>
        public override void OnStop()
        {
            base.OnStop();

            try
            { 
                StopRequestLocationUpdates();
            }
            catch (Exception e) { }
            finally
            {
                _isRequestingLocationUpdates = false;
            }
        }

        /// <summary>
        /// Re-registers location updates if OnStop removed them, then logs a screen view named
        /// "dashboard" for the own dashboard or "profile_view" for another player.
        /// </summary>
        public override async void OnResume()
        {
            base.OnResume();

            if (!_isRequestingLocationUpdates)
            {
                await StartRequestingLocationUpdates();
            }

            var userId = Activity.Intent.GetIntExtra("solsavia.userId", 0);
            var analytics = ((App) ((Activity) Activity).Application).ComponentContext.Resolve<IMobileAnalytics>();
            analytics.LogScreenView(userId == 0 ? "dashboard" : "profile_view", "DashboardFragment");
        }

        public override void OnViewStateRestored(Bundle savedInstanceState)
        {
            base.OnViewStateRestored(savedInstanceState);

            // The current visibility is the default when the key is absent. Only Visible counts as
            // showing the progress bar.
            if (!(savedInstanceState is null))
            {
                var visibility = (ViewStates) savedInstanceState.GetInt(ProgressBarVisibilityKey,
                    (int) _progressBar.Visibility);
                SetProgressBarVisibility(visibility == ViewStates.Visible);
            }
        }

        /// <summary>
        /// The Undo action only makes the friend menu item visible again. Calling
        /// removeFriendCallback is left to UndoRemoveFriendSnackbarCallback.
        /// </summary>
        private void ShowUndoRemoveFriendSnackbar(int duration,
            PlayerProfile profile, Action removeFriendCallback)
        {
            void SnackbarAction(View view)
            {
                _friendButtonMenuItem.SetVisible(true);
            }

            _undoSnackbar = Snackbar.Make(View, GetString(Resource.String.dashboard_removing_friend_hint, profile.Name), duration)
                .SetAction(Resource.String.button_undo, SnackbarAction)
                .SetActionTextColor(ContextCompat.GetColor(Context, Resource.Color.cream_color));
            _undoSnackbar.AddCallback(
                new Friends.UndoRemoveFriendSnackbarCallback(removeFriendCallback));
            _undoSnackbar.Show();
        }

        /// <summary>
        /// Creates the adapter lazily, the first time it is needed, and subscribes every handler
        /// only then, so handlers are never attached twice. Later calls return the existing
        /// adapter.
        /// </summary>
        private DashboardAdapter CreateAdapterIfNeeded()
        {
            var adapter = _dashboradRecyclerView.GetAdapter() as DashboardAdapter;
            if (!(adapter is null)) return adapter;

            // The bookings segment control is shown only with the TeeBooking feature and on the
            // player's own dashboard.
            var showBookingsSegmentControl = BaseApp.Features.TeeBooking && ((Activity)Activity).Intent.GetIntExtra("solsavia.userId", 0) == 0;

            adapter = new DashboardAdapter(_profilePicturePlaceholderId, showBookingsSegmentControl);
            adapter.AdClicked += OnAdViewBannerClicked;
            adapter.ScoreClicked += OnDashboardAdapterScoreClicked;
            adapter.FriendRequestUpdated += OnAddIgnoreFriendRequest;
            adapter.DigitalMemberCardClicked += OnDigitalMemberCardClicked;
            adapter.NewBookingsClicked += OnBookingClicked;
            adapter.SegmentedClicked += OnSegmentedClicked;
            adapter.BookingItemClicked += OnBookingItemClicked;
            adapter.EventRegistrationItemClicked += OnEventRegistrationItemClicked;
            adapter.FacilityTypeButtonClicked += Adapter_FacilityTypeButtonClicked;
            adapter.HolesButtonClicked += Adapter_HolesButtonClicked;
            adapter.HandicappedButtonClicked += Adapter_HandicappedButtonClicked;
            _dashboradRecyclerView.SetAdapter(adapter);

            return adapter;
        }

        /// <summary>
        /// Opens the holes filter screen only when the last scores response offered hole counts.
        /// The list is passed as JSON, and the choice returns through OnNumberOfHolesResult.
        /// </summary>
        private void Adapter_HolesButtonClicked(object sender, EventArgs e)
        {
            if ((_workerFragment.NumberOfHolesFilter != null && _workerFragment.NumberOfHolesFilter.Count > 0))
            {
                var intent = new Intent(Context, typeof(SecondaryActivity))
                    .PutExtra("solsavia.filter.numOfHoles", JsonConvert.SerializeObject(_workerFragment.NumberOfHolesFilter))
                    .PutExtra("ContentFragment", typeof(HolesFilterFragment).FullName);

                StartActivityForResult(intent, NumberOfHolesFilterRequest);
            }
        }

        private void Adapter_FacilityTypeButtonClicked(object sender, EventArgs e)
        {
            // Profile is dereferenced without a null check, so this button expects a loaded
            // profile. Null ScoreFilters or an empty type list does nothing.
            if ((_workerFragment.Profile.ScoreFilters != null && _workerFragment.Profile.ScoreFilters.FacilityTypes.Count > 0 ))
            {
                var intent = new Intent(Context, typeof(SecondaryActivity))
                    .PutExtra("solsavia.filter.facilityTypes", JsonConvert.SerializeObject(_workerFragment.Profile.ScoreFilters.FacilityTypes))
                    .PutExtra("ContentFragment", typeof(FacilityTypesFragment).FullName);

                StartActivityForResult(intent, FacilityTypeFilterRequest);
            }
        }

        /// <summary>
        /// Asks whether to show casual scores only. Yes sets the flag, No clears it, and either
        /// answer reloads the scores through OnScoreFiltersUpdated.
        /// </summary>
        private void Adapter_HandicappedButtonClicked(object sender, EventArgs e)
        {
            
            new AlertDialogFragment()
                .SetTitle(Resource.String.dashboard_prompt_handicapped)
                .SetNegativeButton(GetString(Resource.String.button_no))
                .SetPositiveButton(GetString(Resource.String.button_yes))
                .SetHandler(async (a, args) => 
                {
                    if (args.Which == (int)DialogButtonType.Positive)
                    {
                        _casualScoresOnly = true;
                        
                    }
                    else
                    {
                        _casualScoresOnly = false;
                        
                    }

                    await OnScoreFiltersUpdated();
                })
                .Show(FragmentManager, FilterScoresDialog);
        }

        /// <summary>
        /// Records the selected tab for later reloads. Only switching to the booking tab fetches
        /// bookings.
        /// </summary>
        private async void OnSegmentedClicked(object sender, DashboardAdapter.SegmentedClickedEventArgs e)
        {
            _bookingTabSelected = e.IsBooking;

            if (_bookingTabSelected)
            {
                await _workerFragment.GetBookingsAsync();
            }
        }

        /// <summary>
        /// Divider predicate. It is true only for a Score row whose mapped score has
        /// IsLastCounterScore set. Rows that are not scores, a missing adapter or an index outside
        /// the loaded list all give false.
        /// </summary>
        private bool IsTopScoreLimit(int position)
        {
            var adapter = _dashboradRecyclerView.GetAdapter() as DashboardAdapter;
            if (adapter is null)
            {
                return false;
            }

            if (adapter.GetItemViewType(position) != (int)DashboardAdapter.ItemViewType.Score)
            {
                return false;
            }

            if (_workerFragment?.Scores is null)
            {
                return false;
            }

            // GetScorePosition turns an adapter row into an index in Scores. ElementAtOrDefault
            // returns null rather than throwing when the index is past the end.
            var score = _workerFragment.Scores.ElementAtOrDefault(adapter.GetScorePosition(position));
            return !(score is null) && score.IsLastCounterScore;
        }

        private void OnAdViewBannerClicked(object sender, AdView.BannerClickedEventArgs e)
        {
            // Analytics are logged inside the callback given to AdHelper.Open, tagged with the
            // ad's row, for example "adcell_row2".
            AdHelper.Open(Context, e.AdLink, () =>
            {
                var analytics = ((App) ((Activity) Activity).Application).ComponentContext.Resolve<IMobileAnalytics>();
                analytics.LogAdView("dashboard", $"adcell_row{e.AdRow}");
            });
        }

        /// <summary>
        /// Opens the scorecard screen. It needs a loaded profile. The brief score is attached as
        /// JSON when the id is among the loaded scores, and the profile picture only when the
        /// intent has no userId extra at all.
        /// </summary>
        private void OnDashboardAdapterScoreClicked(object sender, DashboardAdapter.ScoreClickedEventArgs e)
        {
            if (_workerFragment.Profile is null)
            {
                return;
            }

            var score = _workerFragment.Scores.FirstOrDefault(s => s.Id == e.ScoreId);

            var intent = new Intent(Context, typeof(ScorecardActivity))
                .PutExtra("solsavia.playerName", _workerFragment.Profile.Name)
                .PutExtra("solsavia.scoreId", e.ScoreId);
            if (score != null)
            {
                intent.PutExtra("solsavia.whsBriefScore", JsonConvert.SerializeObject(score));
            }
            // HasExtra checks only for presence, so an extra holding 0 still counts as another
            // player here, unlike the GetIntExtra checks elsewhere.
            if (!((Activity)Activity).Intent.HasExtra("solsavia.userId"))
            {
                intent.PutExtra("solsavia.profilePictureUrl", _workerFragment.Profile.ProfilePictureUrl);
            }

            StartActivity(intent);
        }

        /// <summary>
        /// Removes the request row from the list only after the worker reports that the update
        /// succeeded. Cancelled, failed or login-pending updates leave the row in place.
        /// </summary>
        private async void OnAddIgnoreFriendRequest(object sender,
            DashboardAdapter.FriendRequestEventArgs e)
        {
            if (e is null)
            {
                return;
            }

            await _workerFragment.UpdateFriendRequestStatus(e.FriendRequestId, e.Action);

            if (_workerFragment.LastFriendRequestUpdateSucceeded)
            {
                ((DashboardAdapter) _dashboradRecyclerView.GetAdapter()).NotifyItemRemoved(e.AdapterPosition);
            }
        }

        /// <summary>
        /// Requires the host activity to be a MainActivity.
        /// </summary>
        private void OnDigitalMemberCardClicked(object sender, EventArgs e)
        {
            (Activity as MainActivity).OpenDigitalMemberCard();
        }

        private void OnBookingClicked(object sender, EventArgs e)
        {
            var intent = new Intent(Context, typeof(SecondaryActivity))
                .PutExtra("ContentFragment", typeof(NewBookingFragment).FullName);
            StartActivityForResult(intent, BookingUpdateRequest);
        }

        /// <summary>
        /// The adapter's Position is used directly as an index into the worker's Bookings, so the
        /// two must stay in the same order.
        /// </summary>
        private void OnBookingItemClicked(object sender, DashboardAdapter.ItemClickedEventArgs e)
        {
            var booking = _workerFragment.Bookings[e.Position];

            var intent = new Intent(Context, typeof(SecondaryActivity))
                .PutExtra("solsavia.booking", JsonConvert.SerializeObject(booking))
                .PutExtra("ContentFragment", typeof(MemberBookingFragment).FullName);
            StartActivityForResult(intent, BookingUpdateRequest);
        }

        private void OnEventRegistrationItemClicked(object sender, DashboardAdapter.ItemClickedEventArgs e)
        {
           
            // The same index rule holds for EventRegistrations. The dialog is shown under
            // ManageBookingDialogKey so that OnCreate can find it and set its handler again after
            // recreation.
            _manageBookingDialog = new ManageBookingDialogFragment(_workerFragment.EventRegistrations[e.Position])
                .SetHandler(ManageBookingDialogHandler);

            _manageBookingDialog.Show(FragmentManager, ManageBookingDialogKey);
        }

        /// <summary>
        /// Event details open without waiting, while scorecard creation first refreshes the
        /// location. The dialog is dismissed afterwards in either case, and also for any other
        /// option.
        /// </summary>
        private async void ManageBookingDialogHandler(ManageBookingDialogFragment.ManageBookingEventArgs args)
        {
            if (args.SelectedOption == ManageBookingDialogFragment.DialogOptions.RegistrationDetails)
            {
                NavigateToEventDetailScreen(args.EventRegistration);
            }
            else if (args.SelectedOption == ManageBookingDialogFragment.DialogOptions.CreateScorecard)
            {
                await NavigateToCreateScorecard(args.EventRegistration);
            }

            _manageBookingDialog?.Dismiss();
        }

        /// <summary>
        /// Refreshes the last known location before opening the scorecard screen. Coordinates are
        /// attached whenever _selectedCoords is set, which may be from an earlier fix if this
        /// refresh finds none.
        /// </summary>
        private async Task NavigateToCreateScorecard(EventRegistrationRec eventRegistration)
        {
            var intent = new Intent(Context, typeof(SecondaryActivity))
            .PutExtra("ContentFragment", typeof(MemberScorecardDetailFragment).FullName);

            await LoadLastLocationAsync();
            if (_selectedCoords != null)
            {
                var userLocation = new UserLocation { Latitude = _selectedCoords.Latitude, Longitude = _selectedCoords.Longitude };
                intent.PutExtra("solsavia.coordinates", JsonConvert.SerializeObject(userLocation));
            }

            // Registration id and club id are passed as strings, and the club id limits the new
            // scorecard to that club.
            intent.PutExtra("solsavia.eventRegistrationId", eventRegistration.RegistrationId.ToString())
               .PutExtra("solsavia.clubName", eventRegistration.ClubName)
               .PutExtra("solsavia.scorecard.restrictedToClubId", eventRegistration.ClubId.ToString());

            StartActivityForResult(intent, CreateScorecardRequest);
        }

        private void NavigateToEventDetailScreen(EventRegistrationRec eventRegistration)
        {
            var registration = eventRegistration;
            var intent = new Intent(Context, typeof(SecondaryActivity))
                .PutExtra("solsavia.competitionId", registration.CompetitionId)
                .PutExtra("ContentFragment", typeof(ClubEventDetailFragment).FullName);

            // The round id is added only when the registration has one.
            if (registration.CompetitionRoundId != null)
            {
                intent.PutExtra("solsavia.competitionRoundId", registration.CompetitionRoundId.Value);
            }

            StartActivityForResult(intent, ViewEventDetailRequest);
        }

        /// <summary>
        /// Keeps the title in step with the scroll position and keeps the bottom ad hidden. It
        /// loads the next scores page once the last item is visible and the server has reported
        /// more pages.
        /// </summary>
        private async void OnDashboardRecyclerViewScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            var layoutManager = (LinearLayoutManager) _dashboradRecyclerView.GetLayoutManager();
            if (layoutManager.FindFirstCompletelyVisibleItemPosition() == 0)
            {
                Activity.SetTitle(Resource.String.app_name);
                _bottomAdView.Visibility = ViewStates.Gone;
            }
            else
            {
                if (!(_workerFragment.Profile is null))
                {
                    Activity.Title = _workerFragment.Profile.Name;
                }

                _bottomAdView.Visibility = ViewStates.Gone;
            }

            // Example: with 30 items loaded, reaching item 29 triggers page 2. The guard in
            // GetScoresAsync drops further calls while that fetch runs.
            if (_workerFragment.CanLoadMoreScores &&
                layoutManager.FindLastVisibleItemPosition() == layoutManager.ItemCount - 1)
            {
                await _workerFragment.GetScoresAsync(false, false);
            }
        }

        /// <summary>
        /// The swipe layout takes the opposite visibility of the progress bar. The exception is
        /// when it is Invisible, which is set after a profile error: it is then left untouched, so
        /// the list stays hidden behind the error snackbar.
        /// </summary>
        private void SetProgressBarVisibility(bool visible)
        {
            _progressBar.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;

            if (_swipeRefreshLayout.Visibility != ViewStates.Invisible)
            {
                _swipeRefreshLayout.Visibility = visible ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        /// <summary>
        /// "solsavia.message" holds a string resource id, with 0 as the default when it is missing.
        /// The snackbar shows first, then the bookings are fetched again.
        /// </summary>
        private async void OnBookingUpdateResult(Intent data)
        {
            Snackbar.Make(View, data.GetIntExtra("solsavia.message", 0), Snackbar.LengthLong)
                .Show();

            await _workerFragment.GetBookingsAsync();
        }

        /// <summary>
        /// Applies the facility type chosen on the filter screen and then reloads. A missing extra
        /// changes nothing.
        /// </summary>
        private async Task OnFacilityTypeFilterResult(Intent data)
        {
            var facilityType = data.GetStringExtra("solsavia.selected.facilityType");
            if (facilityType != null)
            {
                var selectedFacilityType = JsonConvert.DeserializeObject<Core.Entities.FacilityType>(facilityType);

                // Example: switching from type 1 to type 2 clears the holes filter, while choosing
                // type 1 again keeps it.
                if (_selectedFacilityType?.FacilityTypeId != selectedFacilityType.FacilityTypeId)
                {
                    _selectedNumberOfHoles = null;
                }
                _selectedFacilityType = selectedFacilityType;

                // dont allow handicapped check to persist if facilitytype filtered is not handicappedr
                if (!_selectedFacilityType.IsWHSRated)
                {
                    _casualScoresOnly = false;
                }

                await OnScoreFiltersUpdated();
            }
        }

        /// <summary>
        /// Stores the hole count chosen on the filter screen, then reloads the scores.
        /// </summary>
        private async Task OnNumberOfHolesResult(Intent data)
        {
            var numberOfHoles = data.GetIntExtra("solsavia.selected.numberOfHoles", 0);
            // A result of 0 clears the holes filter.
            _selectedNumberOfHoles = numberOfHoles == 0 ? null : numberOfHoles;
            await OnScoreFiltersUpdated();
        }

        /// <summary>
        /// Clears the cached scores and at once shows the empty list with the new filters. It then
        /// reloads top scores and page 1 of the scores with forceRefresh. Either reload is dropped
        /// if a fetch of its kind is already running.
        /// </summary>
        private async Task OnScoreFiltersUpdated()
        {
            _workerFragment.ResetScores();
            CreateAdapterIfNeeded().SetScores(_workerFragment.Scores, _workerFragment.TotalCount, _selectedFacilityType, _selectedNumberOfHoles, _workerFragment.NumberOfHolesFilter, _casualScoresOnly);
            await Task.WhenAll(_workerFragment.GetTopScoresAsync(true), _workerFragment.GetScoresAsync(true, true));
        }

        #region LocationServices


        /// <summary>
        /// Sends every availability change to analytics, and logs a location error when the
        /// location is reported unavailable.
        /// </summary>
        private void OnLocationAvailability(object sender, LocationCallbackAvailabilityEventArgs e)
        {

            var eventLog = new Dictionary<string, string>()
            {
                ["LocationResults"] = e.Availability.IsLocationAvailable.ToString(),
                ["UserName"] = SecurityManager?.User?.UserName
            };

            Analytics.TrackEvent("LocationAvailability", eventLog);

            if (!e.Availability.IsLocationAvailable)
            {
                LogLocationError(nameof(DashboardFragment),
                "OnLocationAvailability", GetString(Resource.String.location_error_prompt_enable));
            }
        }

        /// <summary>
        /// Registers _locationCallback with _locationRequest. The flag is set before the await, so
        /// a second call made meanwhile does not register again.
        /// </summary>
        private async Task StartRequestingLocationUpdates()
        {
            // Denied permission, or no location client, blocks the request. On denial a message
            // is shown and the flag stays false.
            if (ContextCompat.CheckSelfPermission(Context, locationPermission) == Android.Content.PM.Permission.Denied)
            {
                Snackbar.Make(View, Resource.String.location_fired, 10000)
                    .Show();

                return;
            }



            if (_fusedLocationProviderClient is null)
            {
                return;
            }

            _isRequestingLocationUpdates = true;
            await _fusedLocationProviderClient.RequestLocationUpdatesAsync(
                _locationRequest, _locationCallback, null);
        }

        /// <summary>
        /// Removes the callback only if updates were requested, then clears the flag in either
        /// case.
        /// </summary>
        private async void StopRequestLocationUpdates()
        {
            if (_isRequestingLocationUpdates)
            {
                await _fusedLocationProviderClient.RemoveLocationUpdatesAsync(_locationCallback);

            }
            _isRequestingLocationUpdates = false;
        }

        /// <summary>
        /// Takes the first location in the update, stores its coordinates and geocodes one address
        /// to get its locality. It sends one analytics event whether or not this worked.
        /// </summary>
        private async void OnLocationResult(object sender, LocationCallbackResultEventArgs e)
        {
            var eventLog = new Dictionary<string, string>()
            {
                ["LocationResults"] = e.Result.Locations?.Count.ToString() ?? 0.ToString(),
                ["UserName"] = SecurityManager?.User?.UserName
            };

            if (e.Result.Locations.Any())
            {
                var location = e.Result.Locations.First();
                _selectedCoords = new LatLng(location.Latitude, location.Longitude);
                eventLog.Add("SelectedLocation", $"Lat: {location.Latitude}, Lon:{location.Longitude}");

                try
                {
                    // A geocoder exception is reported and logged. The coordinates set just above
                    // are kept.
                    IList<Address> addresses = await LocationServicesUtil.GeoCoderGetFromLocation(_geocoder, location, 1);
                    if (addresses != null && addresses.Count != 0)
                    {
                        _currentLocation = addresses.First().Locality;
                        eventLog.Add("CurrentLocation", _currentLocation);
                        SetLocation(_currentLocation);
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex, new Dictionary<string, string> { ["UserName"] = SecurityManager?.User?.UserName });
                    LogLocationError(nameof(DashboardFragment), "OnLocationResult", ex);
                }



            }
            else
            {
                LogLocationError(nameof(DashboardFragment), "OnLocationResult",
                    GetString(Resource.String.location_error_no_locations));
            }

            Analytics.TrackEvent("LocationResult", eventLog);
        }


        /// <summary>
        /// Reads the last known location after three checks: the fragment has a Context, permission
        /// is not denied and a client exists. Without a location it shows a 10-second snackbar.
        /// With one it stores the coordinates, geocodes the locality and sends an analytics event.
        /// </summary>
        private async Task LoadLastLocationAsync()
        {
            if (Context == null)
            {
                Crashes.TrackError(new Exception("LoadLastLocationAsync - app context is null"),
                    new Dictionary<string, string> { ["UserName"] = SecurityManager?.User?.UserName });
                return;
            }

            if (ContextCompat.CheckSelfPermission(Context, locationPermission) ==
                Android.Content.PM.Permission.Denied)
            {
                Snackbar.Make(View, Resource.String.location_fired, 10000).Show();
                return;
            }

            if (_fusedLocationProviderClient is null)
            {
                return;
            }

            var location = await _fusedLocationProviderClient.GetLastLocationAsync();

            if (location is null)
            {
                string locationError = Context.GetString(Resource.String.location_error);

                // If a position and a name are already known, the message adds the name of that
                // place and offers no action. Otherwise it offers Retry, which starts updates and
                // reads the last location again.
                if (_selectedCoords != null && _selectedLocation != null)
                {
                    locationError = locationError + " " + Context.GetString(Resource.String.location_error_setting_new, _selectedLocation);
                    _locationErrorSnackbar = Snackbar.Make(View, locationError, 10000);
                }
                else
                {
                    _locationErrorSnackbar = Snackbar.Make(View, locationError, 10000)
                        .SetAction(Resource.String.button_retry, async (view) => { await StartRequestingLocationUpdates(); await LoadLastLocationAsync(); })
                        .SetActionTextColor(ContextCompat.GetColor(Context, Resource.Color.cream_color));
                }                
                _locationErrorSnackbar.Show();

                return;
            }

            // Coordinates are set before geocoding, so a geocoder failure still leaves them
            // available for scorecard creation.
            _selectedCoords = new LatLng(location.Latitude, location.Longitude);

            try
            {
                IList<Address> addresses = await LocationServicesUtil.GeoCoderGetFromLocation(_geocoder, location, 1);
                if (addresses != null && addresses.Count != 0)
                {
                    _currentLocation = addresses.First().Locality;
                    SetLocation(_currentLocation);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string> { ["UserName"] = SecurityManager?.User?.UserName });
            }

            Analytics.TrackEvent("LocationLastKnown",
                        new Dictionary<string, string>
                        {
                            { "SelectedLocation",
                                $"Lat: {_selectedCoords.Latitude}, Lon: {_selectedCoords.Longitude}" },
                            {"CurrentLocation", _currentLocation},
                            { "UserName", SecurityManager?.User?.UserName}
                        });
        }

        /// <summary>
        /// The only writer of _selectedLocation. It is given either a locality or an error message.
        /// </summary>
        private void SetLocation(string name)
        {
            _selectedLocation = name;
        }

     

        #endregion

        /// <summary>
        /// Splits the loaded ads by Id. The exact bottom id goes to BottomAds, and ids starting
        /// with the tablet or phone inline prefix go to InlineAds. Inline positions come from the
        /// number after the last hyphen.
        /// </summary>
        private void OnAdsTaskResult()
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                return;
            }

            // The resource flag isTablet chooses between the landscape and portrait inline ad
            // prefixes.
            var inlineAdIdPrefix = Resources.GetBoolean(Resource.Boolean.isTablet) ?
                "my-scores-landscape-inline-after-" :
                "my-scores-portrait-inline-after-";

            _workerFragment.BottomAds = _workerFragment.Ads?.Where(ad => ad.Id == "my-dashboard-bottom-fixed").ToList();
            _workerFragment.InlineAds = _workerFragment.Ads?.Where(ad => ad.Id.StartsWith(inlineAdIdPrefix)).ToList();

            if ((_workerFragment.InlineAds?.Count ?? 0) != 0)
            {
                var positions = new List<int>();
                foreach (var ad in _workerFragment.InlineAds)
                {
                    // Example: "my-scores-portrait-inline-after-5" gives position 5. An id whose
                    // last part is not a number stays in InlineAds but adds no position, so the
                    // two lists given to SetAds can differ in length.
                    if (int.TryParse(ad.Id.Split('-').Last(), out int value))
                    {
                        positions.Add(value);
                    }
                }

                CreateAdapterIfNeeded().SetAds(_workerFragment.InlineAds, positions);
            }

            
            if ((_workerFragment.BottomAds?.Count ?? 0) == 0)
            {
                _bottomAdView.Visibility = ViewStates.Gone;
            }
            else
            {
                _bottomAdView.Visibility = ViewStates.Gone;
                _bottomAdView.Play(_workerFragment.BottomAds);
            }
        }

        /// <summary>
        /// Invalidating the menu makes OnPrepareOptionsMenu run again and re-cache the friend item.
        /// </summary>
        private void OnFriendTaskCompleted()
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                return;
            }

            Activity?.InvalidateOptionsMenu();
        }

        /// <summary>
        /// An ApiServiceException shows the server's message. An unreachable service shows a
        /// general or offline message, depending on connectivity. Any other error shows the
        /// add-friend or unfriend error, chosen by _isFriend, which has not been flipped yet.
        /// </summary>
        private void OnFriendTaskError(Exception ex)
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                return;
            }

            if (ex is ApiServiceException)
            {
                _errorSnackbar = Snackbar.Make(View, ex.Message, Snackbar.LengthLong);
                _errorSnackbar.Show();
                return;
            }

            var messageResId = ((BaseActivity) Activity).IsConnected 
                ? Resource.String.error_general
                : Resource.String.network_unavailable;

            var errorResourceId = (ex is ServiceUnreachableException)
                ? messageResId
                : _isFriend
                    ? Resource.String.dashboard_unfriend_error
                    : Resource.String.dashboard_add_friend_error;

            _errorSnackbar = Snackbar.Make(View, errorResourceId, Snackbar.LengthShort);
            _errorSnackbar.Show();
        }

        /// <summary>
        /// Flips the friend flag only after a successful call and announces the new state with the
        /// player's name.
        /// </summary>
        private void OnFriendTaskResult()
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                return;
            }

            _isFriend = !_isFriend;

            var friendResource = _isFriend
                ? Resource.String.dashboard_added_friend_hint
                : Resource.String.dashboard_removing_friend_hint;

            var friendMessage = GetString(friendResource,
                _workerFragment.Profile?.Name);

            _friendSnackbar = Snackbar.Make(View, friendMessage, Snackbar.LengthLong);
            _friendSnackbar.Show();
        }

        /// <summary>
        /// Runs even when the fragment is hidden, because it only invalidates the menu.
        /// </summary>
        private void OnFriendTaskStarting()
        {
            Activity?.InvalidateOptionsMenu();
        }

        private void OnPlayerProfileTaskCompleted()
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                return;
            }

            SetProgressBarVisibility(false);
        }

        /// <summary>
        /// The error snackbar stays up with a Retry action that refetches the profile. The swipe
        /// layout is made Invisible, which SetProgressBarVisibility then leaves alone.
        /// </summary>
        private void OnPlayerProfileTaskError(Exception ex)
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                return;
            }

            var messageResId = ((BaseActivity) Activity).IsConnected
                ? Resource.String.error_general
                : Resource.String.network_unavailable;

            var resource = ex is ServiceUnreachableException 
                ? messageResId
                : Resource.String.cannot_load_profile;

            if (ex is ApiServiceException apiEx)
            {
                _errorSnackbar = Snackbar.Make(View, apiEx.Message, Snackbar.LengthIndefinite);
            }
            else
            {
                _errorSnackbar = Snackbar.Make(View, resource, Snackbar.LengthIndefinite);
            }

            _errorSnackbar.SetAction(
                Resource.String.button_retry,
                async view => await _workerFragment.GetPlayerProfileAsync())
                .Show();
            _swipeRefreshLayout.Visibility = ViewStates.Invisible;
        }

        /// <summary>
        /// Gives the profile to the adapter and shows any profile message for 7000 ms. Its OK
        /// action only writes to the console. It then updates the friend menu item, if one has been
        /// prepared.
        /// </summary>
        private void OnPlayerProfileTaskResult()
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                return;
            }

            // A missing friendship status counts as Unblocked, so the friend icon is set.
            var statusCode = _workerFragment.Profile?.FriendshipStatus?.StatusCode ?? StatusCode.Unblocked;
            var isBlockedOrUnblocked = statusCode == StatusCode.Unblocked || statusCode == StatusCode.Blocked;

            CreateAdapterIfNeeded().SetProfile(_workerFragment.Profile);

            // Profile is dereferenced here, so this method expects a loaded profile. Its callers
            // reach it only after a profile has been fetched or cached.
            if (!string.IsNullOrEmpty(_workerFragment.Profile.ProfileMessage))
            {
                _profileMessageSnackbar = Snackbar.Make(View, _workerFragment.Profile.ProfileMessage, 7000)
                .SetAction(global::Android.Resource.String.Ok, (view) => { System.Console.WriteLine("OK"); });
                _profileMessageSnackbar.Show();
            }            

            if (_friendButtonMenuItem is null)
            {
                return;
            }

            // While a friend toggle is running, the item shows a layout as its action view. The
            // icon is changed only when the status is Blocked or Unblocked.
            if (_workerFragment.IsFriendTaskRunning)
            {
                _friendButtonMenuItem.SetActionView(Resource.Layout.support_simple_spinner_dropdown_item);
            }
            else if (isBlockedOrUnblocked)
            {
                var friendMenuIconResId = _isFriend
                    ? Resource.Drawable.ic_menu_sync_48dp
                    : Resource.Drawable.ic_menu_friend_48dp;

                _friendButtonMenuItem.SetIcon(friendMenuIconResId);
            }
        }

        /// <summary>
        /// The progress bar is shown only for the first load. Refreshes with a cached profile keep
        /// the content visible.
        /// </summary>
        private void OnPlayerProfileTaskStarting()
        {
            if (_workerFragment.Profile is null)
            {
                SetProgressBarVisibility(true);
            }
        }

        /// <summary>
        /// Unlike most hooks, this one checks only added and detached, so it also ends a
        /// pull-to-refresh while the fragment is hidden.
        /// </summary>
        private void OnScoresTaskCompleted()
        {
            if (!IsAdded || IsDetached)
            {
                return;
            }

            if (_swipeRefreshLayout.Refreshing)
            {
                _swipeRefreshLayout.Refreshing = false;
            }
        }

        private void OnScoresTaskError(Exception ex)
        {
            if (!IsAdded || IsDetached )
            {
                return;
            }

            var messageResId = ((BaseActivity) Activity).IsConnected 
                ? Resource.String.error_general
                : Resource.String.network_unavailable;

            var resource = ex is ServiceUnreachableException 
                ? messageResId
                : Resource.String.error_cannot_load_scores;

            _errorSnackbar = Snackbar.Make(View, resource, Snackbar.LengthShort);
            _errorSnackbar.Show();
        }

        /// <summary>
        /// ToList hands the adapter a new list, so later appends to the worker's list do not change
        /// it. A null Scores becomes an empty list.
        /// </summary>
        private void OnScoresTaskResult()
        {
            if (!IsAdded || IsDetached )
            {
                return;
            }

            CreateAdapterIfNeeded().SetScores(_workerFragment.Scores?.ToList() ?? new List<Score>(), _workerFragment.TotalCount, _selectedFacilityType, _selectedNumberOfHoles, _workerFragment.NumberOfHolesFilter, _casualScoresOnly);
        }

        /// <summary>
        /// The Starting and Completed hooks for scores and top scores have empty bodies and serve
        /// only as call targets for the worker.
        /// </summary>
        private void OnScoresTaskStarting()
        {
        }

        private void OnTopScoresTaskCompleted()
        {
        }

        private void OnTopScoresTaskError(Exception ex)
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                return;
            }

            var messageResId = ((BaseActivity) Activity).IsConnected 
                ? Resource.String.error_general
                : Resource.String.network_unavailable;

            var resource = ex is ServiceUnreachableException 
                ? messageResId
                : Resource.String.error_cannot_load_top_scores;

            _errorSnackbar = Snackbar.Make(View, resource, Snackbar.LengthShort);
            _errorSnackbar.Show();
        }
        

        private void OnTopScoresTaskResult()
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                return;
            }

            CreateAdapterIfNeeded().SetTopScores(_workerFragment.TopScores, _workerFragment.AverageScore, _selectedFacilityType);
        }

        private void OnTopScoresTaskStarting()
        {
        }


        /// <summary>
        /// Shows a message naming the profile's player for the chosen action, then clears
        /// FriendshipStatus and passes null to the adapter.
        /// </summary>
        private void OnFriendRequestUpdatedSuccessful(FriendRequestAction action)
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                return;
            }

            var name = _workerFragment.Profile.Name;
            // Accept and Ignore have their own messages. Any other action uses the added-friend
            // message.
            var resourceId = action == FriendRequestAction.Accept
                ? Resource.String.dashboard_accepted_friend_request_hint
                : action == FriendRequestAction.Ignore
                    ? Resource.String.dashboard_ignored_friend_request_hint
                    : Resource.String.dashboard_added_friend_hint;

            var message = GetString(resourceId, name);

            // Once the action has completed, the profile needs to
            // be refreshed with the latest friendship info.
            _workerFragment.Profile.FriendshipStatus = null;

            _friendSnackbar = Snackbar.Make(View, message, Snackbar.LengthShort);
            _friendSnackbar.Show();

            CreateAdapterIfNeeded().SetFriendshipStatus(_workerFragment.Profile.FriendshipStatus);
        }

        /// <summary>
        /// Also hides the progress bar shown by the permission grant or the first profile load, and
        /// ends a pull-to-refresh.
        /// </summary>
        private void OnBookingsTaskCompleted()
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                return;
            }

            SetProgressBarVisibility(false);

            if (_swipeRefreshLayout.Refreshing)
            {
                _swipeRefreshLayout.Refreshing = false;
            }
        }

        /// <summary>
        /// Checks only added and detached, so booking data still reaches the adapter while the
        /// fragment is hidden.
        /// </summary>
        private void OnBookingsTaskResult()
        {
            if (!IsAdded || IsDetached )
            {
                return;
            }

            CreateAdapterIfNeeded().SetData(_workerFragment.EventRegistrations, _workerFragment.Bookings, _workerFragment.AutoBookings, _workerFragment.BookingSuggestions);
        }

        /// <summary>
        /// Used for booking failures other than an unreachable service. It shows a fixed message
        /// with no retry.
        /// </summary>
        private void OnBookingsTaskError()
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                return;
            }

            _errorSnackbar = Snackbar.Make(View, Resource.String.cannot_load_bookings, Snackbar.LengthShort);
            _errorSnackbar.Show();
        }

        /// <summary>
        /// Used for an unreachable service. Retry invokes the callback that the worker supplied,
        /// which reruns GetBookingsAsync.
        /// </summary>
        private void OnBookingsTaskError(Action callback)
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                return;
            }

            void ActionForRetry(View view)
            {
                callback.Invoke();
            }

            var messageResId = ((BaseActivity) Activity).IsConnected 
                ? Resource.String.error_general
                : Resource.String.network_unavailable;

            _errorSnackbar = Snackbar.Make(View, messageResId, Snackbar.LengthLong)
                .SetAction(Resource.String.button_retry, ActionForRetry)
                .SetActionTextColor(ContextCompat.GetColor(
                    Context, Resource.Color.cream_color));
            _errorSnackbar.Show();
        }

        /// <summary>
        /// Same message rules as OnFriendTaskError: the server message first, then a network or
        /// general message for an unreachable service, and otherwise a generic friend-action error.
        /// </summary>
        private void OnFriendAddIgnoreError(Exception ex)
        {
            if (!IsAdded || IsDetached || IsHidden)
            {
                return;
            }

            if (ex is ApiServiceException)
            {
                _errorSnackbar = Snackbar.Make(View, ex.Message, Snackbar.LengthLong);
                _errorSnackbar.Show();
                return;
            }

            var messageResId = ((BaseActivity) Activity).IsConnected 
                ? Resource.String.error_general
                : Resource.String.network_unavailable;

            var resource = ex is ServiceUnreachableException 
                ? messageResId
                : Resource.String.dashboard_friend_action_error;

            _errorSnackbar = Snackbar.Make(View, resource, Snackbar.LengthShort);
            _errorSnackbar.Show();
        }
    }
}
