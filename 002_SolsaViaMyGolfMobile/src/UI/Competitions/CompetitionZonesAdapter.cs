/*
 * Binds a list of competition zones to a RecyclerView, one row each with the zone number and its
 * start and end times. Each holder gets OnItemClick when it is created and reports its current
 * adapter position. The adapter maps that position back to the zone in the list at tap time.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities.Competitions;
using Macaron.Utilities;

namespace SolsaVia.MyGolf.Mobile.UI.Competitions
{
    /// <summary>
    /// One row per competition zone: its number and the start times it covers. A tap raises
    /// ItemClicked with the zone.
    /// </summary>
    public class CompetitionZonesAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// May be null; ItemCount then reports no rows.
        /// </summary>
        private IList<CompetitionZone> _competitionZones;

        public event EventHandler<ItemClickedEventArgs> ItemClicked;

        public class ItemClickedEventArgs : EventArgs
        {
            public ItemClickedEventArgs(CompetitionZone item)
            {
                Item = item;
            }

            public CompetitionZone Item { get; }
        }

        public override int ItemCount => _competitionZones?.Count ?? 0;

        /// <summary>
        /// Null clears the list.
        /// </summary>
        public void SetCompetitionZones(IList<CompetitionZone> competitionZones)
        {
            // The caller's list reference is kept as is, and the whole view is redrawn.
            _competitionZones = competitionZones;
            NotifyDataSetChanged();
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var context = holder.ItemView.Context;
            var viewHolder = (ZoneViewHolder)holder;
            var zone = _competitionZones[position];

            viewHolder.ZoneText.Text = context.GetString(Resource.String.label_zone_number, zone.ZoneNo);
            // Both times go through ToAppTime and ToJavaDate before formatting, and the two
            // formatted strings fill label_zone_from_to.
            viewHolder.TimeText.Text = context.GetString(Resource.String.label_zone_from_to,
                context.GetString(Resource.String.label_date_time_format, zone.StartTime.ToAppTime().ToJavaDate()),
                context.GetString(Resource.String.label_date_time_format, zone.EndTime.ToAppTime().ToJavaDate()));
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.item_competition_zone, parent, false);
            // The view is inflated without attaching it to the parent; RecyclerView attaches it.
            return new ZoneViewHolder(view, OnItemClick);
        }

        private void OnItemClick(int position)
        {
            // Looks the zone up at tap time, so it is the one now shown at that position.
            ItemClicked?.Invoke(this, new ItemClickedEventArgs(_competitionZones[position]));
        }

        private class ZoneViewHolder : RecyclerView.ViewHolder
        {
            public ZoneViewHolder(View itemView, Action<int> handler) : base(itemView)
            {
                // A tap while the row has no adapter position, such as during removal, is dropped.
                itemView.Click += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) handler(AdapterPosition); };
                ZoneText = itemView.FindViewById<TextView>(Resource.Id.textZone);
                TimeText = itemView.FindViewById<TextView>(Resource.Id.textZoneTime);
            }

            public TextView ZoneText { get; }
            public TextView TimeText { get; }
        }
    }
}
