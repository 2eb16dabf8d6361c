/*
 * Lists hole counts as a single section of text rows in a RecyclerView and reports which one was
 * tapped. Each row's click goes from the view holder to OnItemClick with the holder's adapter
 * position, is turned into an index, and is raised as ItemClicked with that count. The rows reuse
 * the club type item layout and its text view.
 */
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities;
using SolsaVia.Events;
using Macaron.Widgets;
using System;
using System.Collections.Generic;

namespace SolsaVia.MyGolf.Mobile.UI.Dashboard {
    public class HolesFilterAdapter : SectionedAdapter {

        /// <summary>
        /// This is a public delegate field, not an event. It is raised from OnItemClick; with no
        /// handler attached, taps do nothing.
        /// </summary>
        public EventHandler<NumberOHolesSelectedEventArgs> ItemClicked;
        private readonly List<int> _numberOfHoles;

        public HolesFilterAdapter(List<int> numberOfHoles) { _numberOfHoles = numberOfHoles; }
        public override int SectionCount => 1;

        /// <summary>
        /// The row count equals the number of counts passed in, so an empty list shows nothing.
        /// </summary>
        public override int GetItemCountInSection(int section) { return _numberOfHoles.Count; }

        public override int GetItemViewType(int section, int positionInSection) { return ViewType.ClubTypeItem; }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) {
            var context = holder.ItemView.Context;

            // In the single section, itemIndex indexes _numberOfHoles directly. The label is the
            // count followed by the result of Plural applied to " Hole[s]" with that same count.
            var (itemIndex, section) = GetPositionInSection(position);

            ((HolesFilterViewHolder)holder).ClubTypeTextView.Text = _numberOfHoles[itemIndex] + " Hole[s]".Plural(_numberOfHoles[itemIndex]);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) {
            return new HolesFilterViewHolder(
                LayoutInflater.FromContext(parent.Context)
                              .Inflate(Resource.Layout.list_item_club_type, parent, false),
                OnItemClick);
        }

        private void OnItemClick(int position) {
            // The same position mapping as in binding keeps the raised count equal to the text in
            // the tapped row.
            var (itemIndex, section) = GetPositionInSection(position);
            ItemClicked?.Invoke(this, new NumberOHolesSelectedEventArgs {
                NumberOfHoles = _numberOfHoles[itemIndex]
            });
        }

        public class HolesFilterViewHolder : RecyclerView.ViewHolder {

            public HolesFilterViewHolder(View itemView, Action<int> itemClickHandler)
                : base(itemView) {
                // Taps on a holder reporting NoPosition, such as one being removed, are dropped.
                itemView.Click += delegate { if (AdapterPosition != RecyclerView.NoPosition) itemClickHandler(AdapterPosition); };
                ClubTypeTextView = itemView.FindViewById<TextView>(Resource.Id.clubTypeCourseName);
            }

            public TextView ClubTypeTextView { get; set; }
        }

        internal static class ViewType {
            internal const int ClubTypeItem = 0;
        }
    }
}
