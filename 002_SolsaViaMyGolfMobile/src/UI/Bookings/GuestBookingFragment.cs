/*
 * Books a tee time for guests: the visible fragment builds the form, checks the name and email
 * fields, and hands every booking-service call to a child WorkerFragment that is retained and
 * holds the Booking, its fee and the club address. The fee, address, save, complete and lock
 * operations return early while their previous task is still running, and report back through
 * ParentFragment in a Starting, Error, Completed, Result order. The host touches views only while
 * it is added and attached. OnStart fills the spinners and locks the timeslot, changing a spinner
 * recalculates the fee, and Pay saves the booking. When payment is due, saving opens
 * NewPaymentMethodActivity, and its result completes the booking. Location permission and the
 * GoogleApiClient connection decide whether the club address lookup is sent coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Graphics;
using Android.Locations;
using Android.OS;
using Android.Text.Format;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.View;
using AndroidX.LocalBroadcastManager.Content;
using AndroidX.Transitions;
using SolsaVia.Core.Entities;
using SolsaVia.MyGolf.Mobile.Utils;
using SolsaVia.Services;
using Google.Android.Material.Snackbar;
using Google.Android.Material.TextField;
using Macaron;
using Macaron.Utilities;
using Newtonsoft.Json;

namespace SolsaVia.MyGolf.Mobile.UI.Bookings
{
	public class GuestBookingFragment : BaseFragment, GoogleApiClient.IConnectionCallbacks, GoogleApiClient.IOnConnectionFailedListener
	{
		private const string BookingAlertDialogTag = "solsavia.bookingAlertDialog";
		private const string ClubProgressBarVisibilityKey = "solsavia.clubProgressBarVisibility";
		private const string FeeProgressBarVisibilityKey = "solsavia.feeProgressBarVisibility";
		/// <summary>
		/// Request codes tell the results apart in OnActivityResult and OnRequestPermissionsResult,
		/// so each must differ from the others.
		/// </summary>
		private const int GoogleApiResolutionRequest = 2;
		private const int LocationPermissionRequest = 1;
		private const int NewPaymentMethodRequest = 3;
		private const string TimeslotAlertDialogTag = "solsavia.timeslotAlertDialog";
		/// <summary>
		/// Tag used to find the retained worker again in the child fragment manager after the host
		/// is recreated.
		/// </summary>
		private const string WorkerTag = nameof(WorkerFragment);
		private TextView _bookingProgressTextView;
		private TextView _clubAddressTextView;
		private TextView _clubNameTextView;
		private AndroidX.ConstraintLayout.Widget.Group _contentGroup;
		private ProgressBar _clubProgressBar;
		private TextView _dateTextView;
		private EditText _emailEditText;
		private TextInputLayout _emailLayout;
		/// <summary>
		/// Holds only the latest error snackbar, so OnDestroyView can dismiss it. Each new error
		/// replaces the reference.
		/// </summary>
		private Google.Android.Material.Snackbar.Snackbar _errorSnackbar;
		private AndroidX.ConstraintLayout.Widget.Group _feeGroup;
		private ProgressBar _feeProgressBar;
		private TextView _feeValue;
		private GoogleApiClient _googleApiClient;
		private TextView _greenFeeLabelTextView;
		private TextView _greenFeeValueTextView;
		private Spinner _holeSpinner;
		private Google.Android.Material.Snackbar.Snackbar _locationRationaleSnackbar;
		private EditText _nameEditText;
		private TextInputLayout _nameLayout;
		private Button _payButton;
		private EditText _phoneEditText;
		private Spinner _playerSpinner;
		private AndroidX.ConstraintLayout.Widget.Group _progressGroup;
		private TextView _totalValueTextView;
		/// <summary>
		/// Owns the booking state and the running tasks. OnCreate assigns it before any view
		/// callback reads it.
		/// </summary>
		private WorkerFragment _workerFragment;

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);

			Activity.SetTitle(Resource.String.guestBookingFragment_header);

			// Slide transitions are set only on API 21 and above.
			if ((int) Build.VERSION.SdkInt >= 21)
			{
				EnterTransition = new Slide((int) GravityFlags.End);
				ExitTransition = new Slide((int) GravityFlags.Start);
			}

			// When the permission is missing, the user sees either a rationale snackbar whose OK
			// asks again or a direct request. Either path ends in OnRequestPermissionsResult. When
			// it is granted, connecting leads to OnConnected or OnConnectionFailed.
			if (ContextCompat.CheckSelfPermission(Context, Android.Manifest.Permission.AccessFineLocation) == Permission.Denied)
			{
				if (ShouldShowRequestPermissionRationale(Android.Manifest.Permission.AccessFineLocation))
				{
					_locationRationaleSnackbar = Google.Android.Material.Snackbar.Snackbar.Make(View, Resource.String.locationRationale_text, Snackbar.LengthIndefinite)
						.SetAction(Android.Resource.String.Ok, view => RequestPermissions(new[] { Android.Manifest.Permission.AccessFineLocation }, LocationPermissionRequest))
						.SetActionTextColor(ContextCompat.GetColor(Context, Resource.Color.primary));
					_locationRationaleSnackbar.Show();
				}
				else
					RequestPermissions(new[] { Android.Manifest.Permission.AccessFineLocation }, LocationPermissionRequest);
			}
			else
				_googleApiClient.Connect();

			// After recreation the retained worker still holds its data, so the spinners are
			// refilled. A non-null BookingFee means a fee was already fetched, so the totals are
			// redrawn without calling the service again.
			if (_workerFragment.Booking != null)
				SetBookingData();

			if (_workerFragment.BookingFee != null)
				OnBookingFeeTaskResult();
		}

		public override void OnActivityResult(int requestCode, int resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			// A successful resolution retries the connection. Any other result leaves the address
			// lookup unstarted.
			if (requestCode == GoogleApiResolutionRequest)
			{
				if (resultCode == (int) Result.Ok)
					_googleApiClient.Connect();
			}
			else if (requestCode == NewPaymentMethodRequest)
			{
				// Only an Ok result is completed. OnPaymentCompletedResult also ignores a null
				// intent.
				if (resultCode == (int)Android.App.Result.Ok)
				{
					OnPaymentCompletedResult(data);
				}
			}
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// This fragment serves as both the connection callback and the failure listener for
			// the client.
			_googleApiClient = new GoogleApiClient.Builder(Context, this, this)
				.AddApi(Android.Gms.Location.LocationServices.API)
				.Build();

			// The worker has RetainInstance set, so after a configuration change it is found by
			// tag and reused. A new worker is created only on the first run. The field is assigned
			// straight away, so callers do not wait for the transaction to commit.
			_workerFragment = ChildFragmentManager.FindFragmentByTag(WorkerTag) as WorkerFragment;
			if (_workerFragment == null)
			{
				_workerFragment = new WorkerFragment();
				ChildFragmentManager.BeginTransaction()
					.Add(_workerFragment, WorkerTag)
					.Commit();
			}
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragment_guestBooking, container, false);

			_bookingProgressTextView = view.FindViewById<TextView>(Resource.Id.booking_progress_text_view);
			_clubAddressTextView = view.FindViewById<TextView>(Resource.Id.clubAddress_textView);
			_clubProgressBar = view.FindViewById<ProgressBar>(Resource.Id.clubAddress_progressBar);
			_clubNameTextView = view.FindViewById<TextView>(Resource.Id.clubName_textView);
			_contentGroup = view.FindViewById<AndroidX.ConstraintLayout.Widget.Group>(Resource.Id.content_group);
			_dateTextView = view.FindViewById<TextView>(Resource.Id.date_textView);
			_emailEditText = view.FindViewById<EditText>(Resource.Id.email_editText);
			_emailEditText.FocusChange += OnEmailEditTextFocusChange;
			_emailLayout = view.FindViewById<TextInputLayout>(Resource.Id.email_layout);
			_feeGroup = view.FindViewById<AndroidX.ConstraintLayout.Widget.Group>(Resource.Id.fee_group);
			_feeProgressBar = view.FindViewById<ProgressBar>(Resource.Id.fee_progress_bar);
			_feeValue = view.FindViewById<TextView>(Resource.Id.fee_value);
			_greenFeeLabelTextView = view.FindViewById<TextView>(Resource.Id.greenFeeLabel_textView);
			_greenFeeValueTextView = view.FindViewById<TextView>(Resource.Id.greenFeeValue_textView);
			_holeSpinner = view.FindViewById<Spinner>(Resource.Id.hole_spinner);
			_holeSpinner.ItemSelected += OnHoleSpinnerItemSelected;
			_nameEditText = view.FindViewById<EditText>(Resource.Id.name_editText);
			_nameEditText.FocusChange += OnNameEditTextFocusChange;
			_nameLayout = view.FindViewById<TextInputLayout>(Resource.Id.name_layout);
			_payButton = view.FindViewById<Button>(Resource.Id.pay_button);
			_payButton.Click += OnPayButtonClick;
			_playerSpinner = view.FindViewById<Spinner>(Resource.Id.player_spinner);
			_playerSpinner.ItemSelected += OnPlayerSpinnerItemSelected;
			_phoneEditText = view.FindViewById<EditText>(Resource.Id.phone_editText);
			_progressGroup = view.FindViewById<AndroidX.ConstraintLayout.Widget.Group>(Resource.Id.progress_group);
			_totalValueTextView = view.FindViewById<TextView>(Resource.Id.total_value);

			// Toggle progress bars
			if (savedInstanceState != null)
			{
				// Restores the progress bar states saved in OnSaveInstanceState. When a key is
				// missing, the layout's current visibility is the default.
				var clubProgressBarVisibility = (ViewStates) savedInstanceState.GetInt(ClubProgressBarVisibilityKey, (int) _clubProgressBar.Visibility);
				SetClubAddressProgressBarVisibility(clubProgressBarVisibility == ViewStates.Visible);

				var feeProgressBarVisibility = (ViewStates) savedInstanceState.GetInt(FeeProgressBarVisibilityKey, (int) _feeProgressBar.Visibility);
				SetFeeProgressBarVisibility(feeProgressBarVisibility == ViewStates.Visible);
			}

			return view;
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();

			// Both snackbars hold the destroyed view, so they are dismissed with it.
			_errorSnackbar?.Dismiss();
			_locationRationaleSnackbar?.Dismiss();
		}

		public override async void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			
			if (requestCode == LocationPermissionRequest)
			{
				// An empty grantResults array, as happens when the request is cancelled, counts as
				// a denial. In that case the address is fetched without coordinates.
				if (grantResults?.Length > 0 && grantResults[0] == Permission.Granted)
				{
					// The progress bar is shown before connecting because OnConnected then fetches
					// the address using the last known location.
					SetClubAddressProgressBarVisibility(true);
					_googleApiClient.Connect();
				}
				else
					await _workerFragment.GetClubAddressAsync(null);
			}
		}

		public override void OnResume()
		{
			base.OnResume();

			// Gives the worker a chance to show a dialog that was deferred through
			// SetPendingDialog while the activity's state was saved.
			_workerFragment.ShowPendingDialogIfAny();
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);

			// State can be saved when no view exists, so each bar is checked for null before its
			// visibility is stored.
			if (_clubProgressBar != null)
				outState.PutInt(ClubProgressBarVisibilityKey, (int) _clubProgressBar.Visibility);

			if (_feeProgressBar != null)
				outState.PutInt(FeeProgressBarVisibilityKey, (int) _feeProgressBar.Visibility);
		}

		public override async void OnStart()
		{
			base.OnStart();

			if (IsFirstRun)
			{
				// Example: MaxPlayerCount 4 with 3 initial entries leaves one seat. One guest
				// entry is added at once and its fee is requested.
				if (_workerFragment.Booking.MaxPlayerCount - _workerFragment.InitialBookingEntryCount == 1)
				{
					AddBookingEntries(1);
					Activity.RunOnUiThread(async () => await _workerFragment.CalculateBookingFeeAsync());
				}

				SetBookingData();
			}

			// The date is set on every start. The lock call returns at once after the first
			// success.
			_dateTextView.Text = GetString(Resource.String.booking_date, _workerFragment.Booking.Date.ToAppTime().ToJavaDate());
			await _workerFragment.LockTimeslotsAsync();
		}

		private void OnEmailEditTextFocusChange(object sender, View.FocusChangeEventArgs e)
		{
			if (!e.HasFocus)
				ValidateEmail();
		}

		private async void OnHoleSpinnerItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			// A slot of fixed length offers its one length only, which it keeps.
			if (_holeSpinner.Adapter.Count > 1)
				_workerFragment.Booking.IsNineHole = e.Position == 0;
			// The hole choice is copied to every entry, including the initial ones. Position 0 is
			// 9 holes because SetBookingData lists 9 before 18.
			foreach (var entry in _workerFragment.Booking.Entries)
				entry.IsNineHole = _workerFragment.Booking.IsNineHole;

			await _workerFragment.CalculateBookingFeeAsync();
		}

		private void OnNameEditTextFocusChange(object sender, View.FocusChangeEventArgs e)
		{
			if (!e.HasFocus)
				ValidateName();
		}

		private async void OnPayButtonClick(object sender, EventArgs e)
		{
			// The checks short-circuit: when the name is invalid, the email is not checked, so its
			// error text does not change.
			if (!ValidateName() || !ValidateEmail())
				return;

			// Only guest entries added by this screen are editable. Entries that came with the
			// booking keep their player details.
			foreach (var entry in _workerFragment.Booking.Entries)
			{
				if (entry.IsEditable)
				{
					entry.PlayerEmail = _emailEditText.Text;
					entry.PlayerFirstName = _nameEditText.Text;
					entry.PlayerPhoneNumber = _phoneEditText.Text;
				}
			}

			await _workerFragment.SaveBookingAsync();
		}

		private async void OnPaymentCompletedResult(Intent data)
		{
			if (data == null)
				return;

			// The payment screen returns these extras, and they are passed unchanged to the
			// completion call.
			var url = data.GetStringExtra("solsavia.url");
			var signature = data.GetStringExtra("solsavia.signature");

			await _workerFragment.CompleteBookingAsync(url, signature);
		}

		private async void OnPlayerSpinnerItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			var playerCount = (int) _playerSpinner.SelectedItem;

			// Every editable entry is removed before new ones are added. The index steps back
			// after each RemoveAt so that the shifted entry is not skipped. Example: with indexes
			// 1 (fixed), 2 and 3 (editable), choosing 1 removes 2 and 3 and then adds index 2.
			for (var i = 0; i < _workerFragment.Booking.Entries.Count; i++)
			{
				if (_workerFragment.Booking.Entries[i].IsEditable)
					_workerFragment.Booking.Entries.RemoveAt(i--);
			}

			AddBookingEntries(playerCount);

			await _workerFragment.CalculateBookingFeeAsync();
		}

		public async void OnConnected(Bundle connectionHint)
		{
			// An address already known, whether from the intent extra or from an earlier lookup,
			// is shown without another call. GetLastLocation may return null, and
			// GetClubAddressAsync then sends no coordinates.
			if (_workerFragment.ClubAddress == null)
			{
				var location = Android.Gms.Location.LocationServices.FusedLocationApi.GetLastLocation(_googleApiClient);

				await _workerFragment.GetClubAddressAsync(location);
			}
			else
				OnClubAddressTaskResult();
		}

		public async void OnConnectionFailed(ConnectionResult result)
		{
			// The resolution activity reports back to OnActivityResult with
			// GoogleApiResolutionRequest.
			if (result.HasResolution)
				result.StartResolutionForResult(Activity, GoogleApiResolutionRequest);
			else if (_workerFragment.ClubAddress == null)
			{
				await _workerFragment.GetClubAddressAsync(null);
			}
			else
				OnClubAddressTaskResult();
		}

		public void OnConnectionSuspended(int cause)
		{
		}

		private void OnBookingFeeTaskCompleted()
		{
			// The worker calls this from its finally block, so the progress bar hides after
			// success, error or cancellation alike.
			if (!IsAdded || IsDetached)
				return;

			SetFeeProgressBarVisibility(false);
		}

		/// <summary>
		/// The overload without a callback shows a short snackbar with no retry. The overload with
		/// a callback offers a retry.
		/// </summary>
		private void OnBookingFeeTaskError()
		{
			if (!IsAdded || IsDetached || IsHidden)
				return;

			_errorSnackbar = Google.Android.Material.Snackbar.Snackbar.Make(View, Resource.String.bookingFeeError, Snackbar.LengthShort);
			_errorSnackbar.Show();
		}

		private void OnBookingFeeTaskError(Action callback)
		{
			if (!IsAdded || IsDetached || IsHidden)
				return;

			ShowNetworkError(callback);
		}

		private void OnBookingFeeTaskResult()
		{
			if (!IsAdded || IsDetached)
				return;

			// A total within float.Epsilon of zero counts as free, so the whole fee group is
			// hidden and nothing else is drawn.
			_feeGroup.Visibility = Math.Abs(_workerFragment.TotalFee) < float.Epsilon ? ViewStates.Gone : ViewStates.Visible;
			if (_feeGroup.Visibility == ViewStates.Gone)
				return;

			var format = GetString(Resource.String.pay_button_price);

			// The unit price is the first fee entry's Amount times Quantity. Example: Amount 25,
			// Quantity 1 and 3 players give the label 25 for 3 and the value 75. The fee and the
			// total come straight from the worker.
			var priceEntry = _workerFragment.BookingFee?.Entries.FirstOrDefault();
			var price = (priceEntry?.Amount ?? 0) * (priceEntry?.Quantity ?? 0);
			var count = (int) _playerSpinner.SelectedItem;

			_greenFeeLabelTextView.Text = GetString(Resource.String.greenFeeLabel, price.ToString(format), count);
			_greenFeeValueTextView.Text = (price * count).ToString(format);

			_feeValue.Text = (_workerFragment.BookingFee?.Fee ?? 0).ToString(format);
			_totalValueTextView.Text = _workerFragment.TotalFee.ToString(format);
		}

		private void OnBookingFeeTaskStarting()
		{
			SetFeeProgressBarVisibility(true);
		}

		private void OnClubAddressTaskCompleted()
		{
			if (!IsAdded || IsDetached)
				return;

			SetClubAddressProgressBarVisibility(false);
		}

		private void OnClubAddressTaskError()
		{
			if (!IsAdded || IsDetached || IsHidden)
				return;

			_errorSnackbar = Google.Android.Material.Snackbar.Snackbar.Make(View, Resource.String.clubAddressError, Snackbar.LengthShort);
			_errorSnackbar.Show();
		}

		private void OnClubAddressTaskError(Action callback)
		{
			if (!IsAdded || IsDetached || IsHidden)
				return;

			ShowNetworkError(callback);
		}

		private void OnClubAddressTaskResult()
		{
			// The lookup can finish without an address, and then the views are left as they are.
			if (!IsAdded || IsDetached || _workerFragment.ClubAddress == null)
				return;

			// Address lines are joined with a comma and a space, so ["1 Main St", "Town"] becomes
			// "1 Main St, Town".
			_clubAddressTextView.Text = string.Join(", ", _workerFragment.ClubAddress.AddressLines);
			_clubNameTextView.Text = _workerFragment.ClubAddress.Club.Name;
		}

		private void OnClubAddressTaskStarting()
		{
			// The spinner appears only when there is no cached address to show.
			if (_workerFragment.ClubAddress == null)
				SetClubAddressProgressBarVisibility(true);

		}

		private void OnCompleteBookingTaskCompleted()
		{
			if (!IsAdded || IsDetached)
				return;

			HideBookingProgress();
		}

		private void OnCompleteBookingTaskError()
		{
			if (!IsAdded || IsDetached || IsHidden)
				return;

			ShowBookingError();
		}

		private void OnCompleteBookingTaskError(Action callback)
		{
			if (!IsAdded || IsDetached || IsHidden)
				return;

			ShowNetworkError(callback);
		}

		private void OnCompleteBookingTaskResult(BookingState bookingState)
		{
			if (!IsAdded || IsDetached)
				return;

			// A null state shows the generic error. A fail reason on any entry shows that reason.
			// A confirmed booking finishes the screen. Any other state shows the server's message
			// in a dialog.
			if (bookingState == null)
			{
				ShowBookingError();
				return;
			}

			if (!ValidateEntries(bookingState.Entries))
				return;

			if (bookingState.Confirmed)
			{
				SetResultAndFinish();
			}
			else
			{
				new AlertDialogFragment()
					.SetTitle(Resource.String.booking_paymentError_title)
					.SetMessage(bookingState.Message)
					.SetPositiveButton(Android.Resource.String.Ok)
					.Show(FragmentManager, BookingAlertDialogTag);
			}
		}

		private void OnCompleteBookingTaskStarting()
		{
			ShowBookingProgress(Resource.String.completingBooking_text);
		}

		private void OnLockTimeslotTaskError()
		{
			if (!IsAdded || IsDetached || IsHidden)
				return;

			var activity = (BaseActivity) Activity;

			// The dialog cannot be cancelled, and its OK backs out of the screen, because the
			// booking cannot go on without the timeslot.
			var alertDialogFragment = new AlertDialogFragment
			{
				Cancelable = false
			}.SetTitle(Resource.String.error_title)
				.SetMessage(Resource.String.timeslotUnavailable_error)
				.SetPositiveButton(Android.Resource.String.Ok)
				.SetHandler((sender, e) => Activity.OnBackPressed());

			// A fragment transaction cannot be committed after the activity has saved its state,
			// so in that case the dialog is handed to the worker to show later.
			if (activity.HasSavedInstanceState)
				_workerFragment.SetPendingDialog(alertDialogFragment, TimeslotAlertDialogTag);
			else
				alertDialogFragment.Show(FragmentManager, TimeslotAlertDialogTag);
		}

		private void OnSaveBookingTaskCompleted()
		{
			if (!IsAdded || IsDetached)
				return;

			HideBookingProgress();
		}

		private void OnSaveBookingTaskError(Exception ex)
		{
			if (!IsAdded || IsDetached || IsHidden)
				return;

			// A booking-limit error carries a message meant for the user. Other errors show the
			// generic text.
			if (ex is BookingLimitExceededException)
				ShowBookingError(ex.Message);
			else
				ShowBookingError();
		}

		private void OnSaveBookingTaskError(Action callback)
		{
			if (!IsAdded || IsDetached || IsHidden)
				return;

			ShowNetworkError(callback);
		}

		private void OnSaveBookingTaskResult(BookingState bookingState)
		{
			if (!IsAdded || IsDetached)
				return;

			if (bookingState == null)
			{
				ShowBookingError();
				return;
			}

			if (!ValidateEntries(bookingState.Entries))
				return;

			// Payment is needed only when at least one entry is booked and the service asks for
			// it. The booking's details are copied onto the returned state, and it is passed as
			// JSON to NewPaymentMethodActivity. Its result returns through OnActivityResult with
			// NewPaymentMethodRequest.
			if (_workerFragment.Booking.Entries.Count > 0 && _workerFragment.Booking.Entries.Any(e => e.Booked) && bookingState.IsPaymentRequired)
			{
				_workerFragment.Booking.TicketId = bookingState.TicketId;

				bookingState.ClubId = _workerFragment.Booking.ClubId;
				bookingState.CourseName = _workerFragment.Booking.CourseName;
				bookingState.Date = _workerFragment.Booking.Date;
				bookingState.Entries = _workerFragment.Booking.Entries;
				bookingState.IsNineHole = _workerFragment.Booking.IsNineHole;
				bookingState.MaxPlayerCount = _workerFragment.Booking.MaxPlayerCount;
				bookingState.StartTee = _workerFragment.Booking.StartTee;
				bookingState.TimeslotId = _workerFragment.Booking.TimeslotId;

				Intent intent = new Intent(Context, typeof(NewPaymentMethodActivity));
				intent.PutExtra("solsavia.bookingState", JsonConvert.SerializeObject(bookingState));

				StartActivityForResult(intent, NewPaymentMethodRequest);

				return;
			}

			SetResultAndFinish();
		}

		private void OnSaveBookingTaskStarting()
		{
			// A zero total shows the confirmation text, and any other total shows the payment
			// text.
			ShowBookingProgress(Math.Abs(_workerFragment.TotalFee) < float.Epsilon ? Resource.String.bookingConfirm_text : Resource.String.makingPayment_text);
		}

		private void AddBookingEntries(int count)
		{
			// counter1 counts the entries added, and counter2 is the candidate Index, starting at
			// 1. When an index is taken, counter1 steps back so that the slot is not counted.
			// Example: with indexes 1 and 3 taken and count 2, the new entries get indexes 2 and
			// 4.
			for (int counter1 = 0, counter2 = 1; counter1 < count; counter1++, counter2++)
			{
				if (_workerFragment.Booking.Entries.Any(entry => entry.Index == counter2))
				{
					counter1--;
					continue;
				}

				// New guests get a placeholder name and a default gender. Their hole setting
				// follows the booking, or 18 holes when the booking has none.
				_workerFragment.Booking.Entries.Add(new BookingEntry
				{
					Booked = true,
					Index = counter2,
					IsEditable = true,
					IsNineHole = _workerFragment.Booking.IsNineHole ?? false,
					PlayerFirstName = GetString(Resource.String.guest),
					PlayerGender = Gender.Male
				});
			}
		}

		private void HideBookingProgress()
		{
			_progressGroup.Visibility = ViewStates.Gone;

			_contentGroup.Visibility = ViewStates.Visible;

			// Only restores the fee group that ShowBookingProgress made Invisible. A Gone group,
			// meaning a zero total, stays hidden.
			if (_feeGroup.Visibility == ViewStates.Invisible)
				_feeGroup.Visibility = ViewStates.Visible;
		}

		private void SetBookingData()
		{
			var playerCounts = new List<int>();
			// Offers 1 up to the number of free seats. Example: MaxPlayerCount 4 with 1 initial
			// entry gives [1, 2, 3], and the largest value is preselected.
			for (var i = 0; i < _workerFragment.Booking.MaxPlayerCount - _workerFragment.InitialBookingEntryCount; i++)
				playerCounts.Add(i + 1);

			var adapter = new ArrayAdapter(Context, Android.Resource.Layout.SimpleSpinnerItem, playerCounts);
			adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			_playerSpinner.Adapter = adapter;
			_playerSpinner.SetSelection(adapter.Count - 1);

			string[] holeOptions;
			int holeIndex;
			// A fixed hole count gives a single option. Otherwise 9 and 18 holes are offered, with
			// 18 preselected. Setting the selections can raise the spinners' ItemSelected
			// handlers, which rebuild the entries and fetch the fee.
			if (_workerFragment.Booking.IsNineHole.HasValue)
			{
				holeOptions = new[] { GetString(Resource.String.holeCount, _workerFragment.Booking.IsNineHole.Value ? 9 : 18) };
				holeIndex = 0;
			}
			else
			{
				holeOptions = new[] { GetString(Resource.String.holeCount, 9), GetString(Resource.String.holeCount, 18) };
				holeIndex = 1;
			}

			adapter = new ArrayAdapter(Context, Android.Resource.Layout.SimpleSpinnerItem, holeOptions);
			adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			_holeSpinner.Adapter = adapter;
			_holeSpinner.SetSelection(holeIndex);

		}

		private void SetClubAddressProgressBarVisibility(bool visible)
		{
			// Invisible, rather than Gone, keeps the name and address lines' space in the layout
			// while the spinner shows.
			_clubNameTextView.Visibility = _clubAddressTextView.Visibility = visible ? ViewStates.Invisible : ViewStates.Visible;
			_clubProgressBar.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
		}

		private void SetFeeProgressBarVisibility(bool visible)
		{
			_feeProgressBar.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
			// The fee group becomes Invisible while loading, and HideBookingProgress and
			// ShowBookingProgress test for that state.
			_feeGroup.Visibility = visible ? ViewStates.Invisible : ViewStates.Visible;
		}

		private void SetResultAndFinish()
		{
 			// Only signed-in users get the navigate action, which is broadcast locally and also
 			// set on the result. For guests the action is null, so nothing is broadcast, but the
 			// result still carries the confirmation message id.
 			var intent = new Intent(SecurityManager.User.Identity.IsAuthenticated ? "solsavia.navigateToBookings" : null)
				.PutExtra("solsavia.message", Resource.String.book_confirmation);
			if (!string.IsNullOrEmpty(intent.Action))
				LocalBroadcastManager.GetInstance(Context).SendBroadcast(intent);

			Activity.SetResult(Android.App.Result.Ok, intent);
			Activity.Finish();
		}

		private void ShowBookingError(string message = null)
		{
			var errorDialogFragment = new AlertDialogFragment()
				.SetTitle(Resource.String.booking_paymentError_title)
				.SetPositiveButton(Android.Resource.String.Ok);
			// A null or empty message falls back to the standard payment error text.
			if (string.IsNullOrEmpty(message))
				errorDialogFragment.SetMessage(Resource.String.booking_paymentError_message);
			else
				errorDialogFragment.SetMessage(message);

			errorDialogFragment.Show(FragmentManager, BookingAlertDialogTag);
		}

		private void ShowBookingProgress(int messageId)
		{
			_progressGroup.Visibility = ViewStates.Visible;

			_contentGroup.Visibility = ViewStates.Gone;

			// Only a visible fee group is hidden, so a Gone group stays Gone and
			// HideBookingProgress can restore exactly what was changed.
			if (_feeGroup.Visibility == ViewStates.Visible)
				_feeGroup.Visibility = ViewStates.Invisible;

			_bookingProgressTextView.SetText(messageId);
		}

		private void ShowNetworkError(Action callback)
		{
			// A connected device means the service timed out. Otherwise the offline message is
			// shown. Retry runs the callback, which repeats the failed operation.
			var message = ((BaseActivity) Activity).IsConnected ? Resource.String.error_timedOut : Resource.String.offline_error;

			_errorSnackbar = Google.Android.Material.Snackbar.Snackbar.Make(View, message, Snackbar.LengthLong)
				.SetAction(Resource.String.retry, view => callback())
				.SetActionTextColor(ContextCompat.GetColor(Context, Resource.Color.primary));
			_errorSnackbar.Show();
		}

		private bool ValidateEmail()
		{
			// Blank or whitespace-only text shows the required error. Otherwise the MailAddress
			// constructor parses the text and throws FormatException when it is malformed.
			var valid = !string.IsNullOrWhiteSpace(_emailEditText.Text);
			if (valid)
			{
				try
				{
					new MailAddress(_emailEditText.Text);
					_emailLayout.Error = null;
				}
				catch (FormatException)
				{
					valid = false;
					_emailLayout.Error = GetString(Resource.String.email_invalid);
				}
			}
			else
				_emailLayout.Error = GetString(Resource.String.email_required);

			return valid;
		}

		private bool ValidateEntries(IEnumerable<BookingEntry> entries)
		{
			// Returns false and shows the first fail reason found. A null list counts as valid.
			var entry = entries?.FirstOrDefault(e => e.BookingFailReason != null);
			if (entry != null)
			{
				ShowBookingError(entry.BookingFailReason);
				return false;
			}

			return true;
		}

		private bool ValidateName()
		{
			var valid = !string.IsNullOrWhiteSpace(_nameEditText.Text);
			_nameLayout.Error = valid ? null : GetString(Resource.String.firstName_required);

			return valid;
		}

		/// <summary>
		/// Has no UI and is retained across configuration changes. It holds the booking data and
		/// the service tasks, and it reports to its host through ParentFragment.
		/// </summary>
		private class WorkerFragment : BaseFragment
		{
			private Task<BookingFee> _bookingFeeTask;
			private CancellationTokenSource _bookingFeeTaskCancellation;
			private Task<ClubAddress> _clubAddressTask;
			private CancellationTokenSource _clubAddressTaskCancellation;
			private Task<BookingState> _completeBookingTask;
			private CancellationTokenSource _completeBookingTaskCancellation;
			/// <summary>
			/// Set only after a successful lock, so a failed lock is tried again on the next
			/// OnStart.
			/// </summary>
			private bool _isTimeslotLocked;
			private Task _lockTimeslotsTask;
			private Task<BookingState> _saveBookingTask;
			private CancellationTokenSource _saveBookingTaskCancellation;

			public Booking Booking { get; private set; }

			public BookingFee BookingFee { get; private set; }

			public ClubAddress ClubAddress { get; private set; }

			public int InitialBookingEntryCount { get; private set; }

			/// <summary>
			/// Null whenever the worker is not attached under a GuestBookingFragment, so every
			/// callback is made through a null-conditional call.
			/// </summary>
			private GuestBookingFragment ParentFragment => base.ParentFragment as GuestBookingFragment;

			public float TotalFee
			{
				get
				{
					// Example: Fee 2 with entries (20 x 2) and (5 x 1) gives 47. With no fee
					// result, or no entries, the total is 0.
					return BookingFee?.Entries == null ? 0 : (BookingFee.Fee ?? 0) + BookingFee.Entries.Sum(e => e.Amount * e.Quantity);
				}
			}

			/// <summary>
			/// Nothing in this class assigns it, and every task dereferences it inside Task.Run, so
			/// it must be set before any task starts.
			/// </summary>
			public ITeeBookingService TeeBookingService { get; set; }

			public override void OnCreate(Bundle savedInstanceState)
			{
				base.OnCreate(savedInstanceState);

				RetainInstance = true;
				// The booking arrives as JSON in the activity intent. InitialBookingEntryCount
				// records how many entries existed before any guests were added.
				Booking = JsonConvert.DeserializeObject<Booking>(Activity.Intent.GetStringExtra("solsavia.booking"));
				InitialBookingEntryCount = Booking.Entries?.Count ?? 0;

				var clubAddressJson = Activity.Intent.GetStringExtra("solsavia.clubAddress");
				// GetClubAddressAsync writes this extra after a lookup, so a later OnCreate can
				// read the cached address instead of fetching it again.
				if (clubAddressJson != null)
					ClubAddress = JsonConvert.DeserializeObject<ClubAddress>(clubAddressJson);
			}

			public override async void OnDestroy()
			{
				base.OnDestroy();

				// Because the instance is retained, this runs when the host goes away for good,
				// not on rotation. Running tasks are cancelled and the timeslot is released.
				_bookingFeeTaskCancellation?.Cancel();
				_clubAddressTaskCancellation?.Cancel();
				_saveBookingTaskCancellation?.Cancel();
				await UnlockTimeslotsAsync();
			}

			public async Task CalculateBookingFeeAsync()
			{
				// A request made while a fee task is running is dropped, not queued.
				if (_bookingFeeTask?.IsCompleted == false)
					return;

				// The local copy belongs to this run. The finally block clears the field only when
				// it still refers to this source, so a newer run's source is not lost.
				var bookingFeeTaskCancellation = _bookingFeeTaskCancellation = new CancellationTokenSource();
				ParentFragment?.OnBookingFeeTaskStarting();

				try
				{
					_bookingFeeTask = Task.Run(() => TeeBookingService.CalculateBookingFeeAsync(Booking, bookingFeeTaskCancellation.Token));
					BookingFee = await _bookingFeeTask;
				}
				catch (OperationCanceledException)
				{
					return;
				}
				catch (SolsaVia.Services.UnauthorizedAccessException)
				{
					// After login the whole calculation runs again.
					SecurityManager.RequireLogin(async () => await CalculateBookingFeeAsync());
					return;
				}
				catch (ServiceUnreachableException)
				{
					ParentFragment?.OnBookingFeeTaskError(async () => await CalculateBookingFeeAsync()); // The web service has been unreachable.
					return;
				}
				catch (Exception)
				{
					ParentFragment?.OnBookingFeeTaskError(); // An error occurred while accessing the web service or while serializing or deserializing the result.
					return;
				}
				finally
				{
					if (bookingFeeTaskCancellation == _bookingFeeTaskCancellation)
						_bookingFeeTaskCancellation = null;

					bookingFeeTaskCancellation.Dispose();
					// Completed is called before Result, so the progress bar is hidden before the
					// totals are drawn. Result is reached only on success.
					ParentFragment?.OnBookingFeeTaskCompleted();
				}

				ParentFragment?.OnBookingFeeTaskResult();
			}

			public async Task CompleteBookingAsync(String paymentUrl, String signature)
			{
				if (_completeBookingTask?.IsCompleted == false)
					return;

				var completeBookingTaskCancellation = _completeBookingTaskCancellation = new CancellationTokenSource();
				ParentFragment?.OnCompleteBookingTaskStarting();

				BookingState bookingState;
				try
				{
					// Sends the payment URL and signature returned by the payment screen, using
					// the same guard and callback order as the other operations.
					_completeBookingTask = Task.Run(() => TeeBookingService.SaveBookingAsync(Booking, paymentUrl, signature, completeBookingTaskCancellation.Token));
					bookingState = await _completeBookingTask;
				}
				catch (OperationCanceledException)
				{
					return;
				}
				catch (SolsaVia.Services.UnauthorizedAccessException)
				{
					SecurityManager.RequireLogin(async () => await CompleteBookingAsync(paymentUrl, signature));
					return;
				}
				catch (ServiceUnreachableException)
				{
					ParentFragment?.OnCompleteBookingTaskError(async () => await CompleteBookingAsync(paymentUrl, signature)); // The web service has been unreachable.
					return;
				}
				catch (Exception)
				{
					ParentFragment?.OnCompleteBookingTaskError(); // An error occurred while accessing the web service or while serializing or deserializing the result.
					return;
				}
				finally
				{
					if (ReferenceEquals(completeBookingTaskCancellation, _completeBookingTaskCancellation))
						_completeBookingTaskCancellation = null;

					completeBookingTaskCancellation.Dispose();
					ParentFragment?.OnCompleteBookingTaskCompleted();
				}

				ParentFragment?.OnCompleteBookingTaskResult(bookingState);
			}

			public async Task GetClubAddressAsync(Location location)
			{
				if (_clubAddressTask?.IsCompleted == false)
					return;

				var clubAddressTaskCancellation = _clubAddressTaskCancellation = new CancellationTokenSource();
				ParentFragment?.OnClubAddressTaskStarting();

				try
				{
					// A null location sends no coordinates, so the service has only the club id to
					// go on.
					_clubAddressTask = Task.Run(() => TeeBookingService.GetClubAddressAsync(Booking.ClubId, location?.Latitude, location?.Longitude, clubAddressTaskCancellation.Token));
					ClubAddress = await _clubAddressTask;
				}
				catch (OperationCanceledException)
				{
					return;
				}
				catch (SolsaVia.Services.UnauthorizedAccessException)
				{
					SecurityManager.RequireLogin(async () => await GetClubAddressAsync(location));
					return;
				}
				catch (ServiceUnreachableException)
				{
					ParentFragment?.OnClubAddressTaskError(async () => await GetClubAddressAsync(location)); // The web service has been unreachable.
				}
				catch (Exception)
				{
					ParentFragment?.OnClubAddressTaskError(); // An error occurred while accessing the web service or while serializing or deserializing the result.
					return;
				}
				finally
				{
					if (ReferenceEquals(clubAddressTaskCancellation, _clubAddressTaskCancellation))
						_clubAddressTaskCancellation = null;

					clubAddressTaskCancellation.Dispose();
					ParentFragment?.OnClubAddressTaskCompleted();
				}

				ParentFragment?.OnClubAddressTaskResult();
				// Caches the address in the activity intent for a later OnCreate to read.
				Activity?.Intent.PutExtra("solsavia.clubAddress", JsonConvert.SerializeObject(ClubAddress));
			}

			public async Task LockTimeslotsAsync()
			{
				if (_isTimeslotLocked || _lockTimeslotsTask?.IsCompleted == false)
					return;

				try
				{
					// Uses CancellationToken.None, so OnDestroy cannot cancel the lock.
					_lockTimeslotsTask = Task.Run(() => TeeBookingService.LockTimeslotsAsync(new[] { Booking.TimeslotId }, Booking.ClubId, null, default, CancellationToken.None));
					await _lockTimeslotsTask;
					_isTimeslotLocked = true;
				}
				catch (OperationCanceledException)
				{
				}
				catch (SolsaVia.Services.UnauthorizedAccessException)
				{
					SecurityManager.RequireLogin(async () => await LockTimeslotsAsync());
				}
				catch (ServiceUnreachableException)
				{
					// ignored
				}
				catch (Exception ex)
				{
					// Any other failure shows the dialog that backs out of the screen.
					ParentFragment?.OnLockTimeslotTaskError(); // An error occurred while accessing the web service or while serializing or deserializing the result.
				}
			}

			public async Task SaveBookingAsync()
			{
				if (_saveBookingTask?.IsCompleted == false)
					return;

				var saveBookingTaskCancellation = _saveBookingTaskCancellation = new CancellationTokenSource();
				ParentFragment?.OnSaveBookingTaskStarting();

				BookingState bookingState;
				try
				{
					// The Exception catch passes the exception itself, so the host can show a
					// booking-limit message.
					_saveBookingTask = Task.Run(() => TeeBookingService.SaveBookingAsync(Booking, true, saveBookingTaskCancellation.Token));
					bookingState = await _saveBookingTask;
				}
				catch (OperationCanceledException)
				{
					return;
				}
				catch (SolsaVia.Services.UnauthorizedAccessException)
				{
					SecurityManager.RequireLogin(async () => await SaveBookingAsync());
					return;
				}
				catch (ServiceUnreachableException)
				{
					ParentFragment?.OnSaveBookingTaskError(async () => await SaveBookingAsync()); // The web service has been unreachable.
					return;
				}
				catch (Exception ex)
				{
					ParentFragment?.OnSaveBookingTaskError(ex); // An error occurred while accessing the web service or while serializing or deserializing the result.
					return;
				}
				finally
				{
					if (ReferenceEquals(saveBookingTaskCancellation, _saveBookingTaskCancellation))
						_saveBookingTaskCancellation = null;

					saveBookingTaskCancellation.Dispose();
					ParentFragment?.OnSaveBookingTaskCompleted();
				}

				ParentFragment?.OnSaveBookingTaskResult(bookingState);
			}

			/// <summary>
			/// Called from OnDestroy with CancellationToken.None. Every failure except a login
			/// request is swallowed, because there is no screen left to report to.
			/// </summary>
			private async Task UnlockTimeslotsAsync()
			{
				try
				{
					await Task.Run(() => TeeBookingService.UnlockTimeslotsAsync(Booking.ClubId, null, CancellationToken.None));
				}
				catch (OperationCanceledException)
				{
				}
				catch (SolsaVia.Services.UnauthorizedAccessException)
				{
					SecurityManager.RequireLogin(async () => await UnlockTimeslotsAsync());
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
