/*
 * Lets the user pick one payee from a list that the caller passes in as JSON and returns the
 * choice to the caller as JSON. A retained WorkerFragment reads the intent extras once and keeps
 * the list and the selected player index across activity recreation. On each start the activity
 * fills a RecyclerView from the worker's data. A tapped payee is returned at once if it passes
 * Validate. Otherwise the user is asked for an email address first.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities;
using AndroidX.Fragment.App;
using Google.Android.Material.Snackbar;
using Android.Content;
using Newtonsoft.Json;
using Android.Views;

namespace SolsaVia.MyGolf.Mobile.UI.Bookings
{
	[Activity(Theme = "@style/Theme.MyGolf")]
	public class AddBookingEntryPayeeActivity : SecondaryActivity
	{
		const string ProgressBarVisibilityKey = "solsavia.progressBarVisibility";
		private const string EnterEmailAddressDialogTag = "solsavia.emailAddressDialog";
		const string WorkerTag = "WorkerFragment";

		Button _saveButton;
		Button _cancelButton;
		ProgressBar _progressBar; Snackbar _errorSnackbar;
		RecyclerView _recyclerView;
		ViewGroup _mainLayout;
		WorkerFragment _workerFragment;

		protected override void OnCreate(Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			Title = GetString(Resource.String.players);

			// Reuses the worker if the fragment manager already has one under WorkerTag, so
			// recreating the activity keeps the list the worker holds instead of adding a second
			// worker.
			_workerFragment = SupportFragmentManager.FindFragmentByTag(WorkerTag) as WorkerFragment;

			if (_workerFragment == null)
			{
				_workerFragment = new WorkerFragment();
				SupportFragmentManager.BeginTransaction().Add(_workerFragment, WorkerTag).Commit();
			}
			SetContentView(Resource.Layout.activity_add_booking_entry_payee);
			InitializeToolbar();

			_mainLayout = FindViewById<ViewGroup>(Resource.Id.mainLayout);
			_progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
			_recyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView);
			_recyclerView.AddItemDecoration(new BookingEntryDividerItemDecoration(this));
			_recyclerView.SetLayoutManager(new LinearLayoutManager(this));
			_saveButton = FindViewById<Button>(Resource.Id.saveButton);
			_cancelButton = FindViewById<Button>(Resource.Id.cancelButton);

		}

		protected override void OnSaveInstanceState(Android.OS.Bundle outState)
		{
			base.OnSaveInstanceState(outState);

			outState.PutInt(ProgressBarVisibilityKey, (int)_progressBar.Visibility);
		}

		protected override void OnStart()
		{
			base.OnStart();
			// A null list means the intent had no eligiblePayees extra; the user gets a message
			// and the list stays empty.
			if (_workerFragment.EligiblePayees == null)
			{
				Snackbar.Make(_mainLayout, "No eligible players", Snackbar.LengthLong).Show();
				return;
			}
			SetPlayerData();
		}

		void SetProgressBarVisibilityInternal(bool visible)
		{
			_progressBar.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
		}

		void SetPlayerData()
		{
			var adapter = _recyclerView.GetAdapter() as AddBookingEntryPayeeAdapter;

			// The adapter is built and its click handler attached only once. Later starts just
			// push fresh data through SetData.
			if (adapter == null)
			{
				adapter = new AddBookingEntryPayeeAdapter(_workerFragment.EligiblePayees, _workerFragment.SelectedPlayerIndex);
				adapter.ItemClicked += OnBookingEntryPayeeItemClicked;
				_recyclerView.SetAdapter(adapter);
			}

			// A null index is passed to SetData as 1. For example, without a playerNumber extra
			// the constructor gets null but SetData gets 1.
			adapter?.SetData(_workerFragment.EligiblePayees, _workerFragment.SelectedPlayerIndex ?? 1);
		}

		void OnBookingEntryPayeeItemClicked(object sender, AddBookingEntryPayeeAdapter.ItemClickedEventArgs e)
		{
			// The dialog sets Email on the object returned by Clone, and that object is the one
			// that gets returned.
			var player = _workerFragment.EligiblePayees[e.Position].Clone();
			var valid = Validate(player);
			if (!valid)
			{
				var title = GetString(Resource.String.invalid_email);
				var prompt = GetString(Resource.String.please_enter_valid_email);

				var dialog = new InputTextAlertDialogFragment(title, prompt)
						.SetPositiveButton(GetString(Android.Resource.String.Ok))
						.SetPositiveButtonClickedHandler(async args =>
						{
							// The typed text replaces the payee's email. Only a value that passes
							// IsValidEmailAddress ends the activity. Anything else shows a format
							// error snackbar for 5000 ms.
							player.Email = args.Remarks;
							if (player.Email.IsValidEmailAddress())
							{
								SetResultAndFinish(player);
							}
							else
							{
								_errorSnackbar = Snackbar.Make(_mainLayout, Resource.String.invalid_email_format, 5000);
								_errorSnackbar.SetText(Resource.String.invalid_email_format);
								_errorSnackbar.Show();
								valid = false;
							}
						});

				dialog.Show(SupportFragmentManager, EnterEmailAddressDialogTag);
				return;
			}
			SetResultAndFinish(player);

		}
		void SetResultAndFinish(Payee player)
		{
			// The caller reads the chosen payee back from the "solsavia.payee" extra as a JSON
			// string.
			var data = new Intent().PutExtra("solsavia.payee", JsonConvert.SerializeObject(player));
			SetResult(Result.Ok, data);
			Finish();
		}

		/// <summary>
		/// A null payee fails. A payee whose key is "ME" passes without any email check. Every
		/// other payee needs an email that IsValidEmailAddress accepts.
		/// </summary>
		bool Validate(Payee player)
		{
			var valid = false;
			if (player == null)
				return valid;
			if (player.PayeeKey == "ME")
			{
				valid = true;
			}
			else if (player.Email.IsValidEmailAddress())
			{
				valid = true;
			}

			return valid;
		}



		/// <summary>
		/// Because RetainInstance is set, this instance and the values it parsed outlive activity
		/// recreation. Its Activity property casts the host to the concrete activity type.
		/// </summary>
		class WorkerFragment : BaseFragment
		{
			public override void OnCreate(Android.OS.Bundle savedInstanceState)
			{
				base.OnCreate(savedInstanceState);
				RetainInstance = true;

				// If the extra is missing, EligiblePayees stays null, and OnStart then shows "No
				// eligible players".
				if (Activity.Intent.HasExtra("solsavia.eligiblePayees"))
				{
					EligiblePayees = JsonConvert.DeserializeObject<IList<Payee>>(Activity.Intent.GetStringExtra("solsavia.eligiblePayees"));
				}

				if (Activity.Intent.HasExtra("solsavia.playerNumber"))
				{
					// If the extra is missing, SelectedPlayerIndex stays null and SetPlayerData
					// falls back to 1.
					SelectedPlayerIndex = Activity.Intent.GetIntExtra("solsavia.playerNumber", -1);
				}
			}

			public IList<Payee> EligiblePayees { get; set; }

			public int? SelectedPlayerIndex { get; set; }

			AddBookingEntryPayeeActivity Activity => base.Activity as AddBookingEntryPayeeActivity;
		}
	}
}
