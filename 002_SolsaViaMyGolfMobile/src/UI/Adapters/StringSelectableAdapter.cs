/*
 * Shows a fixed list of strings in a RecyclerView and marks a row as selected when its position is
 * in the base class's SelectedPositions. A tap passes the row's adapter position to the base
 * class's OnItemSelected.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Macaron.Widgets;

namespace SolsaVia.MyGolf.Mobile.UI.Adapters
{
    /// <summary>
    /// A list of texts of which one can be selected.
    /// </summary>
    public class StringSelectableAdapter : SelectableAdapter
    {
        private readonly IList<string> _items;

        /// <summary>
        /// Keeps the caller's list as given; a null list shows no rows.
        /// </summary>
        public StringSelectableAdapter(IList<string> items)
        {
            _items = items;
        }

        public override int ItemCount => _items?.Count ?? 0;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var text = (TextView)holder.ItemView;
            text.Text = _items[position];
            // The Selected state lets the row layout style the chosen row, and it is set on every
            // bind so a reused view does not keep an old row's state.
            text.Selected = SelectedPositions.Contains(position);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.item_selectable_string, parent, false);
            return new ItemViewHolder(view, OnItemSelected);
        }

        private class ItemViewHolder : RecyclerView.ViewHolder
        {
            public ItemViewHolder(View itemView, Action<int> handler) : base(itemView)
            {
                // Taps during a rebind, when the position is NoPosition, are ignored.
                itemView.Click += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) handler(AdapterPosition); };
            }
        }
    }
}
