/*
 * Shows the booking days as a list of text cells, each with its date and a colour that depends on
 * the day's status. SetDates replaces the whole list and redraws it. A tap on a cell raises
 * ItemClicked with that day's BookingDateInfo.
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
    /// The booking calendar, one cell a day: days whose tee sheet is open for booking in the
    /// booking colour, days that take auto-bookings in the auto-booking colour.
    /// </summary>
    public class CalendarAdapter : RecyclerView.Adapter
    {
        public class ItemClickedEventArgs : EventArgs
        {
            public ItemClickedEventArgs(BookingDateInfo item)
            {
                Item = item;
            }

            public BookingDateInfo Item { get; }
        }

        private IList<BookingDateInfo> _dates;

        public event EventHandler<ItemClickedEventArgs> ItemClicked;

        /// <summary>
        /// With no list set yet, the count is 0, so nothing binds before SetDates.
        /// </summary>
        public override int ItemCount => _dates?.Count ?? 0;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var date = _dates[position];
            var text = (TextView)holder.ItemView;
            // The "d MMM" format turns, for example, 7 March into "7 Mar", using the current
            // culture.
            text.Text = date.Date.ToString("d MMM");
            // Open days get the green colour; every other status gets dark orange.
            text.SetTextColor(text.Context.GetColorStateList(date.Status == BookingDateStatus.Open ? Resource.Color.green : Resource.Color.darkOrange));
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.item_calendar_day, parent, false);
            return new DayViewHolder(view, OnItemClick);
        }

        public void SetDates(IList<BookingDateInfo> dates)
        {
            _dates = dates;
            // Rebinds every cell, since the list is replaced as a whole and not changed in place.
            NotifyDataSetChanged();
        }

        private void OnItemClick(int position)
        {
            // Only real positions raise the event; the holder already filters out NoPosition.
            if (position >= 0)
                ItemClicked?.Invoke(this, new ItemClickedEventArgs(_dates[position]));
        }

        private class DayViewHolder : RecyclerView.ViewHolder
        {
            public DayViewHolder(View itemView, Action<int> handler) : base(itemView)
            {
                // AdapterPosition is NoPosition while the item is being removed or rebound, and
                // such a tap is dropped.
                itemView.Click += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) handler(AdapterPosition); };
            }
        }
    }
}
