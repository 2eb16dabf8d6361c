/*
 * Feeds an Android RecyclerView with a round-setup list in sections: the main player, the
 * playing-partner slots and, when the scorecard has registered competitions, a competitions list,
 * each framed by a header row and a footer row. The sectioned base class turns flat adapter
 * positions into section and in-section positions, which GetItemCountInSection and GetItemViewType
 * use to decide which kind of row sits where. OnCreateViewHolder inflates the matching layout, and
 * OnBindViewHolder fills it from the shared scorecard and the per-section error messages. Taps on
 * empty slots and on a competition's edit-team button are turned back into in-section positions
 * and raised as ItemClicked or SelectTeamPartnerClicked.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.Utils;
using Macaron.Widgets;
using Scorecard = SolsaVia.Core.Entities.Scorecards.Scorecard;


namespace SolsaVia.MyGolf.Mobile.UI.Scorecards
{
    internal class RoundSetupAdapter : SectionedAdapter
    {
        /// <summary>
        /// Row kinds returned by GetItemViewType and matched in OnCreateViewHolder and
        /// OnBindViewHolder, so each value must map to exactly one layout.
        /// </summary>
        internal static class ViewType
        {
            internal const int PlayerItem = 0;
            internal const int EmptyItem = 1;
            internal const int HeaderItem = 2;
            internal const int FooterItem = 3;
            internal const int CompetitionItem = 4;
        }

        /// <summary>
        /// Source for every row; replaced through SetScorecard.
        /// </summary>
        private Scorecard _scorecard;
        /// <summary>
        /// Footer messages keyed by section index; it starts empty, so no footer shows text until
        /// SetErrorMessages is called.
        /// </summary>
        private IDictionary<int, string> _errorMessages;

        public event EventHandler<ItemClickedEventArgs> ItemClicked;

        public EventHandler<PartnerSelectedEventArgs> SelectTeamPartnerClicked;

        /// <summary>
        /// Whether user is allowed to select team partner(s)
        /// or the entry is added already in another scorecard (can't be changed)
        /// </summary>
        private bool AllowSelectTeamPartner => _scorecard.ScorecardSettings?.AllowSelectTeamPartner ?? true;

        public RoundSetupAdapter(Scorecard scorecard)
        {
            _scorecard = scorecard;
            _errorMessages = new Dictionary<int, string>();
        }

        /// <summary>
        /// Two fixed sections (main player, partners) plus a third only when at least one
        /// competition is registered, so the count is 2 or 3.
        /// </summary>
        public override int SectionCount => 2 + (RegisteredCompetitionsCount > 0 ? 1 : 0);

        /// <summary>
        /// Worked counts: section 0 is always 3 rows; section 1 with 3 allowed partners is 5 rows
        /// (header, three slots, footer), or just 2 in a one-scorecard-per-team competition;
        /// section 2 with 2 competitions is 4 rows.
        /// </summary>
        public override int GetItemCountInSection(int section)
        {
            var itemCount = 2; // Header + Footer
            if (section == 0)
            {
                // Main player
                itemCount += 1;
            }
            else if (section == 1)
            {
                // No of slots available - 1 (main player) + 1 (footer)
                itemCount += _scorecard.IsInOneScorecardPerTeamCompetition ? 0 : _scorecard.GetMaxAllowedPartners();
            }
            else if (section == 2)
            {
                // Additional competitions that can be added
                itemCount += RegisteredCompetitionsCount;
            }
            return itemCount;
        }

        /// <summary>
        /// Position 0 of every section is the header; section 0 falls through to the final else
        /// branch.
        /// </summary>
        public override int GetItemViewType(int section, int positionInSection)
        {
            var itemCountInSection = GetItemCountInSection(section);

            if (positionInSection == 0)
            {
                return ViewType.HeaderItem;
            }
            else if (section == 1)
            {
                // Players
                if (positionInSection == itemCountInSection - 1)
                {
                    return ViewType.FooterItem;
                }
                // The in-section position doubles as the partner's player number, so a filled slot
                // shows the player and an open slot shows the tappable empty row.
                return _scorecard.PlayerExists(positionInSection) ? ViewType.PlayerItem : ViewType.EmptyItem;
            }
            else if (section == 2)
            {
                // Competitions
                if (positionInSection == itemCountInSection - 1)
                {
                    return ViewType.FooterItem;
                }
                return ViewType.CompetitionItem;
            }
            else
            {
                // Main player section: footer last, otherwise the player (or "add" prompt without a scorecard)
                if (positionInSection == 2)
                {
                    return ViewType.FooterItem;
                }
                // Section 0 has rows 0 to 2, so only position 1 reaches here, and it shows the add
                // row while no scorecard is set.
                return _scorecard == null ? ViewType.EmptyItem : ViewType.PlayerItem;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var context = holder.ItemView.Context;

            // Figure out which section, and what item in the section it is
            (int positionInSection, int section) = GetPositionInSection(position);

            // Recomputed here with the same rules so the holder cast below matches the holder
            // OnCreateViewHolder built for this position.
            var viewType = GetItemViewType(section, positionInSection);

            if (viewType == ViewType.PlayerItem)
            {
                // Player item
                var viewHolder = (RoundSetupPlayerViewHolder)holder;

                // Player number 0 is the main player; a partner slot at in-section position 2
                // reads player number 2.
                Scorecard.ScoreEntryRec entry = (section == 0)
                    ? _scorecard.GetEntryByPlayerNumber(0)
                    : _scorecard.GetEntryByPlayerNumber(positionInSection);

                // With no entry the recycled views keep whatever they showed before.
                if (entry != null)

                {
                    viewHolder.PlayerText.Text = entry.PlayerName;
                    // Assigning null clears handicap text left on a recycled view when the course
                    // is not WHS rated or no handicap text exists.
                    viewHolder.HandicapText.Text = _scorecard.IsWHSRatedCourse && entry.CourseHandicapText != null ?
                                                        context.GetString(Resource.String.course_handicap_format, entry.CourseHandicapText) : null;
                    viewHolder.TeeText.Text = entry.MarkerName;

                    viewHolder.PlayerTypeText.Text = entry.IsGuest ? context.GetString(Resource.String.guest) : "";
                    viewHolder.PlayerTypeText.Visibility = entry.IsGuest ? ViewStates.Visible : ViewStates.Gone;
                }
            }
            else if (viewType == ViewType.FooterItem)
            {
                // Footer. Show error messages.
                var showMessage = _errorMessages?.ContainsKey(section) ?? false;
                var viewHolder = (FooterViewHolder)holder;
                // Visibility is set on every bind because a recycled footer may still hold another
                // section's message.
                viewHolder.FooterText.Visibility = showMessage ? ViewStates.Visible : ViewStates.Gone;
                if (showMessage)
                {
                    viewHolder.FooterText.Text = _errorMessages[section];
                }
            }
            else if (viewType == ViewType.HeaderItem)
            {
                var viewHolder = (HeaderViewHolder)holder;

                if (section == 0)
                {
                    viewHolder.HeaderText.Text = context.GetString(Resource.String.my_round);
                }
                else if (section == 1)
                {
                    // In a one-scorecard-per-team competition the partners header shows the reason
                    // adding partners is disabled instead of the usual title.
                    viewHolder.HeaderText.Text = _scorecard.IsInOneScorecardPerTeamCompetition
                        ? _scorecard?.ScorecardSettings?.AddPlayingPartnersOptionDisabledReason
                        : context.GetString(Resource.String.playing_partners);
                }
                else if (section == 2)
                {
                    viewHolder.HeaderText.Text = context.GetString(Resource.String.competitions);
                }
            }
            else if (viewType == ViewType.CompetitionItem)
            {
                // Minus one skips the header, so in-section position 1 reads
                // RegisteredCompetitions[0].
                var competition = _scorecard.RegisteredCompetitions[positionInSection - 1];
                var viewHolder = (CompetitionViewHolder)holder;
                viewHolder.CompetitionNameTextView.Text = competition.Name;
                // A multi-round competition shows its round number; a single round shows its date
                // in parentheses as day/month/year.
                viewHolder.CompetitionRoundTextView.Text = competition.IsMultiRound ?
                    $"Round {competition.RoundNo}" : $"({competition.RoundDate:dd/MM/yyyy})";

                // The button appears only for team competitions, while enabling, label and colour
                // all follow AllowEditTeam.
                viewHolder.SelectPartnerButton.Visibility = CompetitionEntryHelper.IsTeamCompetition(competition) ? ViewStates.Visible : ViewStates.Gone;
                viewHolder.SelectPartnerButton.Enabled = competition.AllowEditTeam;
                viewHolder.SelectPartnerButton.Text =
                    context.GetString(competition.AllowEditTeam ? Resource.String.action_edit_team : Resource.String.action_edit_team_disabled);
                // Colour is read from Enabled, set just above, so the greyed look matches the
                // disabled state.
                viewHolder.SelectPartnerButton.SetTextColor(AndroidX.Core.Content.ContextCompat
                    .GetColorStateList(context, viewHolder.SelectPartnerButton.Enabled ? Resource.Color.text_color : Resource.Color.control_normal));

                viewHolder.TeamNameTextView.Text = competition.Team?.TeamName;
            }
        }

        /// <summary>
        /// Each view type gets its own holder; the click handlers are passed in here so holders
        /// report only positions.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            LayoutInflater inflater = LayoutInflater.From(parent.Context);
            if (viewType == ViewType.PlayerItem)
            {
                return new RoundSetupPlayerViewHolder(inflater.Inflate(Resource.Layout.layout_round_setup_edit_player_item, parent, false));
            }
            if (viewType == ViewType.EmptyItem)
            {
                return new EmptyViewHolder(inflater.Inflate(Resource.Layout.layout_round_setup_empty_item, parent, false), OnItemClick);
            }

            if (viewType == ViewType.FooterItem)
            {
                // Footer
                var footerView = inflater.Inflate(Resource.Layout.card_footer_view, parent, false);
                return new FooterViewHolder(footerView);
            }

            if (viewType == ViewType.CompetitionItem)
            {
                var competitionView = inflater.Inflate(Resource.Layout.layout_round_setup_competition_item, parent, false);
                return new CompetitionViewHolder(competitionView, OnSelectTeamPartnerClick);
            }

            // HeaderItem, and any value not matched above, gets the header layout.
            var headerView = inflater.Inflate(Resource.Layout.list_header_standard, parent, false);
            return new HeaderViewHolder(headerView);
        }

        /// <summary>
        /// A new scorecard can change section and row counts, so the whole list is redrawn rather
        /// than single rows.
        /// </summary>
        public void SetScorecard(Scorecard scorecard)
        {
            _scorecard = scorecard;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Keys must be section indexes (0 to 2) for messages to appear in the matching footer.
        /// </summary>
        public void SetErrorMessages(IDictionary<int, string> messages)
        {
            _errorMessages = messages;
            NotifyDataSetChanged();
        }


        /// <summary>
        /// Zero when the scorecard or its competition list is null, which drops the competitions
        /// section from SectionCount.
        /// </summary>
        public int RegisteredCompetitionsCount => _scorecard?.RegisteredCompetitions?.Count ?? 0;


        /// <summary>
        /// Called only by CompetitionViewHolder clicks, so the position always falls in the
        /// competitions section.
        /// </summary>
        public void OnSelectTeamPartnerClick(int position)
        {

            // Figure out which section, and what item in the section it is
            (int positionInSection, int section) = GetPositionInSection(position);

            // Same header offset as in OnBindViewHolder, so the event refers to the competition
            // shown in the tapped row.
            var competition = _scorecard.RegisteredCompetitions[positionInSection - 1];

            // Listeners get competition and round ids rather than a position, since positions
            // shift when the list changes.
            SelectTeamPartnerClicked?.Invoke(this, new PartnerSelectedEventArgs
            {
                CompetitionId = competition.CompetitionId,
                CompetitionRoundId = competition.CompetitionRoundId
            });

        }

        public class PartnerSelectedEventArgs
        {
            public int CompetitionId { get; set; }

            public int CompetitionRoundId { get; set; }
        }



        /// <summary>
        /// Wired to EmptyViewHolder clicks; the position passed on is within the section, so a tap
        /// on the first open partner slot reports 1.
        /// </summary>
        private void OnItemClick(int position)
        {
            // Figure out which section, and what item in the section it is
            (int positionInSection, int section) = GetPositionInSection(position);

            ItemClicked?.Invoke(this, new ItemClickedEventArgs(positionInSection));
        }



        class RoundSetupPlayerViewHolder : RecyclerView.ViewHolder
        {
            public TextView PlayerText { get; }

            public TextView HandicapText { get; set; }

            public TextView TeeText { get; set; }

            public TextView PlayerTypeText { get; set; }

            public Button CompetitionsLinkButton { get; set; }

            /// <summary>
            /// Views are looked up once per holder and reused across binds.
            /// </summary>
            public RoundSetupPlayerViewHolder(View itemView) : base(itemView)
            {
                PlayerText = itemView.FindViewById<TextView>(Resource.Id.playerText);
                HandicapText = itemView.FindViewById<TextView>(Resource.Id.handicapText);
                TeeText = itemView.FindViewById<TextView>(Resource.Id.teeText);
                PlayerTypeText = itemView.FindViewById<TextView>(Resource.Id.playerTypeText);
            }
        }

        class CompetitionViewHolder : RecyclerView.ViewHolder
        {
            public TextView CompetitionNameTextView { get; }

            public TextView CompetitionRoundTextView { get; }

            public Button SelectPartnerButton { get; }

            public TextView TeamNameTextView { get; }

            public CompetitionViewHolder(View itemView, Action<int> handler) : base(itemView)
            {
                CompetitionNameTextView = itemView.FindViewById<TextView>(Resource.Id.competitionName);
                CompetitionRoundTextView = itemView.FindViewById<TextView>(Resource.Id.competitionRoundName);

                SelectPartnerButton = itemView.FindViewById<Button>(Resource.Id.editTeam);

                // AdapterPosition is NoPosition while the row is being removed or laid out, so
                // such taps are ignored instead of sending an invalid position.
                SelectPartnerButton.Click += (s, e) => { if (AdapterPosition != RecyclerView.NoPosition) handler(AdapterPosition); };

                TeamNameTextView = itemView.FindViewById<TextView>(Resource.Id.teamName);
            }
        }

        class EmptyViewHolder : RecyclerView.ViewHolder
        {
            public EmptyViewHolder(View itemView, Action<int> handler) : base(itemView)
            {
                // The whole row is the tap target for open slots, with the same NoPosition guard
                // as the competition button.
                itemView.Click += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) handler(AdapterPosition); };
            }
        }

        class FooterViewHolder : RecyclerView.ViewHolder
        {
            public TextView FooterText { get; }

            public FooterViewHolder(View itemView) : base(itemView)
            {
                FooterText = itemView.FindViewById<TextView>(Resource.Id.cardFooterText);
            }
        }

        public class ItemClickedEventArgs : EventArgs
        {
            public ItemClickedEventArgs(int position)
            {
                Position = position;
            }

            /// <summary>
            /// Position within the section, not the flat adapter position; the section index is not
            /// carried.
            /// </summary>
            public int Position { get; }
        }
    }
}
