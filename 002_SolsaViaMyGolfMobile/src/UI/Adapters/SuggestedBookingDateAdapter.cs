/*
 * Lists the service's suggested days for a new booking, with a different sentence for auto-booking
 * days and for bookable days. SetSuggestedDates replaces the list, and a tap raises ItemClicked
 * with the tapped SuggestedBookingDateInfo.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities;

namespace SolsaVia.MyGolf.Mobile.UI.Adapters
{
    /// <summary>
    /// The days the service suggests for a booking or an auto-booking.
    /// </summary>
    public class SuggestedBookingDateAdapter : RecyclerView.Adapter
    {
        public class ItemClickedEventArgs : EventArgs
        {
            public ItemClickedEventArgs(SuggestedBookingDateInfo item)
            {
                Item = item;
            }

            public SuggestedBookingDateInfo Item { get; }
        }

        private IList<SuggestedBookingDateInfo> _dates;

        public event EventHandler<ItemClickedEventArgs> ItemClicked;

        /// <summary>
        /// Zero until SetSuggestedDates is called, so the list starts out empty.
        /// </summary>
        public override int ItemCount => _dates?.Count ?? 0;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var date = _dates[position];
            var text = (TextView)holder.ItemView;
            // The date, formatted as "dddd d MMMM" (for example "Saturday 7 March"), is placed
            // into the format string for an auto-booking or for an ordinary booking.
            text.Text = text.Context.GetString(date.IsAutoBooking ? Resource.String.newBooking_suggested_autoBooking : Resource.String.newBooking_suggested_booking, date.Date.ToString("dddd d MMMM"));
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.item_suggested_date, parent, false);
            return new DateViewHolder(view, OnItemClick);
        }

        public void SetSuggestedDates(IList<SuggestedBookingDateInfo> dates)
        {
            _dates = dates;
            // Redraws everything, because the new list may differ in length and order.
            NotifyDataSetChanged();
        }

        private void OnItemClick(int position)
        {
            // Guards against a negative position even though the holder already skips NoPosition.
            if (position >= 0)
                ItemClicked?.Invoke(this, new ItemClickedEventArgs(_dates[position]));
        }

        private class DateViewHolder : RecyclerView.ViewHolder
        {
            public DateViewHolder(View itemView, Action<int> handler) : base(itemView)
            {
                // AdapterPosition is read at tap time, so a holder that is reused for another row
                // reports its current row.
                itemView.Click += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) handler(AdapterPosition); };
            }
        }
    }
}
