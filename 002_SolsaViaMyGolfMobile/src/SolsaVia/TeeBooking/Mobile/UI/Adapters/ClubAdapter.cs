/*
 * Feeds one RecyclerView with the whole clubs tab as a single flat list. First comes a header row
 * with the day strip and location, then the clubs with tee times. Only when there are green-fee
 * clubs does a section header and those clubs follow. Last comes a payments row, for a signed-in
 * user with at least one receipt. Row kinds and list indexes are worked out from the current
 * counts on every call, so the lists are replaced only through the setters, which redraw. Taps and
 * day changes leave as events with this adapter as sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities;
using SolsaVia.MyGolf.Mobile;
using SolsaVia.MyGolf.Mobile.UI;

namespace SolsaVia.TeeBooking.Mobile.UI.Adapters
{
    /// <summary>
    /// The clubs tab: the day strip with the search location, the clubs with tee times, the clubs
    /// that take green fees without a booking, and for a signed-in user a row that opens the day's
    /// green-fee payments.
    /// </summary>
    public class ClubAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Club and GreenFeeClub rows share one layout and holder; they differ only in which click
        /// event a tap raises.
        /// </summary>
        private static class ViewType
        {
            public const int Header = 0;
            public const int Club = 1;
            public const int SectionHeader = 2;
            public const int GreenFeeClub = 3;
            public const int ViewPayments = 4;
        }

        public class ItemClickedEventArgs : EventArgs
        {
            public ItemClickedEventArgs(ClubAvailability item)
            {
                Item = item;
            }

            public ClubAvailability Item { get; }
        }

        public class ViewPaymentsClickedEventArgs : EventArgs
        {
        }

        private readonly DayAdapter _dayAdapter;
        private readonly bool _isAuthenticated;
        private IList<ClubAvailability> _clubs;
        private IList<ClubAvailability> _greenFeeClubs;
        private IList<FeePaymentReceipt> _receipts;
        private string _location;

        /// <summary>
        /// The one DayAdapter lives as long as this adapter, so the selected day survives the
        /// header row being recycled.
        /// </summary>
        public ClubAdapter(DateTime date, bool isAuthenticated)
        {
            _isAuthenticated = isAuthenticated;
            _dayAdapter = new DayAdapter(date);
            _dayAdapter.DayChanged += (sender, e) => DayChanged?.Invoke(this, e);
        }

        public event EventHandler<DayAdapter.DayChangedEventArgs> DayChanged;
        public event EventHandler<ItemClickedEventArgs> ItemClicked;
        public event EventHandler<ItemClickedEventArgs> GreenFeeClubItemClicked;
        public event EventHandler<ViewPaymentsClickedEventArgs> ViewGreenFeePaymentItemsClicked;

        private int ClubCount => _clubs?.Count ?? 0;
        private int GreenFeeClubCount => _greenFeeClubs?.Count ?? 0;
        /// <summary>
        /// A null receipt list counts as no receipts, because the lifted comparison with null is
        /// false.
        /// </summary>
        private bool HasPaymentsRow => _isAuthenticated && _receipts?.Count > 0;

        /// <summary>
        /// Example: 3 clubs, 2 green-fee clubs and a payments row give 1 + 3 + (2 + 1) + 1 = 8
        /// rows. With no green-fee clubs the section header is dropped as well, giving 1 + 3 + 0 +
        /// 1 = 5.
        /// </summary>
        public override int ItemCount => 1 + ClubCount + (GreenFeeClubCount > 0 ? GreenFeeClubCount + 1 : 0) + (HasPaymentsRow ? 1 : 0);

        /// <summary>
        /// In the 8-row example, 0 is the header, 1 to 3 are clubs, 4 is the section header, 5 and
        /// 6 are green-fee clubs and 7 is payments. Each check assumes the earlier ranges were
        /// ruled out. With no green-fee clubs, position ClubCount + 1 falls through to the last
        /// check and becomes the payments row.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (position == 0)
                return ViewType.Header;
            if (position <= ClubCount)
                return ViewType.Club;
            if (position == ClubCount + 1 && GreenFeeClubCount > 0)
                return ViewType.SectionHeader;
            return position == ItemCount - 1 && HasPaymentsRow ? ViewType.ViewPayments : ViewType.GreenFeeClub;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var context = holder.ItemView.Context;

            switch (GetItemViewType(position))
            {
                case ViewType.Header:
                    ((DayStripViewHolder)holder).LocationText.Text = _location;
                    break;
                case ViewType.SectionHeader:
                    ((HeaderViewHolder)holder).HeaderText.SetText(Resource.String.clubs_header_green_fee);
                    break;
                case ViewType.ViewPayments:
                    ((HeaderViewHolder)holder).HeaderText.Text = context.GetString(Resource.String.clubs_view_payments, _receipts.Count);
                    break;
                default:
                    var club = GetItem(position);
                    var viewHolder = (ClubViewHolder)holder;
                    viewHolder.NameText.Text = club.Club?.Name;
                    // Without a distance the text is cleared, so a recycled row does not keep an
                    // earlier club's distance.
                    viewHolder.DistanceText.Text = club.Distance.HasValue ? context.GetString(Resource.String.clubs_distance, club.Distance.Value) : null;
                    // Empty parts are skipped before joining, so a price without an annotation
                    // shows alone with no trailing space.
                    viewHolder.PriceText.Text = string.Join(" ", new[] { club.Price, club.PriceAnnotation }.Where(t => !string.IsNullOrEmpty(t)));
                    viewHolder.TimeRangeText.Text = club.TimeRange;
                    break;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.FromContext(parent.Context);

            switch (viewType)
            {
                case ViewType.Header:
                    return new DayStripViewHolder(inflater.Inflate(Resource.Layout.view_day_strip, parent, false), _dayAdapter);
                case ViewType.SectionHeader:
                    return new HeaderViewHolder(inflater.Inflate(Resource.Layout.view_header, parent, false));
                case ViewType.ViewPayments:
                    var paymentsHolder = new HeaderViewHolder(inflater.Inflate(Resource.Layout.item_club_view_payments, parent, false));
                    // The row carries no position because there is at most one payments row.
                    paymentsHolder.ItemView.Click += (sender, e) => ViewGreenFeePaymentItemsClicked?.Invoke(this, new ViewPaymentsClickedEventArgs());
                    return paymentsHolder;
                default:
                    return new ClubViewHolder(inflater.Inflate(Resource.Layout.item_club, parent, false), OnItemClick);
            }
        }

        public void SetAdapterData(IList<ClubAvailability> clubs, IList<ClubAvailability> greenFeeClubs, IList<FeePaymentReceipt> receipts)
        {
            _clubs = clubs;
            _greenFeeClubs = greenFeeClubs;
            _receipts = receipts;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Replaces only the tee-time clubs; green-fee clubs and receipts stay as last set.
        /// </summary>
        public void SetClubs(IList<ClubAvailability> clubs)
        {
            _clubs = clubs;
            NotifyDataSetChanged();
        }

        public void SetLocation(string location)
        {
            _location = location;
            // The header is always position 0, so only that row is rebound.
            NotifyItemChanged(0);
        }

        /// <summary>
        /// Club rows skip the header, so position 1 is _clubs[0]. Green-fee rows also skip the
        /// section header: in the 8-row example, position 5 maps to _greenFeeClubs[5 - 3 - 2],
        /// which is index 0. Only valid for club or green-fee positions.
        /// </summary>
        private ClubAvailability GetItem(int position) =>
            position <= ClubCount ? _clubs[position - 1] : _greenFeeClubs[position - ClubCount - 2];

        /// <summary>
        /// Only club holders call this, so the view type at the tapped position picks between the
        /// two club events.
        /// </summary>
        private void OnItemClick(int position)
        {
            if (position < 0)
                return;

            var e = new ItemClickedEventArgs(GetItem(position));
            if (GetItemViewType(position) == ViewType.Club)
                ItemClicked?.Invoke(this, e);
            else
                GreenFeeClubItemClicked?.Invoke(this, e);
        }

        /// <summary>
        /// The day strip (a horizontal list of days) and the search location, shared with the
        /// tee time list.
        /// </summary>
        internal class DayStripViewHolder : RecyclerView.ViewHolder
        {
            public DayStripViewHolder(View itemView, DayAdapter dayAdapter) : base(itemView)
            {
                var days = itemView.FindViewById<RecyclerView>(Resource.Id.dayRecyclerView);
                days.SetLayoutManager(new LinearLayoutManager(itemView.Context, LinearLayoutManager.Horizontal, false));
                days.SetAdapter(dayAdapter);
                LocationText = itemView.FindViewById<TextView>(Resource.Id.text_location);
            }

            public TextView LocationText { get; }
        }

        /// <summary>
        /// Used for both club kinds.
        /// </summary>
        private class ClubViewHolder : RecyclerView.ViewHolder
        {
            public ClubViewHolder(View itemView, Action<int> handler) : base(itemView)
            {
                itemView.Click += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) handler(AdapterPosition); };
                NameText = itemView.FindViewById<TextView>(Resource.Id.text_club_name);
                DistanceText = itemView.FindViewById<TextView>(Resource.Id.text_distance);
                PriceText = itemView.FindViewById<TextView>(Resource.Id.text_price);
                TimeRangeText = itemView.FindViewById<TextView>(Resource.Id.text_time_range);
            }

            public TextView NameText { get; }
            public TextView DistanceText { get; }
            public TextView PriceText { get; }
            public TextView TimeRangeText { get; }
        }
    }
}
