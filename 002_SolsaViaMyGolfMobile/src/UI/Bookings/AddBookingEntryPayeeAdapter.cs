/*
 * A one-section RecyclerView adapter lists payees by name and reports a tapped row as its index
 * within the section. OnCreateViewHolder inflates each row and passes OnItemClick to the holder. A
 * row click sends the holder's flat adapter position, and OnItemClick converts it with
 * GetPositionInSection before raising ItemClicked. SetData swaps in a new list and redraws all
 * rows.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities;
using Macaron.Widgets;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using Button = AndroidX.AppCompat.Widget.AppCompatButton;

namespace SolsaVia.MyGolf.Mobile.UI.Bookings
{
    public class AddBookingEntryPayeeAdapter : SectionedAdapter
    {
        private IList<Payee> _payees;
        private int? _feeUpdatingPosition;

        public AddBookingEntryPayeeAdapter(IList<Payee> payees, int? position) : base()
        {
            _payees = payees;
            _feeUpdatingPosition = position;
        }

        public override int SectionCount => 1;

        public override int GetItemCountInSection(int section)
        {
            // A null payee list gives zero rows, so the view stays empty instead of throwing.
            return _payees?.Count ?? 0;
        }

        public override int GetItemViewType(int section, int positionInSection)
        {
            // Every section falls through to the payee row type, so the single view holder class
            // created below fits every row.
            switch (section)
            {
                default:
                    return ViewType.BookingEntryPayeeItem;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The flat position is turned into an index within the section, and with only one
            // section that index can be used directly on _payees.
            var (positionInSection, _) = GetPositionInSection(position);
            var viewHolder = (BookingEntryPayeeViewHolder)holder;
            viewHolder.PlayerText.Text = _payees[positionInSection].Name;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new BookingEntryPayeeViewHolder(LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.AddBookingEntryPayeeItem, parent, false), OnItemClick);
        }

        private void OnItemClick(int position)
        {
            var (positionInSection, _) = GetPositionInSection(position);
            // Copying the event to a local before the null check means a subscriber leaving
            // between the check and the call cannot cause a null invoke.
            var handler = ItemClicked;
            handler?.Invoke(this, new ItemClickedEventArgs(positionInSection));
        }

        public event EventHandler<ItemClickedEventArgs> ItemClicked;

        public class ItemClickedEventArgs : EventArgs
        {
            public ItemClickedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }

        private class BookingEntryPayeeViewHolder : RecyclerView.ViewHolder
        {
            public BookingEntryPayeeViewHolder(View itemView, Action<int> handler) : base(itemView)
            {
                // AdapterPosition is NoPosition while a row is being removed or before it is laid
                // out, so clicks in that state are dropped.
                itemView.Click += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) handler(AdapterPosition); };
                PlayerText = itemView.FindViewById<TextView>(Resource.Id.playerText);
            }

            public TextView PlayerText { get; }
        }

        internal static class ViewType
        {
            internal const int BookingEntryPayeeItem = 0;
            internal const int EmailFieldItem = 1;
            internal const int EmptyItem = 2;
            internal const int HeaderItem = 3;
            internal const int FooterItem = 4;
        }
        public void SetData(IList<Payee> payees, int position)
        {
            _payees = payees;
            _feeUpdatingPosition = position;
            // Every visible row is rebound against the new list, since the whole list may differ.
            NotifyDataSetChanged();
        }
    }
}
