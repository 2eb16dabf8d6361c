/*
 * Lists the clubs the member can check in at, in a single section, and reports taps on clubs that
 * allow a scorecard. SetData swaps in the list and refreshes every row. Each row shows the club
 * name and its prompt text. A click first maps the adapter position to a position in the section,
 * then raises MemberAtClubClicked, but only when the club's CanCreateScorecard is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Bumptech.Glide;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Scorecards;
using Macaron.Widgets;
using static Android.Views.View;
using Debug = System.Diagnostics.Debug;

namespace SolsaVia.MyGolf.Mobile.UI.Scorecards
{
    public class MemberAtClubsAdapter : SectionedAdapter
    {
        /// <summary>
        /// A single section, so each position in the section is an index into _memberAtClubs.
        /// </summary>
        public override int SectionCount => 1;

        public class MemberAtClubArgs : EventArgs
        {
            public CheckInAtClub Club { get; set; }
        }

        /// <summary>
        /// Replaces the list reference, not its contents, and redraws every row; null shows an
        /// empty list.
        /// </summary>
        public void SetData(IList<CheckInAtClub> memberAtClubs)
        {
            _memberAtClubs = memberAtClubs;

            NotifyDataSetChanged();
        }

        private IList<CheckInAtClub> _memberAtClubs;

        private static class ViewType
        {
            public const int MemberAtClubItem = 0;
        }

        private class MemberAtClubViewHolder : RecyclerView.ViewHolder
        {
            public MemberAtClubViewHolder(View itemView, Action<int> handler) : base(itemView)
            {
                itemView.Click += (s, e) =>
                {
                    // Clicks on a row that has no adapter position, for example during a layout
                    // change, are ignored.
                    if (AdapterPosition != RecyclerView.NoPosition)
                    {
                        handler(AdapterPosition);
                    }
                };

                ClubTextView = itemView.FindViewById<TextView>(Resource.Id.ClubText);
                CardNotAllowedText = itemView.FindViewById<TextView>(Resource.Id.CardNotAllowedText);
            }

            public TextView ClubTextView { get; }
            public TextView CardNotAllowedText { get; }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var context = holder.ItemView.Context;

            // Get the section and row indices for the given position.
            var sectionAndRowIndices = GetPositionInSection(position);
            // Item1 is used as the row within the section and Item2 as the section.
            var positionInSection = sectionAndRowIndices.Item1;
            var section = sectionAndRowIndices.Item2;

            // Get the result at the given position.
            if (GetItemViewType(section, positionInSection) == ViewType.MemberAtClubItem)
            {
                var club = _memberAtClubs[positionInSection];
                var memberAtClubViewHolder = (MemberAtClubViewHolder)holder;

                // The prompt text is shown for every club, whether or not it allows a scorecard.
                memberAtClubViewHolder.ClubTextView.Text = club.ClubName;
                memberAtClubViewHolder.CardNotAllowedText.Text = club.Prompt;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var context = parent.Context;
            var inflater = LayoutInflater.FromContext(context);
            var view = inflater.Inflate(Resource.Layout.member_at_club_listitem, parent, false);
            return new MemberAtClubViewHolder(view, OnItemClick);
        }

        public override int GetItemCountInSection(int section)
        {
            // A null list counts as zero rows.
            return _memberAtClubs?.Count() ?? 0;
        }

        public override int GetItemViewType(int section, int positionInSection)
        {
            return ViewType.MemberAtClubItem;
        }

        void OnItemClick(int position)
        {
            // Get the section and row indices for the given position.
            var (positionInSection, _) = GetPositionInSection(position);

            // Get the club for the given position.
            var club = _memberAtClubs[positionInSection];
            // Clubs that cannot create a scorecard are listed but do not raise the event.
            if (!club.CanCreateScorecard)
            {
                return;
            }

            MemberAtClubClicked?.Invoke(this, new MemberAtClubArgs
            {
                Club = club
            });
        }

        /// <summary>
        /// A public delegate field rather than an event; with no subscriber it is null and the
        /// click is dropped.
        /// </summary>
        public EventHandler<MemberAtClubArgs> MemberAtClubClicked;
    }
}
