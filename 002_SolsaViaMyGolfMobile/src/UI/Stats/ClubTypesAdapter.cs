/*
 * Shows golf club types in a single-section RecyclerView list, one row per type with its Name and
 * Type, and reports a tapped row as a GolfClubTypeSelectedEventArgs through ItemClicked. Each view
 * holder is given OnItemClick as its click callback. OnItemClick turns the adapter position back
 * into a list index with GetPositionInSection, so binding and clicks index the same list.
 */
namespace SolsaVia.MyGolf.Mobile.UI.Stats
{
    using Android.Views;
    using Android.Widget;
    using AndroidX.RecyclerView.Widget;
    using SolsaVia.Core.Entities.Stats;
    using SolsaVia.Events;
    using Macaron.Widgets;
    using System;
    using System.Collections.Generic;

    public class ClubTypesAdapter : SectionedAdapter
    {
        /// <summary>
        /// Kept by reference as passed in, so changes the caller makes to this list show up in the
        /// rows.
        /// </summary>
        private readonly List<GolfClubType> _golfClubTypes;
        /// <summary>
        /// A public delegate field rather than an event, so assigning with = replaces every
        /// existing subscriber.
        /// </summary>
        public EventHandler<GolfClubTypeSelectedEventArgs> ItemClicked;

        public ClubTypesAdapter(List<GolfClubType> golfClubTypes)
        {
            _golfClubTypes = golfClubTypes;
        }

        public override int SectionCount => 1;

        public override int GetItemCountInSection(int section)
        {
            return _golfClubTypes.Count;
        }

        public override int GetItemViewType(int section, int positionInSection)
        {
            return ViewType.ClubTypeItem;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var context = holder.ItemView.Context;
            // Only the first tuple element is used. With one section it serves directly as the
            // index into _golfClubTypes.
            var (positionInSection, _) = GetPositionInSection(position);

            var ViewHolder = (ClubTypeViewHolder)holder;
            ViewHolder.ClubTypeTextView.Text = _golfClubTypes[positionInSection].Name;
            ViewHolder.ClubGroupTextView.Text = _golfClubTypes[positionInSection].Type;
        }

        /// <summary>
        /// Every row uses the same layout, since GetItemViewType returns only ClubTypeItem.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var viewholder = new ClubTypeViewHolder(
                LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.list_item_clubcategory, parent, false),
                OnItemClick);

            return viewholder;
        }

        private void OnItemClick(int position)
        {
            var (positionInSection, _) = GetPositionInSection(position);
            ItemClicked?.Invoke(this, new GolfClubTypeSelectedEventArgs { ClubType = _golfClubTypes[positionInSection] });
        }

        public class ClubTypeViewHolder : RecyclerView.ViewHolder
        {
            public ClubTypeViewHolder(View itemView, Action<int> itemClickHandler) : base(itemView)
            {
                // AdapterPosition is NoPosition while the row is being removed or is not yet laid
                // out. Forwarding it would index the list with -1.
                itemView.Click += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) itemClickHandler(AdapterPosition); };

                ClubTypeTextView = itemView.FindViewById<TextView>(Resource.Id.scorecard_cluboption_title);
                ClubGroupTextView = itemView.FindViewById<TextView>(Resource.Id.scorecard_clubsubtitle);
            }

            public TextView ClubTypeTextView { get; private set; }
            public TextView ClubGroupTextView { get; private set; }
        }

        /// <summary>
        /// Holds the single view type value, 0.
        /// </summary>
        internal static class ViewType
        {
            internal const int ClubTypeItem = 0;
        }
    }
}
