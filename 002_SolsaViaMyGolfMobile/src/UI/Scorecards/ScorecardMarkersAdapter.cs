/*
 * Shows a list of golf markers in a RecyclerView and raises an event when a row is tapped. The
 * owner supplies data through SetResults, which replaces the list and forces a full rebind. Until
 * then, ItemCount is zero. OnCreateViewHolder inflates a row and gives its holder a callback that
 * passes the clicked adapter position to OnItemClicked, which turns it into a MarkerSelected event
 * carrying that marker. Rating, slope and par fields show only for WHS-rated courses, and the
 * handicap fields are also hidden for casual golfers.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Autofac;
using static SolsaVia.Core.Entities.Scorecards.GetMarkersResponse;
using SolsaVia.MyGolf.Mobile.DroidConfiguration;
using SolsaVia.Security;
using SolsaVia.Utils;
using AndroidX.RecyclerView.Widget;

namespace SolsaVia.MyGolf.Mobile.UI.Scorecards
{
    public class ScorecardMarkersAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Null until SetResults is first called; the reference is stored as given, so the adapter
        /// reads the caller's list directly.
        /// </summary>
        private IList<MarkerRec> _markers;
        private readonly IComponentContext _componentContext;
        private readonly IDroidConfigurator _droidConfigurator;
        private readonly ISecurityManager _securityManager;

        public ScorecardMarkersAdapter(IComponentContext componentContext, ISecurityManager securityManager)
        {
            _componentContext = componentContext;
            _securityManager = securityManager;
            // Resolved once at construction; OnBindViewHolder uses it only for the playing
            // handicap label's string id.
            _droidConfigurator = _componentContext.Resolve<IDroidConfigurator>();
        }

        /// <summary>
        /// Treating a null list as empty lets the RecyclerView lay out with no rows before any
        /// results arrive.
        /// </summary>
        public override int ItemCount => _markers?.Count ?? 0;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var itemHolder = (ItemViewHolder)holder;
            var itemContext = itemHolder.ItemView.Context;

            var marker = _markers[position];

            // A marker with no course name shows just its Name; otherwise Name and CourseName are
            // combined through the format resource.
            itemHolder.MarkerText.Text = string.IsNullOrEmpty(marker.CourseName) ? marker.Name : itemContext.GetString(Resource.String.FORMAT_MARKER_NAME, marker.Name, marker.CourseName);
            itemHolder.HandicapLabelText.Text = itemContext.GetString(_droidConfigurator.Strings.PlayingHandicap);
            // CourseRating is nullable, so a missing rating is passed to the format string as a
            // null argument.
            itemHolder.CourseRatingText.Text = itemContext.GetString(Resource.String.course_rating_value, marker.CourseRating?.ToString());
            itemHolder.SlopeRatingText.Text = itemContext.GetString(Resource.String.slope_rating_value, marker.SlopeRating.ToString());
            itemHolder.ParText.Text = itemContext.GetString(Resource.String.TEXT_PAR_TOTAL, marker.TotalPar);
            // A marker without a course handicap gets its text cleared rather than keeping text
            // from a recycled row.
            itemHolder.PlayingHandicapText.Text = marker.PlayerCourseHandicap.HasValue ? ScorecardUtils.GetPlayingHandicapText(marker.PlayerCourseHandicap.Value) : null;

            // Invisible rather than Gone keeps each hidden field's layout space, so rows stay
            // aligned whether or not the course is rated.
            var setVisibility = marker.IsCourseWHSRated ? ViewStates.Visible : ViewStates.Invisible;
            itemHolder.CourseRatingText.Visibility = setVisibility;
            itemHolder.SlopeRatingText.Visibility = setVisibility;
            // A casual golfer's profile hides the handicap label even on rated courses; with no
            // user or profile, the WHS rule alone decides.
            itemHolder.HandicapLabelText.Visibility = _securityManager.User?.Profile != null && _securityManager.User.Profile.IsCasualGolfer ? ViewStates.Invisible : setVisibility;
            itemHolder.PlayingHandicapText.Visibility = _securityManager.User?.Profile != null && _securityManager.User.Profile.IsCasualGolfer ? ViewStates.Invisible : setVisibility;
            itemHolder.ParText.Visibility = setVisibility;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.list_item_scorecard_marker, parent, false);
            return new ItemViewHolder(itemView, OnItemClicked);
        }

        private void OnItemClicked(int position)
        {
            // AdapterPosition is negative when the holder has no current position, such as while a
            // row is being removed, so indexing is skipped.
            if (position < 0)
                return;
            var marker = _markers[position];
            MarkerSelected?.Invoke(this, new MarkerSelectedEventArgs() { Marker = marker });
        }

        private class ItemViewHolder : RecyclerView.ViewHolder
        {
            public ItemViewHolder(View itemView, Action<int> itemClickHandler) : base(itemView)
            {
                // The position is read at click time, not at construction, so a recycled holder
                // reports the row it currently shows.
                itemView.Click += (sender, e) => itemClickHandler?.Invoke(AdapterPosition);

                MarkerText = itemView.FindViewById<TextView>(Resource.Id.text_marker);
                HandicapLabelText = itemView.FindViewById<TextView>(Resource.Id.text_handicap_label);
                CourseRatingText = itemView.FindViewById<TextView>(Resource.Id.text_course_rating);
                SlopeRatingText = itemView.FindViewById<TextView>(Resource.Id.text_slope_rating);
                ParText = itemView.FindViewById<TextView>(Resource.Id.text_course_par);
                PlayingHandicapText = itemView.FindViewById<TextView>(Resource.Id.text_handicap);
            }

            public TextView MarkerText { get; }
            public TextView HandicapLabelText { get; }
            public TextView CourseRatingText { get; }
            public TextView SlopeRatingText { get; }
            public TextView ParText { get; }
            public TextView PlayingHandicapText { get; }
        }

        public event EventHandler<MarkerSelectedEventArgs> MarkerSelected;
        public class MarkerSelectedEventArgs
        {
            public MarkerRec Marker { get; set; }
        }

        /// <summary>
        /// Passing null empties the list, because ItemCount then reports zero after the rebind.
        /// </summary>
        public void SetResults(IList<MarkerRec> markers)
        {
            _markers = markers;
            NotifyDataSetChanged();
        }
    }
}
