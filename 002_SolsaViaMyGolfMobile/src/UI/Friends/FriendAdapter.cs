/*
 * Feeds a RecyclerView with a list of friends, mixing in banner ad rows at given adapter positions
 * and adding a trailing progress row while more friends remain to load. SetFriends and SetAds
 * replace the data and redraw the whole list. ItemCount, GetItemViewType and the bind and click
 * paths then turn an adapter position into a friend index by subtracting the number of ad
 * positions before it. Friend rows show name, handicap, last score with course and date, and a
 * profile picture loaded through Glide. Taps and long presses are raised as FriendClicked and
 * FriendSelected, carrying the friend's id.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Bumptech.Glide;
using Bumptech.Glide.Load;
using Bumptech.Glide.Load.Resource.Bitmap;
using Bumptech.Glide.Request;
using SolsaVia.Core.Entities;
using SolsaVia.MyGolf.Mobile.UI.GoogleAds;
using SolsaVia.MyGolf.Mobile.Utils;
using Macaron.Utilities;
using Macaron.Widgets;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using AdViewGoogle = Android.Gms.Ads.AdView;

namespace SolsaVia.MyGolf.Mobile.UI.Friends
{
    public class FriendAdapter : SelectableAdapter
    {
        #region Properties

        public override int ItemCount
        {
            get
            {
                // Ads are counted only at indices below the total friend count that also fall
                // within the rows built so far, so ad slots beyond the loaded list never add rows.
                var adCount = 0;
                var friendCount = _friends?.Count ?? 0;
                // One extra row is reserved for the progress indicator while fewer friends are
                // held than the total, e.g. 10 loaded of 25 gives count 11.
                var count = friendCount < _totalCount ? friendCount + 1 : friendCount;
                if (_adIndices != null)
                {
                    // Sorting matters because each counted ad pushes the limit one row further.
                    // With count 11 and ads at 3, 8 and 30: 30 is dropped as not below the total
                    // of 25, 3 < 11 counts, then 8 < 12 counts, giving 13 rows.
                    foreach (var index in _adIndices.Where(a => a < _totalCount).OrderBy(a => a))
                    {
                        if (index < count + adCount)
                        {
                            adCount++;
                        }
                    }
                }
                // An empty friend list yields no rows at all, so ads are never shown on their own.
                return count == 0 ? 0 : count + adCount;
            }
        }

        #endregion Properties

        #region Routed events

        public event EventHandler<AdView.BannerClickedEventArgs> AdClicked;

        public event EventHandler<FriendEventArgs> FriendClicked;

        public event EventHandler<FriendEventArgs> FriendSelected;

        #endregion Routed events

        #region Methods

        public override int GetItemViewType(int position)
        {
            // The last row is the progress row only while more friends remain to load; once
            // everything is loaded it is an ordinary friend or ad row.
            if (position == ItemCount - 1 && _friends.Count < _totalCount)
            {
                return ProgressViewType;
            }
            if ((_adIndices?.Count ?? 0) == 0)
            {
                return FriendViewType;
            }
            // Ad indices are adapter positions, not friend indices, so they are compared directly
            // with the row position.
            return _adIndices.Any(i => i == position) ? AdViewType : FriendViewType;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            Context context = holder.ItemView.Context;
            int viewType = GetItemViewType(position);

            switch (viewType)
            {
                case FriendViewType:
                    // Each ad position before this row shifts the friend index down by one. For
                    // example, with ads at 3 and 8, position 9 maps to friend 7.
                    var friendIndex = _adIndices?.Count(i => i < position) ?? 0;
                    Friend friend = _friends[position - friendIndex];
                    var holderFriend = (FriendViewHolder)holder;

                    // Selection state is keyed by adapter position, so it is reapplied on every
                    // bind to stop recycled views from keeping an old highlight.
                    holderFriend.ItemView.Selected = SelectedPositions.Contains(position);
                    holderFriend.NameTextView.Text = friend.Name;
                    holderFriend.HandicapTextView.Text = friend.HandicapLabel;

                    if (friend.LastScore == null)
                    {
                        // Friends without a last score hide the course, date and score views
                        // together. The else branch turns all three back on, which is needed
                        // because the views are recycled.
                        holderFriend.CourseTextView.Visibility = holderFriend.DateTextView.Visibility
                            = holderFriend.ScoreTextView.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        if (friend.LastScore.IsCounter)
                        {
                            // Theme colours are resolved once from the first bound context and
                            // cached in nullable fields for later binds.
                            _textColorPrimaryInverse ??= StyleUtil.GetStyleAttributeColor(context, Android.Resource.Attribute.TextColorPrimaryInverse);
                            holderFriend.ScoreTextView.BackgroundColor = new Color(AndroidX.Core.Content.ContextCompat.GetColor(context, Resource.Color.counter));
                            holderFriend.ScoreTextView.BorderColor = Color.Transparent;
                            holderFriend.ScoreTextView.SetTextColor(_textColorPrimaryInverse.Value);
                        }
                        else
                        {
                            _textColorPrimary ??= StyleUtil.GetStyleAttributeColor(context, Android.Resource.Attribute.TextColorPrimary);
                            holderFriend.ScoreTextView.BorderColor = new Color(AndroidX.Core.Content.ContextCompat.GetColor(context, Resource.Color.textColorSecondary));
                            holderFriend.ScoreTextView.BackgroundColor = Color.Transparent;
                            holderFriend.ScoreTextView.SetTextColor(_textColorPrimary.Value);
                        }

                        if (friend.LastScore.HideAdjustedGrossScores)
                        {
                            holderFriend.ScoreTextView.Text = context.GetString(Resource.String.StrokeCountHiddenPlaceholder);
                        }
                        else
                        {
                            // A single number is shown when actual and adjusted gross match.
                            // Otherwise both values go through the formatted
                            // StrokeCountPlaceholder string.
                            holderFriend.ScoreTextView.Text = friend.LastScore.ActualGross == friend.LastScore.AdjustedGross
                                ? $"{friend.LastScore.ActualGross}"
                                : context.GetString(Resource.String.StrokeCountPlaceholder, friend.LastScore.ActualGross, friend.LastScore.AdjustedGross);
                        }

                        holderFriend.CourseTextView.Text = friend.LastScore.Course.Name;
                        // A missing play date clears the text rather than leaving a recycled row's
                        // old date.
                        holderFriend.DateTextView.Text = friend.LastScore.PlayDate == null ? null : context.GetString(Resource.String.DatePlayed, friend.LastScore.PlayDate.Value.ToAppTime().ToJavaDate());
                        holderFriend.CourseTextView.Visibility = holderFriend.DateTextView.Visibility
                            = holderFriend.ScoreTextView.Visibility = ViewStates.Visible;
                    }

                    // The Glide request manager is created once, from the context of the first
                    // friend row bound, and reused for every later image.
                    _glideRequestManager ??= Glide.With(context);
                    // The gender-based drawable serves both while loading and when the picture
                    // fails to load or the URL is missing.
                    int placeholderDrawable = friend.Gender == Gender.Female ? Resource.Drawable.female_placeholder : Resource.Drawable.male_placeholder;
                    _glideRequestManager.Load(friend.ProfilePictureUrl)
                        .Apply(new RequestOptions()
                            .Error(placeholderDrawable)
                            .Placeholder(placeholderDrawable)
                            .Transform(new MultiTransformation(new CenterCrop(), new ProfilePictureTransformation())))
                        .Into(holderFriend.ProfileImageView);
                    break;

                // Ad rows need no per-position binding here; the ad is requested when the holder
                // is created.
                case AdViewType:
                    var holderAd = (AdViewHolder)holder;

                    break;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.FromContext(parent.Context);

            switch (viewType)
            {
                case FriendViewType:
                    // Long presses on a friend row are routed to OnItemSelected, and plain taps to
                    // OnFriendClicked.
                    return new FriendViewHolder(inflater.Inflate(Resource.Layout.listitem_friend, parent, false),
                        OnFriendClicked, OnItemSelected);

                case AdViewType:
                    return new AdViewHolder(inflater.Inflate(Resource.Layout.listitem_ad, parent, false),
                        OnAdClicked);
            }

            // Any view type other than friend or ad, in practice ProgressViewType, gets the
            // progress layout.
            return new ProgressViewHolder(inflater.Inflate(Resource.Layout.listitem_progress, parent, false));
        }

        /// <summary>
        /// Both lists are replaced by reference, and the whole list is redrawn because ad positions
        /// shift every row after them.
        /// </summary>
        public void SetAds(IList<AdInfo> ads, IList<int> indices)
        {
            _adIndices = indices;
            _ads = ads;

            NotifyDataSetChanged();
        }

        /// <summary>
        /// The total count can exceed the friends passed in, which keeps a progress row at the end
        /// until the rest are supplied.
        /// </summary>
        public void SetFriends(IList<Friend> friends, int totalCount)
        {
            _friends = friends;
            _totalCount = totalCount;
            NotifyDataSetChanged();
        }

        private void OnAdClicked(string adLink)
        {
            AdClicked?.Invoke(this, new AdView.BannerClickedEventArgs(adLink));
        }

        private void OnFriendClicked(int position)
        {
            // Uses the same position-to-friend mapping as OnBindViewHolder, so the id matches the
            // row that was displayed.
            var adIndex = _adIndices?.Count(i => i < position) ?? 0;
            FriendClicked?.Invoke(this, new FriendEventArgs(_friends[position - adIndex].Id));
        }

        protected override void OnItemSelected(int position)
        {
            // The base selection handling runs before FriendSelected is raised, so listeners see
            // the updated selection.
            base.OnItemSelected(position);

            var adIndex = _adIndices?.Count(i => i < position) ?? 0;
            FriendSelected?.Invoke(this, new FriendEventArgs(_friends[position - adIndex].Id));
        }

        #endregion Methods

        #region Fields

        private const int AdViewType = 1;
        private const int FriendViewType = 0;
        private const int ProgressViewType = 2;
        /// <summary>
        /// Adapter positions that hold ad rows. Every position-to-friend conversion in this adapter
        /// counts the entries below a position.
        /// </summary>
        private IList<int> _adIndices;

        private IList<AdInfo> _ads;
        private IList<Friend> _friends;
        private RequestManager _glideRequestManager;
        /// <summary>
        /// The total number of friends available. While it exceeds the size of _friends, a progress
        /// row is appended.
        /// </summary>
        private int _totalCount;
        private Color? _textColorPrimary;
        private Color? _textColorPrimaryInverse;

        #endregion Fields

        #region Nested types

        /// <summary>
        /// Carries only the friend's id, which the click and selection paths look up from the
        /// mapped friend.
        /// </summary>
        public class FriendEventArgs : EventArgs
        {
            #region Constructors

            public FriendEventArgs(int friendId)
            {
                FriendId = friendId;
            }

            #endregion Constructors

            #region Properties

            public int FriendId { get; }

            #endregion Properties
        }

        private class AdViewHolder : RecyclerView.ViewHolder
        {
            #region Constructors

            public AdViewHolder(View itemView, Action<string> handler) : base(itemView)
            {
                // The inflated ad layout is used as a container: its children are replaced by a
                // Google AdView that fills the row.
                var layout = itemView as ViewGroup;
                // The ad unit id is read from app preferences each time an ad holder is created.
                string adUnitId = Preferences.Get("BannerAdvertisingUnitId", "");
                AdView = new AdViewGoogle(itemView.Context)
                {
                    AdSize = Android.Gms.Ads.AdSize.Fluid,
                    AdUnitId = adUnitId,
                    LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
                };

                layout.RemoveAllViews();
                layout.AddView(AdView);

                Android.Gms.Ads.AdRequest.Builder request = GoogleAdsHelper.GetRequest();
                // The ad is requested once, at holder creation, and is not reloaded when the
                // holder is rebound to another position.
                AdView.LoadAd(request.Build());
            }

            #endregion Constructors

            #region Properties

            public AdViewGoogle AdView { get; }

            #endregion Properties
        }

        private class ProgressViewHolder : RecyclerView.ViewHolder
        {
            #region Constructors

            public ProgressViewHolder(View itemView) : base(itemView)
            {
            }

            #endregion Constructors
        }

        private class FriendViewHolder : RecyclerView.ViewHolder
        {
            #region Constructors

            /// <summary>
            /// Constructor
            /// </summary>
            public FriendViewHolder(View itemView, Action<int> clickHandler, Action<int> longClickHandler) : base(itemView)
            {
                // AdapterPosition is NoPosition while the row is being removed or laid out again,
                // so such taps and long presses are ignored instead of passing an invalid position
                // on.
                itemView.Click += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) clickHandler(AdapterPosition); };
                itemView.LongClick += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) longClickHandler(AdapterPosition); };

                CourseTextView = itemView.FindViewById<TextView>(Resource.Id.courseTextView);
                DateTextView = itemView.FindViewById<TextView>(Resource.Id.dateTextView);
                HandicapTextView = itemView.FindViewById<TextView>(Resource.Id.handicapTextView);
                NameTextView = itemView.FindViewById<TextView>(Resource.Id.playerNameTextView);
                ProfileImageView = itemView.FindViewById<ImageView>(Resource.Id.profileImageView);
                ProjectedHandicapTextView = itemView.FindViewById<TextView>(Resource.Id.projectedTextView);
                ScoreTextView = itemView.FindViewById<ScoreTextView>(Resource.Id.scoreTextView);
            }

            #endregion Constructors

            #region Properties

            public TextView CourseTextView { get; }

            public TextView DateTextView { get; }

            public TextView HandicapTextView { get; }

            public TextView NameTextView { get; }

            public ImageView ProfileImageView { get; }

            public TextView ProjectedHandicapTextView { get; }

            public ScoreTextView ScoreTextView { get; }

            #endregion Properties
        }

        #endregion Nested types
    }
}
