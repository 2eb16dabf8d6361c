/*
 * Lists facility types as a single section of text rows in a RecyclerView and reports which one
 * was tapped. Each row's click goes from the view holder to OnItemClick with the holder's adapter
 * position, is turned into an index into the list, and is raised as ItemClicked with that facility
 * type. The list given to the constructor is used as is for both the count and the row text.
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
    public class FacilityTypesAdapter : SectionedAdapter {

        /// <summary>
        /// This is a public delegate field, not an event. It is raised from OnItemClick; with no
        /// handler attached, taps do nothing.
        /// </summary>
        public EventHandler<FacilityTypeSelectedEventArgs> ItemClicked;
        private readonly List<FacilityType> _facilityTypes;

        public FacilityTypesAdapter(List<FacilityType> facilityTypes) { _facilityTypes = facilityTypes; }
        /// <summary>
        /// With one section, the index inside the section returned by GetPositionInSection is the
        /// index into _facilityTypes.
        /// </summary>
        public override int SectionCount => 1;

        /// <summary>
        /// An empty list gives zero rows, so OnItemClick can never be reached.
        /// </summary>
        public override int GetItemCountInSection(int section) { return _facilityTypes.Count; }

        public override int GetItemViewType(int section, int positionInSection) { return ViewType.ClubTypeItem; }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) {
            var context = holder.ItemView.Context;

            // Only the index within the section is used; the section is ignored because there is
            // just one.
            var (itemIndex, section) = GetPositionInSection(position);

            ((FacilityTypeViewHolder)holder).ClubTypeTextView.Text = _facilityTypes[itemIndex].Name;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) {
            return new FacilityTypeViewHolder(
                LayoutInflater.FromContext(parent.Context)
                              .Inflate(Resource.Layout.list_item_club_type, parent, false),
                OnItemClick);
        }

        private void OnItemClick(int position) {
            // The position is mapped the same way as in OnBindViewHolder, so the raised type
            // matches the text that was shown in the row.
            var (itemIndex, section) = GetPositionInSection(position);
            ItemClicked?.Invoke(this, new FacilityTypeSelectedEventArgs {
                FacilityType = _facilityTypes[itemIndex]
            });
        }

        public class FacilityTypeViewHolder : RecyclerView.ViewHolder {

            public FacilityTypeViewHolder(View itemView, Action<int> itemClickHandler)
                : base(itemView) {
                // A holder being removed or not yet laid out reports NoPosition, and those taps
                // are dropped instead of being looked up in the list.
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
