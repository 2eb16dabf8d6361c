/*
 * Shows the bookable timeslots for one club competition round and returns the tapped slot to the
 * calling activity as JSON. The event, player count, date and membership flag come from intent
 * extras. A retained child WorkerFragment runs the service query and stores the slots, the
 * no-availability message and the time the next day opens. It also calls back into this fragment
 * when a query starts, completes, fails or has a result. While a next-day opening time is known, a
 * one-second timer keeps a countdown in the empty-list text up to date.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using AndroidX.Transitions;
using SolsaVia.Core.Entities;
using static SolsaVia.Core.Entities.Competitions.GetClubEventDetailResponse;
using SolsaVia.Services;
using Google.Android.Material.Snackbar;
using Newtonsoft.Json;
using OS = Android.OS;
using SolsaVia.TeeBooking.Mobile.UI.Adapters;
using System.Timers;
using Xamarin.Essentials;

namespace SolsaVia.MyGolf.Mobile.UI.Bookings
{
	public class EventTimeslotsFragment : BaseFragment
	{
		const string DateKey = "solsavia.date";
		const string ProgressBarVisibilityKey = "solsavia.progressBarVisibility";
		const string SwipeRefreshingKey = "solsavia.swipeRefreshing";
		const string TimeslotFiltersKey = "solsavia.timeslotFilters";
		const string TimeslotAlertDialog = "solsavia.timeslotAlertDialog";
		const string WorkerTag = "WorkerFragment";

		ClubEventDetailRec _clubEvent;
		int _playersCount;
		DateTime _date;
		Snackbar _errorSnackbar;
		bool _isMember;
		TextView _noDataText;
		ProgressBar _progressBar;
		SwipeRefreshLayout _swipeRefreshLayout;
		RecyclerView _timeslotRecyclerView;
		WorkerFragment _workerFragment;
		/// <summary>
		/// Fires every second on a background thread. It runs only between OnStart and OnStop, and
		/// DisplayTimeSheetMessageIfAny can stop it.
		/// </summary>
		System.Timers.Timer _timer;

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);

			var clubEventJson = Activity.Intent.GetStringExtra("solsavia.club");
			if (!string.IsNullOrEmpty(clubEventJson))
				_clubEvent = JsonConvert.DeserializeObject<ClubEventDetailRec>(clubEventJson);

			// Defaults to one player when the caller gives no count.
			_playersCount = Activity.Intent.GetIntExtra("solsavia.searchTimeSlots.filter.NumberOfPlayers", 1);

			// If we have a saved instance state bundle then get the date from the saved instance state.
			_date = savedInstanceState == null
					? new DateTime(Activity.Intent.GetLongExtra(DateKey, 0))
					: new DateTime(savedInstanceState.GetLong(DateKey, 0));

			_isMember = Activity.Intent.GetBooleanExtra("solsavia.isMember", false);

			// Enabled = true starts ticking at once. Elapsed is raised off the UI thread, so
			// Timer_Elapsed marshals its work onto the main thread.
			_timer = new Timer
			{
				Interval = 1000,
				Enabled = true,
			};

			_timer.Elapsed += Timer_Elapsed;
			// The title is null when no event JSON was supplied.
			Activity.Title = _clubEvent?.Name;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// The slide transitions are set only on API 21 or newer.
			if ((int)OS.Build.VERSION.SdkInt >= 21)
			{
				EnterTransition = new Slide((int)GravityFlags.End);
				ExitTransition = new Slide((int)GravityFlags.Start);
			}

			// The worker lives in ChildFragmentManager, so its ParentFragment is this fragment. It
			// is looked up first so that recreation reuses the retained instance.
			_workerFragment = ChildFragmentManager.FindFragmentByTag(WorkerTag) as WorkerFragment;

			if (_workerFragment == null)
			{
				_workerFragment = new WorkerFragment();
				ChildFragmentManager.BeginTransaction().Add(_workerFragment, WorkerTag).Commit();
			}
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragment_timeslot, container, false);

			// This screen uses the shared timeslot layout but hides its date filter button.
			view.FindViewById<Button>(Resource.Id.btnDateFilter).Visibility = ViewStates.Gone;
			_noDataText = view.FindViewById<TextView>(Resource.Id.txtNoData);
			_progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);
			_swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swipeRefreshLayout);
			_swipeRefreshLayout.SetColorSchemeColors(Resources.GetIntArray(Resource.Array.color_array));
			_swipeRefreshLayout.Refresh += OnSwipeRefresh;
			_timeslotRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
			_timeslotRecyclerView.AddItemDecoration(new DividerItemDecoration(Context, DividerItemDecoration.Vertical));
			_timeslotRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));

			// Restores the refresh spinner and progress bar as they were when state was saved.
			if (savedInstanceState != null)
			{
				_swipeRefreshLayout.Refreshing = savedInstanceState.GetBoolean(SwipeRefreshingKey, false);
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

			// The date is stored as ticks and read back in OnActivityCreated.
			outState.PutLong(DateKey, _date.Ticks);
			outState.PutInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
			outState.PutBoolean(SwipeRefreshingKey, _swipeRefreshLayout.Refreshing);
		}

		public override async void OnStart()
		{
			base.OnStart();

			_timer?.Start();

			// Without an event there is nothing to query. The user gets an error whose OK button
			// goes back. When the activity reports saved instance state, the dialog is handed to
			// the worker through SetPendingDialog instead of being shown now.
			if (_clubEvent == null)
			{
				var activity = (BaseActivity)Activity;

				var dialog = AlertDialogFragment
					.Create("Error loading timeslots.")
					.SetPositiveButton(Android.Resource.String.Ok)
					.SetHandler((sender, e) =>
					{
						Activity.OnBackPressed();
					});

				if (activity.HasSavedInstanceState)
					_workerFragment.SetPendingDialog(dialog, TimeslotAlertDialog);
				else
					dialog.Show(FragmentManager, TimeslotAlertDialog);
			}

			// Shows any slots the worker already holds, for example after recreation, before
			// deciding whether to query.
			OnTimeslotsTaskResult();

			// A query starts only when no slots are held and no query is running. A running
			// query's results reach the screen through its own callbacks.
			if ((_workerFragment.Timeslots?.Count ?? 0) == 0
			 && !_workerFragment.IsRunning)
			{
				await _workerFragment.FindTimeslotsAsync();
			}
		}

		public override void OnStop()
		{
			base.OnStop();

			_timer?.Stop();
		}

		private async void OnSwipeRefresh(object sender, EventArgs e)
		{
			// A swipe never restarts a query that is still running. It only drops the spinner.
			if (_workerFragment.IsRunning)
			{
				_swipeRefreshLayout.Refreshing = false;
				return;
			}

			// The swipe spinner already shows progress, so the progress bar is kept hidden until
			// OnTimeslotsTaskCompleted resets the flag.
			_canShowProgressBar = false;
			_workerFragment.CancelIfRunning();
			await _workerFragment.FindTimeslotsAsync();
		}

		void OnTimeslotAdapterItemClicked(object sender, EventTimeslotAdapter.ItemClickedEventArgs e)
		{
			var data = new Intent().PutExtra("solsavia.timeSlot", JsonConvert.SerializeObject(e.Item));
			Activity.SetResult(Result.Ok, data);
			Activity.Finish();
		}

		/// <summary>
		/// Stays true except during a swipe refresh. OnTimeslotsTaskStarting and
		/// OnTimeslotsTaskCompleted read it, and completion sets it back to true.
		/// </summary>
		private bool _canShowProgressBar = true;

		void OnTimeslotsTaskCompleted()
		{
			// Ignored when the fragment is off-screen or another query is still running.
			if (!IsAdded || IsDetached || _workerFragment.IsRunning)
				return;

			if (_canShowProgressBar)
				SetProgressBarVisibility(false);

			if (_swipeRefreshLayout.Refreshing)
				_swipeRefreshLayout.Refreshing = false;

			_canShowProgressBar = true;
		}

		void OnTimeslotsTaskError()
		{
			if (!IsAdded || IsDetached || IsHidden)
				return;

			_errorSnackbar = Snackbar.Make(View, Resource.String.web_service_error, Snackbar.LengthShort);
			_errorSnackbar.Show();
		}

		/// <summary>
		/// Used when the service is unreachable. The message depends on whether the activity
		/// reports a connection, and Retry runs the given callback, which repeats the query.
		/// </summary>
		void OnTimeslotsTaskError(System.Action callback)
		{
			if (!IsAdded || IsDetached || IsHidden)
				return;

			var errorMsgId = ((BaseActivity)Activity).IsConnected
				? Resource.String.web_service_error
				: Resource.String.error_connecting_to_webservice;
			_errorSnackbar = Snackbar.Make(View, errorMsgId, Snackbar.LengthLong)
				.SetAction(Resource.String.retry, (view) => callback())
				.SetActionTextColor(ContextCompat.GetColor(Context, Resource.Color.red));
			_errorSnackbar.Show();
		}

		void OnTimeslotsTaskResult()
		{
			if (!IsAdded || IsDetached)
				return;

			var adapter = _timeslotRecyclerView.GetAdapter() as EventTimeslotAdapter;

			if (adapter == null)
			{
				adapter = new EventTimeslotAdapter(_isMember);
				adapter.ItemClicked += OnTimeslotAdapterItemClicked;
				_timeslotRecyclerView.SetAdapter(adapter);
			}

			// While the progress bar is showing, the adapter gets null, so no stale slots appear
			// under it.
			adapter.SetTimeslots(_progressBar.Visibility == ViewStates.Visible
				? null
				: _workerFragment.Timeslots);
		}

		void OnTimeslotsTaskStarting()
		{
			if (_canShowProgressBar)
				SetProgressBarVisibility(true);
		}

		private void Timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// Ticks do nothing until a response has supplied a next-day opening time.
			if (_workerFragment.NextDayOpensAt == null)
				return;

			MainThread.BeginInvokeOnMainThread(() =>
			{
				DisplayTimeSheetMessageIfAny();
			});
		}

		private void DisplayTimeSheetMessageIfAny()
		{
			string noDataText = _workerFragment.NoAvailableTimeslotsMessage;
			// The countdown counts from now until NextDayOpensAt. For example, with 1 day, 2 h, 3
			// min and 4 s left, Days is 1 and the time part is formatted as "02:03:04". Once that
			// time has passed, a loading message is shown instead. A null opening time stops the
			// timer.
			TimeSpan nextDayTimeLeft = (_workerFragment.NextDayOpensAt ?? DateTime.UtcNow) - DateTime.UtcNow;
			if (_workerFragment.NextDayOpensAt != null)
			{
				if (nextDayTimeLeft.TotalSeconds > 0)
				{
					_timer?.Start();
					string days = nextDayTimeLeft.Days > 0 ? string.Format("{0:0} day[s]".Plural(nextDayTimeLeft.Days), nextDayTimeLeft.Days) : "";
					string timeLeftSection = Context.GetString(Resource.String.nextdaydatamessage, days, nextDayTimeLeft.ToString(@"hh\:mm\:ss")).Trim();
					noDataText = Context.GetString(Resource.String.noData, _workerFragment.NoAvailableTimeslotsMessage, timeLeftSection);
				}
				else
				{
					noDataText = Context.GetString(Resource.String.loading_data);
				}
			}
			else
			{
				_timer?.Stop();
			}

			// The text is shown only when there are no slots. An empty message falls back to the
			// generic no_data string.
			_noDataText.Text = _workerFragment.Timeslots == null || _workerFragment.Timeslots.Count == 0
				? (string.IsNullOrEmpty(noDataText) ? Context.GetString(Resource.String.no_data) : noDataText)
				: null;
			_noDataText.Visibility = _noDataText.Text != null ? ViewStates.Visible : ViewStates.Gone;
		}

		void SetProgressBarVisibility(bool visible)
		{
			// Showing the bar first asks the adapter, when it is a TimeslotAdapter, to drop its
			// slots.
			if (visible)
				(_timeslotRecyclerView.GetAdapter() as TimeslotAdapter)?.SetTimeslots(null);

			_progressBar.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
		}

		class WorkerFragment : BaseFragment
		{
			Task<FindTimeSlotsResponse> _timeslotsTask;
			System.Threading.CancellationTokenSource _timeslotsTaskCancellation;

			public override void OnCreate(Bundle savedInstanceState)
			{
				base.OnCreate(savedInstanceState);
				RetainInstance = true;
			}

			public override void OnDestroy()
			{
				base.OnDestroy();

				// Cancels any query still in flight when the retained worker is finally destroyed.
				_timeslotsTaskCancellation?.Cancel();
			}

			public void CancelIfRunning()
			{
				_timeslotsTaskCancellation?.Cancel();
			}

			public async Task FindTimeslotsAsync()
			{
				// Returns when an unfinished query has not been cancelled. After CancelIfRunning,
				// a new query may start while the old task is still finishing.
				if (_timeslotsTask?.IsCompleted == false && _timeslotsTaskCancellation?.IsCancellationRequested == false)
					return;

				// The local copy lets the finally block clear the field only if no newer call has
				// replaced it. Each call still disposes its own source.
				var timeslotsTaskCancellation = _timeslotsTaskCancellation = new System.Threading.CancellationTokenSource();
				ParentFragment.OnTimeslotsTaskStarting();

				try
				{
					// The parent's event fields and player count are read on the worker thread
					// when the task runs.
					_timeslotsTask = Task.Run(() =>
					{
						return CompetitionService.FindTimeslotsAsync(
							ParentFragment._clubEvent.RoundDate,
							ParentFragment._clubEvent.CompetitionId,
							ParentFragment._clubEvent.CompetitionRoundId,
							ParentFragment._clubEvent.NineHole,
							ParentFragment._playersCount,
							timeslotsTaskCancellation.Token);
					});

					// Cancellation ends quietly. Unauthorized access asks for a login and then
					// retries. An unreachable service offers a retry snackbar. Any other error
					// shows a plain error message.
					var response = await _timeslotsTask;

					Timeslots = response.Slots;
					NoAvailableTimeslotsMessage = response.NoAvailableTimeSlotsMessage;
					NextDayOpensAt = response.NextDayOpensAt;
				}
				catch (System.OperationCanceledException)
				{
				}
				catch (SolsaVia.Services.UnauthorizedAccessException)
				{
					SecurityManager.RequireLogin(async () =>
					{
						await FindTimeslotsAsync();
					});
				}
				catch (ServiceUnreachableException)
				{
					ParentFragment?.OnTimeslotsTaskError(async () =>
					{
						await FindTimeslotsAsync();
					});
				}
				catch (Exception)
				{
					ParentFragment?.OnTimeslotsTaskError();
				}
				finally
				{
					if (timeslotsTaskCancellation == _timeslotsTaskCancellation)
						_timeslotsTaskCancellation = null;

					if (timeslotsTaskCancellation != null)
						timeslotsTaskCancellation.Dispose();

					ParentFragment?.OnTimeslotsTaskCompleted();
				}

				// Runs after errors as well, showing whatever slots the worker currently holds.
				ParentFragment?.OnTimeslotsTaskResult();
			}

			public string NoAvailableTimeslotsMessage { get; private set; }

			public DateTime? NextDayOpensAt { get; private set; }

			/// <summary>
			/// True only while a query task exists and has not completed.
			/// </summary>
			public bool IsRunning => _timeslotsTask?.IsCompleted == false;

			EventTimeslotsFragment ParentFragment => base.ParentFragment as EventTimeslotsFragment;

			public IList<Timeslot> Timeslots { get; private set; }

			public ICompetitionService CompetitionService { get; set; }
		}
	}
}
