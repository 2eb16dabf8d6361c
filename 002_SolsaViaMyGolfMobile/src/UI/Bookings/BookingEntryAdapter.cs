/*
 * Feeds a sectioned RecyclerView with one section per player slot, up to the count given to the
 * constructor. Each section lays out a header, an entry row, an optional payee row and a footer.
 * GetItemCountInSection and GetItemViewType work that layout out from whichever data was set last,
 * and OnBindViewHolder asks GetItemViewType again to decide how to fill each recycled holder. Data
 * arrives through the SetBookingEntries overloads, SetErrorMessages and SetFeeUpdating, which
 * store it in fields and notify the RecyclerView. Taps on empty slots and payee rows are turned
 * into section indexes and raised as the ItemClicked and PayeeItemClicked events.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities;
using SolsaVia.MyGolf.Mobile.Utils;
using Macaron.Widgets;
using Math = System.Math;

namespace SolsaVia.MyGolf.Mobile.UI.Bookings
{
    /// <summary>
    /// Uses the developer supplied section and positionInSection to work out the corresponding information 
    /// based on the booking entry and booking data supplied
    /// </summary>
    public class BookingEntryAdapter : SectionedAdapter
    {
        #region Classes
        /// <summary>
        /// Event data for both click events; Position holds the 0-based section index found by
        /// GetSection, not the adapter position of the tapped row.
        /// </summary>
        public class ItemClickedEventArgs : System.EventArgs
        {
            public ItemClickedEventArgs(int position)
            {
                this.Position = position;
            }

            public int Position { get; }
        }

        /// <summary>
        /// Holder for a slot filled by an automatic booking; the inflated layout's root must itself
        /// be a TextView, because the constructor casts the whole item view.
        /// </summary>
        private class AutoBookingEntryViewHolder : RecyclerView.ViewHolder
        {
            public AutoBookingEntryViewHolder(View itemView) : base(itemView)
            {
                this.PlayerText = (TextView) itemView;
            }

            public TextView PlayerText { get; }
        }

        /// <summary>
        /// Holder for a booked slot, caching its player, holes, handicap and fee views plus the
        /// progress bar shown while that slot's fee is being updated.
        /// </summary>
        private class BookingEntryViewHolder : RecyclerView.ViewHolder
        {
            public BookingEntryViewHolder(View itemView) : base(itemView)
            {
                this.FeeText = itemView.FindViewById<TextView>(Resource.Id.text_fee);
                this.HandicapText = itemView.FindViewById<TextView>(Resource.Id.text_handicap);
                this.HolesText = itemView.FindViewById<TextView>(Resource.Id.text_holes);
                this.PlayerText = itemView.FindViewById<TextView>(Resource.Id.text_player);
                this.ProgressBar = itemView.FindViewById<ProgressBar>(Resource.Id.view_fee);
            }

            public TextView FeeText { get; }
            public TextView HandicapText { get; }
            public TextView HolesText { get; }
            public TextView PlayerText { get; }
            public ProgressBar ProgressBar { get; }
        }

        /// <summary>
        /// Holder for the extra payee row; a tap reports the adapter position to the handler, which
        /// OnCreateViewHolder wires to OnPayeeItemClick.
        /// </summary>
        private class BookingEntryPayeeViewHolder : RecyclerView.ViewHolder
        {
            public BookingEntryPayeeViewHolder(View itemView, System.Action<int> handler) : base(itemView)
            {
                // AdapterPosition is NoPosition when the holder is no longer bound to an adapter
                // item, so such taps are dropped instead of being passed on as -1.
                itemView.Click += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) handler(AdapterPosition); };

                this.PlayerText = itemView.FindViewById<TextView>(Resource.Id.text_player);
                this.ProgressBar = itemView.FindViewById<ProgressBar>(Resource.Id.view_fee);
            }

            public TextView PlayerText { get; }
            public ProgressBar ProgressBar { get; }
        }

        /// <summary>
        /// Holder for an unbooked slot; it binds no views and only forwards taps, which
        /// OnCreateViewHolder wires to OnItemClick.
        /// </summary>
        private class EmptyViewHolder : RecyclerView.ViewHolder
        {
            public EmptyViewHolder(View itemView, System.Action<int> handler) : base(itemView)
            {
                itemView.Click += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) handler(AdapterPosition); };
            }
        }

        private class FooterViewHolder : RecyclerView.ViewHolder
        {
            public FooterViewHolder(View itemView) : base(itemView)
            {
                this.FooterText = itemView.FindViewById<TextView>(Resource.Id.text_footer);
            }

            public TextView FooterText { get; }
        }

        /// <summary>
        /// RecyclerView pools holders by these codes, and both OnCreateViewHolder and
        /// OnBindViewHolder branch on them, so each code must stay distinct and map to exactly one
        /// holder class.
        /// </summary>
        internal static class ViewType
        {
            internal const int AutoBookingEntryItem = 0;
            internal const int BookingEntryItem = 1;
            internal const int BookingEntryPayeeItem = 5;
            internal const int EmptyItem = 2;
            internal const int HeaderItem = 3;
            internal const int FooterItem = 4;
        }
        #endregion

        /// <summary>
        /// The player count fixes SectionCount for the adapter's lifetime; sections are 0-based
        /// while entries carry 1-based Index values, so section 0 matches Index 1.
        /// </summary>
        public BookingEntryAdapter(int maxPlayerCount)
        {
            this.SectionCount = maxPlayerCount;
        }

        /// <summary>
        /// A section has header, entry row and footer, plus a payee row when the slot's booking is
        /// editable and its fee allows several payees. Example: section 1 with a booked, editable
        /// Index 2 entry and a fee entry with a FeeId and Amount 25, under a fee with
        /// AllowMultiplePayees, gives 4; drop any one condition and it gives 3. The same test
        /// appears as isMultipleFeeEnabled in GetItemViewType and the two must match, or positions
        /// and view types fall out of step.
        /// </summary>
        public override int GetItemCountInSection(int section)
        {
            var itemCount = 3;

            // check if this section has booking entry
            var entry = _bookingEntries
                ?.SingleOrDefault(e => e.Index == section + 1 && e.Booked);

            // check if this section has fee data
            var feeEntry = _fee?.Entries
                ?.SingleOrDefault(e => e.Index == section + 1);

            // _fee is only read after feeEntry != null, which already means _fee is non-null. When
            // only automatic entries are set, entry stays null and the count stays 3.
            if (entry != null && entry.IsEditable && feeEntry != null && feeEntry.FeeId.HasValue && feeEntry.Amount > 0
                && _fee.AllowMultiplePayees)
            {
                itemCount += 1;
            }

            return itemCount;
        }

        /// <summary>
        /// Position 0 is the header and 3 the footer, which exists only in 4-item sections; 1 is
        /// the entry or empty row; 2 is the payee row, or the footer in 3-item sections.
        /// </summary>
        public override int GetItemViewType(int section, int positionInSection)
        {
            // header
            if (positionInSection == 0)
            {
                return ViewType.HeaderItem;
            }
            // footer
            if (positionInSection == 3)
            {
                return ViewType.FooterItem;
            }

            // A non-null booking list wins; automatic entries are consulted only while no booking
            // list, or a null one, has been set.
            if (_bookingEntries != null)
            {
                var hasBooking = _bookingEntries.Any(e => e.Index == section + 1 && e.Booked);
                var entry = _bookingEntries
                    ?.SingleOrDefault(e => e.Index == section + 1 && e.Booked);

                // check if this section has fee data
                var feeEntry = _fee?.Entries
                    ?.SingleOrDefault(e => e.Index == section + 1);

                var isMultipleFeeEnabled = entry != null && entry.IsEditable && feeEntry != null && feeEntry.FeeId.HasValue && feeEntry.Amount > 0
                    && _fee.AllowMultiplePayees;

                // payee row, otherwise footer
                if (positionInSection == 2)
                {
                    // isMultipleFeeEnabled already needs a booked entry, so this matches the
                    // fourth item counted by GetItemCountInSection.
                    if (hasBooking && isMultipleFeeEnabled) return ViewType.BookingEntryPayeeItem;
                    else return ViewType.FooterItem;
                }

                return hasBooking ? ViewType.BookingEntryItem : ViewType.EmptyItem;
            }
            else
            {
                // An automatic entry marked Deleted counts as an empty slot.
                var hasBooking = _autoBookingEntries?.Any(e => e.Index == section + 1 && !e.Deleted) == true;

                // Automatic slots never have a payee row, so position 2 is their footer.
                if (positionInSection == 2) return ViewType.FooterItem;

                return hasBooking ? ViewType.AutoBookingEntryItem : ViewType.EmptyItem;
            }
        }

        public override int SectionCount { get; }

        /// <summary>
        /// Works out section, position and view type again from the global position, then casts the
        /// holder to the class that OnCreateViewHolder made for that type.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var context = holder.ItemView.Context;
            var (positionInSection, section) = GetPositionInSection(position);
            var viewType = GetItemViewType(section, positionInSection);

            if (viewType == ViewType.AutoBookingEntryItem)
            {
                var viewHolder = (AutoBookingEntryViewHolder) holder;
                var entry = _autoBookingEntries.FirstOrDefault(e => e.Index == section + 1 && !e.Deleted);

                viewHolder.PlayerText.Text = entry?.PlayerName;
            }
            else if (viewType == ViewType.BookingEntryItem)
            {
                var viewHolder = (BookingEntryViewHolder) holder;
                var entry = _bookingEntries.FirstOrDefault(e => e.Index == section + 1 && e.Booked);

                if (entry != null)
                {
                    // When PlayerName is null, the name is built from first and last name through
                    // a format string.
                    viewHolder.PlayerText.Text =
                        entry.PlayerName ?? context.GetString(Resource.String.photo_ball_placeholder_name_format, entry.PlayerFirstName, entry.PlayerLastName);
                    // IsNineHole true gives 9 and false gives 18; null hides the holes text (Gone)
                    // even though 18 is still written into it.
                    viewHolder.HolesText.Text = context.GetString(Resource.String.booking_booked_holes_format,
                        entry.IsNineHole == true ? 9 : 18);
                    viewHolder.HolesText.Visibility = entry.IsNineHole == null ? ViewStates.Gone : ViewStates.Visible;
                    viewHolder.HandicapText.Text = entry.PlayerHandicapText;

                    // The player name is black for editable entries and color_color_16 otherwise.
                    var holeTextColor = context.GetColorStateList(entry.IsEditable ? Android.Resource.Color.Black : Resource.Color.color_color_16);
                    viewHolder.PlayerText.SetTextColor(holeTextColor);
                }

                // _feeUpdatingPosition picks fee or spinner: null shows the fee in every row, a
                // section index shows the spinner only in that section, a negative value shows it
                // in every row. Example: with 2, section 2 gets the spinner and section 1 its fee;
                // with -1 both get the spinner.
                if (_feeUpdatingPosition != section && !(_feeUpdatingPosition < 0))
                {
                    // this row is to show the fee
                    // check if this section has fee data
                    var feeEntry = _fee?.Entries
                        ?.Where(e => e.Index == section + 1)
                        .Select(e => e.Amount * e.Quantity)
                        .SingleOrDefault();

                    // The value is Amount times Quantity of the slot's single fee entry; a slot
                    // with no fee entry gives 0.
                    var feeValue = feeEntry ?? 0;

                    // show (rwd) icon for course/tournament 
                    var feeString = entry.IsEditable
                        ? (Math.Abs(feeValue) < float.Epsilon ? null : feeValue.ToString(context.GetString(Resource.String.booking_booking_fee_amount_format)))
                        : '\uE897'.ToString();

                    // An amount within float.Epsilon of zero leaves feeString null, so editable
                    // rows show blank text instead of a zero amount.
                    if (entry.IsEditable)
                    {
                        viewHolder.FeeText.Text = feeString;
                    }
                    else
                    {
                        // Non-editable rows pass the fixed glyph to
                        // StyleUtil.SetTextMaterialFontIcon rather than setting Text directly.
                        StyleUtil.SetTextMaterialFontIcon(context, viewHolder.FeeText, feeString,
                            '\uE897');
                    }

                    viewHolder.FeeText.Visibility = ViewStates.Visible;

                    // this is an iconfont, cannot style it directly
                    var feeTextColor = context.GetColorStateList(entry.IsEditable ? Resource.Color.color_primary_blue : Resource.Color.color_color_16);
                    viewHolder.FeeText.SetTextColor(feeTextColor);

                    // Invisible, unlike Gone, keeps the hidden view's space in the layout.
                    viewHolder.ProgressBar.Visibility = ViewStates.Invisible;
                }
                else
                {
                    // The spinner takes the fee's place while this slot's fee, or every slot's for
                    // a negative value, is being updated.
                    viewHolder.FeeText.Visibility = ViewStates.Invisible;
                    viewHolder.ProgressBar.Visibility = ViewStates.Visible;
                }
            }
            else if (viewType == ViewType.BookingEntryPayeeItem)
            {
                var viewHolder = (BookingEntryPayeeViewHolder) holder;

                var feeEntry = _fee?.Entries
                    ?.Where(e => e.Index == section + 1)
                    .SingleOrDefault();

                // "ME" is the label unless the charge names another payee that matches an eligible
                // payee.
                viewHolder.PlayerText.Text = "ME";

                if (_fee.AllowMultiplePayees && feeEntry != null && feeEntry.Charge.PayeeKey != "ME")
                {
                    // Other keys are read as player numbers; a key that does not parse leaves
                    // payeeKeyNum at 0 and is looked up as PlayerNo 0.
                    int.TryParse(feeEntry.Charge.PayeeKey, out var payeeKeyNum);
                    var payee = _fee.EligiblePayees.SingleOrDefault(ep => ep.PlayerNo == payeeKeyNum);

                    if (payee != null) viewHolder.PlayerText.Text = payee.Name;
                }
            }
            else if (viewType == ViewType.FooterItem)
            {
                // Messages are keyed by the 1-based slot number; with no message for the slot, or
                // none set at all, the footer text is collapsed (Gone).
                var slotNumber = section + 1;
                var hasErrorMessage = _errorMessages?.ContainsKey(slotNumber) ?? false;

                var viewHolder = (FooterViewHolder) holder;
                viewHolder.FooterText.Visibility = hasErrorMessage ? ViewStates.Visible : ViewStates.Gone;

                if (hasErrorMessage)
                {
                    viewHolder.FooterText.Text = _errorMessages[slotNumber];
                }
            }
            else if (viewType == ViewType.HeaderItem)
            {
                var viewHolder = (HeaderViewHolder) holder;
                // The title is formatted with the 1-based slot number.
                viewHolder.HeaderText.Text = context.GetString(Resource.String.booking_booking_title, section + 1);
            }
        }

        /// <summary>
        /// Inflates one layout per view type; any code not matched above falls through to the
        /// header holder.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.FromContext(parent.Context);

            if (viewType == ViewType.AutoBookingEntryItem)
            {
                var viewHolder = new AutoBookingEntryViewHolder(inflater.Inflate(Resource.Layout.view_booking_entry_m, parent, false));

                return viewHolder;
            }
            if (viewType == ViewType.BookingEntryItem)
            {
                var viewHolder = new BookingEntryViewHolder(inflater.Inflate(Resource.Layout.view_booking_entry_o, parent, false));

                return viewHolder;
            }
            if (viewType == ViewType.EmptyItem)
            {
                // Only empty and payee rows get tap handlers; booked and automatic rows raise no
                // events from this adapter.
                var viewHolder = new EmptyViewHolder(
                    inflater.Inflate(Resource.Layout.view_booking_entry_empty, parent, false), this.OnItemClick);

                return viewHolder;
            }
            if (viewType == ViewType.BookingEntryPayeeItem)
            {
                var viewHolder = new BookingEntryPayeeViewHolder(
                    inflater.Inflate(Resource.Layout.view_booking_entry_payee, parent, false), this.OnPayeeItemClick);

                return viewHolder;
            }

            if (viewType == ViewType.FooterItem)
            {
                var viewHolder = new FooterViewHolder(
                    inflater.Inflate(Resource.Layout.view_booking_entry_footer, parent, false));

                return viewHolder;
            }

            // header view type
            {
                var viewHolder = new HeaderViewHolder(inflater.Inflate(Resource.Layout.view_header, parent, false));

                return viewHolder;
            }
        }

        /// <summary>
        /// Turns the global adapter position into its section and raises ItemClicked with that
        /// section index.
        /// </summary>
        private void OnItemClick(int position)
        {
            var section = this.GetSection(position);

            this.ItemClicked?.Invoke(this, new ItemClickedEventArgs(section));
        }

        /// <summary>
        /// Same conversion for payee rows, raised as PayeeItemClicked.
        /// </summary>
        private void OnPayeeItemClick(int position)
        {
            var section = this.GetSection(position);

            this.PayeeItemClicked?.Invoke(this, new ItemClickedEventArgs(section));
        }

        public event System.EventHandler<ItemClickedEventArgs> ItemClicked;
        public event System.EventHandler<ItemClickedEventArgs> PayeeItemClicked;

        /// <summary>
        /// Stores automatic entries and redraws everything; they are shown only while no booking
        /// list has been set.
        /// </summary>
        public void SetBookingEntries(IList<AutoBookingEntry> entries)
        {
            _autoBookingEntries = entries;
            this.NotifyDataSetChanged();
        }

        /// <summary>
        /// Fee and entries are set together because row counts and payee rows depend on both;
        /// clearing _feeUpdatingPosition makes every booked row show its fee again.
        /// </summary>
        public void SetBookingEntries(IList<BookingEntry> entries, BookingFee fee)
        {
            _fee = fee;
            _bookingEntries = entries;
            _feeUpdatingPosition = null;
            this.NotifyDataSetChanged();
        }

        public void SetErrorMessages(IDictionary<int, string> messages)
        {
            _errorMessages = messages;
            this.NotifyDataSetChanged();
        }

        /// <summary>
        /// The index is a section. A non-negative value refreshes only that section's entry row at
        /// position 1; a negative value redraws everything, since every booked row then shows a
        /// spinner.
        /// </summary>
        public void SetFeeUpdating(int index)
        {
            _feeUpdatingPosition = index;
            if (index >= 0)
            {
                NotifyItemChanged(GetGlobalPosition(index, 1));
            }
            else
            {
                this.NotifyDataSetChanged();
            }
        }

        private IList<AutoBookingEntry> _autoBookingEntries;
        private IList<BookingEntry> _bookingEntries;
        /// <summary>
        /// Keyed by 1-based slot number, read by the footer rows.
        /// </summary>
        private IDictionary<int, string> _errorMessages;
        private BookingFee _fee;
        /// <summary>
        /// Null means no fee update is pending; OnBindViewHolder reads a section index or a
        /// negative value as described there.
        /// </summary>
        private int? _feeUpdatingPosition;
    }
}
