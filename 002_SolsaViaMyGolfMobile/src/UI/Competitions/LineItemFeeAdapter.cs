/*
 * Binds one row per player entry of a registration state, showing the player's name, green-fee
 * description, entry fee and green fee; amounts that are zero or absent leave their label empty.
 */
using System;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities.Competitions;

namespace SolsaVia.MyGolf.Mobile.UI.Competitions {
    public class LineItemFeeAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// This is held by reference, so the row count and each row's data are read from its
        /// Entries list whenever the list asks for them.
        /// </summary>
        private readonly EventRegistrationState _bookingState;

        public LineItemFeeAdapter(EventRegistrationState bookingState)
        {
            _bookingState = bookingState;
        }

        /// <summary>
        /// Looks up the four row labels once, when the row view is created, so that binding only
        /// has to set text.
        /// </summary>
        class LineItemFeeViewHolder : RecyclerView.ViewHolder
        {
            public LineItemFeeViewHolder(View itemView) : base(itemView)
            {
                FeeText = itemView.FindViewById<TextView>(Resource.Id.fee);
                GreenFeeText = itemView.FindViewById<TextView>(Resource.Id.greenFee);
                GreenFeeDescriptionText = itemView.FindViewById<TextView>(Resource.Id.greenFeeDescription);
                PlayerText = itemView.FindViewById<TextView>(Resource.Id.player);
            }

            public TextView FeeText { get; }
            public TextView GreenFeeDescriptionText { get; }
            public TextView GreenFeeText { get; }
            public TextView PlayerText { get; }
        }

        public override int ItemCount => _bookingState.Entries.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = (LineItemFeeViewHolder)holder;
            var playerEntry = _bookingState.Entries[position];

            viewHolder.PlayerText.Text = playerEntry.Name;
            viewHolder.GreenFeeDescriptionText.Text = playerEntry.GreenFee?.Description;
            // Amounts are converted to float for display, and a missing amount counts as 0. Any
            // value within float.Epsilon of zero clears the label instead of printing 0. For
            // example, an entry amount of 15 shows "Entry fee(s)", the currency symbol and 15.
            float entryFee = (float)(playerEntry.Amount ?? 0);
            viewHolder.FeeText.Text = Math.Abs(entryFee) < float.Epsilon ? null : string.Format("Entry fee(s) {0} {1}", BaseApp.Profile.CurrencySymbol, entryFee);
            // A missing green fee or green-fee amount is treated as 0, which hides the green-fee
            // label, just as a missing green fee leaves the description empty.
            float greenFee = (float)(playerEntry.GreenFee?.Amount ?? 0m);
            viewHolder.GreenFeeText.Text = Math.Abs(greenFee) < float.Epsilon ? null : string.Format("{0} {1}", BaseApp.Profile.CurrencySymbol, greenFee);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // The row is inflated without attaching it to the parent, because the RecyclerView
            // adds the row itself.
            return new LineItemFeeViewHolder(LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.list_item_compentry_fee, parent, false));
        }
    }
}
