/*
 * Shows a list of message categories, one row per category, with a title and a switch whose text
 * is the category description and whose state is its Enabled flag. SetCategories keeps the
 * caller's list and redraws every row. Each view holder wires its switch to OnItemChecked with the
 * row's current position. That handler writes the new state back into the list item and raises
 * ItemChecked with the category id.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities;
using Square.Picasso;

namespace SolsaVia.MyGolf.Mobile.UI.Notifications
{
    public class CategoryAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Held by reference, not copied, so the Enabled values written in OnItemChecked show up in
        /// the caller's own list.
        /// </summary>
        private IList<MessageCategoryInfo> _categories;
        public event EventHandler<ItemCheckedEventArgs> ItemChecked;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var category = _categories[position];
            var itemHolder = (ItemViewHolder) holder;

            itemHolder.CategorySwitch.Checked = category.Enabled;
            itemHolder.CategoryTitleTextView.Text = category.Category.Name;
            itemHolder.CategorySwitch.Text = category.Category.Description;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.messge_category_cell, parent, false);

            // Passing OnItemChecked as the callback makes every created row report switch changes
            // back to this adapter.
            return new ItemViewHolder(view, OnItemChecked);
        }

        /// <summary>
        /// Zero until SetCategories gives a list, so an adapter with no categories shows no rows.
        /// </summary>
        public override int ItemCount => _categories?.Count ?? 0;

        public void SetCategories(IList<MessageCategoryInfo> categories)
        {
            _categories = categories;
            NotifyDataSetChanged();
        }

        private void OnItemChecked(int position, bool @checked)
        {
            var handler = ItemChecked;
            // With no subscriber the item's Enabled is left as it was and nothing is raised.
            if (handler == null)
                return;

            var item = _categories[position];
            item.Enabled = @checked;
            handler(this, new ItemCheckedEventArgs(item.Category.Id, item.Enabled));
        }

        #region ItemViewHolder

        private class ItemViewHolder : RecyclerView.ViewHolder
        {
            public ItemViewHolder(View itemView, Action<int, bool> checkHandler) : base(itemView)
            {
                CategoryTitleTextView = itemView.FindViewById<TextView>(Resource.Id.itemTitle);
                CategorySwitch = itemView.FindViewById<Switch>(Resource.Id.itemSwitch);
                // AdapterPosition is read when the switch changes, not when the holder is made, so
                // a recycled holder reports the row it shows now.
                CategorySwitch.CheckedChange += (sender, e) => checkHandler(AdapterPosition, e.IsChecked);
            }

            public Switch CategorySwitch { get; }

            public TextView CategoryTitleTextView { get; }
        }
        #endregion

        /// <summary>
        /// Carries the category id rather than the row position, so handlers need no access to the
        /// list.
        /// </summary>
        public class ItemCheckedEventArgs : EventArgs
        {
            public ItemCheckedEventArgs(int categoryId, bool @checked)
            {
                CategoryId = categoryId;
                Checked = @checked;
            }

            public int CategoryId { get; }
            public bool Checked { get; }
        }
    }
}
