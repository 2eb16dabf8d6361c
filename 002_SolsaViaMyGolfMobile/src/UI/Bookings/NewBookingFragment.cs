/*
 * Lets the user pick one of their clubs and shows that club's bookable dates for today through 27
 * days ahead as a seven-column calendar, plus a list of suggested dates. Tapping a date opens
 * either the auto-booking screen or the timeslot screen for that date, passing the choice through
 * extras on the host activity's intent. Fetching is done by a nested worker fragment with
 * RetainInstance set, so the club list, the selected club, the fetched dates and a running request
 * all outlive a recreation of the visible fragment. The worker reports progress back through the
 * parent's callbacks (starting, completed, error, result), and these drive the progress bar, the
 * error snackbars and the adapters.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Graphics.Drawable;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities;
using SolsaVia.MyGolf.Mobile.Security;
using SolsaVia.MyGolf.Mobile.UI.Adapters;
using SolsaVia.Services;
using Macaron.Widgets;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Google.Android.Material.Snackbar;

namespace SolsaVia.MyGolf.Mobile.UI.Bookings
{
    public class NewBookingFragment : BaseFragment
    {
        #region Instance variabler

        /// <summary>
        /// Bundle key holding the progress bar's visibility, so a recreated view shows the same
        /// loading state as before.
        /// </summary>
        private const string ProgressBarVisibilityKey = "solsavia.progressBarVisibility";

        /// <summary>
        /// Tag used to find the retained worker in the child fragment manager, so only one worker
        /// is kept per parent.
        /// </summary>
        private const string WorkerTag = "WorkerFragment";

        private View _autoBookingLegendDot;

        private View _bookingLegendDot;

        private AndroidX.ConstraintLayout.Widget.Group _calendarGroup;

        private AndroidX.RecyclerView.Widget.RecyclerView _calendarRecyclerView;

        private AndroidX.RecyclerView.Widget.RecyclerView _clubRecyclerView;

        private Snackbar _errorSnackbar;

        private ProgressBar _progressBar;

        /// <summary>
        /// Starts true and is reset in OnDestroyView, so OnStart does its setup once for each
        /// created view and not on every restart.
        /// </summary>
        private bool _isUpdateRequired = true;

        private AndroidX.ConstraintLayout.Widget.Group _suggestedDateGroup;

        private AndroidX.RecyclerView.Widget.RecyclerView _suggestedDateRecyclerView;

        private WorkerFragment _workerFragment;

        #endregion

        #region Activity lifecycle

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            Activity.SetTitle(Resource.String.BookingsNewBooking);
        }

        #endregion

        #region Fragment lifecycle

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Animeringer
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                // The new screen slides in from the end edge and the old one slides out toward the
                // start edge.
                EnterTransition = new AndroidX.Transitions.Slide((int)GravityFlags.End);
                ExitTransition = new AndroidX.Transitions.Slide((int)GravityFlags.Start);
            }

            // The worker is looked up before a new one is created, because a retained worker from
            // an earlier instance may already hold data or a running fetch.
            _workerFragment = ChildFragmentManager.FindFragmentByTag(WorkerTag) as WorkerFragment;
            if (_workerFragment == null)
            {
                _workerFragment = new WorkerFragment();
                ChildFragmentManager.BeginTransaction().Add(_workerFragment, WorkerTag).Commit();
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.NewBooking, container, false);

            // Hackedy hack
            _autoBookingLegendDot = view.FindViewById(Resource.Id.autoBookingLegendDot);
            // Wrapping the background lets the compat tint be applied on all API levels; the
            // wrapped drawable must be set back for the tint to show.
            var wrappedDrawable = DrawableCompat.Wrap(_autoBookingLegendDot.Background);
            DrawableCompat.SetTint(wrappedDrawable, ContextCompat.GetColor(Context, Resource.Color.green));
            _autoBookingLegendDot.Background = wrappedDrawable;

            _bookingLegendDot = view.FindViewById(Resource.Id.bookingLegendDot);
            wrappedDrawable = DrawableCompat.Wrap(_bookingLegendDot.Background);
            DrawableCompat.SetTint(wrappedDrawable, ContextCompat.GetColor(Context, Resource.Color.darkOrange));
            _bookingLegendDot.Background = wrappedDrawable;

            _calendarGroup = view.FindViewById<AndroidX.ConstraintLayout.Widget.Group>(Resource.Id.calendarGroup);

            _calendarRecyclerView = view.FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.booking_dates_recyclerView);
            _calendarRecyclerView.NestedScrollingEnabled = false;
            // Seven columns, so each row of the calendar is one week.
            _calendarRecyclerView.SetLayoutManager(new AndroidX.RecyclerView.Widget.GridLayoutManager(Context, 7));

            _clubRecyclerView = view.FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.clubs_recyclerView);
            _clubRecyclerView.NestedScrollingEnabled = false;
            _clubRecyclerView.AddItemDecoration(new DividerItemDecoration(Context, (int)Orientation.Vertical));
            _clubRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));

            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);

            _suggestedDateGroup = view.FindViewById<AndroidX.ConstraintLayout.Widget.Group>(Resource.Id.suggestedDateGroup);

            _suggestedDateRecyclerView = view.FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.suggested_dates_recyclerView);
            _suggestedDateRecyclerView.NestedScrollingEnabled = false;
            _suggestedDateRecyclerView.AddItemDecoration(new DividerItemDecoration(Context, (int)Orientation.Vertical));
            _suggestedDateRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));

            // Only the progress bar state is restored here; the adapters are filled later in
            // OnStart from the worker's data.
            if (savedInstanceState != null)
            {
                ViewStates progressBarVisibility = (ViewStates)savedInstanceState.GetInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
                SetProgressBarVisibility(progressBarVisibility == ViewStates.Visible);
            }

            return view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // The snackbar is tied to the view that is being destroyed, so it is dismissed with
            // it.
            _errorSnackbar?.Dismiss();

            _isUpdateRequired = true;
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // The view may not exist when state is saved, in which case nothing is stored and the
            // restore falls back to the current visibility.
            if (_progressBar != null)
                outState.PutInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
        }

        public override async void OnStart()
        {
            base.OnStart();

            // Fortsätt bara om vi inte är uppdaterade
            if (!_isUpdateRequired)
                return;

            _isUpdateRequired = false;

            if (_clubRecyclerView.GetAdapter() == null)
            {
                // The adapter is built over the worker's ClubNames, which holds one name per
                // profile club followed by one extra "no club" entry at the end.
                var adapter = new StringSelectableAdapter(_workerFragment.ClubNames);

                adapter.SelectedPositionChanged += OnClubAdapterSelectedPositionChanged;

                _clubRecyclerView.SetAdapter(adapter);
            }

            if (_workerFragment.SelectedClub != null)
            {
                // The position is found by matching the worker's club in the profile's club list,
                // in the same order as ClubNames, so the list shows the club the worker already
                // has.
                int index = SecurityManager.User.Profile.Clubs.ToList<Club>().IndexOf(_workerFragment.SelectedClub);
                ((StringSelectableAdapter)_clubRecyclerView.GetAdapter()).SelectItem(index);
            }

            // When the worker already has dates, as after a view recreation, they are shown at
            // once; when a fetch is still running its result arrives later through the callbacks,
            // so no second fetch is started.
            if (_calendarRecyclerView.GetAdapter() == null)
            {
                if (_workerFragment.Dates == null)
                {
                    if (!_workerFragment.IsRunning)
                        await _workerFragment.GetBookingDatesAsync();
                }
                else
                {
                    OnBookingDatesTaskResult();
                }
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Only Open and Normal dates react to a tap; any other status is ignored.
        /// </summary>
        private void OnCalendarAdapterItemClicked(object sender, CalendarAdapter.ItemClickedEventArgs e)
        {
            if (e.Item.Status == BookingDateStatus.Open)
            {
                // Skapa autobokning och godkänn
                AutoBooking ab = new AutoBooking
                {
                    Club = _workerFragment.SelectedClub,
                    StartDate = e.Item.Date
                };

                // The target fragment receives the auto-booking as JSON in the host activity's
                // intent, not as fragment arguments.
                Activity.Intent.PutExtra("solsavia.autoBooking", JsonConvert.SerializeObject(ab));

                Activity.ReplaceFragment(new AutoBookingFragment());
            }
            else if (e.Item.Status == BookingDateStatus.Normal)
            {
                NavigateToTimeslots(e.Item.Date);
            }
        }

        /// <summary>
        /// Every selection change reaches this handler, whether from the user or from SelectItem in
        /// OnStart; choosing the club the worker already has is skipped, so dates are not fetched
        /// again.
        /// </summary>
        private async void OnClubAdapterSelectedPositionChanged(object sender, SelectableAdapter.SelectedPositionChangedEventArgs e)
        {
            int selectedPosition = e.SelectedPositions.First();
            var clubs = SecurityManager.User.Profile?.Clubs;

            // With a null profile the lifted comparison is false, so this also leads to the clubs
            // screen. Example: with two clubs the names are A, B and "no club"; position 2 is not
            // below 2, so the last entry opens the clubs screen.
            if (selectedPosition < clubs?.Count)
            {
                var club = SecurityManager.User.Profile.Clubs[selectedPosition];
                if (club != _workerFragment.SelectedClub)
                {
                    _workerFragment.SelectedClub = club;

                    await _workerFragment.GetBookingDatesAsync();
                }
            }
            else
            {
                // Navigera till Klubbar, förslagsvis Mina klubbar
                var broadcastIntent = new Android.Content.Intent("solsavia.navigateToClubs");

                // The broadcast asks another part of the app to show the clubs screen, and this
                // activity then closes.
                AndroidX.LocalBroadcastManager.Content.LocalBroadcastManager.GetInstance(Context).SendBroadcast(broadcastIntent);
                Activity.Finish();
            }
        }

        private void OnSuggestedBookingDateAdapterItemClicked(object sender, SuggestedBookingDateAdapter.ItemClickedEventArgs e)
        {
            NavigateToTimeslots(e.Item.Date);
        }

        #endregion

        #region Callbacks

        private void OnBookingDatesTaskCompleted()
        {
            // The worker may call back after this fragment has left its activity, in which case
            // the UI is left untouched.
            if (!IsAdded || IsDetached)
                return;

            SetProgressBarVisibility(false);
        }

        private void OnBookingDatesTaskError()
        {
            if (!IsAdded || IsDetached || IsHidden)
                return;

            // Used for failures other than cancellation, login and service-unreachable; it gives
            // no retry action.
            _errorSnackbar = Snackbar.Make(View, Resource.String.errorUnspecified, Snackbar.LengthShort);
            _errorSnackbar.Show();
        }

        private void OnBookingDatesTaskError(Action callback)
        {
            if (!IsAdded || IsDetached || IsHidden)
                return;

            // The message tells apart a missing internet connection from a service that cannot be
            // reached, and the retry action runs the worker's own fetch again.
            int messageResId = Activity.IsConnected ? Resource.String.timeslotsFragment_error_dateQuery_serviceUnreachable : Resource.String.timeslotsFragment_error_dateQuery_noInternetConnection;

            _errorSnackbar = Snackbar.Make(View, messageResId, Snackbar.LengthLong).SetAction(Resource.String.error_action_retry, view =>
            {
                callback();
            })
                .SetActionTextColor(ContextCompat.GetColor(Context, Resource.Color.green));

            _errorSnackbar.Show();
        }

        private void OnBookingDatesTaskResult()
        {
            if (!IsAdded || IsDetached)
                return;

            // Adapters are created on the first result only; later results, for example after a
            // club change, just replace their data.
            CalendarAdapter calendarAdapter = _calendarRecyclerView.GetAdapter() as CalendarAdapter;
            if (calendarAdapter == null)
            {
                calendarAdapter = new CalendarAdapter();
                calendarAdapter.ItemClicked += OnCalendarAdapterItemClicked;
                _calendarRecyclerView.SetAdapter(calendarAdapter);
            }
            calendarAdapter.SetDates(_workerFragment.Dates);

            SuggestedBookingDateAdapter suggestedDateAdapter = _suggestedDateRecyclerView.GetAdapter() as SuggestedBookingDateAdapter;
            if (suggestedDateAdapter == null)
            {
                suggestedDateAdapter = new SuggestedBookingDateAdapter();
                suggestedDateAdapter.ItemClicked += OnSuggestedBookingDateAdapterItemClicked;
                _suggestedDateRecyclerView.SetAdapter(suggestedDateAdapter);
            }
            suggestedDateAdapter.SetSuggestedDates(_workerFragment.SuggestedDates);
            // This runs after OnBookingDatesTaskCompleted has made both groups visible, so an
            // empty suggestion list ends up hidden.
            _suggestedDateGroup.Visibility = suggestedDateAdapter.ItemCount == 0 ? ViewStates.Gone : ViewStates.Visible;
        }

        private void OnBookingDatesTaskStarting()
        {
            SetProgressBarVisibility(true);
        }

        #endregion

        #region Privata metoder

        private void NavigateToTimeslots(DateTime date)
        {
            // A missing club is only logged to analytics here; the extras below are still written
            // from SelectedClub.
            if (_workerFragment.SelectedClub == null)
            {
                var properties = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "Fragment", "NewBookingFragment" },
                    { "Date", date.ToShortDateString() },
                    { "User", SecurityManager.User.Identity.Name }
                };

                Analytics.TrackEvent("NoClubForTimeslot", properties);
            }

            Activity.Intent.PutExtra("solsavia.club", JsonConvert.SerializeObject(_workerFragment.SelectedClub));
            // A club without a course id is passed as course 0.
            Activity.Intent.PutExtra("solsavia.courseId", _workerFragment.SelectedClub.CourseId.GetValueOrDefault(0));
            // The date goes across as ticks, since the intent extra holds a long.
            Activity.Intent.PutExtra("solsavia.date", date.Ticks);
            Activity.Intent.PutExtra("solsavia.isMember", true);

            Activity.ReplaceFragment(new TimeslotsFragment());
        }

        private void SetProgressBarVisibility(bool visible)
        {
            _progressBar.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            // The progress bar and the content groups are always shown in turn, never at the same
            // time.
            _calendarGroup.Visibility = _suggestedDateGroup.Visibility = visible ? ViewStates.Gone : ViewStates.Visible;
        }

        #endregion

        #region Egenskaper

        /// <summary>
        /// Hides the base property so the activity-specific members can be used; it is null when
        /// the host is not a SecondaryActivity.
        /// </summary>
        public new SecondaryActivity Activity => base.Activity as SecondaryActivity;

        #endregion

        #region Hjälpklasser

        /// <summary>
        /// Holds the fetch state and results apart from the view; it is added without a view, so
        /// only its lifecycle and properties are used.
        /// </summary>
        private class WorkerFragment : BaseFragment
        {
            private Task<(IList<BookingDateInfo>, IList<SuggestedBookingDateInfo>)> _bookingDatesTask;

            private CancellationTokenSource _bookingDatesTaskCancellation;

            #region Fragment lifecycle

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);

                // Keeps this instance, with its task and results, through configuration changes of
                // the host.
                RetainInstance = true;

                // Built once when the worker is created, so clubs added to the profile later do
                // not show up while this worker lives.
                ClubNames = SecurityManager.User.Profile.Clubs?.Select(c => c.Name)?.ToList() ?? new List<string>();
                ClubNames.Add(GetString(Resource.String.bookingsNoClub));

                // The first profile club is preselected; with no clubs it stays null and the event
                // below is recorded.
                SelectedClub = SecurityManager.User.Profile.Clubs?.FirstOrDefault();

                if (SelectedClub == null)
                {
                    var properties = new System.Collections.Generic.Dictionary<string, string>
                    {
                        { "Fragment", "NewBookingFragment.WorkerFragment.OnCreate" },
                        { "User", SecurityManager.User.Identity.Name }
                    };

                    Analytics.TrackEvent("NoClubForTimeslot", properties);
                }
            }

            public override void OnDestroy()
            {
                base.OnDestroy();

                // Stops a fetch still in flight when the worker itself is destroyed, so no result
                // is delivered afterwards.
                _bookingDatesTaskCancellation?.Cancel();
            }

            #endregion

            #region Publika metoder

            public async Task GetBookingDatesAsync()
            {
                // A call made while a fetch is still in flight cancels that fetch, so a club change
                // during loading replaces the running request and its result.
                _bookingDatesTaskCancellation?.Cancel();

                // The local copy lets the finally block tell whether this call is still the latest
                // one, after a newer call may have replaced the field.
                var bookingDatesTaskCancellation = _bookingDatesTaskCancellation = new CancellationTokenSource();
                ParentFragment?.OnBookingDatesTaskStarting();

                try
                {
                    // The window runs from now to 27 days ahead in UTC, 28 days in all, matching
                    // four rows of the calendar.
                    _bookingDatesTask = Task.Run(() => TeeBookingService.GetBookingDatesAsync(SelectedClub.Id, SelectedClub.CourseId, DateTime.UtcNow, DateTime.UtcNow.AddDays(27), cancellationToken: bookingDatesTaskCancellation.Token));

                    var (datesResult, suggestedDatesResult) = await _bookingDatesTask;
                    // A result that arrives after cancellation is thrown away, so an older club's
                    // dates cannot overwrite those of a newer request.
                    bookingDatesTaskCancellation.Token.ThrowIfCancellationRequested();

                    Dates = datesResult;
                    SuggestedDates = suggestedDatesResult;
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Services.UnauthorizedAccessException)
                {
                    // After login succeeds the same fetch is repeated with the same selected club.
                    SecurityManager.RequireLogin(async () => await GetBookingDatesAsync());
                    return;
                }
                catch (ServiceUnreachableException)
                {
                    ParentFragment?.OnBookingDatesTaskError(async () => await GetBookingDatesAsync());
                    return;
                }
                catch (System.Exception)
                {
                    ParentFragment?.OnBookingDatesTaskError();
                    return;
                }
                finally
                {
                    // A call cancelled by a newer call is not current, so it neither clears the
                    // newer token source nor hides the progress bar that the newer call still
                    // needs.
                    bool isCurrent = bookingDatesTaskCancellation == _bookingDatesTaskCancellation;
                    if (isCurrent)
                        _bookingDatesTaskCancellation = null;

                    bookingDatesTaskCancellation.Dispose();
                    // Runs on every exit path of the latest call, including cancellation and errors,
                    // so the progress bar is hidden before any error or result is shown.
                    if (isCurrent)
                        ParentFragment?.OnBookingDatesTaskCompleted();
                }

                // Reached only when no exception was caught; ParentFragment is looked up at this
                // point, so a view created while loading receives the result.
                ParentFragment?.OnBookingDatesTaskResult();
            }

            #endregion

            #region Publika egenskaper

            public IList<string> ClubNames
            {
                get;
                private set;
            }

            /// <summary>
            /// False both before any fetch and after the last one ends, whether it succeeded,
            /// failed or was cancelled.
            /// </summary>
            public bool IsRunning => _bookingDatesTask?.IsCompleted == false;

            private new NewBookingFragment ParentFragment => base.ParentFragment as NewBookingFragment;

            public Club SelectedClub
            {
                get;
                set;
            }

            public IList<BookingDateInfo> Dates
            {
                get;
                private set;
            }

            public IList<SuggestedBookingDateInfo> SuggestedDates
            {
                get;
                private set;
            }

            /// <summary>
            /// Not set anywhere in this class; it has to be assigned before GetBookingDatesAsync is
            /// called.
            /// </summary>
            public ITeeBookingService TeeBookingService
            {
                get;
                set;
            }

            #endregion
        }

        #endregion
    }
}
