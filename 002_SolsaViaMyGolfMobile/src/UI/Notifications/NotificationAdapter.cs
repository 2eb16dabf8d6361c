/*
 * Feeds a RecyclerView list that shows, from top to bottom, an optional block of pending friend
 * requests closed by a "view all" row, then messages with ad rows placed before chosen messages,
 * then a loading row while more messages are pending. SetNotifications and SetAds store the data
 * and trigger a full rebind. ItemCount, GetItemViewType and OnBindViewHolder then map each adapter
 * position back to a friend request, an ad or a message index by subtracting the friend block and
 * the ad rows before it. View holders report clicks and long presses by adapter position, and the
 * private handlers turn these into the public events. Theme colors and the Glide request manager
 * are resolved on first use and reused after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Bumptech.Glide;
using Bumptech.Glide.Load;
using Bumptech.Glide.Load.Resource.Bitmap;
using Bumptech.Glide.Request;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Friends;
using SolsaVia.MyGolf.Mobile.Utils;
using Macaron.Widgets;
using Message = SolsaVia.Core.Entities.Message;

namespace SolsaVia.MyGolf.Mobile.UI.Notifications
{
    /// <summary>
    /// Rows are laid out as friend requests, then the view-all row, then messages and ads mixed,
    /// then the progress row; every index calculation below relies on this order.
    /// </summary>
    public class NotificationAdapter : SelectableAdapter
    {
        /// <summary>
        /// View type ids returned by GetItemViewType and switched on when creating and binding
        /// rows; ProgressViewType has no case of its own in OnCreateViewHolder and falls to the
        /// default branch.
        /// </summary>
        private const int                          AdViewType             = 1;
        private const int                          NotificationViewType   = 0;
        private const int                          ProgressViewType       = 2;
        private const int                          FriendRequestViewType  = 3;
        private const int                          FriendRequestViewAllViewType = 4;
        /// <summary>
        /// Ids of the messages the ad rows go before, as passed to SetAds; AdIndices turns them
        /// into adapter positions each time it is read.
        /// </summary>
        private       IList<int>                   _adMessageIds;
        /// <summary>
        /// The whole ad list; each ad row hands all of it to its AdView.
        /// </summary>
        private       IList<AdInfo>                _ads;
        /// <summary>
        /// Theme colors are read once from the context of the first row that needs them and reused
        /// for every later row.
        /// </summary>
        private       Color?                       _colorControlActivated;
        /// <summary>
        /// When true, ItemCount adds one trailing progress row and GetItemViewType reports the last
        /// position as that row.
        /// </summary>
        private       bool                         _hasMore;
        private       IList<Message>               _notifications;
        private       IList<FriendRequest>         _friendRequests;
        private       Color?                       _textColorPrimary;
        private       Color?                       _textColorSecondary;
        /// <summary>
        /// Created from the context of the first friend request row bound, then reused for every
        /// picture load.
        /// </summary>
        private       RequestManager               _glideRequestManager;

        /// <summary>
        /// Checks run in order: the friend block first, so with 2 requests positions 0 and 1 are
        /// requests and 2 is "view all"; then the last position is the progress row when more
        /// messages are pending; then any position in AdIndices is an ad; anything else is a
        /// message.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (HasFriendRequests && position <= FriendRequestCount - 1)
                return position == FriendRequestCount - 1
                    ? FriendRequestViewAllViewType
                    : FriendRequestViewType;
            if (position == ItemCount - 1 && _hasMore)
                return ProgressViewType;
            if ((AdIndices?.Count ?? 0) == 0)
                return NotificationViewType;
            // With a friend block of 3 rows and ads on messages 0 and 4, AdIndices is [3, 8], the
            // second ad moving one further for the ad before it. Two ads on one message give two
            // consecutive positions, both shown as ads.
            return AdIndices.Any(i => i == position) ? AdViewType : NotificationViewType;
        }

        /// <summary>
        /// Binds by view type: message rows compute their list index and styling, ad rows play the
        /// shared list, request rows load name and picture, and the view-all row needs no data.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var context = holder.ItemView.Context;
            int viewType = GetItemViewType(position);

            switch (viewType)
            {
                case NotificationViewType:
                {
                    // Ad rows before this position are skipped over: with 3 friend block rows and
                    // an ad at position 3, position 4 gives adOffset 1 and message index 4 - (3 +
                    // 1) = 0.
                    int     adOffset     = AdIndices?.Count(i => i < position) ?? 0;
                    Message notification = _notifications[position - (FriendRequestCount + adOffset)];
                    var     viewHolder   = (NotificationViewHolder)holder;
                    // The creation time converted to local time, used by every date format below.
                    var     utcDate      = notification.CreationDate.UtcToLocalTime();
                    // The difference is taken between calendar days in local time, not elapsed
                    // hours: a message from 23:50 looked at 00:10 gives a delta of one day and
                    // shows as yesterday.
                    var     timeDelta    = DateTime.UtcNow.UtcToLocalTime().Date - notification.CreationDate.UtcToLocalTime().Date;

                    viewHolder.ItemView.Selected = SelectedPositions.Contains(position);
                    viewHolder.MessageTextView.Text = notification.Text;
                    viewHolder.SenderTextView.Text = notification.SenderName;

                    // Zero days shows the time, one day the yesterday text, two to six days the
                    // weekday, and a week or more the short date.
                    if (timeDelta.TotalDays < 1)
                        viewHolder.DateTextView.Text = utcDate.ToTimeFormat();
                    else if (timeDelta.TotalDays < 2)
                        viewHolder.DateTextView.Text = context.GetString(Resource.String.notifications_yesterday);
                    else if (timeDelta.TotalDays < 7)
                        viewHolder.DateTextView.Text = utcDate.ToWeekdayFormat();
                    else
                        viewHolder.DateTextView.Text = utcDate.ToShortDateFormat();

                    // Both branches set the sender style, the date color and weight, and the
                    // message color, since a recycled holder keeps whatever the previous row left
                    // on it.
                    if (notification.Read)
                    {
                        _textColorSecondary ??= context.GetStyleAttributeColor(Android.Resource.Attribute.TextColorSecondary);
#pragma warning disable CS0618 // Type or member is obsolete
                        if (Build.VERSION.SdkInt < BuildVersionCodes.M)
                            viewHolder.SenderTextView.SetTextAppearance(context, Resource.Style.TextAppearance_SolsaVia_Notifications_Secondary);
                        else
#pragma warning restore CS0618 // Type or member is obsolete
                            viewHolder.SenderTextView.SetTextAppearance(Resource.Style.TextAppearance_SolsaVia_Notifications_Secondary);
                        viewHolder.DateTextView.SetTextColor(_textColorSecondary.Value);
                        viewHolder.DateTextView.SetTypeface(Typeface.Default, TypefaceStyle.Normal);
                        
                        viewHolder.MessageTextView.SetTextColor(_textColorSecondary.Value);
                    }
                    else
                    {
                        // Unread rows get an accent-colored bold date and the primary color for
                        // the message text.
                        _colorControlActivated ??= context.GetStyleAttributeColor(Resource.Attribute.colorControlActivated);
                        _textColorPrimary      ??= context.GetStyleAttributeColor(Android.Resource.Attribute.TextColorPrimary);
#pragma warning disable CS0618 // Type or member is obsolete
                        if (Build.VERSION.SdkInt < BuildVersionCodes.M)
                            viewHolder.SenderTextView.SetTextAppearance(context, Resource.Style.TextAppearance_SolsaVia_Notifications_Primary);
                        else
#pragma warning restore CS0618 // Type or member is obsolete
                            viewHolder.SenderTextView.SetTextAppearance(Resource.Style.TextAppearance_SolsaVia_Notifications_Primary);

                        viewHolder.DateTextView.SetTextColor(_colorControlActivated.Value);
                        viewHolder.DateTextView.SetTypeface(Typeface.Default, TypefaceStyle.Bold);
                        
                        viewHolder.MessageTextView.SetTextColor(_textColorPrimary.Value);
                    }
                    break;
                }
                case AdViewType:
                {
                    var viewHolder = (AdViewHolder)holder;
                    // Every ad row is given the same full ad list, not one ad per row.
                    viewHolder.AdView.Play(_ads);
                    break;
                }
                case FriendRequestViewType:
                {
                    var viewHolder = (FriendRequestViewHolder)holder;
                    // Friend request rows come first, so the adapter position is also the index
                    // into _friendRequests.
                    var friendRequest = _friendRequests[position];

                    viewHolder.NameText.Text = friendRequest.FirstName + " " + friendRequest.LastName;
                    viewHolder.BodyText.Text = context.GetString(Resource.String.friend_add_request_message);

                    // The fallback drawable, picked by gender, serves both as the placeholder
                    // while loading and as the image on error.
                    int profilePictureFallback = friendRequest.Gender == Gender.Female ? Resource.Drawable.profile_blank_female : Resource.Drawable.profile_blank_male;
                        
                    // ReSharper disable once ArrangeObjectCreationWhenTypeNotEvident
                    _glideRequestManager ??= Glide.With(context);
                    // Glide applies the center crop first and then ProfilePictureTransformation to
                    // the loaded picture.
                    _glideRequestManager
                        .Load(friendRequest.ProfilePictureUrl)
                        .Apply(new RequestOptions()
                            .Error(profilePictureFallback)
                            .Placeholder(profilePictureFallback)
                            .Transform(new MultiTransformation(new CenterCrop(), new ProfilePictureTransformation()))
                        )
                        .Into(viewHolder.ProfileImageView);

                    break;
                }
                // The view-all row carries no bound data; its clicks are wired in its holder.
                case FriendRequestViewAllViewType:
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Inflates one layout per view type and hands each holder the callbacks it reports
        /// through; message and view-all rows both route long presses to OnItemSelected.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.FromContext(parent.Context);

            switch (viewType)
            {
                case FriendRequestViewType:
                {
                    var view = inflater.Inflate(Resource.Layout.fragment_notifications_list_item_friend_request, parent, false);
                    return new FriendRequestViewHolder(view, OnFriendRequestClicked, OnFriendAddIgnoreClicked);
                }
                case FriendRequestViewAllViewType:
                {
                    var view = inflater.Inflate(Resource.Layout.fragment_notifications_list_item_friend_request_view_all, parent, false);
                    return new FriendRequestViewAllViewHolder(view, OnFriendViewAllRequests, OnItemSelected);
                }
                case NotificationViewType:
                {
                    var view = inflater.Inflate(Resource.Layout.fragment_notifications_list_item, parent, false);
                    return new NotificationViewHolder(view, OnNotificationClicked, OnItemSelected);
                }
                case AdViewType:
                {
                    var view = inflater.Inflate(Resource.Layout.fragment_dashboard_card_ads_list_item, parent, false);
                    return new AdViewHolder(view, OnAdClicked);
                }
                // Reached for ProgressViewType and for any other unknown id.
                default:
                {
                    var view = inflater.Inflate(Resource.Layout.fragment_notifications_list_item_progress, parent, false);
                    return new ProgressViewHolder(view);
                }
            } 
        }

        /// <summary>
        /// Sums messages, the progress row, ad rows that found their message, and the friend block
        /// with its view-all row: 2 requests, 10 messages, 2 placed ads and more pending give 10 +
        /// 1 + 2 + 3 = 16.
        /// </summary>
        public override int ItemCount
        {
            get
            {
                // Only ads whose message is loaded count, since AdIndices drops the rest.
                int adOffset = AdIndices?.Count ?? 0;
                int count    = _notifications?.Count ?? 0;

                if (_hasMore)
                    count++;

                int friendRequestOffset = HasFriendRequests ? _friendRequests.Count + 1 : 0;

                return count + adOffset + friendRequestOffset;
            }
        }

        /// <summary>
        /// The indices are the ids of the messages the ads go before; the rows follow the messages
        /// through reloads and changes to the friend request block.
        /// </summary>
        public void SetAds(IList<AdInfo> ads, IList<int> indices)
        {
            _adMessageIds = indices;
            _ads       = ads;

            // A full rebind, since inserting ad rows can shift every later position.
            NotifyDataSetChanged();
        }

        public void SetNotifications(IList<Message> notifications, IList<FriendRequest> friendRequests, bool hasMore)
        {
            // hasMore decides whether ItemCount appends the progress row.
            _hasMore          = hasMore;
            _notifications    = notifications;
            _friendRequests   = friendRequests;

            // Any change to the friend block moves all message and ad positions, so the whole list
            // is rebound.
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Forwards the link of a tapped banner as the AdClicked event.
        /// </summary>
        private void OnAdClicked(string adLink)
        {
            AdClicked?.Invoke(this, new AdView.BannerClickedEventArgs(adLink));
        }

        /// <summary>
        /// Does nothing without a subscriber; otherwise maps the position to a message and raises
        /// NotificationClicked.
        /// </summary>
        private void OnNotificationClicked(int position)
        {
            var handler = NotificationClicked;
            if (handler == null)
                return;

            // Same arithmetic as GetNotificationIndex; ElementAtOrDefault returns null for an
            // index outside the list, so no event is raised for it.
            var notification = _notifications.ElementAtOrDefault(position - (AdIndices?.Count(i => i < position) ?? 0) - FriendRequestCount);
            if (notification != null)
                handler.Invoke(this, new NotificationClickedEventArgs(notification));
        }

        /// <summary>
        /// Ad rows all sit after the friend block, so for a request row the ad count subtracted is
        /// zero and the position indexes _friendRequests directly.
        /// </summary>
        private void OnFriendRequestClicked(int position)
        {
            var handler = FriendRequestClicked;
            handler?.Invoke(this, new FriendRequestEventArgs(_friendRequests[position - (AdIndices?.Count(i => i < position) ?? 0)], position));
        }

        private void OnFriendAddIgnoreClicked(int position, FriendRequestAction action)
        {
            var handler = FriendRequestUpdated;
            // The event carries the pressed action, accept or ignore, along with the request and
            // its position.
            handler?.Invoke(this, new FriendRequestEventArgs(_friendRequests[position - (AdIndices?.Count(i => i < position) ?? 0)], position) { Action = action });
        }

        /// <summary>
        /// The view-all event carries no request, only the position.
        /// </summary>
        private void OnFriendViewAllRequests(int position)
        {
            var handler = FriendViewAllRequests;
            handler?.Invoke(this, new FriendRequestEventArgs(null, position));
        }

        protected override void OnItemSelected(int position)
        {
            base.OnItemSelected(position);

            // Long presses on message rows and on the "view all" row both reach this handler; only a
            // message row raises the event.
            var handler = NotificationSelected;
            // A negative index from GetNotificationIndex gives null from ElementAtOrDefault, which
            // is what keeps the view-all row from raising the event.
            var notification = _notifications.ElementAtOrDefault(GetNotificationIndex(position));

            if (notification != null)
                handler?.Invoke(this, new NotificationClickedEventArgs(notification));
        }

        /// <summary>
        /// An empty list counts the same as null: no friend block and no view-all row.
        /// </summary>
        private bool HasFriendRequests => (_friendRequests?.Count ?? 0) != 0;

        /// <summary>
        /// The adapter positions of the ad rows: each ad goes before its message, after the friend
        /// request block and the ads before it. Ads before messages not loaded get no row.
        /// </summary>
        private IList<int> AdIndices => _adMessageIds?
            .Select(id => _notifications?.ToList().FindIndex(m => m.Id == id) ?? -1).Where(i => i >= 0).OrderBy(i => i)
            .Select((index, adsBefore) => FriendRequestCount + index + adsBefore).ToList();

        /// <summary>
        /// The message index of an adapter position; negative for the friend request block.
        /// </summary>
        public int GetNotificationIndex(int position) => position - (AdIndices?.Count(i => i < position) ?? 0) - FriendRequestCount;

        /// <summary>
        /// The request count plus one for the view-all row, or zero with no requests; every later
        /// position is offset by it.
        /// </summary>
        private int FriendRequestCount => HasFriendRequests ? _friendRequests.Count + 1 : 0;

        /// <summary>
        /// Carries the message for both NotificationClicked and NotificationSelected.
        /// </summary>
        public class NotificationClickedEventArgs : EventArgs
        {
            public NotificationClickedEventArgs(Message notification)
            {
                Notification = notification;
            }

            public Message Notification { get; }
        }

        /// <summary>
        /// FriendRequest is null for the view-all event, and Action is set only by
        /// OnFriendAddIgnoreClicked.
        /// </summary>
        public class FriendRequestEventArgs : EventArgs
        {
            public FriendRequestEventArgs(FriendRequest friendRequest, int position)
            {
                FriendRequest = friendRequest;
                // The raw adapter position; for request rows it equals the request's index in
                // _friendRequests.
                AdapterPosition = position;
            }

            public FriendRequest FriendRequest { get; set; }
            public FriendRequestAction Action { get; set; }
            public int AdapterPosition { get; set; }
        }

        public event EventHandler<AdView.BannerClickedEventArgs> AdClicked;
        public event EventHandler<NotificationClickedEventArgs>  NotificationClicked;
        public event EventHandler<NotificationClickedEventArgs>  NotificationSelected;
        public event EventHandler<FriendRequestEventArgs> FriendRequestClicked;
        public event EventHandler<FriendRequestEventArgs> FriendRequestUpdated;
        public event EventHandler<FriendRequestEventArgs> FriendViewAllRequests;

        /// <summary>
        /// Wraps the banner view and forwards the link of a clicked banner to the adapter callback.
        /// </summary>
        private class AdViewHolder : RecyclerView.ViewHolder
        {
            public AdViewHolder(View itemView, Action<string> handler) : base(itemView)
            {
                AdView = itemView.FindViewById<AdView>(Resource.Id.adView);

                AdView.BannerClicked += (sender, e) => handler(e.AdLink);
            }

            public AdView AdView { get; }
        }

        /// <summary>
        /// Holds the loading row; its layout needs no binding.
        /// </summary>
        private class ProgressViewHolder : RecyclerView.ViewHolder
        {
            public ProgressViewHolder(View itemView) : base(itemView)
            {
            }
        }

        private class NotificationViewHolder : RecyclerView.ViewHolder
        {
            public NotificationViewHolder(View itemView, Action<int> clickHandler, Action<int> longClickHandler) :
                base(itemView)
            {
                // AdapterPosition is NoPosition while the row is being removed or before layout,
                // so such taps are dropped instead of reaching the index arithmetic.
                itemView.Click     += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) clickHandler(AdapterPosition); };
                itemView.LongClick += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) longClickHandler(AdapterPosition); };

                // The date, message and sender views are restyled on every bind depending on the
                // read state.
                DateTextView = itemView.FindViewById<TextView>(Resource.Id.textview_notification_date);
                MessageTextView = itemView.FindViewById<TextView>(Resource.Id.textview_notification_message);
                SenderTextView = itemView.FindViewById<TextView>(Resource.Id.textview_notification_sender);
            }

            public TextView DateTextView { get; }
            public TextView MessageTextView { get; }
            public TextView SenderTextView { get; }
        }

        private class FriendRequestViewHolder : RecyclerView.ViewHolder
        {
            public FriendRequestViewHolder(
                View itemView, 
                Action<int> clickHandler,
                Action<int, FriendRequestAction> friendAddIgnoreHandler) : base(itemView)
            {
                // Tapping the row body reports the request; the two buttons report accept or
                // ignore through a separate callback.
                itemView.Click += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) clickHandler(AdapterPosition); };

                ProfileImageView = itemView.FindViewById<ImageView>(Resource.Id.imageview_notification_friend_request_image);
                NameText = itemView.FindViewById<TextView>(Resource.Id.textview_notification_friend_request_name);
                BodyText = itemView.FindViewById<TextView>(Resource.Id.textview_notification_friend_request_body);
                AcceptButton = itemView.FindViewById<Button>(Resource.Id.button_notification_friend_request_accept);
                IgnoreButton = itemView.FindViewById<Button>(Resource.Id.button_notification_friend_request_ignore);

                AcceptButton.Click += (sender, e) => friendAddIgnoreHandler(AdapterPosition, FriendRequestAction.Accept);
                IgnoreButton.Click += (sender, e) => friendAddIgnoreHandler(AdapterPosition, FriendRequestAction.Ignore);
            }

            /// <summary>
            /// Filled by Glide in OnBindViewHolder.
            /// </summary>
            public ImageView ProfileImageView { get; }
            public TextView NameText { get; }
            public TextView BodyText { get; }
            public Button AcceptButton { get; }
            public Button IgnoreButton { get; }
        }

        private class FriendRequestViewAllViewHolder : RecyclerView.ViewHolder
        {
            public FriendRequestViewAllViewHolder(View itemView, Action<int> clickHandler, Action<int> longClickHandler) : base(itemView)
            {
                // A short tap asks to view all requests; a long press goes to OnItemSelected,
                // which finds no message at this position.
                itemView.Click += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) clickHandler(AdapterPosition); };
                itemView.LongClick += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) longClickHandler(AdapterPosition); };

                BodyText = itemView.FindViewById<TextView>(Resource.Id.textview_notification_friend_request_body);
            }

            public TextView BodyText { get; set; }
        }
    }
}
