/*
 * Shows a club competition event, or a set of linked events, and lets the signed-in golfer
 * register with playing partners, pick a tee time or competition zone, pay, or cancel an existing
 * registration. The outer fragment owns the views and turns clicks and activity results into calls
 * on a nested WorkerFragment. The worker is found by tag in the child fragment manager, or
 * created, and it holds the loaded event, the Players list, the Booking and every service call. A
 * load starts in OnStart, runs through GetClubEventDetailAsync and comes back through
 * OnClubEventTaskResult into BindDetails. Pay or Save runs RegistrationApplyChanges, whose outcome
 * in OnRegisterTaskResult either finishes the screen or opens a payment dialog that ends in
 * CompleteBookingAsync. The worker reports progress, errors and results back through its
 * ParentFragment callbacks.
 */
#nullable enable
using System;
using System.Threading;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using Android.Widget;
using Xamarin.Essentials;
using Google.Android.Material.Snackbar;
using SolsaVia.MyGolf.Mobile.Utils;
using SolsaVia.Services;
using System.Collections.Generic;
using Newtonsoft.Json;
using AndroidX.CardView.Widget;
using SolsaVia.Security;
using SolsaVia.Core.Entities.Competitions;
using SolsaVia.Core.Entities;
using System.Linq;
using Android.Content;
using SolsaVia.MyGolf.Mobile.UI.Bookings;
using SolsaVia.MyGolf.Mobile.UI.Scorecards;
using AndroidX.LocalBroadcastManager.Content;
using System.Runtime.CompilerServices;
using Android.Text.Style;
using Android.Graphics;
using Android.Text;
using SolsaVia.Utils;
using Android.Graphics.Drawables;
using Autofac;
using Macaron.Utilities;
using System.Threading.Tasks;
using UnauthorizedAccessException = SolsaVia.Services.UnauthorizedAccessException;

namespace SolsaVia.MyGolf.Mobile.UI.Competitions
{
    /// <summary>
    /// OnCreate resolves the worker and the competition ids, and OnCreateView caches and wires the
    /// views. OnStart loads the event only while the worker holds no ClubEvent, so a worker that
    /// already has data is not asked to load again.
    /// </summary>
    public class ClubEventDetailFragment : BaseFragment
    {
        private const string ProgressBarVisibilityKey = "solsavia.progressBarVisibility";
        private const string WorkerTag = "WorkerFragment";
        /// <summary>
        /// Request codes passed to StartActivityForResult, together with AddPlayingPartnerRequest
        /// below; OnActivityResult dispatches on them, so each value has to stay distinct.
        /// </summary>
        private const int BookingRequest = 3;
        private const int CheckoutRequest = 4;
        private const int NewPaymentMethodRequest = 5;
        private const int CompetitionZonesRequest = 6;
        /// <summary>
        /// Key for the timeslot search date: OnCreate reads it from the saved state as ticks, and
        /// NavigateToTimeslots sends _date.Ticks under it.
        /// </summary>
        private const string DateKey = "solsavia.date";
        private const string PaymentOptionsDialogTag = "solsavia.paymentOptionsDialog";
        private const string CancellationAlertDialogTag = "solsavia.cancellationAlertDialog";
        private const int AddPlayingPartnerRequest = 1;

        /// <summary>
        /// View fields marked default! are assigned in OnCreateView; any code that touches them
        /// before that point finds them unset.
        /// </summary>
        private ProgressBar _progressBar = default!;
        private WorkerFragment? _workerFragment;
        private Snackbar? _errorSnackbar;
        private TextView _teeTimeTextView = default!;
        private TextView _bookTeeTimeTextView = default!;
        private TextView _bookTeeTimeDescTextView = default!;
        private TextView _competitionTypeTextView = default!;
        private TextView _nameField = default!;
        private TextView _emailField = default!;
        private TextView _membershipNumberField = default!;
        private LinearLayout _addPlayerView = default!;
        /// <summary>
        /// One row per partner slot, kept index-aligned with the children of _addPlayerView. Slot i
        /// holds the partner whose PlayerNum is i + 2.
        /// </summary>
        private List<LinearLayout> _addPlayerViews = new List<LinearLayout>();
        private IMenuItem? _saveMenuItem;
        private TextView _statusTextView = default!;
        private Button _termsServiceButton = default!;
        private LinearLayout _compViewGroup = default!;
        private ViewGroup _regViewGroup = default!;
        private CardView _teeTimeCardView = default!;
        private CardView _cardView = default!;
        private Button _payButton = default!;
        private Button _cancelRegistrationButton = default!;
        /// <summary>
        /// Slot index of the row last tapped in AddPlayerBtn_Click. OnAddPlayingPartnerResult reads
        /// it when the picker returns; it is -1 until a row is tapped.
        /// </summary>
        private int _selectedIndex = -1;
        /// <summary>
        /// Date passed to the timeslot search. It is restored from saved ticks, or set to
        /// DateTime.UtcNow on a fresh start.
        /// </summary>
        private DateTime _date;
        /// <summary>
        /// Set by CanSubmit only when it returns false, and shown by OnPayClicked.
        /// </summary>
        private string? _validationMessage;
        /// <summary>
        /// Local reference to the worker's ClubEvent. BindDetails and BindRegistrationStatus
        /// refresh it, and CanSubmit and OnPrepareOptionsMenu read it.
        /// </summary>
        private GetClubEventDetailResponse.ClubEventDetailRec? _clubEvent;
        private readonly ICompetitionService _competitionService;

        /// <summary>
        /// Both ids are read from the host activity's intent in OnCreate, with 0 when absent. The
        /// worker reads them for the detail request, where a round id of 0 is sent as null, and
        /// when it builds the Booking.
        /// </summary>
        public int CompetitionId { get; set; }
        public int CompetitionRoundId { get; set; }

        public override void OnActivityCreated(Bundle? savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            Activity?.SetTitle(Resource.String.title_event_registration);
        }

        /// <summary>
        /// Routes each returned result to its handler. A partner pick counts only with an Ok
        /// result. Timeslot and zone screens share one handler because both return their choice as
        /// JSON extras. A returning payment screen completes the booking, and any other request
        /// code is ignored.
        /// </summary>
        public override async void OnActivityResult(int requestCode, int resultCode, Intent? data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == AddPlayingPartnerRequest && resultCode == (int)Android.App.Result.Ok)
                OnAddPlayingPartnerResult(data);
            else if (requestCode == BookingRequest || requestCode == CompetitionZonesRequest)
            {
                if (resultCode == (int)Android.App.Result.Ok)
                    await OnBookingUpdateResult(data);
            }
            else if (requestCode == NewPaymentMethodRequest && resultCode == (int)Android.App.Result.Ok)
            {
                await OnPaymentCompletedResult(data);
            }
        }

        public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
        {
            // All views are looked up once here, and the handlers are wired to the cached
            // instances, so later binding methods assume this has run.
            View rootView = inflater.Inflate(Resource.Layout.fragment_competition_details, container, false);

            _progressBar = rootView.FindViewById<ProgressBar>(Resource.Id.progressBar)!;
            _compViewGroup = rootView.FindViewById<LinearLayout>(Resource.Id.compViewGroup)!;
            _cardView = rootView.FindViewById<CardView>(Resource.Id.cardView)!;
            _statusTextView = rootView.FindViewById<TextView>(Resource.Id.textViewStatus)!;
            _regViewGroup = rootView.FindViewById<ViewGroup>(Resource.Id.regViewGroup)!;
            _nameField = _regViewGroup.FindViewById<TextView>(Resource.Id.textViewName)!;
            _membershipNumberField = _regViewGroup.FindViewById<TextView>(Resource.Id.textViewMembershipNumber)!;
            _emailField = _regViewGroup.FindViewById<TextView>(Resource.Id.textViewEmail)!;
            _termsServiceButton = rootView.FindViewById<Button>(Resource.Id.termsServiceButton)!;
            // Opens the terms URL from the detail response in the system browser; the ! assumes
            // the load has set it before the button can be tapped.
            _termsServiceButton.Click += async (s,e) => {
                await Browser.OpenAsync(_workerFragment!.TermsAndServicesUrl!);
            };
            _teeTimeCardView = rootView.FindViewById<CardView>(Resource.Id.teeTimeCardView)!;
            _payButton = rootView.FindViewById<Button>(Resource.Id.payButton)!;
            _cancelRegistrationButton = rootView.FindViewById<Button>(Resource.Id.cancelRegistrationButton)!;
            _addPlayerView = rootView.FindViewById<LinearLayout>(Resource.Id.addPlayerView)!;
            _teeTimeTextView = rootView.FindViewById<TextView>(Resource.Id.textViewTeeTime)!;
            _bookTeeTimeTextView = rootView.FindViewById<TextView>(Resource.Id.textViewBookTeeTime)!;
            _bookTeeTimeDescTextView = rootView.FindViewById<TextView>(Resource.Id.textViewBookTeeTimeDesc)!;
            _teeTimeCardView.Click += OnTeeTimeClicked;
            _payButton.Click += OnPayClicked;
            _cancelRegistrationButton.Click += OnCancelRegistrationClicked;

            return rootView;
        }

        /// <summary>
        /// Builds one summary row from list_item_competition. The location and start-date texts are
        /// passed through StyleUtil.SetTextMaterialFontIcon with an icon character, and the date
        /// goes through ToJavaDate so the Android date format string can format it.
        /// </summary>
        private View ClubDetailsView(string name, string type, DateTime date, string clubname)
        {
            View detailView = View.Inflate(Context, Resource.Layout.list_item_competition, null)!;
            TextView nameTV = detailView.FindViewById<TextView>(Resource.Id.textViewName)!;
            TextView typeTV = detailView.FindViewById<TextView>(Resource.Id.textViewType)!;
            TextView dateTV = detailView.FindViewById<TextView>(Resource.Id.textViewDate)!;
            TextView locationTextView = detailView.FindViewById<TextView>(Resource.Id.textViewLocation)!;
            nameTV.Text = name;
            typeTV.Text = type;
            var locationText = Context!.GetString(Resource.String.title_competition_location_text, clubname);
            StyleUtil.SetTextMaterialFontIcon(Context, locationTextView, locationText, '\ueb45');
            var dateText = Context!.GetString(Resource.String.title_start_date, Context!.GetString(Resource.String.label_full_date, date.ToJavaDate()));
            StyleUtil.SetTextMaterialFontIcon(Context, dateTV, dateText, '\ue924');

            return detailView;
        }

        /// <summary>
        /// Adds MaxPlayers - 1 empty partner rows, because the signed-in player takes one place.
        /// For example, MaxPlayers 4 gives rows 0, 1 and 2, and MaxPlayers 1 gives none. Rows are
        /// appended to both the list and the container, so the two stay aligned only when both
        /// start out empty.
        /// </summary>
        private void InitAddPlayer()
        {
            for(int i = 0; i < _workerFragment!.MaxPlayers -1 ; i++)
            {
                var addPlayerView = AddPlayerContentView(GetString(Resource.String.label_add_player_button), false, i);
                _addPlayerViews.Add(addPlayerView);
                addPlayerView.Click += AddPlayerBtn_Click;
                _addPlayerView.AddView(addPlayerView);
            }
        }

        /// <summary>
        /// Builds a partner row with the title at the start edge, a × label at the end edge that
        /// shows only when canRemove is true, and a 1-pixel black rule below. The row's own click
        /// handler is attached by the callers, not here.
        /// </summary>
        private LinearLayout AddPlayerContentView(string title, bool canRemove, int index)
        {
            var contentView = new LinearLayout(Context);
            var outerView = new RelativeLayout(Context);
            contentView.Orientation = Orientation.Vertical;
            contentView.LayoutParameters = new ViewGroup.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            // The padding values are pixels, not dp.
            outerView.SetPadding(0, 40, 0, 40);
            
            var titleTextView = new TextView(Context)
            {
                Text = title,
                Gravity = GravityFlags.CenterVertical
            };
            var titleLayoutParms = new RelativeLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            titleLayoutParms.AddRule(LayoutRules.AlignParentStart);
            titleLayoutParms.AddRule(LayoutRules.CenterVertical);
            
            var removeTextView = new TextView(Context)
            {
                Text = "×",
                TextSize = 30.0f,
                Typeface = Typeface.DefaultBold,
                Gravity = GravityFlags.CenterVertical,
                Visibility = canRemove ? ViewStates.Visible : ViewStates.Gone
            };
            // The slot index is stored on the × label so that RemoveLabel_Click can find the row
            // and the matching player.
            removeTextView.SetTag(Resource.Id.tag_index, index);
            removeTextView.Click += RemoveLabel_Click;
            var removeLayoutParms = new RelativeLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            removeLayoutParms.AddRule(LayoutRules.AlignParentEnd);
            removeLayoutParms.AddRule(LayoutRules.CenterVertical);
            
            var horLine = new View(Context)
            {
                LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, 1)
            };
            outerView.AddView(titleTextView, titleLayoutParms);
            outerView.AddView(removeTextView, removeLayoutParms);

            horLine.SetBackgroundColor(Android.Graphics.Color.Black);

            contentView.AddView(outerView);
            contentView.AddView(horLine);
            
            return contentView;
        }

        /// <summary>
        /// Turns a filled slot back into an empty, clickable row at the same index. The old view is
        /// removed, and the list entry and the container child are both replaced at that index, so
        /// slot positions never shift.
        /// </summary>
        private void RemoveLabel_Click(object? sender, EventArgs e)
        {
            // The sender is the × label that was created with a boxed int tag.
            var index = (int)((TextView)sender!).GetTag(Resource.Id.tag_index)!;
            var removeView = _addPlayerViews[index];
            _addPlayerView.RemoveView(removeView);
            var playerView = AddPlayerContentView(GetString(Resource.String.label_add_player_button), false, index);
            playerView.Click += AddPlayerBtn_Click;
            _addPlayerViews.RemoveAt(index);
            _addPlayerViews.Insert(index, playerView);
            _addPlayerView.AddView(playerView, index);
            // A partner added from this screen has PlayerNum 2 more than its slot index (the
            // signed-in player is 1), so that entry is found and dropped from the registration
            // players.
            var player = _workerFragment!.Players.FirstOrDefault(x => x.PlayerNum == index + 2);
            if(player != null) {
                _workerFragment!.Players.Remove(player);
            }            
        }

        /// <summary>
        /// The sender is the row itself, because Click is attached to the LinearLayout, so its list
        /// position gives the slot. The picker receives the competition id under the
        /// "solsavia.scorecard" key and answers to AddPlayingPartnerRequest.
        /// </summary>
        private void AddPlayerBtn_Click(object? sender, EventArgs e)
        {
            _selectedIndex = _addPlayerViews.IndexOf((LinearLayout)sender!);
            var intent = new Intent(Context, typeof(EventRegistrationAddPlayerActivity))
                .PutExtra("solsavia.scorecard", _workerFragment!.ClubEvent!.CompetitionId);
            StartActivityForResult(intent, AddPlayingPartnerRequest);
        }

        private void OnPayClicked(object? sender, EventArgs e)
        {
            // A failed check stops here with the message that CanSubmit set, and nothing is sent.
            if (CanSubmit() == false)
            {
                ShowNotification(_validationMessage);
                return;
            }
            
            // The lambda is async, so RunOnUiThread returns before the request finishes; the
            // outcome arrives later through OnRegisterTaskResult. When Activity is null, no
            // request is sent.
            Activity?.RunOnUiThread(async () => {
                await _workerFragment!.RegistrationApplyChanges();
            });
        }
        
         // Cancel registration Button Click
        private void OnCancelRegistrationClicked(object? sender, EventArgs e)
        {
            // Auto-entry events get their own title and body. Only the positive button continues,
            // in OnCancellationDialogPositiveButtonClick.
            var autoEntry = _workerFragment!.ClubEvent!.AutoEntry;
            var builder = new AlertDialogFragment()
                .SetTitle(autoEntry ? Resource.String.alert_title_confirm : Resource.String.label_cancel_booking_confirmation_title)
                .SetMessage(autoEntry ? Resource.String.dialog_body_cancel_auto_entry : Resource.String.dialog_body_cancel_registration)
                .SetNegativeButton(Resource.String.dialog_button_negative_label)
                .SetPositiveButton(Resource.String.dialog_button_positive_label)
                .SetHandler(OnCancellationDialogPositiveButtonClick);
                
            builder.Show(FragmentManager!, CancellationAlertDialogTag);
        }
        
        // Dialog button OK click : confirm cancel registration
        private async void OnCancellationDialogPositiveButtonClick(object? sender, Android.Content.DialogClickEventArgs args)
        {
            // The handler receives every button press, so anything other than the positive button
            // is ignored.
            if (args.Which != (int) DialogButtonType.Positive) return;

            // BindDetails shows the Cancel button only for a registered event, and that is also
            // the case in which the detail load builds Booking, with Players as its Entries. Every
            // player is therefore flagged for deletion here.
            foreach (var p in _workerFragment!.Booking!.Entries)
                p.Operation = Core.Operation.Delete;
            
            // With no linked events, a single registration record for the booking's own
            // competition is built. Its Entries is a deferred Select without ToList, so each
            // enumeration, including the loop below, makes new clones from Booking.Entries.
            if ((_workerFragment!.ClubEvents)!.Count == 0)
            {
                _workerFragment!.Booking!.CompetitionRegistrations = new List<CompetitionRegistrationRec>
                {
                    new CompetitionRegistrationRec
                    {
                        CompetitionId = _workerFragment!.Booking!.CompetitionId,
                        CompetitionRoundId = _workerFragment!.Booking!.CompetitionRoundId,
                        Entries = _workerFragment.Booking.Entries.Select(ce => ce.Clone())
                    }
                };
            }
                        
            // Flags every per-competition entry for deletion as well.
            foreach (var bscr in _workerFragment!.Booking!.CompetitionRegistrations!)
            {
                foreach (var be in bscr.Entries!)
                {
                    be.Operation = Core.Operation.Delete;
                }
            }

            // The same apply path as registration sends the change. It rebuilds
            // CompetitionRegistrations from clones of the entries flagged above before calling the
            // service, and the reply is handled in OnRegisterTaskResult.
            await _workerFragment!.RegistrationApplyChanges();
        }

        private void ShowNotification(string? message)
        {
            // Long snackbar on the fragment's root view; the message is asserted non-null.
            _errorSnackbar = Snackbar.Make(View!, message!, BaseTransientBottomBar.LengthLong);
            _errorSnackbar.Show();
        }

        /// <summary>
        /// Once registered, the tee-off choice is fixed. When both a zone and a timeslot are
        /// required, the zone screen opens; when neither is required, a tap does nothing.
        /// </summary>
        private void OnTeeTimeClicked(object? sender, EventArgs e)
        {
            if (_workerFragment!.ClubEvent!.Registered)
                return;

            var club = _workerFragment.ClubEvent;

            if (_workerFragment.CompetitionZoneRequired)
            {
                NavigateToCompetitionZones(club);
                return;
            }

            if (_workerFragment.TimeslotRequired)
                NavigateToTimeslots(club);
        }

        /// <summary>
        /// The already-registered check comes before the missing-selection check. For example, with
        /// TimeslotRequired true and no TimeSlot, the select-tee-time message is set and false is
        /// returned. This expects BindDetails to have set _clubEvent.
        /// </summary>
        private bool CanSubmit()
        {
            bool isTimeMissing = _workerFragment!.TimeslotRequired && _workerFragment.TimeSlot == null;
            bool isCompetitionZoneMissing = _workerFragment.CompetitionZoneRequired && _workerFragment.CompetitionZone == null;

            if (_clubEvent!.Registered)
                _validationMessage = GetString(Resource.String.label_register_error_message_already_registered);
            else if (isTimeMissing || isCompetitionZoneMissing)
                _validationMessage = GetString(Resource.String.label_register_error_message_select_tee_time);
            else
                return true;

            return false;
        }

        /// <summary>
        /// Handles returns from both the timeslot and the zone screens. A returned zone is stored
        /// on the worker directly, while a returned timeslot is first locked through the worker.
        /// The tee-time card is rebound when a timeslot came back or a zone is held, and nothing
        /// changes otherwise.
        /// </summary>
        private async Task OnBookingUpdateResult(Intent? data)
        {
            if (data == null)
                return;

            Timeslot? timeSlot = null;
            if (data.HasExtra("solsavia.timeSlot"))
            {
                timeSlot = JsonConvert.DeserializeObject<Timeslot>(data.GetStringExtra("solsavia.timeSlot")!);
            }

            if (data.HasExtra("solsavia.competitionZone"))
            {
                _workerFragment!.CompetitionZone = JsonConvert.DeserializeObject<Core.Entities.Competitions.CompetitionZone>(
                   data.GetStringExtra("solsavia.competitionZone")!);
            }

            if (timeSlot != null || _workerFragment!.CompetitionZone != null)
            {
                if (timeSlot != null)
                    await _workerFragment.LockTimeslotsAsync(timeSlot, _workerFragment.ClubEvent!.ClubId);

                // Update teetime for UI
                BindTeeTime(timeSlot, _workerFragment.CompetitionZone);
            }
        }

        /// <summary>
        /// The new-payment-method screen returns a signature and a payment URL. The signature is
        /// kept on BookingState, and completion is requested with the URL and not on account.
        /// </summary>
        private async Task OnPaymentCompletedResult(Intent? data)
        {
            if (data == null)
                return;

            _workerFragment!.BookingState!.Signature = data.GetStringExtra("solsavia.signature");
            await _workerFragment.CompleteBookingAsync(data.GetStringExtra("solsavia.url"), false, _workerFragment.BookingState.Signature);
        }

        /// <summary>
        /// First resets the three labels to the prompts for the current mode, then fills them from
        /// the choice. A zone wins over a timeslot when both are given. For example, a zone
        /// numbered 3 shows label_zone_number with 3, and its start and end times go into the
        /// from–to description.
        /// </summary>
        private void BindTeeTime(Timeslot? timeslot, Core.Entities.Competitions.CompetitionZone? competitionZone)
        {
            _teeTimeTextView.Text = GetString(_workerFragment!.CompetitionZoneRequired ? Resource.String.label_teetimes_zone : Resource.String.label_teetime);
            _bookTeeTimeTextView.Text = GetString(_workerFragment.CompetitionZoneRequired ? Resource.String.label_choose_tee_off_zone : Resource.String.label_choose_tee_off_time);
            // In zone mode the description stays empty until a zone is chosen.
            _bookTeeTimeDescTextView.Text = _workerFragment.CompetitionZoneRequired ? null : GetString(Resource.String.label_choose_tee_off_time);

            if (timeslot == null && competitionZone == null)
                return;

            // If competitionZone is specified (we assume there will be two possible modes, competitionZone selection OR timeslot selection)
            if (competitionZone != null)
            {
                var zoneStartTime = GetString(Resource.String.label_date_time_format, competitionZone.StartTime.ToAppTime().ToJavaDate());
                var zoneEndTime = GetString(Resource.String.label_date_time_format, competitionZone.EndTime.ToAppTime().ToJavaDate());
                _teeTimeTextView.Text = GetString(Resource.String.label_teetimes_zone);
                _bookTeeTimeDescTextView.Text = GetString(Resource.String.label_zone_from_to, zoneStartTime, zoneEndTime);
                _bookTeeTimeTextView.Text = GetString(Resource.String.label_zone_number, competitionZone.ZoneNo);
            }
            else
            {
                _teeTimeTextView.Text = GetString(Resource.String.label_teetime);
                _bookTeeTimeTextView.Text = GetString(Resource.String.label_tee_off_time, timeslot!.Time.ToAppTime().ToJavaDate());
                // The course and hole text receives StartTee boxed as a Java object, or null when
                // the slot has no start tee.
                _bookTeeTimeDescTextView.Text = _workerFragment.ClubEvent!.ClubName + "  " + GetString(Resource.String.label_course_hole,
                    timeslot.StartTee.HasValue ? (Java.Lang.Object)timeslot.StartTee.Value : null);
            }
        }

        /// <summary>
        /// Accepts the returned partner only when MemberId is above 0. A comparison with a null
        /// MemberId is false, so such a player falls to the snackbar that names them.
        /// </summary>
        private void OnAddPlayingPartnerResult(Intent? data)
        {
            if (data == null)
                return;

            EventRegistrationPlayer? p = JsonConvert.DeserializeObject<EventRegistrationPlayer>(data.GetStringExtra("solsavia.player")!);
            if (p?.MemberId > 0)
            {
                // PlayerNum records the slot index after the signed-in player's 1, which
                // RemoveLabel_Click later uses to find
                // this entry.
                _workerFragment!.Players.Add(new PlayerEntry()
                {
                    PassportId = p.PassportId,
                    Name = p?.Name,
                    Gender = p?.Gender,
                    HandicapIndex = p?.HandicapIndex,
                    Operation = Core.Operation.Create,
                    PlayerNum= _selectedIndex + 2
                });

                // The row at the chosen slot is swapped for a filled row that shows the partner's
                // name and a × label. No row click is attached, so the slot can only be emptied
                // through ×.
                var removeView = this._addPlayerViews[_selectedIndex];
                _addPlayerView.RemoveView(removeView);
                var playerView = AddPlayerContentView(p!.Name, true, _selectedIndex);
                _addPlayerViews.RemoveAt(_selectedIndex);
                _addPlayerViews.Insert(_selectedIndex, playerView);
                _addPlayerView.AddView(playerView, _selectedIndex);
            }
            else
            {
                _errorSnackbar = Snackbar.Make(View!, GetString(Resource.String.label_player_not_system_user, p!.Name), Snackbar.LengthShort);
                _errorSnackbar.Show();
            }
        }

        /// <summary>
        /// Sends the serialized event to the zone screen. SecondaryActivity hosts the fragment
        /// named by its full type name, and the result returns under CompetitionZonesRequest.
        /// </summary>
        private void NavigateToCompetitionZones(GetClubEventDetailResponse.ClubEventDetailRec club)
        {
            bool isMember = SecurityManager.User.Identity.IsAuthenticated && SecurityManager.User.Profile?.Clubs?.Any(c => c.Id == club.ClubId) == true;
            
            var intent = new Intent(Context, typeof(SecondaryActivity))
                .PutExtra("solsavia.competition", JsonConvert.SerializeObject(_workerFragment!.ClubEvent))
                .PutExtra("ContentFragment", typeof(CompetitionsZoneFragment).FullName);
            StartActivityForResult(intent, CompetitionZonesRequest);
        }

        private void NavigateToTimeslots(GetClubEventDetailResponse.ClubEventDetailRec club)
        {
            // Counts as a member only when signed in and a profile club matches the event's club.
            // The == true turns a null from the ?. chain into false.
            bool isMember = SecurityManager.User.Identity.IsAuthenticated && SecurityManager.User.Profile?.Clubs?.Any(c => c.Id == club.ClubId) == true;
            var intent = new Intent(Context, typeof(SecondaryActivity))
                .PutExtra("solsavia.isMember", isMember)
                .PutExtra("solsavia.club", JsonConvert.SerializeObject(club))
                .PutExtra(DateKey, _date.Ticks)
                .PutExtra("solsavia.searchTimeSlots.filter.NumberOfPlayers", _workerFragment!.Booking?.Entries?.Count ?? _workerFragment!.Players?.Count ?? 1)
                .PutExtra("ContentFragment", typeof(EventTimeslotsFragment).FullName);

            StartActivityForResult(intent, BookingRequest);
        }

        public override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HasOptionsMenu = true;

            // A worker already attached under WorkerTag is reused, along with its loaded state;
            // otherwise a new one is committed. A newly created worker has no ClubEvent yet, so
            // _clubEvent stays null until BindDetails runs.
            _workerFragment = ChildFragmentManager.FindFragmentByTag(WorkerTag) as WorkerFragment;
            if (_workerFragment == null)
            {
                _workerFragment = new WorkerFragment();
                ChildFragmentManager.BeginTransaction().Add(_workerFragment, WorkerTag).Commit();
                _clubEvent = _workerFragment.ClubEvent;
            }

            CompetitionId = Activity?.Intent?.GetIntExtra("solsavia.competitionId", 0) ?? 0;
            CompetitionRoundId = Activity?.Intent?.GetIntExtra("solsavia.competitionRoundId", 0) ?? 0;

            // A restored state brings back the search date from ticks, and 0 ticks gives
            // DateTime.MinValue.
            if (savedInstanceState != null)
                _date = new DateTime(savedInstanceState.GetLong(DateKey, 0));
            else
                _date = DateTime.UtcNow;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.menu_save, menu);
        }

        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            base.OnPrepareOptionsMenu(menu);
            // Assumes the save item is the first item in the menu. Before the event loads, the
            // item keeps its inflated visibility.
            _saveMenuItem = menu.GetItem(0);
            if (_clubEvent != null)
                _saveMenuItem.SetVisible(_clubEvent.AllowRegistration && !_clubEvent.Registered);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.menu_save)
            {
                // Save is checked and sent as Pay is, so a missing tee time or zone only shows a
                // message.
                OnPayClicked(item, EventArgs.Empty);
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override async void OnStart()
        {
            base.OnStart();
            // The load runs only when the worker has no event yet. The tee-time card is shown when
            // either a timeslot or a zone must be chosen.
            if(_workerFragment!.ClubEvent == null) {
                SetProgressBarVisibility(true);
                await _workerFragment.GetClubEventDetailAsync();
                var showTeeTimes = _workerFragment.TimeslotRequired || _workerFragment.CompetitionZoneRequired;

                _teeTimeCardView.Visibility = showTeeTimes ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        /// <summary>
        /// Content groups and the save item take the opposite state to the progress bar. After a
        /// load, BindRegistrationStatus runs later and may hide the registration group and the
        /// terms button again.
        /// </summary>
        private void SetProgressBarVisibility(bool visible)
        {
            _progressBar.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            _compViewGroup.Visibility = _progressBar.Visibility == ViewStates.Gone
                ? ViewStates.Visible : ViewStates.Gone;
            _cardView.Visibility = _compViewGroup.Visibility;
            _regViewGroup.Visibility = _compViewGroup.Visibility;
            _termsServiceButton.Visibility = _compViewGroup.Visibility;
            _saveMenuItem?.SetVisible(_progressBar.Visibility == ViewStates.Gone);
        }

        private void OnTaskError(string message)
        {
            _errorSnackbar = Snackbar.Make(View!, message, Snackbar.LengthLong);
            _errorSnackbar.Show();
        }

        /// <summary>
        /// Maps errors to messages. A ServiceUnreachableException whose inner exception is a Java
        /// SocketException shows nothing. Any other unreachable error shows "not reachable" when
        /// the host activity reports a connection and "no connection" when it does not. Every other
        /// exception shows the unknown-error text. This casts Activity to BaseActivity.
        /// </summary>
        private void OnTaskError(Exception ex)
        {
            var messageId = ex is ServiceUnreachableException
                ? (ex.InnerException?.GetType()?.FullName == "Java.Net.SocketException" ? 0
                : ((BaseActivity)Activity!).IsConnected ? Resource.String.error_not_reachable
                : Resource.String.error_no_connection)
                : Resource.String.error_unknown;

            if (messageId == 0)
                return;

            _errorSnackbar = Snackbar.Make(View!, messageId, Snackbar.LengthLong);
            _errorSnackbar.Show();
        }

        public void OnTaskStarting()
        {
            SetProgressBarVisibility(true);
        }

        public void OnTaskCompleted()
        {
            // When the fragment is not added, is detached or is hidden, its views are left as they
            // are and the progress bar stays visible.
            if (!IsAdded || IsDetached || IsHidden)
                return;

            SetProgressBarVisibility(false);
        }

        /// <summary>
        /// The OnClubEvent* and OnWorker* callbacks forward to the same shared handlers; the worker
        /// calls both sets.
        /// </summary>
        public void OnClubEventTaskStarting()
        {
            OnTaskStarting();
        }

        public void OnClubEventTaskCompleted()
        {
            OnTaskCompleted();
        }

        public void OnClubEventTaskError(string message)
        {
            OnTaskError(message);
        }

        public void OnClubEventTaskError(Exception ex)
        {
            OnTaskError(ex);
        }

        /// <summary>
        /// Called by the worker only after a load that did not fail.
        /// </summary>
        public void OnClubEventTaskResult()
        {
            BindDetails();
        }

        /// <summary>
        /// Fills the screen from the loaded state in this order: event summaries, the main player,
        /// the Pay or Cancel choice, partner slots, tee time, status and terms link.
        /// </summary>
        private void BindDetails()
        {
            _clubEvent = _workerFragment!.ClubEvent;

            // Each linked event gets its own summary row; when there are none, the block below
            // shows the main event instead.
            foreach (var clubEventDetail in _workerFragment.ClubEvents)
                _compViewGroup.AddView(ClubDetailsView(clubEventDetail.Name, clubEventDetail.CompetitionType, clubEventDetail.RoundDate.ToAppTime(), clubEventDetail.ClubName));

            if (_workerFragment.ClubEvents != null && _workerFragment.ClubEvents.Count == 0)
                _compViewGroup.AddView(ClubDetailsView(_clubEvent!.Name, _clubEvent.CompetitionType, _clubEvent.RoundDate.ToAppTime(), _clubEvent.ClubName));

            // Shows the main player's name with the formatted handicap index in brackets.
            _nameField.Text = _workerFragment.PreRegistrationRequest!.Name + " (" + ScorecardUtils.GetHandicapIndexText(_workerFragment.PreRegistrationRequest!.HandicapIndex!) + ")";
            var membershipNumberText = Context!.GetString(Resource.String.label_membership_number, _workerFragment.PreRegistrationRequest.MemberCode);
            StyleUtil.SetTextMaterialFontIcon(Context, _membershipNumberField, membershipNumberText, '\uEA67');
            var emailText = Context!.GetString(Resource.String.label_email, _workerFragment.PreRegistrationRequest!.Email);
            StyleUtil.SetTextMaterialFontIcon(Context, _emailField, emailText, '\ue158');

            // Pay and Cancel are mutually exclusive: registered events show Cancel and all others
            // show Pay.
            _payButton.Visibility = _clubEvent!.Registered ? ViewStates.Gone : ViewStates.Visible;
            _cancelRegistrationButton.Visibility = _payButton.Visibility == ViewStates.Visible ? ViewStates.Gone : ViewStates.Visible;

            InitAddPlayer();

            // A value of MaxPlayers - 1 above 0 means partners are allowed. For a registered event
            // the load sets MaxPlayers to the partner count + 1, so 2 partners give 2 slots, and
            // both get filled below.
            if (_workerFragment!.MaxPlayers -1 > 0)
            {
                // The user id is parsed as an int so it can be compared with PassportId; every
                // other player fills a slot.
                var userId = int.Parse(_workerFragment.SecurityManager.User.UserId);
                var otherPlayers = _workerFragment.Players.Where(x => x.PassportId != userId);
                
                // otherPlayers is a deferred Where, so Count and ElementAt re-run it on each pass.
                // There must be no more other players than slots, or the index goes past
                // _addPlayerViews.
                for (int i = 0; otherPlayers != null && i < otherPlayers.Count(); i++)
                {
                    var player = otherPlayers.ElementAt(i);
                    var removeView = this._addPlayerViews[i];
                    _addPlayerView.RemoveView(removeView);
                    // Loaded partners are shown without × and without a row click, so they cannot
                    // be changed from this screen.
                    var playerView = AddPlayerContentView(player.Name!, false, i);
                    _addPlayerViews.RemoveAt(i);
                    _addPlayerViews.Insert(i, playerView);
                    _addPlayerView.AddView(playerView, i);
                }
            }
            else
            {
                _addPlayerView.Visibility = ViewStates.Gone;
            }

            BindTeeTime(_workerFragment.TimeSlot, _workerFragment.CompetitionZone);
            BindRegistrationStatus();
            BindTermsOfServiceLink();
        }

        /// <summary>
        /// Styles the terms label. The icon character gets the material icons typeface, and the
        /// text from the terms phrase to just before the last character gets the accent colour. The
        /// label has to contain both the phrase and the icon character for the spans to land on
        /// them.
        /// </summary>
        void BindTermsOfServiceLink()
        {
            string field = Context!.GetString(Resource.String.label_terms_of_services);
            string label = Context!.GetString(Resource.String.label_read_terms_of_service, field);
            int fieldPosition = label.IndexOf(field);

            SpannableString styledLabel = new SpannableString(label);
            Android.Graphics.Color color = new Android.Graphics.Color(Context.ApplicationContext!.GetColor(Resource.Color.app_color_accent));
            styledLabel.SetSpan(new MaterialIconsTypefaceSpan(Context),
                label.IndexOf('\ue89e'), label.IndexOf('\ue89e') + '\ue89e'.ToString().Length, SpanTypes.ExclusiveExclusive);
            styledLabel.SetSpan(new ForegroundColorSpan(color),
                fieldPosition, label.Length - 1, SpanTypes.ExclusiveExclusive);

            _termsServiceButton.SetText(styledLabel, TextView.BufferType.Spannable);
        }

        private void OnBookingTaskResult()
        {
            // The dashboard broadcast and the activity result carry the same intent, with the
            // saved-registration message id. This runs when registration needs no payment, or
            // after the booking completes successfully.
            var intent = new Intent("solsavia.navigateToDashboard")
                .PutExtra("solsavia.message", Resource.String.message_saved_event_registration);

            LocalBroadcastManager.GetInstance(Context!).SendBroadcast(intent);

            Activity?.SetResult(Android.App.Result.Ok, intent);
            Activity?.Finish();
        }

        private void BindRegistrationStatus()
        {
            // The status text follows a precedence order: registered, then closed, then whether
            // registration is allowed. For example, a closed event that still has
            // AllowRegistration set shows the closed text on a white card.
            _clubEvent = _workerFragment!.ClubEvent;

            if (_clubEvent!.Registered)
                _statusTextView.Text = Context!.GetString(Resource.String.label_register_error_message_already_registered);
            else if (_clubEvent.RegistrationClosed)
                _statusTextView.Text = Context!.GetString(Resource.String.label_registration_is_closed);
            else
                _statusTextView.Text = Context!.GetString(_clubEvent.AllowRegistration ? Resource.String.allow_registration : Resource.String.registration_not_available);

            // Card colour: light green when registered, white when registration is allowed, and
            // light yellow otherwise.
            var color = _clubEvent.Registered ? Color.LightGreen : _clubEvent.AllowRegistration ? Color.White : Color.LightYellow;
            _cardView.SetBackgroundColor(color);

            // The registration details and terms link stay visible only when the user can register
            // or already has.
            _regViewGroup.Visibility = _clubEvent.AllowRegistration || _clubEvent.Registered ? ViewStates.Visible : ViewStates.Gone;
            _termsServiceButton.Visibility = _regViewGroup.Visibility;
            // Save appears only while registration is allowed and not yet done. A detail that
            // arrives before the menu is prepared leaves this to OnPrepareOptionsMenu.
            _saveMenuItem?.SetVisible(_clubEvent.AllowRegistration && !_clubEvent.Registered);
        }

        public void OnWorkerStarting()
        {
            OnTaskStarting();
        }

        public void OnWorkerCompleted()
        {
            OnTaskCompleted();
        }

        public void OnWorkerTaskError(string message)
        {
            OnTaskError(message);
        }

        public void OnWorkerTaskError(Exception ex)
        {
            OnTaskError(ex);
        }
        
        /// <summary>
        /// Handles the reply to RegistrationApplyChanges. A missing state or an unsuccessful one
        /// stops with a message. Otherwise server ids and amounts are copied onto the local
        /// entries, the state is given the local lists, and the screen either finishes or asks for
        /// a payment method.
        /// </summary>
        public void OnRegisterTaskResult()
        {
            if (_workerFragment!.BookingState == null)
            {
                ShowNotification(GetString(Resource.String.error_booking));
                return;
            }

            if (_workerFragment.BookingState.IsSuccessful == false)
            {
                ShowNotification(_workerFragment.BookingState.RegistrationMessage);
                return;
            }

            _workerFragment.Booking!.RegistrationId = _workerFragment.BookingState.RegistrationId;
            // Each returned entry is matched to a local entry by PassportId, and First requires
            // that such an entry exists.
            foreach (var bse in _workerFragment.BookingState.Entries)
            {
                var be = _workerFragment.Booking.Entries.First(x => x.PassportId == bse.PassportId);
                be.RegistrationId = bse.RegistrationId;
                be.TimeSlotEntryId = bse.TimeSlotEntryId;
                be.TimeSlotId = bse.TimeSlotId;
                be.Amount = bse.Amount;
                be.GreenFee = bse.GreenFee;
            }
            // From here BookingState carries the full local entries with their server ids, which
            // the payment steps then send on.
            _workerFragment.BookingState.Entries = _workerFragment.Booking.Entries;

            if (_workerFragment.BookingState.CompetitionRegistrations != null)
            {
                foreach (var bscr in _workerFragment.BookingState?.CompetitionRegistrations)
                {
                    // Each returned competition record must match exactly one local record by
                    // CompetitionId, and inside it each entry must match exactly one returned
                    // entry by PassportId, because Single allows neither zero matches nor several.
                    var bscr1 = _workerFragment.Booking.CompetitionRegistrations!.Single(x => x.CompetitionId == bscr.CompetitionId)!;
                    bscr1.MasterRegistrationId = bscr.MasterRegistrationId;
                    // RegistrationApplyChanges stored Entries as a materialized list, so ToList
                    // copies references and the updates land on the stored entries.
                    bscr1.Entries!.ToList().ForEach(be =>
                    {
                        var bse = bscr.Entries!.Single(x => x.PassportId == be.PassportId)!;
                        if (bse != null)
                        {
                            be.RegistrationId = bse.RegistrationId;
                            be.TimeSlotEntryId = bse.TimeSlotEntryId;
                            be.TimeSlotId = bse.TimeSlotId;
                            be.Amount = bse.Amount;
                        }
                    });
                }
            }

            _workerFragment.BookingState.CompetitionRegistrations = _workerFragment.Booking.CompetitionRegistrations;

            var typedParameter = new TypedParameter(typeof(EventRegistrationState), (object)_workerFragment.BookingState);

            // When payment is needed but there is no card, no account and online payment is not
            // allowed, the process stops with a message. Otherwise the payment-method dialog
            // decides the next step.
            if (_workerFragment.BookingState.PaymentRequired == true)
            {
                if (_workerFragment.BookingState.Card == null && _workerFragment.BookingState.Account == null &&
                    _workerFragment.BookingState.AllowOnlinePayment == false)
                {
                    ShowNotification("Payment method is required, unable to proceed.");
                    return;
                }

                var fragment = EventRegistrationPaymentMethodDialogFragment.Create(_workerFragment.BookingState);
                fragment.SetHandler(StartNewPaymentMethodActivity);
                // Choosing an existing method completes the booking on account or with the stored
                // card; adding a new one opens the card screen and completes through
                // OnPaymentCompletedResult.
                fragment.SetSelectionHandler(async payByAccount =>
                {
                    await _workerFragment.CompleteBookingAsync(null, payByAccount, _workerFragment.BookingState.Signature);
                });
                                
                fragment.Show(FragmentManager!, PaymentOptionsDialogTag);
            }
            else
            {
                // With no payment due, the registration is complete, so the screen broadcasts and
                // finishes.
                OnBookingTaskResult();
            }
        }

        /// <summary>
        /// Opens the card screen with the fee type as an int and the serialized state. Its result
        /// returns under NewPaymentMethodRequest and is handled by OnPaymentCompletedResult.
        /// </summary>
        private void StartNewPaymentMethodActivity()
        {
            var intent = new Intent(Context, typeof(NewPaymentMethodActivity))
                .PutExtra("solsavia.feePaymentType", (int)FeePaymentType.EventRegistration)
                .PutExtra("solsavia.bookingState", JsonConvert.SerializeObject(_workerFragment!.BookingState));
            
            StartActivityForResult(intent, NewPaymentMethodRequest);
        }
        
        /// <summary>
        /// A child fragment with no views that holds the screen's data and runs its service calls.
        /// Each operation has its own task and cancellation source, and the task doubles as an
        /// in-progress guard. ParentFragment is the enclosing fragment when the worker is attached
        /// as its child.
        /// </summary>
        private class WorkerFragment : BaseFragment
        {
            private Task<GetClubEventDetailResponse>? _clubEventDetailTask;
            private CancellationTokenSource? _clubEventDetailTaskCancellation;
            private Task<EventRegistrationState>? _registerTask;
            private CancellationTokenSource? _registerTaskCancellation;
            private CancellationTokenSource? _completeBookingTaskCancellation;
            private bool _isTimeslotLocked;
            private Task? _lockTimeslotsTask;

            public override void OnCreate(Bundle? savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                // Linked events arrive as JSON under the "solsavia.clubeEvents" key. When that
                // extra is absent, ClubEvents stays an empty list and the single event is used.
                if (Activity!.Intent!.HasExtra("solsavia.clubeEvents"))
                {
                    ClubEvents = JsonConvert.DeserializeObject<IList<ClubEventDetail>>(Activity!.Intent!.GetStringExtra("solsavia.clubeEvents")!);
                }
            }

            /// <summary>
            /// Locks one chosen slot through the tee booking service, passing the club id and 300.
            /// An unauthorized error retries after login, an unreachable service is ignored, and
            /// any other error goes to the parent as a message.
            /// </summary>
            public async Task LockTimeslotsAsync(Timeslot timeslot, int clubId)
            {
                try
                {
                    // Lock only a slot other than the one held and when no earlier lock task is
                    // still running; a null task counts as completed.
                    if (TimeSlot?.Id != timeslot.Id && _lockTimeslotsTask?.IsCompleted != false)
                    {
                        // Example: holding slot 7 with no lock running, picking 12 starts a lock
                        // and sets TimeSlot to 12 right away. Picking 12 again is skipped, and so
                        // is picking 15 while that lock is still running.
                        _lockTimeslotsTask = Task.Run(() =>
                            TeeBookingService.LockTimeslotsAsync(new List<int>() { 
                                timeslot.Id 
                            }, clubId, null, 300, CancellationToken.None));
                        TimeSlot = timeslot;
                        await _lockTimeslotsTask;
                        _isTimeslotLocked = true;
                    }
                }
                catch (OperationCanceledException) { }
                catch (UnauthorizedAccessException)
                {
                    SecurityManager.RequireLogin(async () => { await LockTimeslotsAsync(timeslot, clubId); });
                }
                catch (ServiceUnreachableException)
                {
                    // Silence
                }
                catch (Exception ex)
                {
                    ParentFragment?.OnWorkerTaskError(ex.Message);
                }
            }

            /// <summary>
            /// Loads the event detail, copies it onto the worker, and sets up the main player and
            /// the partners. At most one load runs at a time, and a call made while one is running
            /// returns at once. The finally block always clears progress, and the result callback
            /// follows only when no catch returned.
            /// </summary>
            public async Task GetClubEventDetailAsync()
            {
                if (_clubEventDetailTask?.IsCompleted == false)
                    return;

                var taskCancellation = _clubEventDetailTaskCancellation = new CancellationTokenSource();
                ParentFragment?.OnClubEventTaskStarting();

                try
                {
                    // The service call runs on the thread pool, and the await brings the rest of
                    // the method back to the caller's context. A round id of 0 is sent as null.
                    _clubEventDetailTask = Task.Run(()
                        => CompetitionService.GetEventDetail(ParentFragment!.CompetitionId, ParentFragment!.CompetitionRoundId is 0 ? null : ParentFragment!.CompetitionRoundId, taskCancellation.Token));
                    GetClubEventDetailResponse? response = await _clubEventDetailTask;

                    ClubEvent = response?.ClubEvent;
                    RegistrationDetail = response?.MainPlayer;
                    TermsAndServicesUrl = response?.TermsAndServicesUrl;
                    TimeSlot = response!.TimeSlot;
                    TimeslotRequired = response.TimeSlotRequiredToRegister;
                    CompetitionZone = response!.CompetitionZone;
                    CompetitionZoneRequired = response!.CompetitionZoneRequiredToRegister;
                    // MaxPlayers counts the signed-in player; a missing value gives 1, which means
                    // no partner slots.
                    MaxPlayers = response?.MaxNumberOfPlayers ?? 1;

                    // A registered event gets a Booking whose Entries is the same Players list,
                    // which is what cancellation and later edits change.
                    if (ClubEvent!.Registered)
                    {
                        Booking = new EventRegistration()
                        {
                            RegistrationId = response?.RegistrationId,
                            CompetitionId = ParentFragment!.CompetitionId,
                            CompetitionRoundId = ParentFragment!.CompetitionRoundId,
                            Entries = Players,
                            TimeSlotId = response?.TimeSlot?.Id
                        };
                        // Example: 2 additional players give MaxPlayers 3, which is 2 partner
                        // slots.
                        MaxPlayers = (response?.AdditionalPlayers?.Count ?? 1) + 1;
                    }

                    var user = SecurityManager.User.Profile;
                    if (PreRegistrationRequest == null)
                        PreRegistrationRequest = new PreRegistrationRequest();
                    // Values from the stored registration take precedence over the user's profile.
                    PreRegistrationRequest.Email = RegistrationDetail == null ? user!.Email : RegistrationDetail!.Email;
                    PreRegistrationRequest.Name = RegistrationDetail == null ? user!.Name : RegistrationDetail!.Name;
                    PreRegistrationRequest.HandicapIndex = RegistrationDetail == null ? user!.HandicapIndex : RegistrationDetail!.HandicapIndex;
                    PreRegistrationRequest.MemberCode = RegistrationDetail == null ? user!.CentralMemberCode : RegistrationDetail!.MemberCode;

                    // The signed-in user is added only when Players does not already hold their
                    // PassportId, with PlayerNum 1.
                    if (!Players.Any(p => p.PassportId == int.Parse(SecurityManager.User!.UserId!)))
                    {
                        Players.Add(new PlayerEntry()
                        {
                            PassportId = int.Parse(SecurityManager.User!.UserId!),
                            RegistrationId = response!.RegistrationId,
                            FirstName = user?.FirstName,
                            LastName = user?.LastName,
                            IsBooked = RegistrationDetail?.IsBooked ?? true,
                            Name = user!.Name,
                            Gender = user!.Gender,
                            HandicapIndex = RegistrationDetail?.HandicapIndex,
                            Operation = Core.Operation.Create,
                            PlayerNum = 1
                        });
                    }

                    // Additional players are numbered after the current count. Starting from the
                    // user alone, the count is 1, so partners get 2, 3 and so on, which matches
                    // slot index + 2.
                    var playerNo = Players.Count;

                    if (response!.AdditionalPlayers != null)
                    {
                        foreach (var p in response!.AdditionalPlayers!)
                            Players.Add(new PlayerEntry()
                            {
                                PassportId = p.PassportId,
                                RegistrationId = p.RegistrationId,
                                IsBooked = p.IsBooked,
                                Name = p.Name,
                                Gender = p.Gender,
                                HandicapIndex = p.HandicapIndex,
                                Operation = Core.Operation.Create,
                                PlayerNum = ++playerNo
                            });
                    }
                }
                catch (TaskCanceledException)
                {
                    return;
                }
                catch (UnauthorizedAccessException)
                {
                    // After login the whole load is retried; the finally block still runs now and
                    // clears progress.
                    SecurityManager.RequireLogin(async () => { await GetClubEventDetailAsync(); });
                    return;
                }
                catch (ServiceUnreachableException ex)
                {
                    ParentFragment?.OnClubEventTaskError(ex);
                    return;
                }
                catch (Exception)
                {
                    ParentFragment?.OnClubEventTaskError(Context!.GetString(Resource.String.error_unknown));
                    return;
                }
                finally
                {
                    // Indicates that task was completed only if it wasn't cancelled
                    if (taskCancellation == _clubEventDetailTaskCancellation)
                        _clubEventDetailTaskCancellation = null;
                    // The local source is always disposed, whether or not it is still current, and
                    // progress is cleared before any result callback.
                    taskCancellation.Dispose();
                    ParentFragment?.OnClubEventTaskCompleted();
                }

                // Reached only when no catch returned, so BindDetails runs only on a successful
                // load.
                ParentFragment?.OnClubEventTaskResult();
            }

            /// <summary>
            /// Finalises the Booking with the service, either on account or with a payment URL and
            /// signature. The parent then finishes on success or shows the returned message; an
            /// unauthorized error retries with the same arguments after login.
            /// </summary>
            public async Task CompleteBookingAsync(string? paymentUri, bool payByAccount, string? signature)
            {
                var completeBookingTaskCancellation = _completeBookingTaskCancellation = new CancellationTokenSource();

                ParentFragment?.OnWorkerStarting();
                EventRegistrationState? bookingState = null;
                try {
                    bookingState = await Task.Run(()
                        => CompetitionService.CompleteRegistrationAsync(Booking!, paymentUri, signature, payByAccount, completeBookingTaskCancellation.Token));
                }
                catch (TaskCanceledException) {
                    return;
                }
                catch (UnauthorizedAccessException)
                {
                    SecurityManager.RequireLogin(async ()=> {
                            await CompleteBookingAsync(paymentUri, payByAccount, signature);
                        });
                    return;
                }
                catch (ServiceUnreachableException ex)
                {
                    ParentFragment?.OnWorkerTaskError(ex);
                    return;
                }
                catch (Exception)
                {
                    ParentFragment?.OnWorkerTaskError(Context!.GetString(Resource.String.error_unknown));
                    return;
                }
                finally
                {
                    // Indicates that task was completed only if it wasn't cancelled
                    if (completeBookingTaskCancellation == _completeBookingTaskCancellation)
                        _completeBookingTaskCancellation = null;
                    completeBookingTaskCancellation.Dispose();
                    ParentFragment?.OnWorkerCompleted();
                }

                if (bookingState == null)
                {
                    ParentFragment!.ShowNotification("BookingSaveErrorMessage");
                    return;
                }

                // A successful state finishes the screen through OnBookingTaskResult, and any
                // other state shows the server message.
                if (bookingState.IsSuccessful)
                    ParentFragment!.OnBookingTaskResult();
                else
                    ParentFragment!.ShowNotification(bookingState.Message);
            }

            /// <summary>
            /// Builds or reuses the Booking, rebuilds its per-competition records, and sends them
            /// to the service. A call made while a send is running returns at once, and the reply
            /// is stored as BookingState for OnRegisterTaskResult.
            /// </summary>
            public async Task RegistrationApplyChanges()
            {
                if (_registerTask?.IsCompleted == false)
                    return;

                var registerTaskCancellation = _registerTaskCancellation = new CancellationTokenSource();
                ParentFragment?.OnWorkerStarting();

                try
                {
                    // A Booking built earlier, by the detail load or a previous apply, is reused
                    // with the tee time chosen now. Its Entries is the shared Players list.
                    if(Booking == null) {
                        Booking = new EventRegistration()
                        {
                            RegistrationId = RegistrationDetail?.RegistrationId,
                            CompetitionId = ParentFragment!.CompetitionId,
                            CompetitionRoundId = ParentFragment!.CompetitionRoundId,
                            Entries = Players
                        };
                    }
                    // Set on every send, so a cleared TimeSlot also clears the booking's slot.
                    Booking.TimeSlotId = TimeSlot?.Id;

                    // With linked events there is one record per event, each holding its own
                    // clones of Players and the chosen zone. Otherwise one record covers the
                    // booking's own competition. Cloning keeps these entries separate from
                    // Players, so OnRegisterTaskResult updates them apart from the top-level
                    // entries.
                    if(ClubEvents != null && ClubEvents.Count > 0) {
                        Booking!.CompetitionRegistrations = ClubEvents.Select(c=> new CompetitionRegistrationRec() {
                            CompetitionId = c.Id,
                            CompetitionRoundId= c.CompetitionRoundId,
                            Entries = Players.Select(p => p.Clone()).ToList(),
                            CompetitionZoneId = CompetitionZone?.CompetitionZoneId
                        }).ToList();
                    } else {
                        Booking.CompetitionRegistrations = new List<CompetitionRegistrationRec>
                        {
                            new CompetitionRegistrationRec
                            {
                                CompetitionId = Booking!.CompetitionId,
                                CompetitionRoundId = Booking!.CompetitionRoundId,
                                Entries = Booking.Entries.Select(ce => ce.Clone()).ToList(),
                                CompetitionZoneId = CompetitionZone?.CompetitionZoneId
                            }
                        };
                    }

                    _registerTask = Task.Run(()
                        => CompetitionService.ApplyRegistrationChangesAsync(Booking!, true, registerTaskCancellation.Token));
                    var booking = await _registerTask;

                    // This is the only place BookingState is assigned; the outer fragment changes
                    // its members afterwards.
                    BookingState = booking;
                }
                catch (TaskCanceledException)
                {
                    return;
                }
                catch (UnauthorizedAccessException)
                {
                    SecurityManager.RequireLogin(async () => { await RegistrationApplyChanges(); });
                    return;
                }
                catch (ServiceUnreachableException ex)
                {
                    ParentFragment?.OnClubEventTaskError(ex);
                    return;
                }
                catch (Exception)
                {
                    ParentFragment?.OnClubEventTaskError(Context!.GetString(Resource.String.error_unknown));
                    return;
                }
                finally
                {
                    // Indicates that task was completed only if it wasn't cancelled
                    if (registerTaskCancellation == _registerTaskCancellation)
                        _registerTaskCancellation = null;
                    registerTaskCancellation.Dispose();
                    ParentFragment?.OnClubEventTaskCompleted();
                }
                // Runs only when no catch returned.
                ParentFragment?.OnRegisterTaskResult();
            }

            public GetClubEventDetailResponse.ClubEventDetailRec? ClubEvent { get; set; }
            public GetClubEventDetailResponse.RegistrationRec? RegistrationDetail { get; set; }
            /// <summary>
            /// Starts as an empty list, so the count checks elsewhere mean no linked events unless
            /// the intent supplied some.
            /// </summary>
            public IList<ClubEventDetail> ClubEvents = new List<ClubEventDetail>();
            /// <summary>
            /// The same list object serves as Booking.Entries, so adding or removing a partner also
            /// changes the booking's entries.
            /// </summary>
            public IList<PlayerEntry> Players = new List<PlayerEntry>();
            public bool TimeslotRequired { get; set; }
            public bool CompetitionZoneRequired { get; set; }
            public int MaxPlayers { get; set; }
            public int TimeSlotId { get; set; }
            public Timeslot? TimeSlot { get; set; }
            public EventRegistration? Booking { get; set; }
            public EventRegistrationState? BookingState { get; private set; }
            
            public PreRegistrationRequest? PreRegistrationRequest { get; set; }
            public Core.Entities.Competitions.CompetitionZone? CompetitionZone { get; set; }
            public string? TermsAndServicesUrl { get; set; }
            /// <summary>
            /// True while a detail load is still running.
            /// </summary>
            public bool IsGetClubEventDetailTaskRunning { get => _clubEventDetailTask?.IsCompleted == false; }
            /// <summary>
            /// Hides the base property with a typed cast that gives null when the parent is not
            /// this fragment type; callers use ?. or ! to match.
            /// </summary>
            public new ClubEventDetailFragment? ParentFragment { get => base.ParentFragment as ClubEventDetailFragment; }
            public ICompetitionService CompetitionService { get; set; }
            public ITeeBookingService TeeBookingService { get; set; }
        }
    }
}
