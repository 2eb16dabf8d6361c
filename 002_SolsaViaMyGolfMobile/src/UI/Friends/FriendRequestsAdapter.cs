/*
 * Feeds an AndroidX RecyclerView with a list of friend requests, with ad banner rows placed at
 * given adapter positions and a trailing progress row while more requests can be loaded.
 * SetFriendRequests and SetAds replace the backing lists and trigger a full rebind.
 * GetItemViewType, OnBindViewHolder and the click callbacks all map an adapter position back to a
 * friend request by subtracting the number of ad positions before it. Row clicks, Accept/Ignore
 * taps and banner taps are turned into adapter events carrying the resolved request or ad link.
 */
using Android.Widget;
using Bumptech.Glide;
using Bumptech.Glide.Load;
using Bumptech.Glide.Load.Resource.Bitmap;
using Bumptech.Glide.Request;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Friends;
using Macaron.Widgets;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SolsaVia.MyGolf.Mobile.UI.Friends
{

    /// <summary>
    /// Adapter positions cover three kinds of rows: friend requests, ads at the positions listed in
    /// _adIndices, and one final progress row when _hasMore is set.
    /// </summary>
    public class FriendRequestsAdapter : SelectableAdapter
    {
        /// <summary>
        /// View type ids shared by GetItemViewType, OnBindViewHolder and OnCreateViewHolder.
        /// </summary>
        const int AdViewType = 1;
        const int FriendRequestViewType = 0;
        const int ProgressViewType = 2;

        /// <summary>
        /// Raised with the link of a tapped banner.
        /// </summary>
        public event EventHandler<AdView.BannerClickedEventArgs> AdClicked;
        public event EventHandler<FriendRequestEventArgs> FriendRequestClicked;
        /// <summary>
        /// Raised when Accept or Ignore is tapped, with Action set to the chosen action.
        /// </summary>
        public event EventHandler<FriendRequestEventArgs> FriendRequestUpdated;

        /// <summary>
        /// The progress check runs first, so the last position shows the progress row when _hasMore
        /// is true even if that position is also listed as an ad index.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (position == ItemCount - 1 && _hasMore)
                return ProgressViewType;
            
            // Without ad indices every other position is a friend request; otherwise a position is
            // an ad only if it appears in _adIndices.
            return (_adIndices?.Count ?? 0) == 0 
                ? FriendRequestViewType 
                : _adIndices.Any(i => i == position) ? AdViewType : FriendRequestViewType;                    
        }

        public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
        {
            var context = holder.ItemView.Context;

            switch (GetItemViewType(position))
            {
                case FriendRequestViewType:
                    var viewHolder = (FriendRequestViewHolder)holder;
                    // Maps the adapter position to a request index by skipping ads placed earlier;
                    // with ads at 2 and 5, position 4 reads request 3 and position 6 reads request
                    // 4.
                    var friendRequest = _friendRequests[position - (_adIndices?.Count(i => i < position) ?? 0)];
                    viewHolder.NameText.Text = friendRequest.FirstName + " " + friendRequest.LastName;
                    viewHolder.BodyText.Text = context.GetString(Resource.String.friend_request_body);
                    // Any gender other than Male falls back to the female default picture.
                    var defaultProfileImageResId = friendRequest.Gender == Gender.Male
                        ? Resource.Drawable.profile_male_default_x96
                        : Resource.Drawable.profile_female_default_x96;

                    // The Glide request manager is created once from the first bound row's context
                    // and then reused for every later row.
                    if (_glideRequestManager == null)
                        _glideRequestManager = Glide.With(context);

                    // The gender default image is shown while loading and on error; the picture is
                    // center-cropped and then passed through ProfilePictureTransformation.
                    _glideRequestManager
                        .Load(friendRequest.ProfilePictureUrl)
                        .Apply(new RequestOptions()
                            .Error(defaultProfileImageResId)
                            .Placeholder(defaultProfileImageResId)
                            .Transform(new MultiTransformation(new CenterCrop(), new ProfilePictureTransformation())))
                        .Into(viewHolder.ProfileImageView);
                    break;
                case AdViewType:
                    var adViewHolder = (AdViewHolder)holder;
                    // Every ad row is given the same full ad list to play.
                    adViewHolder.AdView.Play(_ads);
                    break;
                // Progress rows need no data.
                default: break;
            }
        }

        public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(Android.Views.ViewGroup parent, int viewType)
        {
            var inflater = Android.Views.LayoutInflater.FromContext(parent.Context);

            switch (viewType)
            {
                case FriendRequestViewType:
                    return new FriendRequestViewHolder(
                        inflater.Inflate(Resource.Layout.friend_requests_listview_item, parent, false),
                        OnFriendRequestClicked,
                        OnFriendAddIgnoreClicked);
                case AdViewType:
                    return new AdViewHolder(inflater.Inflate(Resource.Layout.ad_listview_item, parent, false), OnAdClicked);
                // Any view type other than the two handled above gets a progress row.
                default:
                    return new ProgressViewHolder(inflater.Inflate(Resource.Layout.listview_progress_item, parent, false));
            }
        }

        public override int ItemCount
        {
            get
            {
                // Ads and the progress row are counted only when at least one friend request
                // exists, so ads alone produce an empty list; 5 requests, 2 ad indices and
                // _hasMore give 8 rows.
                var adCount = _adIndices?.Count ?? 0;
                var itemCount = HasFriendRequests ? _friendRequests.Count : 0;
                return itemCount > 0 ? itemCount + adCount + (_hasMore ? 1 : 0) : 0;  
            }
        }

        /// <summary>
        /// The indices are adapter positions in the combined list, not request indices, and are
        /// stored as given.
        /// </summary>
        public void SetAds(IList<AdInfo> ads, IList<int> indices)
        {
            _adIndices = indices;
            _ads = ads;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Replaces the request list; hasMore controls whether a trailing progress row is added.
        /// </summary>
        public void SetFriendRequests(IList<FriendRequest> friendRequests, bool hasMore)
        {
            _hasMore = hasMore;
            _friendRequests = friendRequests;
            NotifyDataSetChanged();
        }

        void OnAdClicked(string adLink)
        {
            AdClicked?.Invoke(this, new AdView.BannerClickedEventArgs(adLink));
        }

        /// <summary>
        /// Uses the same position-to-request mapping as OnBindViewHolder, while the event keeps the
        /// raw adapter position.
        /// </summary>
        void OnFriendRequestClicked(int position)
        {
            FriendRequestClicked?.Invoke(this, new FriendRequestEventArgs(_friendRequests[position - (_adIndices?.Count(i => i < position) ?? 0)], position));
        }

        void OnFriendAddIgnoreClicked(int position, FriendRequestAction action)
        {
            FriendRequestUpdated?.Invoke(this, new FriendRequestEventArgs(_friendRequests[position - (_adIndices?.Count(i => i < position) ?? 0)], position) { Action = action });
        }

        public class NotificationClickedEventArgs : EventArgs
        {
            public NotificationClickedEventArgs(Message notification)
            {
                Notification = notification;
            }

            public Message Notification { get; }
        }

        /// <summary>
        /// AdapterPosition is the position in the combined list, ads included, not the index in the
        /// request list.
        /// </summary>
        public class FriendRequestEventArgs : EventArgs
        {
            public FriendRequestEventArgs(FriendRequest friendRequest, int position)
            {
                FriendRequest = friendRequest;
                AdapterPosition = position;
            }

            public FriendRequest FriendRequest { get; set; }
            public FriendRequestAction Action { get; set; }
            public int AdapterPosition { get; set; }
        }

        private class AdViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
        {
            /// <summary>
            /// The banner's click is forwarded to the adapter's handler with only the link.
            /// </summary>
            public AdViewHolder(Android.Views.View itemView, Action<string> handler) : base(itemView)
            {
                AdView = itemView.FindViewById<AdView>(Resource.Id.adView);
                AdView.BannerClicked += (sender, e) => { handler(e.AdLink); };
            }
            public AdView AdView { get; }
        }

        private class ProgressViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
        {
            public ProgressViewHolder(Android.Views.View itemView) : base(itemView)
            {
            }
        }

        /// <summary>
        /// Evaluates to false when the list is null or empty.
        /// </summary>
        private bool HasFriendRequests => _friendRequests?.Count > 0;

        /// <summary>
        /// One more than the number of requests, or zero when there are none.
        /// </summary>
        private int FriendRequestCount => HasFriendRequests ? _friendRequests.Count + 1 : 0;

        /// <summary>
        /// Adapter positions of ad rows; null means no ads.
        /// </summary>
        private IList<int> _adIndices;
        private IList<AdInfo> _ads;
        private bool _hasMore;

        private IList<FriendRequest> _friendRequests;

        private RequestManager _glideRequestManager;

        class FriendRequestViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
        {
            public FriendRequestViewHolder(Android.Views.View itemView, Action<int> clickHandler, Action<int, FriendRequestAction> friendAddIgnoreHandler) : base(itemView)
            {
                // Row clicks are ignored while the holder has no adapter position.
                itemView.Click += (sender, e) => { if (AdapterPosition != AndroidX.RecyclerView.Widget.RecyclerView.NoPosition) clickHandler(AdapterPosition); };
                ProfileImageView = itemView.FindViewById<ImageView>(Resource.Id.profileImageView);
                NameText = itemView.FindViewById<TextView>(Resource.Id.nameText);
                BodyText = itemView.FindViewById<TextView>(Resource.Id.bodyText);
                AcceptButton = itemView.FindViewById<Button>(Resource.Id.acceptButton);
                IgnoreButton = itemView.FindViewById<Button>(Resource.Id.ignoreButton);
                // Accept and Ignore report the holder's current adapter position together with the
                // chosen action.
                AcceptButton.Click += (sender, e) => { friendAddIgnoreHandler(AdapterPosition, FriendRequestAction.Accept); };
                IgnoreButton.Click += (sender, e) => { friendAddIgnoreHandler(AdapterPosition, FriendRequestAction.Ignore); };
            }

            public ImageView ProfileImageView { get; }
            public TextView NameText { get; }
            public TextView BodyText { get; }
            public Button AcceptButton { get; }
            public Button IgnoreButton { get; }
        }

        class FriendRequestViewAllViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
        {
            public FriendRequestViewAllViewHolder(Android.Views.View itemView, Action<int> clickHandler,
                Action<int> longClickHandler) : base(itemView)
            {
                // Clicks and long clicks pass the adapter position on only while the holder is
                // bound to a position.
                itemView.Click += (sender, e) => { if (AdapterPosition != AndroidX.RecyclerView.Widget.RecyclerView.NoPosition) clickHandler(AdapterPosition); };
                itemView.LongClick += (sender, e) => { if (AdapterPosition != AndroidX.RecyclerView.Widget.RecyclerView.NoPosition) longClickHandler(AdapterPosition); };
                BodyText = itemView.FindViewById<TextView>(Resource.Id.bodyText);
            }

            public TextView BodyText { get; set; }
        }
    }
}
