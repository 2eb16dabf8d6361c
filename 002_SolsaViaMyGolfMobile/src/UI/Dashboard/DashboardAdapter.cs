/*
 * Builds the dashboard's RecyclerView rows from state pushed in through the Set methods and
 * ReloadSegment. Every setter stores its data and calls Refresh, which rebuilds _rows and redraws
 * everything; _rows is a flat list of (view type, index) pairs, and nothing is listed until a
 * profile is set. OnCreateViewHolder picks a holder class for each view type, and OnBindViewHolder
 * fills it from the field the pair points into. Holders report taps by adapter position, which
 * OnRowClicked and the other handlers turn back into list indexes before raising the adapter's
 * events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Bumptech.Glide;
using Bumptech.Glide.Load;
using Bumptech.Glide.Load.Resource.Bitmap;
using Bumptech.Glide.Request;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Competitions;
using SolsaVia.Core.Entities.Friends;

namespace SolsaVia.MyGolf.Mobile.UI.Dashboard
{
    /// <summary>
    /// The dashboard list: the player's profile, a friend request to answer, the scores/bookings
    /// segment, then either the score filters, the counting scores and the scores (with inline
    /// ads), or the new booking button, the event registrations, the bookings, the auto-bookings
    /// and the booking suggestions.
    /// </summary>
    public class DashboardAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Its int value is what GetItemViewType returns and what OnCreateViewHolder casts back.
        /// Types without their own case there, such as Ad and Booking, share the generic row
        /// layout.
        /// </summary>
        public enum ItemViewType
        {
            Profile,
            FriendRequest,
            Segment,
            Filters,
            TopScores,
            Score,
            Ad,
            NewBooking,
            EventRegistration,
            Booking,
            AutoBooking,
            BookingSuggestion,
        }

        public class ScoreClickedEventArgs : EventArgs
        {
            public ScoreClickedEventArgs(int scoreId)
            {
                ScoreId = scoreId;
            }

            public int ScoreId { get; }
        }

        public class FriendRequestEventArgs : EventArgs
        {
            /// <summary>
            /// Taken from the current friendship status when the button is tapped.
            /// </summary>
            public int FriendRequestId { get; set; }
            public FriendRequestAction Action { get; set; }
            /// <summary>
            /// The row's adapter position when its button was pressed.
            /// </summary>
            public int AdapterPosition { get; set; }
        }

        public class SegmentedClickedEventArgs : EventArgs
        {
            public SegmentedClickedEventArgs(bool isBooking)
            {
                IsBooking = isBooking;
            }

            public bool IsBooking { get; }
        }

        /// <summary>
        /// Position here is an index into the bookings or event registrations list, not an adapter
        /// position.
        /// </summary>
        public class ItemClickedEventArgs : EventArgs
        {
            public ItemClickedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }

        public event EventHandler<AdView.BannerClickedEventArgs> AdClicked;
        public event EventHandler<ScoreClickedEventArgs> ScoreClicked;
        public event EventHandler<FriendRequestEventArgs> FriendRequestUpdated;
        public event EventHandler DigitalMemberCardClicked;
        public event EventHandler NewBookingsClicked;
        public event EventHandler FacilityTypeButtonClicked;
        public event EventHandler HolesButtonClicked;
        public event EventHandler HandicappedButtonClicked;
        public event EventHandler<SegmentedClickedEventArgs> SegmentedClicked;
        public event EventHandler<ItemClickedEventArgs> BookingItemClicked;
        public event EventHandler<ItemClickedEventArgs> EventRegistrationItemClicked;

        private readonly int _profilePicturePlaceholderId;
        /// <summary>
        /// Fixed at construction. When false there is no segment row, and the bookings segment can
        /// never be selected.
        /// </summary>
        private readonly bool _showBookingsSegmentControl;
        /// <summary>
        /// Chooses which half of Refresh runs: booking rows or score rows.
        /// </summary>
        private bool _isBookingSegment;
        private PlayerProfile _profile;
        /// <summary>
        /// Kept apart from the profile so SetFriendshipStatus can change it without a new profile.
        /// </summary>
        private FriendshipStatus _friendshipStatus;
        private IList<Score> _scores;
        /// <summary>
        /// Shown in the filters row; it is passed in, not counted from _scores.
        /// </summary>
        private int _totalCount;
        /// <summary>
        /// Written by both SetScores and SetTopScores, so whichever runs later decides the filter
        /// button text.
        /// </summary>
        private FacilityType _facilityType;
        private int? _numberOfHoles;
        private bool _casualScoresOnly;
        private IList<Score> _topScores;
        private int? _averageScore;
        private IList<AdInfo> _ads;
        /// <summary>
        /// Parallel to _ads by index; Refresh reads it to place ad rows, and OnRowClicked reads it
        /// for AdRow.
        /// </summary>
        private List<int> _adPositions;
        private IList<EventRegistrationRec> _eventRegistrations;
        private IList<Booking> _bookings;
        private IList<AutoBooking> _autoBookings;
        private IList<IBookingSuggestion> _bookingSuggestions;

        // Each row: its view type and the index into the list it shows.
        private readonly List<(ItemViewType type, int index)> _rows = new List<(ItemViewType, int)>();

        /// <summary>
        /// The placeholder resource serves as both the loading image and the error image of the
        /// profile picture.
        /// </summary>
        public DashboardAdapter(int profilePicturePlaceholderId, bool showBookingsSegmentControl)
        {
            _profilePicturePlaceholderId = profilePicturePlaceholderId;
            _showBookingsSegmentControl = showBookingsSegmentControl;
        }

        public override int ItemCount => _rows.Count;

        /// <summary>
        /// The row's enum cast to int; OnCreateViewHolder receives it back as viewType.
        /// </summary>
        public override int GetItemViewType(int position) => (int)_rows[position].type;

        /// <summary>
        /// The index in the scores list of the score row at this position (-1 for other rows).
        /// </summary>
        public int GetScorePosition(int position)
        {
            // Out-of-range positions give -1 instead of throwing. With rows Profile, Filters,
            // Score 0, Ad 0, Score 1, position 4 gives 1 and position 3 gives -1.
            return position >= 0 && position < _rows.Count && _rows[position].type == ItemViewType.Score ? _rows[position].index : -1;
        }

        public void ReloadSegment(bool isBooking)
        {
            // A request for bookings is ignored while the segment control is hidden.
            _isBookingSegment = isBooking && _showBookingsSegmentControl;
            Refresh();
        }

        public void SetProfile(PlayerProfile profile)
        {
            _profile = profile;
            // A null profile also clears the status, which removes the friend request row.
            _friendshipStatus = profile?.FriendshipStatus;
            Refresh();
        }

        public void SetFriendshipStatus(FriendshipStatus friendshipStatus)
        {
            _friendshipStatus = friendshipStatus;
            Refresh();
        }

        /// <summary>
        /// Stores the list and the filter values shown in the filters row; score rows reach the
        /// list through their index in _rows.
        /// </summary>
        public void SetScores(IList<Score> scores, int totalCount, FacilityType facilityType, int? numberOfHoles, IList<int> holesFilter, bool casualScoresOnly)
        {
            _scores = scores;
            _totalCount = totalCount;
            _facilityType = facilityType;
            _numberOfHoles = numberOfHoles;
            _casualScoresOnly = casualScoresOnly;
            Refresh();
        }

        public void SetTopScores(IList<Score> topScores, int? averageScore, FacilityType facilityType)
        {
            _topScores = topScores;
            _averageScore = averageScore;
            _facilityType = facilityType;
            Refresh();
        }

        /// <summary>
        /// Inline ads, each shown after the score row whose number (from 1) is at the same index in
        /// positions.
        /// </summary>
        public void SetAds(IList<AdInfo> ads, List<int> positions)
        {
            // Both lists are kept as given; Refresh pairs them by index.
            _ads = ads;
            _adPositions = positions;
            Refresh();
        }

        /// <summary>
        /// Booking-segment data; any of these lists may be null and then adds no rows.
        /// </summary>
        public void SetData(IList<EventRegistrationRec> eventRegistrations, IList<Booking> bookings, IList<AutoBooking> autoBookings, IList<IBookingSuggestion> bookingSuggestions)
        {
            _eventRegistrations = eventRegistrations;
            _bookings = bookings;
            _autoBookings = autoBookings;
            _bookingSuggestions = bookingSuggestions;
            Refresh();
        }

        /// <summary>
        /// Clearing and refilling the whole list lets setters be called in any order; each call
        /// redraws every row.
        /// </summary>
        private void Refresh()
        {
            _rows.Clear();
            // Without a profile the list is empty, whatever other data has been set.
            if (_profile == null)
            {
                NotifyDataSetChanged();
                return;
            }

            // Once a profile is set, it is always the first row.
            _rows.Add((ItemViewType.Profile, 0));
            // The request row needs a non-null FriendRequestId because OnFriendRequestAnswered
            // reads its Value.
            if (_friendshipStatus?.StatusCode == StatusCode.WaitingConfirmation && _friendshipStatus.FriendRequestId != null)
                _rows.Add((ItemViewType.FriendRequest, 0));
            if (_showBookingsSegmentControl)
                _rows.Add((ItemViewType.Segment, 0));

            if (_isBookingSegment)
            {
                // Always the first booking-segment row, even when every list below is empty or
                // null.
                _rows.Add((ItemViewType.NewBooking, 0));
                for (var i = 0; i < (_eventRegistrations?.Count ?? 0); i++)
                    _rows.Add((ItemViewType.EventRegistration, i));
                for (var i = 0; i < (_bookings?.Count ?? 0); i++)
                    _rows.Add((ItemViewType.Booking, i));
                for (var i = 0; i < (_autoBookings?.Count ?? 0); i++)
                    _rows.Add((ItemViewType.AutoBooking, i));
                for (var i = 0; i < (_bookingSuggestions?.Count ?? 0); i++)
                    _rows.Add((ItemViewType.BookingSuggestion, i));
            }
            else
            {
                _rows.Add((ItemViewType.Filters, 0));
                // A null or empty top-scores list adds no row; a null count compares as false.
                if (_topScores?.Count > 0)
                    _rows.Add((ItemViewType.TopScores, 0));
                // Each score row stores its 0-based index into _scores.
                for (var i = 0; i < (_scores?.Count ?? 0); i++)
                {
                    _rows.Add((ItemViewType.Score, i));
                    // Only as many ads as both lists hold are considered. With positions [2, 5]
                    // and six scores, Ad 0 follows Score 1 and Ad 1 follows Score 4. A position of
                    // 0, or one above the score count, is never shown, and two ads with the same
                    // position follow the same score in list order.
                    for (var a = 0; a < (_adPositions?.Count ?? 0) && a < _ads.Count; a++)
                        if (_adPositions[a] == i + 1)
                            _rows.Add((ItemViewType.Ad, a));
                }
            }

            NotifyDataSetChanged();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.FromContext(parent.Context);
            // Inflated against the parent without attaching; RecyclerView attaches the view
            // itself.
            View Inflate(int layout) => inflater.Inflate(layout, parent, false);

            switch ((ItemViewType)viewType)
            {
                case ItemViewType.Profile:
                    // The member card button raises DigitalMemberCardClicked with empty arguments.
                    return new ProfileViewHolder(Inflate(Resource.Layout.item_dashboard_profile), () => DigitalMemberCardClicked?.Invoke(this, EventArgs.Empty));
                case ItemViewType.FriendRequest:
                    return new FriendRequestViewHolder(Inflate(Resource.Layout.item_dashboard_friend_request), OnFriendRequestAnswered);
                case ItemViewType.Segment:
                    return new SegmentViewHolder(Inflate(Resource.Layout.item_dashboard_segment), OnSegmentClicked);
                case ItemViewType.Filters:
                    // Given the adapter so its buttons raise the adapter's filter events directly.
                    return new FiltersViewHolder(Inflate(Resource.Layout.item_dashboard_filters), this);
                case ItemViewType.TopScores:
                    return new TopScoresViewHolder(Inflate(Resource.Layout.item_dashboard_top_scores), scoreId => ScoreClicked?.Invoke(this, new ScoreClickedEventArgs(scoreId)));
                case ItemViewType.Score:
                    // Score rows and the default rows share OnRowClicked, which tells them apart
                    // by row type.
                    return new TextViewHolder(Inflate(Resource.Layout.card_score), OnRowClicked);
                case ItemViewType.NewBooking:
                    // The new booking row ignores the position it is given.
                    return new TextViewHolder(Inflate(Resource.Layout.item_dashboard_new_booking), position => NewBookingsClicked?.Invoke(this, EventArgs.Empty));
                default:
                    // Reached by Ad, EventRegistration, Booking, AutoBooking and BookingSuggestion
                    // rows.
                    return new TextViewHolder(Inflate(Resource.Layout.item_dashboard_row), OnRowClicked);
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var context = holder.ItemView.Context;
            var (type, index) = _rows[position];

            // Holders are matched by class, and the shared TextViewHolder cases by the row type
            // read above.
            switch (holder)
            {
                case ProfileViewHolder profileHolder:
                    profileHolder.NameText.Text = _profile.Name;
                    profileHolder.HandicapText.Text = context.GetString(Resource.String.dashboard_handicap_index, _profile.HandicapLabel);
                    profileHolder.ClubText.Text = _profile.HomeClubName;
                    // Only the member's own profile carries the clubs, so only there the card opens.
                    profileHolder.DigitalMemberCardButton.Visibility = _profile.Clubs?.Count > 0 ? ViewStates.Visible : ViewStates.Gone;
                    // The placeholder shows while the picture loads and when loading fails. The
                    // picture is center-cropped, then ProfilePictureTransformation is applied.
                    Glide.With(context)
                        .Load(_profile.ProfilePictureUrl)
                        .Apply(new RequestOptions()
                            .Error(_profilePicturePlaceholderId)
                            .Placeholder(_profilePicturePlaceholderId)
                            .Transform(new MultiTransformation(new CenterCrop(), new ProfilePictureTransformation())))
                        .Into(profileHolder.PictureImageView);
                    break;
                case FriendRequestViewHolder friendRequestHolder:
                    friendRequestHolder.MessageText.Text = context.GetString(Resource.String.dashboard_friend_request, _profile.Name);
                    break;
                case FiltersViewHolder filtersHolder:
                    // A null facility type shows the all-types label.
                    filtersHolder.FacilityTypeButton.Text = _facilityType?.Name ?? context.GetString(Resource.String.dashboard_filter_all_facility_types);
                    // A null hole count shows the all-holes label; otherwise the count fills
                    // dashboard_filter_holes.
                    filtersHolder.HolesButton.Text = _numberOfHoles == null
                        ? context.GetString(Resource.String.dashboard_filter_all_holes)
                        : context.GetString(Resource.String.dashboard_filter_holes, _numberOfHoles.Value);
                    filtersHolder.HandicappedButton.Text = context.GetString(_casualScoresOnly ? Resource.String.dashboard_filter_casual_scores : Resource.String.dashboard_filter_all_scores);
                    // The total comes from SetScores, not from the number of rows loaded.
                    filtersHolder.TotalText.Text = context.GetString(Resource.String.dashboard_total_scores, _totalCount);
                    break;
                case TopScoresViewHolder topScoresHolder:
                    // Without an average, the header shows only the plain title.
                    topScoresHolder.AverageText.Text = _averageScore == null
                        ? context.GetString(Resource.String.dashboard_top_scores)
                        : context.GetString(Resource.String.dashboard_top_scores_average, _averageScore.Value);
                    // Each bind hands the current top scores to the nested list's adapter.
                    topScoresHolder.ScoreAdapter.SetItems(_topScores);
                    break;
                case TextViewHolder textHolder when type == ItemViewType.Score:
                    var score = _scores[index];
                    // A missing date or course leaves a leading or trailing space, which Trim
                    // removes.
                    textHolder.Text.Text = (score.PlayDate?.ToString("d MMM yyyy") + " " + score.Course?.Name).Trim();
                    textHolder.ScoreText.Text = score.AdjustedGross.ToString();
                    break;
                case TextViewHolder textHolder when type == ItemViewType.Ad:
                    textHolder.Text.Text = _ads[index].Text;
                    break;
                case TextViewHolder textHolder when type == ItemViewType.EventRegistration:
                    textHolder.Text.Text = _eventRegistrations[index].ClubName;
                    break;
                case TextViewHolder textHolder when type == ItemViewType.Booking:
                    var booking = _bookings[index];
                    // A booking shows its date, time and course name on one line.
                    textHolder.Text.Text = $"{booking.Date:d MMM yyyy HH:mm} {booking.CourseName}";
                    break;
                case TextViewHolder textHolder when type == ItemViewType.AutoBooking:
                    var autoBooking = _autoBookings[index];
                    textHolder.Text.Text = Window(autoBooking.StartDate, autoBooking.EndDate, autoBooking.Club, autoBooking.Course);
                    break;
                // Suggestions are told apart by runtime type: a BookingSuggestion shows one time,
                // and an AutoBookingSuggestion shows a window built by Window.
                case TextViewHolder textHolder when type == ItemViewType.BookingSuggestion && _bookingSuggestions[index] is BookingSuggestion suggestion:
                    textHolder.Text.Text = context.GetString(Resource.String.newBooking_suggested_booking, $"{suggestion.Date:d MMM yyyy HH:mm} {suggestion.Club?.Name} {suggestion.Course?.Name}");
                    break;
                case TextViewHolder textHolder when type == ItemViewType.BookingSuggestion && _bookingSuggestions[index] is AutoBookingSuggestion window:
                    textHolder.Text.Text = context.GetString(Resource.String.newBooking_suggested_autoBooking, Window(window.StartDate, window.EndDate, window.Club, window.Course));
                    break;
            }
        }

        /// <summary>An auto-booking's window of one day, its club and course.</summary>
        private static string Window(DateTime start, DateTime end, Club club, Course course) => $"{start:d MMM yyyy HH:mm}–{end:HH:mm} {club?.Name} {course?.Name}";

        private void OnFriendRequestAnswered(int position, FriendRequestAction action)
        {
            // FriendRequestId.Value is read here; Refresh lists this row only while that id is
            // set.
            FriendRequestUpdated?.Invoke(this, new FriendRequestEventArgs
            {
                FriendRequestId = _friendshipStatus.FriendRequestId.Value,
                Action = action,
                AdapterPosition = position,
            });
        }

        private void OnSegmentClicked(bool isBooking)
        {
            // ReloadSegment runs first, so the rows have already switched when SegmentedClicked is
            // raised.
            ReloadSegment(isBooking);
            SegmentedClicked?.Invoke(this, new SegmentedClickedEventArgs(isBooking));
        }

        private void OnRowClicked(int position)
        {
            // Guards against a position from a holder that outlived the last Refresh.
            if (position < 0 || position >= _rows.Count)
                return;

            var (type, index) = _rows[position];
            switch (type)
            {
                case ItemViewType.Score:
                    // Reports the score's Id, not its index.
                    ScoreClicked?.Invoke(this, new ScoreClickedEventArgs(_scores[index].Id));
                    break;
                case ItemViewType.Ad:
                    // AdRow carries the number of the score the ad follows, taken from the same
                    // index in _adPositions.
                    AdClicked?.Invoke(this, new AdView.BannerClickedEventArgs(_ads[index].Link) { AdRow = _adPositions[index] });
                    break;
                case ItemViewType.EventRegistration:
                    // Sends the list index, not the adapter position, for both registrations and
                    // bookings.
                    EventRegistrationItemClicked?.Invoke(this, new ItemClickedEventArgs(index));
                    break;
                case ItemViewType.Booking:
                    BookingItemClicked?.Invoke(this, new ItemClickedEventArgs(index));
                    break;
            }
        }

        private class ProfileViewHolder : RecyclerView.ViewHolder
        {
            public ProfileViewHolder(View itemView, Action digitalMemberCardHandler) : base(itemView)
            {
                PictureImageView = itemView.FindViewById<ImageView>(Resource.Id.image_profile_picture);
                NameText = itemView.FindViewById<TextView>(Resource.Id.text_profile_name);
                HandicapText = itemView.FindViewById<TextView>(Resource.Id.text_profile_handicap);
                ClubText = itemView.FindViewById<TextView>(Resource.Id.text_profile_club);
                DigitalMemberCardButton = itemView.FindViewById<Button>(Resource.Id.button_digital_member_card);
                // Holders are reused, so the handler is attached once here and not on every bind.
                DigitalMemberCardButton.Click += (sender, e) => digitalMemberCardHandler();
            }

            public ImageView PictureImageView { get; }
            public TextView NameText { get; }
            public TextView HandicapText { get; }
            public TextView ClubText { get; }
            public Button DigitalMemberCardButton { get; }
        }

        private class FriendRequestViewHolder : RecyclerView.ViewHolder
        {
            public FriendRequestViewHolder(View itemView, Action<int, FriendRequestAction> handler) : base(itemView)
            {
                MessageText = itemView.FindViewById<TextView>(Resource.Id.text_friend_request);
                // Both buttons pass the holder's adapter position at tap time, along with the
                // chosen action.
                itemView.FindViewById<Button>(Resource.Id.button_accept_friend_request).Click += (sender, e) => handler(AdapterPosition, FriendRequestAction.Accept);
                itemView.FindViewById<Button>(Resource.Id.button_ignore_friend_request).Click += (sender, e) => handler(AdapterPosition, FriendRequestAction.Ignore);
            }

            public TextView MessageText { get; }
        }

        private class SegmentViewHolder : RecyclerView.ViewHolder
        {
            public SegmentViewHolder(View itemView, Action<bool> handler) : base(itemView)
            {
                // The scores button passes false and the bookings button passes true, matching
                // ReloadSegment's isBooking.
                itemView.FindViewById<Button>(Resource.Id.button_segment_scores).Click += (sender, e) => handler(false);
                itemView.FindViewById<Button>(Resource.Id.button_segment_bookings).Click += (sender, e) => handler(true);
            }
        }

        private class FiltersViewHolder : RecyclerView.ViewHolder
        {
            public FiltersViewHolder(View itemView, DashboardAdapter adapter) : base(itemView)
            {
                FacilityTypeButton = itemView.FindViewById<Button>(Resource.Id.button_filter_facility_type);
                // The filter events carry EventArgs.Empty, so listeners tell the tapped filter
                // apart only by which event fires.
                FacilityTypeButton.Click += (sender, e) => adapter.FacilityTypeButtonClicked?.Invoke(adapter, EventArgs.Empty);
                HolesButton = itemView.FindViewById<Button>(Resource.Id.button_filter_holes);
                HolesButton.Click += (sender, e) => adapter.HolesButtonClicked?.Invoke(adapter, EventArgs.Empty);
                HandicappedButton = itemView.FindViewById<Button>(Resource.Id.button_filter_handicapped);
                HandicappedButton.Click += (sender, e) => adapter.HandicappedButtonClicked?.Invoke(adapter, EventArgs.Empty);
                TotalText = itemView.FindViewById<TextView>(Resource.Id.text_total_scores);
            }

            public Button FacilityTypeButton { get; }
            public Button HolesButton { get; }
            public Button HandicappedButton { get; }
            public TextView TotalText { get; }
        }

        private class TopScoresViewHolder : RecyclerView.ViewHolder
        {
            public TopScoresViewHolder(View itemView, Action<int> scoreHandler) : base(itemView)
            {
                AverageText = itemView.FindViewById<TextView>(Resource.Id.text_top_scores);
                // Each holder owns one nested adapter; OnBindViewHolder refills it rather than
                // creating another.
                ScoreAdapter = new ScoreAdapter();
                ScoreAdapter.ItemClicked += (sender, e) => scoreHandler(e.ScoreId);
                var list = itemView.FindViewById<RecyclerView>(Resource.Id.list_top_scores);
                list.SetLayoutManager(new ScoreLayoutManager(itemView.Context));
                list.SetAdapter(ScoreAdapter);
            }

            public TextView AverageText { get; }
            public ScoreAdapter ScoreAdapter { get; }
        }

        private class TextViewHolder : RecyclerView.ViewHolder
        {
            public TextViewHolder(View itemView, Action<int> handler) : base(itemView)
            {
                // Taps while the row has no adapter position are dropped before they reach the
                // handler.
                itemView.Click += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) handler(AdapterPosition); };
                // Layouts without date_textView use the item view itself when it is a TextView.
                Text = itemView.FindViewById<TextView>(Resource.Id.date_textView) ?? itemView as TextView;
                // Null for layouts without score_textView; only score rows write to it.
                ScoreText = itemView.FindViewById<TextView>(Resource.Id.score_textView);
            }

            public TextView Text { get; }
            public TextView ScoreText { get; }
        }
    }
}
