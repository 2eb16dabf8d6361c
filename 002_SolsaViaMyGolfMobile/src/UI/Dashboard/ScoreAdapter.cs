/*
 * Shows one card per score in a RecyclerView, with a date-and-course line (or a fixed
 * combined-nine label) and the adjusted gross. SetItems swaps in a new list and redraws. Each view
 * holder reports a click by its adapter position. The adapter turns that position into the score's
 * Id and raises ItemClicked.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities;
using Macaron.Utilities;
using SolsaVia.MyGolf.Mobile.Utils;

namespace SolsaVia.MyGolf.Mobile.UI.Dashboard
{
    public class ScoreAdapter : RecyclerView.Adapter
    {
        public class ItemClickedEventArgs : EventArgs
        {
            public ItemClickedEventArgs(int scoreId)
            {
                ScoreId = scoreId;
            }

            public int ScoreId { get; }
        }

        public event EventHandler<ItemClickedEventArgs> ItemClicked;

        private class ItemViewHolder : RecyclerView.ViewHolder
        {
            public ItemViewHolder(View itemView, Action<int> handler) : base(itemView)
            {
                // AdapterPosition is NoPosition while a row is being removed or rebound, so such
                // clicks are dropped instead of indexing the list with -1.
                itemView.Click += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) handler(AdapterPosition); }; 

                DateTextView = itemView.FindViewById<TextView>(Resource.Id.date_textView);
                ScoreTextView = itemView.FindViewById<ScoreTextView>(Resource.Id.score_textView);
            }

            public TextView DateTextView { get; }

            public ScoreTextView ScoreTextView { get; }
        }

        /// <summary>
        /// Kept by reference, not copied; null until SetItems, and ItemCount treats null as an
        /// empty list.
        /// </summary>
        private IList<Score> _items;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var context = holder.ItemView.Context;

            var score = _items[position];

            var itemViewHolder = (ItemViewHolder)holder;

            // Combined cards and undated scores get no date line. Otherwise the formatted date
            // ends in a newline so the course name sits on the next line.
            var dateString = (score.IsCombined || !score.PlayDate.HasValue)
                ? null
                : context.GetString(Resource.String.scorecard_card_popup, score.PlayDate.Value.ToAppTime().ToJavaDate()) + System.Environment.NewLine;

            if (score.IsCombined)
            { 
                itemViewHolder.DateTextView.Text = context.GetString(Resource.String.scorecard_combined_nine_card);
            }
            else
            { 
                itemViewHolder.DateTextView.Text = dateString + score.Course.Name;
            }

            itemViewHolder.ScoreTextView.Text = score.AdjustedGross.ToString();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.FromContext(parent.Context)
                .Inflate(Resource.Layout.card_score, parent, false);
            
            return new ItemViewHolder(view, OnItemClicked);
        }

        /// <summary>
        /// Reports zero rows before any list is set, so OnBindViewHolder is never asked to read a
        /// null list.
        /// </summary>
        public override int ItemCount => _items?.Count ?? 0;

        public void SetItems(IList<Score> items)
        {
            _items = items;
            // Reports no finer change, so every visible row is rebound.
            NotifyDataSetChanged();
        }

        private void OnItemClicked(int position)
        {
            // Passes the score's Id rather than the position, so listeners don't depend on list
            // order.
            ItemClicked?.Invoke(this, new ItemClickedEventArgs(_items[position].Id));
        }
    }
}
