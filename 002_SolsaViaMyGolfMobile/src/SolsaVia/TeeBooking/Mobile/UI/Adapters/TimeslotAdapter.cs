/*
 * Shows the tee times of one day, each with its time, the player names allowed to be shown, free
 * places and fee; a tap raises ItemClicked. When a filter list is given, two header rows come
 * first. One is the day strip, whose day changes are re-raised as DayChanged. The other is the
 * filter row, whose radio groups report new picks as FilterChanged. The adapter only reads the
 * filter list, so the checked buttons follow whatever the list holds at the next bind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities;
using SolsaVia.MyGolf.Mobile;

namespace SolsaVia.TeeBooking.Mobile.UI.Adapters
{
    /// <summary>
    /// Tee times of a day. With filters, the list starts with the day strip and the filter row: a
    /// member filters by all, friends' or members-only times (one filter), anyone else by player
    /// count, special or regular times and round length (three filters). Each filter holds the id
    /// of its checked button.
    /// </summary>
    public class TimeslotAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// DayStrip and Filters equal the positions of the two header rows, so GetItemViewType
        /// returns the position itself for headers.
        /// </summary>
        private static class ViewType
        {
            public const int DayStrip = 0;
            public const int Filters = 1;
            public const int Timeslot = 2;
        }

        public class FilterChangedEventArgs : EventArgs
        {
            public FilterChangedEventArgs(int index, int filterId)
            {
                Index = index;
                FilterId = filterId;
            }

            public int Index { get; }
            public int FilterId { get; }
        }

        public class ItemClickedEventArgs : EventArgs
        {
            public ItemClickedEventArgs(Timeslot item)
            {
                Item = item;
            }

            public Timeslot Item { get; }
        }

        private readonly DayAdapter _dayAdapter;
        /// <summary>
        /// Holds one checked button id per visible group, in group order, so it needs one entry for
        /// a member and three otherwise. Null turns both headers off.
        /// </summary>
        private readonly IList<int> _filters;
        private readonly bool _isMember;
        private IList<Timeslot> _timeslots;

        public TimeslotAdapter(bool isMember, DateTime date, IList<int> filters)
        {
            _isMember = isMember;
            _filters = filters;
            if (filters != null)
            {
                _dayAdapter = new DayAdapter(date);
                _dayAdapter.DayChanged += (sender, e) => DayChanged?.Invoke(this, e);
            }
        }

        public event EventHandler<DayAdapter.DayChangedEventArgs> DayChanged;
        public event EventHandler<FilterChangedEventArgs> FilterChanged;
        public event EventHandler<ItemClickedEventArgs> ItemClicked;

        private int HeaderCount => _filters == null ? 0 : 2;

        public override int ItemCount => HeaderCount + (_timeslots?.Count ?? 0);

        public override int GetItemViewType(int position) => position < HeaderCount ? position : ViewType.Timeslot;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var context = holder.ItemView.Context;
            var viewType = GetItemViewType(position);

            if (viewType == ViewType.Filters)
            {
                // Check runs only where the group differs from the list. The CheckedChange it
                // raises reaches OnFilterChecked with the id already in the list, so nothing is
                // raised.
                var groups = ((FiltersViewHolder)holder).Groups;
                for (var i = 0; i < groups.Count; i++)
                    if (groups[i].CheckedRadioButtonId != _filters[i])
                        groups[i].Check(_filters[i]);
            }
            else if (viewType == ViewType.Timeslot)
            {
                var timeslot = _timeslots[position - HeaderCount];
                var viewHolder = (TimeslotViewHolder)holder;
                // Example: a slot for 4 with 3 entries has 1 free place. A missing entry list
                // counts as none booked.
                var free = timeslot.MaxPlayerCount - (timeslot.Entries?.Count ?? 0);
                viewHolder.TimeText.Text = timeslot.Time.ToString("HH:mm");
                // Players who do not allow their name are left out, so fewer names than bookings
                // can show.
                viewHolder.PlayersText.Text = string.Join(", ", timeslot.Entries?.Where(e => e.IsPlayerNameAllowed).Select(e => e.PlayerName) ?? Enumerable.Empty<string>());
                viewHolder.FreeText.Text = context.GetString(Resource.String.timeslots_free_places, free, timeslot.MaxPlayerCount);
                // Without a fee the text is cleared so a recycled row shows none.
                viewHolder.FeeText.Text = timeslot.Fee.HasValue ? timeslot.Fee.Value.ToString(context.GetString(Resource.String.booking_booking_fee_amount_format)) : null;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.FromContext(parent.Context);

            if (viewType == ViewType.DayStrip)
                return new ClubAdapter.DayStripViewHolder(inflater.Inflate(Resource.Layout.view_day_strip, parent, false), _dayAdapter);
            if (viewType == ViewType.Filters)
                return new FiltersViewHolder(inflater.Inflate(Resource.Layout.view_timeslot_filters, parent, false), _isMember, OnFilterChecked);

            return new TimeslotViewHolder(inflater.Inflate(Resource.Layout.item_timeslot, parent, false), OnItemClick);
        }

        public void SetTimeslots(IList<Timeslot> timeslots)
        {
            _timeslots = timeslots;
            NotifyDataSetChanged();
        }

        private void OnFilterChecked(int index, int filterId)
        {
            // An id of zero or less, such as the -1 a RadioGroup reports when cleared, is ignored;
            // so is a pick equal to the current filter.
            if (filterId > 0 && _filters[index] != filterId)
                FilterChanged?.Invoke(this, new FilterChangedEventArgs(index, filterId));
        }

        private void OnItemClick(int position)
        {
            // Taps on the header rows raise nothing.
            if (position >= HeaderCount)
                ItemClicked?.Invoke(this, new ItemClickedEventArgs(_timeslots[position - HeaderCount]));
        }

        private class FiltersViewHolder : RecyclerView.ViewHolder
        {
            public FiltersViewHolder(View itemView, bool isMember, Action<int, int> handler) : base(itemView)
            {
                var member = itemView.FindViewById<RadioGroup>(Resource.Id.filterGroupMember);
                var others = new[] { Resource.Id.filterGroupPlayers, Resource.Id.filterGroupType, Resource.Id.filterGroupHoles }
                    .Select(id => itemView.FindViewById<RadioGroup>(id)).ToList();

                member.Visibility = isMember ? ViewStates.Visible : ViewStates.Gone;
                others.ForEach(group => group.Visibility = isMember ? ViewStates.Gone : ViewStates.Visible);
                // Groups holds only the visible groups, so its indexes line up with the filter
                // list.
                Groups = isMember ? new List<RadioGroup> { member } : others;

                for (var i = 0; i < Groups.Count; i++)
                {
                    // Copied on each pass so every handler reports its own group; a for-loop
                    // variable is shared by all the closures that capture it.
                    var index = i;
                    Groups[i].CheckedChange += (sender, e) => handler(index, e.CheckedId);
                }
            }

            public IList<RadioGroup> Groups { get; }
        }

        private class TimeslotViewHolder : RecyclerView.ViewHolder
        {
            public TimeslotViewHolder(View itemView, Action<int> handler) : base(itemView)
            {
                itemView.Click += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) handler(AdapterPosition); };
                TimeText = itemView.FindViewById<TextView>(Resource.Id.text_time);
                PlayersText = itemView.FindViewById<TextView>(Resource.Id.text_players);
                FreeText = itemView.FindViewById<TextView>(Resource.Id.text_free);
                FeeText = itemView.FindViewById<TextView>(Resource.Id.text_fee);
            }

            public TextView TimeText { get; }
            public TextView PlayersText { get; }
            public TextView FreeText { get; }
            public TextView FeeText { get; }
        }
    }
}
