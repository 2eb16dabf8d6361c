/*
 * Presents one scorecard for review as a RecyclerView list with two sections: section 0 is a
 * single player row with approve and reject buttons, and section 1 is the hole-by-hole card.
 * SetScorecard stores the scorecard and message and triggers a rebind. The item count, the view
 * type and every bind path read that shared scorecard, so it has to be set before the list binds.
 * GetViewTypeAndIndexedScore turns a row position in section 1 into a row kind and a hole index,
 * and both binding and click handling go through it. Tapping a hole row raises ItemClicked with
 * that hole's index, and the player row's buttons raise ScoreReviewed with the outcome.
 */
using System;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Graphics.Drawable;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.MyGolf.Mobile.Utils;
using SolsaVia.Utils;
using MacaronDateTimeExtensions = Macaron.Utilities.DateTimeExtensions;

namespace SolsaVia.MyGolf.Mobile.UI.Scorecards
{
    public class ReviewScorecardAdapter : Macaron.Widgets.SectionedAdapter
    {
        /// <summary>
        /// View-type ids returned by GetItemViewType and switched on in OnCreateViewHolder; each
        /// one selects a layout and a holder class.
        /// </summary>
        private const int ScoreHeaderViewType = 0;
        private const int ScoreFooterViewType = 1;
        private const int ScoreDateViewType = 2;
        private const int ScoreHoleViewType = 3;
        private const int ScoreSumViewType = 4;
        private const int PlayerViewType = 5;
        /// <summary>
        /// Holes per half of the card; after each full group of nine hole rows, section 1 adds one
        /// subtotal row.
        /// </summary>
        private const int HoleSectionRowCount = 9;
        /// <summary>
        /// Rows in section 1 that are neither holes nor subtotals: the header, the date row and the
        /// footer.
        /// </summary>
        private const int ItemCountOffset = 3;
        private readonly string _playerName;
        private readonly int _profilePicturePlaceholderId;
        private readonly string _profilePictureUrl;
        private Scorecard _scorecard;
        private Color? _textColorPrimary;
        private Color? _textColorPrimaryInverse;
        private int _loadPageNum;
        private string _message;

        #region Constructors

        public ReviewScorecardAdapter()
        {
        }

        #endregion


        #region Properties

        /// <summary>
        /// Section 0 holds the player row and section 1 holds the scorecard rows.
        /// </summary>
        public override int SectionCount { get; } = 2;

        #endregion

        #region Methods

        /// <summary>
        /// Section 1 length is the hole count of the first entry, plus one subtotal per nine holes,
        /// plus header, date and footer. For 18 holes that is 18 + 2 + 3 = 23 rows, and for 9 holes
        /// it is 9 + 1 + 3 = 13. With no scorecard, no entries or no holes, the count falls to 3.
        /// </summary>
        public override int GetItemCountInSection(int section)
        {
            if (section == 0)
            {
                return 1;
            }

            int holeCount = _scorecard?.Entries?.FirstOrDefault()?.Holes?.Count ?? 0;
            int subtotalRowCount = holeCount / HoleSectionRowCount;

            return holeCount + subtotalRowCount + ItemCountOffset;
        }

        /// <summary>
        /// Section 0 always gives the player row; section 1 defers to the position mapping below.
        /// </summary>
        public override int GetItemViewType(int section, int positionInSection)
        {
            if (section == 0)
            {
                return PlayerViewType;
            }
            else
            {
                var viewType = GetViewTypeAndIndexedScore(positionInSection).viewType;
                return viewType;
            }
        }
        /// <summary>
        /// Maps a position within section 1 to a row kind and a hole index. With 18 holes the rows
        /// are: 0 header, 1 date, 2 to 10 holes 1 to 9, 11 the front subtotal starting at hole 1,
        /// 12 to 20 holes 10 to 18, 21 the back subtotal starting at hole 10, and 22 the footer.
        /// The footer is found from the section length, so its position moves with the hole count,
        /// while the subtotal positions are fixed at 11 and 21. -1 marks rows that have no hole.
        /// </summary>
        private (int viewType, Scorecard scorecard, int holeIndex) GetViewTypeAndIndexedScore(int position)
        {
            // is this the first row in the scorecard?
            if (position == 0)
            {
                return (ScoreHeaderViewType, _scorecard, -1);
            }
            // is this the last row?
            else if (position == GetItemCountInSection(1) - 1)
            {
                return (ScoreFooterViewType, _scorecard, -1);
            }

            var entry = _scorecard;
            // Rows after position 11 sit one place lower because of the front subtotal row, hence
            // the extra subtraction. For example, position 12 gives hole 10 and position 2 gives
            // hole 1.
            var holeIndex = position < 11 ? position - 1 : position - 2;

            if (position == 1)
            {
                return (ScoreDateViewType, entry, -1);
            }
            else if (position == 11)
            {
                return (ScoreSumViewType, entry, 1);
            }
            else if (position == 21)
            {
                return (ScoreSumViewType, entry, 10);
            }
            else
            {
                return (ScoreHoleViewType, entry, holeIndex);
            }
        }
        /// <summary>
        /// Splits the absolute adapter position into a section and a position within it, then fills
        /// the holder for that row kind. The scorecard rows read the primary entry, and
        /// SingleOrDefault throws if more than one entry is flagged primary.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var context = holder.ItemView.Context;
            var (positionInSection, section) = GetPositionInSection(position);

            if (section == 1)
            {
                var (viewType, scorecard, holeIndex) = GetViewTypeAndIndexedScore(positionInSection);
                if (viewType == ScoreHoleViewType)
                {
                    var scoreRec = _scorecard.Entries.SingleOrDefault(p => p.IsPrimary);
                    // On a back-nine course the row's 1-to-9 index is shifted by nine before the
                    // lookup, so the first hole row looks up hole index 10.
                    if (_scorecard.Club.Course.Marker.IsBack9Course == true)
                    {
                        holeIndex = holeIndex + HoleSectionRowCount;
                    }
                    // If no hole matches, the null-conditional reads leave alias and par blank
                    // instead of throwing.
                    var holeRec = scoreRec.Holes.FirstOrDefault(h => h.HoleIndex == holeIndex);

                    var thResult = holder as ScoreHoleViewHolder;
                    thResult.HoleTextView.Text = holeRec?.Alias;
                    thResult.ParTextView.Text = holeRec?.Par?.ToString();

                    // Coloring of the first gross cell is delegated to the summary adapter, and
                    // the second gross cell is shown as not entered.
                    ScorecardSummaryAdapter.SetTextColorForScore(thResult.GrossTextView, context, holeRec, false, _scorecard.IsWHSRatedCourse);
                    ScoreNotEntered(thResult.GrossTextView2);
                }
                else if (viewType == ScoreDateViewType)
                {
                    var dvResult = holder as ScoreDateViewHolder;
                    var scoreRec = _scorecard.Entries.SingleOrDefault(p => p.IsPrimary);
                    // The course handicap is boxed as a Java object for the format arguments, and
                    // null is passed when the entry has none.
                    dvResult.Player1TextView.Text = context.GetString(Resource.String.s_space_chi_colon, scoreRec.PlayerName, scoreRec.CourseHandicap.HasValue ? (Java.Lang.Object)scoreRec.CourseHandicap.Value : null);
                }
                else if (viewType == ScoreSumViewType)
                {
                    var scoreRec = _scorecard.Entries.SingleOrDefault(p => p.IsPrimary);

                    var suvhResult = holder as ScoreSumViewHolder;
                    // A subtotal covers nine holes starting at the row's start index: the front
                    // row covers 1 to 9 and the back row covers 10 to 18. On a back-nine course
                    // both bounds move up by nine, so the front row covers 10 to 18.
                    var startIndex = holeIndex;
                    var endIndex = (startIndex - 1) + HoleSectionRowCount;
                    if (_scorecard.Club.Course.Marker.IsBack9Course == true)
                    {
                        startIndex = startIndex + HoleSectionRowCount;
                        endIndex = endIndex + HoleSectionRowCount;
                    }
                    var holes = scoreRec.Holes.Where(h => h.HoleIndex >= startIndex && h.HoleIndex <= endIndex).ToList();
                    var useAdjustedGrossScoreFormat = ScorecardUtils.ShouldUseAdjustedGrossScoreFormat(_scorecard, scoreRec.ScoreEntryStageId, startIndex, endIndex);
                    var (totalGross, totalAdjGross) = ScorecardSummaryAdapter.GetTotalGrossAndAdjGross(_scorecard, scoreRec.ScoreEntryStageId, startIndex, endIndex);

                    // The front or back label only appears when the primary entry has more than
                    // nine holes; otherwise the cell is set to null.
                    suvhResult.HoleTextView.Text = scoreRec.Holes.Count > HoleSectionRowCount ? context.GetString(startIndex == 1 ? Resource.String.front : Resource.String.back) : null;
                    suvhResult.ParTextView.Text = holes.Sum(h => h.Par).ToString();
                    // Without the adjusted format, the cell shows both totals through
                    // gross_slash_adj when they differ (for example 48 and 46), or the gross alone
                    // when they match. With the adjusted format, it shows only the adjusted total
                    // through total_s.
                    suvhResult.GrossTextView.Text = !useAdjustedGrossScoreFormat
                        ? totalGross != totalAdjGross
                            ? context.GetString(Resource.String.gross_slash_adj, totalGross, totalAdjGross)
                            : $"{totalGross}"
                        : context.GetString(Resource.String.total_s, totalAdjGross);
                }
                else if (viewType == ScoreFooterViewType)
                {
                    var scoreRec = _scorecard.Entries.SingleOrDefault(p => p.IsPrimary);
                    var fvhResult = holder as ScoreFooterViewHolder;
                    // The footer makes the same calls without a hole range, so its totals cover
                    // the whole round.
                    var useAdjustedGrossScoreFormat = ScorecardUtils.ShouldUseAdjustedGrossScoreFormat(_scorecard, scoreRec.ScoreEntryStageId);
                    var (totalGross, totalAdjGross) = ScorecardSummaryAdapter.GetTotalGrossAndAdjGross(_scorecard, scoreRec.ScoreEntryStageId);

                    fvhResult.HoleTextView.Text = context.GetString(Resource.String.total_label);
                    // Par is summed over every hole of the primary entry, and the
                    // null-conditionals leave the cell empty if there is no such entry or hole
                    // list.
                    fvhResult.ParTextView.Text = scoreRec?.Holes?.Sum(h => h.Par)?.ToString();
                    fvhResult.GrossTextView.Text = !useAdjustedGrossScoreFormat
                        ? totalGross != totalAdjGross
                            ? context.GetString(Resource.String.gross_slash_adj, totalGross, totalAdjGross)
                            : $"{totalGross}"
                        : context.GetString(Resource.String.total_s, totalAdjGross);
                }
            }
            else
            {
                var plResult = holder as PlayerViewHolder;
                // The player name is followed by the formatted printed handicap index.
                plResult.NameTextView.Text = context.GetString(Resource.String.s_space_s, _scorecard.Player.Name, ScorecardUtils.GetHandicapIndexText(_scorecard.PrintedHandicapIndex));
                // The date played is converted to app time and then to a Java date so the string
                // resource can format it.
                plResult.DetailsTextView.Text = context.GetString(Resource.String.x_space_group, MacaronDateTimeExtensions.ToJavaDate(_scorecard.DatePlayed.ToAppTime()));
                plResult.MessageTextView.Text = _message;

                // FirstOrDefault is used here, so several primary entries yield the first one
                // rather than the exception the section-1 branches would raise.
                var scoreRec = _scorecard.Entries.FirstOrDefault(p => p.IsPrimary);
                var useAdjustedGrossScoreFormat = ScorecardUtils.ShouldUseAdjustedGrossScoreFormat(_scorecard, scoreRec.ScoreEntryStageId);
                var (totalGross, totalAdjGross) = ScorecardSummaryAdapter.GetTotalGrossAndAdjGross(_scorecard, scoreRec.ScoreEntryStageId);
                // Unlike the card rows, this row uses "greater than" rather than "not equal": the
                // gross/adjusted pair shows only when the gross exceeds the adjusted total, and
                // otherwise the gross appears alone.
                var scoreText = useAdjustedGrossScoreFormat
                    ? context.GetString(Resource.String.total_s, totalAdjGross)
                    : totalGross > totalAdjGross
                        ? context.GetString(Resource.String.gross_slash_adj, totalGross, totalAdjGross)
                        : $"{totalGross}";
                plResult.ScoreTextView.Text = scoreText;
            }
        }
        /// <summary>
        /// Inflates the layout for each view type. Any id not matched here, including
        /// ScoreFooterViewType, gets the footer layout. Hole holders receive OnItemClick, and the
        /// player holder receives OnScoreReviewed.
        /// </summary>
        public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.FromContext(parent.Context);
            if (viewType == ScoreHoleViewType)
            {
                var view = inflater.Inflate(Resource.Layout.layout_my_score_hole_view_item, parent, false);
                var holder = new ScoreHoleViewHolder(view, OnItemClick);
                return holder;
            }
            else if (viewType == ScoreSumViewType)
            {
                var view = inflater.Inflate(Resource.Layout.layout_my_score_hole_sum_view_item, parent, false);
                var holder = new ScoreSumViewHolder(view);
                return holder;
            }
            else if (viewType == ScoreDateViewType)
            {
                var view = inflater.Inflate(Resource.Layout.layout_my_score_date_view_item, parent, false);
                var holder = new ScoreDateViewHolder(view);
                return holder;
            }
            else if (viewType == ScoreHeaderViewType)
            {
                var view = inflater.Inflate(Resource.Layout.layout_my_score_header_view_item, parent, false);
                var holder = new ScoreHeaderViewHolder(view);
                return holder;
            }
            else if (viewType == PlayerViewType)
            {
                var view = inflater.Inflate(Resource.Layout.layout_review_score_player, parent, false);
                var holder = new PlayerViewHolder(view, OnScoreReviewed);
                return holder;
            }
            else
            {
                var view = inflater.Inflate(Resource.Layout.layout_my_score_footer_view_item, parent, false);
                var holder = new ScoreFooterViewHolder(view);
                return holder;
            }
        }
        /// <summary>
        /// Replaces the scorecard, load page number and message together. NotifyDataSetChanged then
        /// makes the list recount both sections and rebind every row from the new scorecard.
        /// </summary>
        public void SetScorecard(Scorecard scorecard, int loadPageNumber, string message)
        {
            _loadPageNum = loadPageNumber;
            _scorecard = scorecard;
            _message = message;
            NotifyDataSetChanged();
        }
        /// <summary>
        /// Formats a match score. Zero gives the neutral label with an empty argument. A positive
        /// score uses the plus-sign label with the match label and the count. A negative score is
        /// shown as the bare number, such as "-2".
        /// </summary>
        private string GetMatchScoreTotalText(int matchScore, Android.Content.Context context)
        {
            if (matchScore == 0)
            {
                return context.GetString(Resource.String.match_level_neutral_total_label, string.Empty);
            }

            var matchLabel = context.GetString(Resource.String.match_score);

            return matchScore > 0
                ? context.GetString(Resource.String.match_level_plus_sign_label_count, matchLabel, matchScore)
                : $"{matchScore}";
        }
        /// <summary>
        /// Shows a score cell as empty: it tints the wrapped background transparent when one is
        /// returned and clears the text.
        /// </summary>
        private void ScoreNotEntered(TextView textView)
        {
            var wrappedDrawable = DrawableCompat.Wrap(textView.Background);
            if (wrappedDrawable != null)
            {
                DrawableCompat.SetTint(wrappedDrawable, (int)Color.Transparent);
            }
            textView.Text = string.Empty;
        }
        #endregion

        #region Events

        public event EventHandler<ItemClickedEventArgs> ItemClicked;
        public event EventHandler<ReviewOutcomeEventArgs> ScoreReviewed;

        #endregion


        #region Private methods

        /// <summary>
        /// Receives the absolute adapter position from a hole holder, and subtracting the one row
        /// of section 0 gives the position in section 1. Taps on non-hole rows are ignored. The
        /// back-nine shift matches the one used in binding, so the event reports the same hole
        /// index the row displays.
        /// </summary>
        private void OnItemClick(int position)
        {
            // The subscriber list is read into a local before the checks, so the invoke at the end
            // uses that one snapshot.
            var eventHandler = ItemClicked;
            var (viewType, _, holeIndex) = GetViewTypeAndIndexedScore(position - GetItemCountInSection(0));

            if (viewType != ScoreHoleViewType)
            {
                return;
            }

            if (_scorecard.Club.Course.Marker.IsBack9Course == true)
            {
                holeIndex += HoleSectionRowCount;
            }

            eventHandler?.Invoke(this, new ItemClickedEventArgs(holeIndex));
        }

        private void OnScoreReviewed(bool approve)
        {
            // The approve button passes true and the reject button passes false.
            ScoreReviewed?.Invoke(this, new ReviewOutcomeEventArgs { Approved = approve });
        }

        #endregion

        #region Nested types

        /// <summary>
        /// Carries the hole index of the tapped row, already shifted by nine on back-nine courses.
        /// </summary>
        public class ItemClickedEventArgs : EventArgs
        {
            public ItemClickedEventArgs(int holeIndex)
            {
                HoleIndex = holeIndex;
            }

            public int HoleIndex { get; set; }
        }

        public class ReviewOutcomeEventArgs : EventArgs
        {
            public bool Approved { get; set; }
        }

        /// <summary>
        /// Finds the row's text views once at construction so binding can set them directly.
        /// </summary>
        private class ScoreDateViewHolder : RecyclerView.ViewHolder
        {
            public ScoreDateViewHolder(View itemView) : base(itemView)
            {
                CourseTextView = itemView.FindViewById<TextView>(Resource.Id.coursetextview);
                DateTextView = itemView.FindViewById<TextView>(Resource.Id.datetextview);
                MarkerTextView = itemView.FindViewById<TextView>(Resource.Id.markertextview);
                Player1TextView = itemView.FindViewById<TextView>(Resource.Id.player1textview);
                Player2TextView = itemView.FindViewById<TextView>(Resource.Id.player2textview);
            }

            public TextView CourseTextView { get; }
            public TextView DateTextView { get; }
            public TextView MarkerTextView { get; }
            public TextView Player1TextView { get; }
            public TextView Player2TextView { get; }
        }

        /// <summary>
        /// Holds the footer's text views; binding fills hole, par and gross.
        /// </summary>
        private class ScoreFooterViewHolder : RecyclerView.ViewHolder
        {
            public ScoreFooterViewHolder(View itemView) : base(itemView)
            {
                HoleTextView = itemView.FindViewById<TextView>(Resource.Id.holetextview);
                SidematchTextView = itemView.FindViewById<TextView>(Resource.Id.sidematchtextview);
                GrossTextView = itemView.FindViewById<TextView>(Resource.Id.grosstextview);
                GrossTextView2 = itemView.FindViewById<TextView>(Resource.Id.grosstextview2);
                ParTextView = itemView.FindViewById<TextView>(Resource.Id.partextview);
            }

            public TextView HoleTextView { get; }
            public TextView SidematchTextView { get; }
            public TextView GrossTextView { get; }
            public TextView GrossTextView2 { get; }
            public TextView ParTextView { get; }
        }

        private class ScoreHeaderViewHolder : RecyclerView.ViewHolder
        {
            public ScoreHeaderViewHolder(View itemView) : base(itemView)
            {
            }
        }

        /// <summary>
        /// Looks up the hole row's cells once; the click handler is attached at construction, so it
        /// survives holder reuse.
        /// </summary>
        private class ScoreHoleViewHolder : RecyclerView.ViewHolder
        {
            public ScoreHoleViewHolder(View itemView, Action<int> handler) : base(itemView)
            {
                // AdapterPosition is read when the click happens, so the position reflects where
                // the row sits at that moment rather than where it was created.
                itemView.Click += (sender, e) => handler(base.AdapterPosition);
                SidematchTextView = itemView.FindViewById<TextView>(Resource.Id.sidematchtextview);
                GrossTextView = itemView.FindViewById<TextView>(Resource.Id.grosstextview);
                GrossTextView2 = itemView.FindViewById<TextView>(Resource.Id.grosstextview2);
                HoleTextView = itemView.FindViewById<TextView>(Resource.Id.holetextview);
                ParTextView = itemView.FindViewById<TextView>(Resource.Id.partextview);
            }

            public TextView SidematchTextView { get; }
            public TextView GrossTextView { get; }
            public TextView GrossTextView2 { get; }
            public TextView HoleTextView { get; }
            public TextView ParTextView { get; }
        }

        /// <summary>
        /// Holds the subtotal row's cells; binding fills the label, par sum and gross text.
        /// </summary>
        private class ScoreSumViewHolder : RecyclerView.ViewHolder
        {
            public ScoreSumViewHolder(View itemView) : base(itemView)
            {
                SidematchTextView = itemView.FindViewById<TextView>(Resource.Id.sidematchtextview);
                GrossTextView = itemView.FindViewById<TextView>(Resource.Id.grosstextview);
                GrossTextView2 = itemView.FindViewById<TextView>(Resource.Id.grosstextview2);
                HoleTextView = itemView.FindViewById<TextView>(Resource.Id.holetextview);
                ParTextView = itemView.FindViewById<TextView>(Resource.Id.partextview);
            }

            public TextView SidematchTextView { get; }
            public TextView GrossTextView { get; }
            public TextView GrossTextView2 { get; }
            public TextView HoleTextView { get; }
            public TextView ParTextView { get; }
        }

        /// <summary>
        /// Wires both buttons once at construction. The handler depends on no bound data, so reused
        /// holders keep reporting correctly.
        /// </summary>
        private class PlayerViewHolder : RecyclerView.ViewHolder
        {
            public PlayerViewHolder(View itemView, Action<bool> handler) : base(itemView)
            {
                ApproveButton = itemView.FindViewById<Button>(Resource.Id.approvebutton);
                ApproveButton.Click += (sender, e) => handler(true);
                RejectButton = itemView.FindViewById<Button>(Resource.Id.rejectbutton);
                RejectButton.Click += (sender, e) => handler(false);

                NameTextView = itemView.FindViewById<TextView>(Resource.Id.nametextview);
                DetailsTextView = itemView.FindViewById<TextView>(Resource.Id.detailstextview);
                MessageTextView = itemView.FindViewById<TextView>(Resource.Id.messagetextview);
                ScoreTextView = itemView.FindViewById<TextView>(Resource.Id.scoretextview);
            }

            public TextView NameTextView { get; private set; }
            public TextView DetailsTextView { get; private set; }
            public TextView MessageTextView { get; private set; }
            public TextView ScoreTextView { get; private set; }
            public Button ApproveButton { get; set; }
            public Button RejectButton { get; set; }
        }
        #endregion
    }
}
