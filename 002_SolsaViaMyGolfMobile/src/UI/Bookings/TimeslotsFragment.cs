/*
 * Shows the bookable tee timeslots for one club on one date, with filters, and lets the user open
 * a booking or an auto-booking from them. Loading is delegated to a retained child WorkerFragment,
 * so an in-flight request and its results survive activity recreation. The worker calls back into
 * this fragment in order: starting, completed (always, from its finally block), then result on
 * success or an error handler. Adapter events for day, filter and item click update _date or
 * _filters and refetch, or navigate. A one-second timer keeps the "next day opens in" countdown
 * text current while the worker reports NextDayOpensAt.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using AndroidX.Transitions;
using SolsaVia.Core.Entities;
using SolsaVia.Services;
using SolsaVia.TeeBooking.Mobile.UI.Adapters;
using Google.Android.Material.Snackbar;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;

namespace SolsaVia.MyGolf.Mobile.UI.Bookings
{
	public class TimeslotsFragment : BaseFragment
	{
		private const string DateKey = "solsavia.date";
		private const string ProgressBarVisibilityKey = "solsavia.progressBarVisibility";
		private const string SwipeRefreshingKey = "solsavia.swipeRefreshing";
		private const string TimeslotFiltersKey = "solsavia.timeslotFilters";
		private const string TimeslotAlertDialog = "solsavia.timeslotAlertDialog";
		private const string WorkerTag = "WorkerFragment";

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);
			var intent = Activity.Intent;

			var clubJson = intent.GetStringExtra("solsavia.club");
			if (!string.IsNullOrEmpty(clubJson))
				_club = JsonConvert.DeserializeObject<Club>(clubJson);

			_courseId = new int?(intent.GetIntExtra("solsavia.courseId", 0));

			// With no saved state, a _date already set on this instance is kept; otherwise it
			// comes from the intent's ticks. A missing extra gives 0 ticks, which is
			// DateTime.MinValue.
			_date = savedInstanceState == null ?
				(_date != default(DateTime) ? _date : new DateTime(intent.GetLongExtra(DateKey, 0))) :
				new DateTime(savedInstanceState.GetLong(DateKey, 0));

			_isMember = intent.GetBooleanExtra("solsavia.isMember", false);

			// OnCreate runs before this and may already have restored _filters from saved state,
			// so defaults are built only when nothing was restored.
			if (_filters == null)
			{
				if (_isMember)
				{
					_filters = new[] { Resource.Id.filterAll };
				}
				else
				{
					var isNineHole = intent.GetBooleanExtra("solsavia.isNineHole", false);
					var isSpecial = intent.GetBooleanExtra("solsavia.isSpecial", false);
					// Positions matter to the Filter* properties: index 0 is player count, index 1
					// is special or regular, and the last is round length. Members get a
					// single-element list instead.
					_filters = new List<int>
								{
									Resource.Id.filterFourPlayers,
									isSpecial ? Resource.Id.filterSpecial : Resource.Id.filterRegular,
									isNineHole ? Resource.Id.filterNineHole : Resource.Id.filterRoundLength
								};
				}
			}

			// Enabled starts the timer at once; Timer_Elapsed ignores ticks until the worker has a
			// NextDayOpensAt.
			_timer = new Timer() { Interval = 1000, Enabled = true };
			_timer.Elapsed += Timer_Elapsed;

			// The intent default of 0 means no course, which the service receives as null.
			if (_courseId == 0)
				_courseId = null;

			Activity.Title = _club?.Name;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			if ((int)Build.VERSION.SdkInt >= 21)
			{
				EnterTransition = new Slide((int)GravityFlags.End);
				ExitTransition = new Slide((int)GravityFlags.Start);
			}

			// After recreation the retained worker is found again by tag, keeping its running task
			// and cached timeslots instead of starting a fresh one.
			_workerFragment = ChildFragmentManager.FindFragmentByTag(WorkerTag) as WorkerFragment;
			if (_workerFragment == null)
			{
				_workerFragment = new WorkerFragment();
				ChildFragmentManager.BeginTransaction().Add(_workerFragment, WorkerTag).Commit();
			}

			if (savedInstanceState != null)
			{
				_filters = savedInstanceState.GetIntArray(TimeslotFiltersKey);
			}
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragment_timeslots, container, false);

			_autoBookingButton = view.FindViewById<Button>(Resource.Id.autoBookingButton);
			_autoBookingButton.Click += OnAutoBookingButtonClick;

			_noDataText = view.FindViewById<TextView>(Resource.Id.noDataMessage);

			_progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);

			_swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.layoutSwipeToRefresh);
			_swipeRefreshLayout.SetColorSchemeColors(Resources.GetIntArray(Resource.Array.SwipeRefreshLayout_colorSchemeColors));
			_swipeRefreshLayout.Refresh += OnSwipeRefresh;

			_timeslotRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.timeslotRecyclerView);
			_timeslotRecyclerView.AddItemDecoration(new DividerItemDecoration(Context, DividerItemDecoration.Vertical));
			_timeslotRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));

			if (savedInstanceState != null)
			{
				_swipeRefreshLayout.Refreshing = savedInstanceState.GetBoolean(SwipeRefreshingKey, false);
				// If no visibility was saved, the bar's current visibility is used, so the call
				// leaves it unchanged.
				var progressBarVisibility = (ViewStates)savedInstanceState.GetInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
				SetProgressBarVisibility(progressBarVisibility == ViewStates.Visible);
			}

			return view;
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();

			_errorSnackbar?.Dismiss();
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);

			// The date is stored as ticks and restored in OnActivityCreated; the filters are
			// restored in OnCreate.
			outState.PutLong(DateKey, _date.Ticks);
			outState.PutInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
			outState.PutBoolean(SwipeRefreshingKey, _swipeRefreshLayout.Refreshing);
			outState.PutIntArray(TimeslotFiltersKey, _filters.ToArray());
		}

		public override async void OnStart()
		{
			base.OnStart();

			if (_club == null)
			{
				var baseActivity = (BaseActivity)Activity;
				var dialog = AlertDialogFragment.Create("Error loading timeslots.")
					.SetPositiveButton(Android.Resource.String.Ok)
					.SetHandler((sender, e) => Activity.OnBackPressed());
				// When the activity reports saved instance state, the dialog is handed to the
				// worker's pending-dialog slot rather than shown directly.
				if (baseActivity.HasSavedInstanceState)
				{
					_workerFragment.SetPendingDialog(dialog, TimeslotAlertDialog);
				}
				else
					dialog.Show(FragmentManager, TimeslotAlertDialog);
			}

			// Renders whatever the worker already holds before deciding whether a fetch is needed.
			OnTimeslotsTaskResult();

			// A fetch starts only when there are no cached slots and none is in progress, so
			// returning to this screen with results does not reload.
			if ((_workerFragment.Timeslots?.Count ?? 0) == 0 && !_workerFragment.IsRunning)
				await _workerFragment.FindTimeslotsAsync();
		}

		public override void OnStop()
		{
			base.OnStop();
			// DisplayTimeSheetMessageIfAny starts the timer again when a countdown is needed.
			_timer?.Stop();
		}

		private void OnAutoBookingButtonClick(object sender, EventArgs e)
		{
			var autoBooking = new AutoBooking
			{
				Club = _club,
				StartDate = _date,
			};
			Activity.Intent.PutExtra("solsavia.autoBooking", JsonConvert.SerializeObject(autoBooking));

			var secondaryActivity = (SecondaryActivity)Activity;
			secondaryActivity.ReplaceFragment(new AutoBookingFragment());
		}

		private async void OnSwipeRefresh(object sender, EventArgs e)
		{
			// A swipe during a running fetch just drops the spinner and lets that fetch finish.
			if (_workerFragment.IsRunning)
			{
				_swipeRefreshLayout.Refreshing = false;
				return;
			}

			// The swipe spinner already shows progress, so the full progress bar is suppressed for
			// this fetch; OnTimeslotsTaskCompleted resets the flag.
			_canShowProgressBar = false;

			_workerFragment.CancelIfRunning();
			await _workerFragment.FindTimeslotsAsync();
		}

		private async void OnTimeslotAdapterDayChanged(object sender, DayAdapter.DayChangedEventArgs e)
		{
			_date = e.Date;

			// Cancelling first lets FindTimeslotsAsync pass its guard and start a new request with
			// the new date instead of returning early.
			_workerFragment.CancelIfRunning();
			await _workerFragment.FindTimeslotsAsync();
		}

		private async void OnTimeslotAdapterFilterChanged(object sender, TimeslotAdapter.FilterChangedEventArgs e)
		{
			// e.Index selects which filter slot the adapter changed, matching the positions built
			// in OnActivityCreated.
			_filters[e.Index] = e.FilterId;

			_workerFragment.CancelIfRunning();
			await _workerFragment.FindTimeslotsAsync();
		}

		private void OnTimeslotAdapterItemClicked(object sender, TimeslotAdapter.ItemClickedEventArgs e)
		{
			var booking = new Booking
			{
				ClubId = _club.Id,
				Entries = e.Item.Entries,
				Date = e.Item.Time,
				IsAffiliatedMembersOnly = e.Item.IsAffiliatedMembersOnly,
				IsNineHole = e.Item.IsNineHole,
				MaxPlayerCount = e.Item.MaxPlayerCount,
				StartTee = e.Item.StartTee,
				TimeslotId = e.Item.Id,
			};
			// The booking is passed to the next fragment as JSON in the activity intent.
			Activity.Intent.PutExtra("solsavia.booking", JsonConvert.SerializeObject(booking));

			var secondaryActivity = (SecondaryActivity)Activity;
			if (!SecurityManager.User.Identity.IsAuthenticated)
				secondaryActivity.ReplaceFragment(new GuestBookingFragment());
			else
				secondaryActivity.ReplaceFragment(new MemberBookingFragment());
		}

		private void OnTimeslotsTaskCompleted()
		{
			// When a newer fetch has replaced a cancelled one, the older fetch's completion must
			// not hide the newer one's progress.
			if (!IsAdded || IsDetached || _workerFragment.IsRunning)
				return;

			if (_canShowProgressBar)
				SetProgressBarVisibility(false);

			if (_swipeRefreshLayout.Refreshing)
				_swipeRefreshLayout.Refreshing = false;

			_canShowProgressBar = true;
		}

		private void OnTimeslotsTaskError()
		{
			if (!IsAdded || IsDetached || IsHidden)
				return;

			_errorSnackbar = Snackbar.Make(View, Resource.String.snackbar_sheetLoadFailed, Snackbar.LengthShort);
			_errorSnackbar.Show();
		}

		private void OnTimeslotsTaskError(Action callback)
		{
			if (!IsAdded || IsDetached || IsHidden)
				return;

			var activity = (BaseActivity)Activity;
			// Being connected but failing means the server could not be reached, so the message
			// differs from the offline case.
			var resourceId = activity.IsConnected ?
				Resource.String.snackbar_noServerConnection :
				Resource.String.snackbar_noNetworkConnection;
			_errorSnackbar = Snackbar
				.Make(View, resourceId, Snackbar.LengthLong)
				.SetAction(Resource.String.snackbar_retry, view => callback())
				.SetActionTextColor(AndroidX.Core.Content.ContextCompat.GetColor(Context, Resource.Color.accent));

			_errorSnackbar.Show();
		}

		private void OnTimeslotsTaskResult()
		{
			if (!IsAdded || IsDetached)
				return;

			// The adapter is created and wired once; later results only replace its timeslots.
			var adapter = _timeslotRecyclerView.GetAdapter() as TimeslotAdapter;
			if (adapter == null)
			{
				adapter = new TimeslotAdapter(_isMember, _date, _filters);
				adapter.DayChanged += OnTimeslotAdapterDayChanged;
				adapter.FilterChanged += OnTimeslotAdapterFilterChanged;
				adapter.ItemClicked += OnTimeslotAdapterItemClicked;
				_timeslotRecyclerView.SetAdapter(adapter);
			}

			// FindTimeslotsAsync calls OnTimeslotsTaskCompleted before this, so the bar is
			// normally hidden and real slots are passed; from OnStart during a load, null keeps
			// the list empty under the spinner.
			adapter.SetTimeslots(_progressBar.Visibility == ViewStates.Visible ? null : _workerFragment.Timeslots);

			if ((_workerFragment.Timeslots?.Count ?? 0) == 0)
			{
				_autoBookingButton.Visibility = _workerFragment.IsAutoBookingAvailable ? ViewStates.Visible : ViewStates.Gone;

				DisplayTimeSheetMessageIfAny();

				_noDataText.Visibility = ViewStates.Visible;
			}
			else
			{
				_autoBookingButton.Visibility = _noDataText.Visibility = ViewStates.Gone;
			}
		}

		private void OnTimeslotsTaskStarting()
		{
			if (_canShowProgressBar)
				SetProgressBarVisibility(true);
		}

		private void Timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			if (_workerFragment.NextDayOpensAt == null)
				return;

			// System.Timers.Timer raises Elapsed off the UI thread, so view updates are marshalled
			// to the main thread.
			Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
			{
				DisplayTimeSheetMessageIfAny();
			});
		}

		private void DisplayTimeSheetMessageIfAny()
		{
			var noAvailableTimeslotsMessage = _workerFragment.NoAvailableTimeslotsMessage;

			// Without NextDayOpensAt the difference is zero. Example: opening 1 day, 2 h, 3 min
			// and 4 s away gives Days 1 and the "hh\:mm\:ss" text 02:03:04, with days formatted
			// separately.
			var remainingTime = (_workerFragment.NextDayOpensAt ?? DateTime.UtcNow) - DateTime.UtcNow;
			if (_workerFragment.NextDayOpensAt != null)
			{
				if (remainingTime.TotalSeconds > 0)
				{
					// Keeping the timer running makes this method rerun every second so the
					// countdown ticks down.
					_timer?.Start();

					var days = remainingTime.Days <= 0 ? "" : string.Format(StringExtensions.Plural("{0:0} day[s]", remainingTime.Days), remainingTime.Days);
					var timeRemaining = Context.GetString(Resource.String.timeslotsFragment_nextTeetimeHint, days, remainingTime.ToString(@"hh\:mm\:ss")).Trim();
					noAvailableTimeslotsMessage = Context.GetString(Resource.String.timeslotsFragment_noAvailableTimeslots_withNextTeetime, _workerFragment.NoAvailableTimeslotsMessage, timeRemaining);
				}
				else
					noAvailableTimeslotsMessage = Context.GetString(Resource.String.timeslotsFragment_allSlotsPrinted);
			}
			else
				_timer?.Stop();

			// The message applies only when there are no timeslots; otherwise text is cleared and
			// hidden.
			_noDataText.Text = _workerFragment.Timeslots == null || _workerFragment.Timeslots.Count == 0 ?
				string.IsNullOrEmpty(noAvailableTimeslotsMessage) ? Context.GetString(Resource.String.timeslotsFragment_noAvailableTimeslots_fallback) : noAvailableTimeslotsMessage :
				null;

			_noDataText.Visibility = _noDataText.Text != null ? ViewStates.Visible : ViewStates.Gone;
		}

		private void SetProgressBarVisibility(bool visible)
		{
			if (visible)
			{
				// Clearing the list while loading stops stale slots from showing under the
				// spinner.
				var adapter = _timeslotRecyclerView.GetAdapter() as TimeslotAdapter;
				adapter?.SetTimeslots(null);
			}

			if (visible)
				_autoBookingButton.Visibility = _noDataText.Visibility = ViewStates.Gone;
			else
			{
				_autoBookingButton.Visibility = _workerFragment.IsAutoBookingAvailable ? ViewStates.Visible : ViewStates.Gone;

				_noDataText.Visibility = (_workerFragment.Timeslots?.Count ?? 0) == 0 ? ViewStates.Visible : ViewStates.Gone;
			}
			_progressBar.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
		}

		/// <summary>
		/// Maps the first filter for the member search: members-only gives null, friends gives
		/// true, any other id gives false.
		/// </summary>
		private bool? FilterFriendsOnly => _filters.FirstOrDefault() switch
		{
			Resource.Id.filterMembersOnly => null,
			Resource.Id.filterFriends => true,
			_ => false
		};

		/// <summary>
		/// Reads the last slot, which holds the round-length filter in the non-member list.
		/// </summary>
		private bool FilterNineHolesOnly => (_filters?.Last() ?? Resource.Id.filterRoundLength) == Resource.Id.filterNineHole;

		/// <summary>
		/// Example: filterThreePlayers in the first slot gives 3; an unrecognised id gives 0.
		/// </summary>
		private int FilterPlayerCount => _filters.First() switch
		{
			Resource.Id.filterOnePlayer => 1,
			Resource.Id.filterTwoPlayers => 2,
			Resource.Id.filterThreePlayers => 3,
			Resource.Id.filterFourPlayers => 4,
			_ => 0
		};

		/// <summary>
		/// Index 1 exists only in the three-element non-member list, and this is read only on the
		/// non-member search path.
		/// </summary>
		private bool FilterSpecialsOnly => (_filters?[1] ?? Resource.Id.filterRegular) == Resource.Id.filterSpecial;

		private Button _autoBookingButton;
		private Club _club;
		private int? _courseId;
		private DateTime _date;
		private Snackbar _errorSnackbar;
		private bool _isMember;
		private IList<int> _filters;
		private TextView _noDataText;
		private ProgressBar _progressBar;
		private SwipeRefreshLayout _swipeRefreshLayout;
		private RecyclerView _timeslotRecyclerView;
		private WorkerFragment _workerFragment;
		private Timer _timer;
		/// <summary>
		/// False only from a swipe refresh until that fetch completes.
		/// </summary>
		private bool _canShowProgressBar = true;

		private class WorkerFragment : BaseFragment
		{
			public override void OnCreate(Bundle savedInstanceState)
			{
				base.OnCreate(savedInstanceState);
                // Retaining the instance keeps the task, token source and cached results across
                // configuration changes.
                RetainInstance = true;
			}

			public override void OnDestroy()
			{
				base.OnDestroy();
				// Stops any request still running once the worker is finally destroyed.
				_timeslotsTaskCancellation?.Cancel();
			}

			public void CancelIfRunning()
			{
				_timeslotsTaskCancellation?.Cancel();
			}

			public async Task FindTimeslotsAsync()
			{
				// Returns while an uncancelled fetch is running; after CancelIfRunning a new fetch
				// proceeds with a fresh token source.
				if (_timeslotsTask?.IsCompleted == false && _timeslotsTaskCancellation?.IsCancellationRequested == false)
					return;

				// The local copy is what the lambda and the finally block use, so a newer fetch
				// replacing the field cannot change this fetch's token or disposal.
				var timeslotsTaskCancellation = _timeslotsTaskCancellation = new CancellationTokenSource();

				ParentFragment.OnTimeslotsTaskStarting();

				try
				{
					_timeslotsTask = Task.Run(() =>
					{
						// Parent filters and date are read on a thread-pool thread when the task
						// starts, so the request reflects their values at that moment.
						return ParentFragment._isMember ?
							TeeBookingService.FindTimeslotsAsync(ParentFragment._club.Id, ParentFragment._courseId, ParentFragment._date, ParentFragment.FilterFriendsOnly, timeslotsTaskCancellation.Token) :
							TeeBookingService.FindTimeslotsAsync(ParentFragment._club.Id, ParentFragment._courseId, ParentFragment._date, ParentFragment.FilterPlayerCount, ParentFragment.FilterSpecialsOnly, ParentFragment.FilterNineHolesOnly, timeslotsTaskCancellation.Token);
					});
					var findTimeSlotsResponse = await _timeslotsTask;

					Timeslots = findTimeSlotsResponse.Slots;
					IsAutoBookingAvailable = findTimeSlotsResponse.CanCreateAutoBooking;
					NoAvailableTimeslotsMessage = findTimeSlotsResponse.NoAvailableTimeSlotsMessage;
					NextDayOpensAt = findTimeSlotsResponse.NextDayOpensAt;
				}
				catch (OperationCanceledException)
				{
					// Do nothing.
					return;
				}
				catch (SolsaVia.Services.UnauthorizedAccessException)
				{
					// Passes RequireLogin a callback that reruns this fetch.
					SecurityManager.RequireLogin(async () => await FindTimeslotsAsync());
					return;
				}
				catch (ServiceUnreachableException)
				{
					ParentFragment?.OnTimeslotsTaskError(async () => await FindTimeslotsAsync());
					return;
				}
				catch (Exception)
				{
					ParentFragment?.OnTimeslotsTaskError();
					return;
				}
				finally
				{
					// The field is cleared only if no newer fetch has replaced it, so a cancelled
					// fetch cannot remove its successor's token source.
					if (timeslotsTaskCancellation == _timeslotsTaskCancellation)
						_timeslotsTaskCancellation = null;
					timeslotsTaskCancellation.Dispose();

					// Runs on every path, including cancellation, before OnTimeslotsTaskResult; a
					// cancelled fetch returns from its catch block and never reaches the result
					// call.
					ParentFragment?.OnTimeslotsTaskCompleted();
				}

				ParentFragment?.OnTimeslotsTaskResult();
			}

			public bool IsAutoBookingAvailable { get; private set; }
			public string NoAvailableTimeslotsMessage { get; private set; }
			public DateTime? NextDayOpensAt { get; private set; }

			/// <summary>
			/// True only while a task exists and has not finished.
			/// </summary>
			public bool IsRunning => _timeslotsTask?.IsCompleted == false;

			/// <summary>
			/// The cast gives null when the parent is not a TimeslotsFragment, which is why
			/// callbacks use the null-conditional operator.
			/// </summary>
			private new TimeslotsFragment ParentFragment => base.ParentFragment as TimeslotsFragment;

			public IList<Timeslot> Timeslots { get; private set; }

			public ITeeBookingService TeeBookingService { get; set; }

			private Task<FindTimeSlotsResponse> _timeslotsTask;
			private CancellationTokenSource _timeslotsTaskCancellation;
		}
	}
}
