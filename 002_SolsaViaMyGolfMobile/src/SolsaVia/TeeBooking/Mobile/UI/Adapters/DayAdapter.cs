/*
 * Shows a horizontal run of days starting on the day the adapter was made and marks the selected
 * one. A tap on another day moves the mark and raises DayChanged with that day. The first day is
 * fixed at construction, so the strip does not move on past midnight.
 */
using System;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using SolsaVia.MyGolf.Mobile;

namespace SolsaVia.TeeBooking.Mobile.UI.Adapters
{
    /// <summary>
    /// The strip of days to book on: from today for two weeks, or up to the selected day if it is
    /// later. A tap selects the day and raises DayChanged.
    /// </summary>
    public class DayAdapter : RecyclerView.Adapter
    {
        private const int DayCount = 14;

        public class DayChangedEventArgs : EventArgs
        {
            public DayChangedEventArgs(DateTime date)
            {
                Date = date;
            }

            public DateTime Date { get; }
        }

        private readonly DateTime _firstDay = DateTime.Today;
        private DateTime _selectedDay;

        public DayAdapter(DateTime selectedDate)
        {
            _selectedDay = selectedDate.Date;
        }

        public event EventHandler<DayChangedEventArgs> DayChanged;

        /// <summary>
        /// At least 14 days, or more if the selected day lies further out: a day 20 days ahead
        /// gives 21 rows. A selected day before today gives 14 rows with none marked.
        /// </summary>
        public override int ItemCount => Math.Max(DayCount, (_selectedDay - _firstDay).Days + 1);

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var day = _firstDay.AddDays(position);
            var text = (TextView)holder.ItemView;
            // Abbreviated weekday and day of month, in the current culture.
            text.Text = day.ToString("ddd d");
            text.Selected = day == _selectedDay;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.item_day, parent, false);
            return new DayViewHolder(view, OnItemClick);
        }

        private void OnItemClick(int position)
        {
            var day = _firstDay.AddDays(position);
            if (position < 0 || day == _selectedDay)
                return;

            _selectedDay = day;
            // Everything is redrawn because the row count can change too: with day 20 selected
            // there are 21 rows, and picking day 5 shrinks the strip to 14.
            NotifyDataSetChanged();
            DayChanged?.Invoke(this, new DayChangedEventArgs(day));
        }

        private class DayViewHolder : RecyclerView.ViewHolder
        {
            public DayViewHolder(View itemView, Action<int> handler) : base(itemView)
            {
                itemView.Click += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) handler(AdapterPosition); };
            }
        }
    }
}
