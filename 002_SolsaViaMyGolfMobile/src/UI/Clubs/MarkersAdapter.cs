/*
 * Shows a scrollable list of markers, each with its playing handicap, course rating, slope rating
 * and par. A caller passes the list to SetResults, which stores it and asks the RecyclerView to
 * redraw. The RecyclerView then reads ItemCount, builds row holders that look up their text views
 * once, and fills each row by position in OnBindViewHolder. The label text for the handicap comes
 * from the configurator resolved when the adapter is built.
 */
using System;
using System.Collections.Generic;

using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Autofac;
using SolsaVia.Core.Entities;
using SolsaVia.MyGolf.Mobile.DroidConfiguration;
using SolsaVia.Utils;

namespace SolsaVia.MyGolf.Mobile.UI.Clubs
{
    public class MarkersAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Keeps the caller's list reference. It stays null until SetResults is first called, and
        /// ItemCount shows that as zero rows.
        /// </summary>
        private IList<MarkerPlayingHandicap> _markers;

        private readonly IComponentContext _componentContext;
        private readonly IDroidConfigurator _droidConfigurator;

        public MarkersAdapter(IComponentContext componentContext)
        {
            _componentContext = componentContext;
            // Resolved once here, so the container must be able to supply an IDroidConfigurator
            // when the adapter is created.
            _droidConfigurator = _componentContext.Resolve<IDroidConfigurator>();
        }

        public override int ItemCount => _markers?.Count ?? 0;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = (ItemViewHolder)holder;
            var itemView = viewHolder.ItemView;
            var context = itemView.Context;

            // RecyclerView only binds positions below ItemCount, so this index stays inside the
            // current list.
            var markerHandicap = _markers[position];

            viewHolder.MarkerText.Text = markerHandicap.MarkerFriendlyName;
            viewHolder.HandicapLabelText.Text = context.GetString(_droidConfigurator.Strings.PlayingHandicap);
            viewHolder.CourseRatingText.Text = context.GetString(Resource.String.course_rating, markerHandicap.CourseRating);
            viewHolder.SlopeRatingText.Text = context.GetString(Resource.String.slope_value, markerHandicap.SlopeRating.ToString());
            viewHolder.ParText.Text = context.GetString(Resource.String.par, markerHandicap.TotalPar);
            // A null handicap sets the text to null, so a recycled row does not keep the value of
            // the marker it showed before.
            viewHolder.PlayingHandicapText.Text = markerHandicap.PlayingHandicap.HasValue
                ? ScorecardUtils.GetHandicapIndexText((decimal?)markerHandicap.PlayingHandicap)
                : null;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.FromContext(parent.Context)
                .Inflate(Resource.Layout.item_marker_detail, parent, false);
            return new ItemViewHolder(itemView, OnItemClicked);
        }

        private void OnItemClicked(int obj)
        {
        }

        public void SetResults(IList<MarkerPlayingHandicap> markers)
        {
            _markers = markers;

            // Redraws every row because the new list may differ from the old one in size and
            // content.
            NotifyDataSetChanged();
        }

        private class ItemViewHolder : RecyclerView.ViewHolder
        {
            public ItemViewHolder(View itemView, Action<int> itemClickHandler) : base(itemView)
            {
                // AdapterPosition is NoPosition while a row is being removed or is not yet laid
                // out. Clicks at such moments are dropped instead of being passed on.
                itemView.Click += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) itemClickHandler(AdapterPosition); };

                // Each view is looked up once per holder and then reused every time the row is
                // bound again.
                MarkerText = itemView.FindViewById<TextView>(Resource.Id.markerText);
                HandicapLabelText = itemView.FindViewById<TextView>(Resource.Id.handicapLabelText);
                CourseRatingText = itemView.FindViewById<TextView>(Resource.Id.courseRatingText);
                SlopeRatingText = itemView.FindViewById<TextView>(Resource.Id.slopeRatingText);
                ParText = itemView.FindViewById<TextView>(Resource.Id.parText);
                PlayingHandicapText = itemView.FindViewById<TextView>(Resource.Id.playingHandicapText);
            }

            public TextView MarkerText { get; }
            public TextView HandicapLabelText { get; }
            public TextView CourseRatingText { get; }
            public TextView SlopeRatingText { get; }
            public TextView ParText { get; }
            public TextView PlayingHandicapText { get; }
        }
    }
}
