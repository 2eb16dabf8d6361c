/*
 * Feeds an Android RecyclerView with one golf scorecard, laid out either as a score-entry grid or
 * as a statistics table, chosen by the ViewMode passed to SetScorecard. SetScorecard stores the
 * scorecard, page number and mode, then triggers a full rebind. The row layout comes from
 * SectionCount, GetItemCountInSection and GetItemViewType; OnCreateViewHolder inflates the
 * matching layout and OnBindViewHolder fills it. In score-entry mode one section holds a header, a
 * player-name row, hole rows, a subtotal row after each nine and a total footer; in stats mode
 * section 0 holds an overview and section 1 a header plus one row per hole statistic. The page
 * number picks which two score entries fill the two player columns, and taps on hole rows go
 * through OnItemClick, which turns the row into a hole index and raises ItemClicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities.Scorecards;
using Macaron.Widgets;
using Android.Views;
using SolsaVia.Events;
using System.Drawing;
using Xamarin.Essentials;
using AndroidX.Core.Content;
using SolsaVia.MyGolf.Mobile.Utils;
using Android.Widget;
using AndroidX.Core.Graphics.Drawable;
using Color = Android.Graphics.Color;
using Android.Content;
using Android.Text;
using Android.Graphics;
using SolsaVia.Core.Entities.Stats;
using SolsaVia.Enums;
using static SolsaVia.Utils.ScorecardUtils;

namespace SolsaVia.MyGolf.Mobile.UI.Scorecards
{
    public class ScorecardSummaryAdapter : SectionedAdapter
    {
        /// <summary>
        /// View-type ids returned by GetItemViewType and switched on in OnCreateViewHolder and
        /// OnBindViewHolder; 0 to 4 serve score-entry mode, 5 to 7 serve stats mode.
        /// </summary>
        private const int ScoreDateViewType = 2;

        private const int ScoreFooterViewType = 1;
        private const int ScoreHeaderViewType = 0;
        private const int ScoreHoleViewType = 3;
        private const int ScoreSumViewType = 4;
        private const int StatsOverviewViewType = 5;
        private const int StatsHeaderViewType = 6;
        private const int StatsHoleViewType = 7;

        /// <summary>
        /// Holes per nine: sets how many hole rows come before each subtotal row and the offset
        /// added to hole indexes on back-nine courses.
        /// </summary>
        private const int HoleSectionRowCount = 9;
        /// <summary>
        /// Rows that are neither holes nor subtotals: the header, the player-name row and the
        /// footer.
        /// </summary>
        private const int ItemCountOffset = 3;

        private readonly string _playerName;
        private readonly int _profilePicturePlaceholderId;
        private readonly string _profilePictureUrl;
        private Scorecard? _scorecard;
        private Color? _textColorPrimary;
        private Color? _textColorPrimaryInverse;
        /// <summary>
        /// Page of players shown: 0 means the primary entry plus non-primary PlayerNum 1, any other
        /// value means PlayerNum 2 plus PlayerNum 3.
        /// </summary>
        private int _loadPageNum;
        /// <summary>
        /// Read on every count, type, bind and click call; Stats selects the two-section stats
        /// layout and any other value selects score entry.
        /// </summary>
        private ViewMode _viewMode;

        public ScorecardSummaryAdapter()
        {

        }

        /// <summary>
        /// Stats mode gives section 0 one overview row and section 1 a header plus one row per
        /// ScoreHoleStats item. Score-entry mode counts from the first entry's holes: one row per
        /// hole, one subtotal per full nine, plus the three fixed rows.
        /// </summary>
        public override int GetItemCountInSection(int section)
        {
            if (_viewMode == ViewMode.Stats)
            {
                // If the scorecard, its stats or the list is null, `?.Count + 1` is null and ??
                // turns it into 0, so section 1 then has no rows, not even the header.
                return section == 0 ? 1 : _scorecard?.Stats?.ScoreHoleStats?.Count + 1 ?? 0;
            }

            // For 18 holes: 18 + (18 / 9 + 3) = 23 rows; for 9 holes: 9 + (1 + 3) = 13; with no
            // holes or no scorecard: 0 + (0 + 3) = 3. Integer division means a leftover of fewer
            // than nine holes adds no subtotal row.
            int holeCount = _scorecard?.Entries?.FirstOrDefault()?.Holes?.Count ?? 0;
            return holeCount + ((holeCount / HoleSectionRowCount) + ItemCountOffset);
        }

        /// <summary>
        /// Stats mode decides by section and row alone: overview in section 0, header at row 0 of
        /// section 1, hole stats after it. Score-entry mode ignores the section, since it has only
        /// one, and uses the position mapping below.
        /// </summary>
        public override int GetItemViewType(int section, int positionInSection)
        {
            if (_viewMode == ViewMode.Stats)
            {
                return section == 0 ? StatsOverviewViewType : positionInSection == 0 ? StatsHeaderViewType : StatsHoleViewType;
            }

            return GetViewTypeAndIndexedScore(positionInSection).Item1;
        }

        /// <summary>
        /// Maps a score-entry row to (view type, scorecard, index). The index is -1 for header,
        /// player and footer rows, the first hole of the nine for a subtotal row, and the hole
        /// index before any back-nine shift for a hole row. For 18 holes: 0 header, 1 players, 2–10
        /// holes 1–9, 11 front subtotal, 12–20 holes 10–18, 21 back subtotal, 22 footer.
        /// </summary>
        private (int, Scorecard, int) GetViewTypeAndIndexedScore(int position)
        {
            if (position == 0)
                return (ScoreHeaderViewType, _scorecard, -1);

            // The footer is tested before the fixed positions, so on a 9-hole card (13 rows)
            // position 12 is the footer, and on a card with no holes (3 rows) position 2 is the
            // footer rather than a hole.
            if (position == GetItemCountInSection(0) - 1)
                return (ScoreFooterViewType, _scorecard, -1);

            Scorecard scorecard = _scorecard;
            // Rows before the first subtotal skip only the header and player rows (position 2 →
            // hole 1, position 10 → hole 9); later rows also skip that subtotal (position 12 →
            // hole 10, position 20 → hole 18). Positions 1, 11 and 21 get a value here that the
            // branches below discard.
            int holeIndex = position < HoleSectionRowCount + 2 ? position - 1 : position - 2;

            // Positions 11 and 21 are the rows after hole 9 and hole 18 when there are nine holes
            // per block; each subtotal carries the first hole of its nine, 1 or 10, as its start
            // index.
            if (position == 1)
                return new(ScoreDateViewType, scorecard, -1);
            else if (position == 11)
                return new(ScoreSumViewType, scorecard, 1);
            else if (position == 21)
                return new(ScoreSumViewType, scorecard, 10);
            else
                return new(ScoreHoleViewType, scorecard, holeIndex);
        }

        /// <summary>
        /// Shows a one-glyph Material Icons mark for a fairway result, green when hit and red when
        /// missed. A Fairway or Rough lie, compared against the FairwayLie enum names, gets its own
        /// glyph, and any other non-empty lie gets the last glyph.
        /// </summary>
        private void SetFairwayText(Context context, TextView textView, bool hit, string lie)
        {
            var color = new Color(ContextCompat.GetColor(context, hit ? Resource.Color.green : Resource.Color.red));

            // If the lie is unknown, show a hit or miss mark; otherwise show the known lie.

            SpannableString spannableStringFairway;
            if (String.IsNullOrEmpty(lie))
            {
                spannableStringFairway = new SpannableString((hit ? MaterialIconsFont.Done : MaterialIconsFont.Remove).ToString());
            }
            else if (lie == FairwayLie.Fairway.ToString())
            {
                spannableStringFairway = new SpannableString(MaterialIconsFont.CenterFocusStrong.ToString());
            }
            else if (lie == FairwayLie.Rough.ToString())
            {
                spannableStringFairway = new SpannableString(MaterialIconsFont.CenterFocusWeak.ToString());
            }
            else
            {
                spannableStringFairway = new SpannableString(MaterialIconsFont.DownOD.ToString());
            }

            // The typeface span covers only index 0 to 1, the single icon character, so that glyph
            // is drawn with the icon font; ExclusiveExclusive keeps text inserted at either edge
            // out of the span.
            spannableStringFairway.SetSpan(new MaterialIconsTypefaceSpan(context), 0, 1, SpanTypes.ExclusiveExclusive);
            textView.SetText(spannableStringFairway, TextView.BufferType.Spannable);
            textView.SetTextColor(color);
        }

        /// <summary>
        /// Same rendering as SetFairwayText without a lie: a green tick when the green was hit in
        /// regulation, a red dash otherwise.
        /// </summary>
        private void SetGreenInRegulationText(Context context, TextView textView, bool hit)
        {
            var color = new Color(ContextCompat.GetColor(context, hit ? Resource.Color.green : Resource.Color.red));
            var spannableStringFairway = new SpannableString((hit ? MaterialIconsFont.Done : MaterialIconsFont.Remove).ToString());
            spannableStringFairway.SetSpan(new MaterialIconsTypefaceSpan(context), 0, 1, SpanTypes.ExclusiveExclusive);
            textView.SetText(spannableStringFairway, TextView.BufferType.Spannable);
            textView.SetTextColor(color);
        }

        /// <summary>
        /// Splits the adapter position into section and row, then fills the holder by mode and view
        /// type. Each branch casts holder to the type OnCreateViewHolder made for that view type,
        /// so GetItemViewType, GetViewTypeAndIndexedScore and OnCreateViewHolder must stay in step
        /// or the cast throws. Header rows in both modes have nothing to bind.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            Context context = holder.ItemView.Context;

            var (positionInSection, section) = GetPositionInSection(position);

            // Stats

            if (_viewMode == ViewMode.Stats)
            {
                int viewType = GetItemViewType(section, positionInSection);
                if (viewType == StatsOverviewViewType)
                {
                    var overviewHolder = (StatsOverviewViewHolder)holder;
                    // "0.#" keeps at most one decimal (1.75 → "1.8", 2.0 → "2"); "P0" multiplies
                    // by 100 and rounds to a whole percent in the current culture's format, so
                    // 0.456 shows as 46 with a percent sign.
                    overviewHolder.PuttingAverageTextView.Text = _scorecard.Stats.AveratePutting.ToString("0.#");
                    overviewHolder.FairwayAccuracyTextView.Text = _scorecard.Stats.FairwayAccuracy.ToString("P0");
                    overviewHolder.GreenInRegulationAccuracyTextView.Text = _scorecard.Stats.GreenInRegulationAccuracy.ToString("P0");
                    overviewHolder.FairwayAccuracyComputationTextView.Text = _scorecard.GetFairwayCountText();
                    overviewHolder.GreenInRegulationAccuracyComputationTextView.Text = _scorecard.GetGreenInRegulationCountText();
                    overviewHolder.PuttingAverageComputationTextView.Text = _scorecard.GetPuttsCountText();
                    return;
                }
                else if (viewType == StatsHoleViewType)
                {
                    // Row 0 of section 1 is the header, so row n shows ScoreHoleStats[n − 1].
                    var holeStats = _scorecard.Stats.ScoreHoleStats![positionInSection - 1];
                    // The stat's HoleIndex is passed through GetHoleStatHoleIndexProperly with the
                    // scorecard before it is matched against the entry's holes; OnItemClick
                    // reports the unconverted HoleIndex.
                    int holeIndex = holeStats.HoleIndex.GetHoleStatHoleIndexProperly(_scorecard);
                    // Holes come from the primary entry whatever page is loaded; SingleOrDefault
                    // throws if more than one entry is marked primary.
                    var hole = _scorecard.Entries.SingleOrDefault(p => p.IsPrimary).Holes.FirstOrDefault(h => h.HoleIndex == holeIndex);
                    var holeHolder = (StatsHoleItemViewHolder)holder;

                    // A stats row whose hole has no score for the primary hole is collapsed with
                    // Gone. Visible is set again otherwise, because recycled holders keep their
                    // last visibility.
                    if (hole == null)
                    {
                        holeHolder.ItemView.Visibility = ViewStates.Gone;
                        return;
                    }
                    else
                    {
                        holeHolder.ItemView.Visibility = ViewStates.Visible;
                    }

                    holeHolder.HoleTextView.Text = hole?.Alias;
                    holeHolder.ParTextView.Text = hole?.Par.ToString();

                    // The adjusted score is used only on a WHS-rated course; isPrimaryPlayer has
                    // no effect in the overload that receives it.
                    SetTextColorForScore(holeHolder.GrossTextView, context, hole, isPrimaryPlayer: false, isWHSRatedCourse: _scorecard.IsWHSRatedCourse);
                    // A null putt count gives null text, which shows as empty.
                    holeHolder.PuttsTextView.Text = holeStats.Putts?.ToString();

                    // A null FairwayHit means nothing was recorded; the cell's text and tint are
                    // cleared so a recycled row does not keep an earlier mark.
                    if (holeStats.FairwayHit != null)
                    {
                        SetFairwayText(context, holeHolder.FairwayTextView, (bool)holeStats.FairwayHit, holeStats.FairwayLie);
                    }
                    else
                    {
                        ScoreNotEntered(holeHolder.FairwayTextView);
                    }

                    if (holeStats.GreenInRegulation != null)
                    {
                        SetGreenInRegulationText(context, holeHolder.GreenInRegulationTextView, (bool)holeStats.GreenInRegulation);
                    }
                    else
                    {
                        ScoreNotEntered(holeHolder.GreenInRegulationTextView);
                    }

                    return;
                }
            }

            // End of Stats.

            else if (section == 0)
            {
                // Score-entry mode, including Undefined, has only section 0; the tuple's index is
                // the hole index for hole rows and the start hole for subtotal rows.
                var (viewType, scorecard, holeIndex) = GetViewTypeAndIndexedScore(positionInSection);
                if (viewType == ScoreHoleViewType)
                {
                    // Page 0 puts the primary entry in the first column; any other page puts
                    // non-primary PlayerNum 2 there. The same page-based selection is repeated in
                    // every branch below, so a change to it must be made in each.
                    var player = _loadPageNum == 0 ? scorecard.Entries.SingleOrDefault(p => p.IsPrimary) : scorecard.Entries.SingleOrDefault(p => !p.IsPrimary && p.PlayerNum == 2);

                    // On a back-nine course the rows still count 1–9, so 9 is added to reach hole
                    // indexes 10–18; the subtotal branch and OnItemClick apply the same shift.
                    if (scorecard.Club.Course.Marker.IsBack9Course.HasValue && scorecard.Club.Course.Marker.IsBack9Course.Value)
                    {
                        holeIndex += HoleSectionRowCount;
                    }
                    Scorecard.ScoreEntryRec.HoleScoreRec? hole = player.Holes.FirstOrDefault(h => h.HoleIndex == holeIndex);

                    ScoreHoleViewHolder viewHolder = (ScoreHoleViewHolder)holder;

                    // Decided per hole, so one hole of a round can show adjusted scores and
                    // Stableford points while another does not.
                    bool showHandicapReferences = !ShouldHideHandicapReferences(scorecard, hole);

                    viewHolder.HoleTextView.Text = hole?.Alias;
                    viewHolder.ParTextView.Text = hole?.Par.ToString();
                    // The isWHSRatedCourse parameter receives showHandicapReferences here, so this
                    // cell shows the adjusted score only when handicap references are shown for
                    // the hole.
                    SetTextColorForScore(viewHolder.GrossTextView, context, hole, isPrimaryPlayer: false, isWHSRatedCourse: showHandicapReferences);

                    int stablefordPointsPlayer1 = GetStablefordPoints(hole);
                    // Points are computed either way; when handicap references are hidden the text
                    // is set to null.
                    viewHolder.Player1StablefordTextView.Text = showHandicapReferences ? stablefordPointsPlayer1.ToString() : null;

                    // Page 0 fills the second column with non-primary PlayerNum 1, other pages
                    // with PlayerNum 3; a missing entry or a single-player card empties the second
                    // gross cell.
                    if (scorecard.GetPlayerCount() > 1)
                    {
                        var player2 = _loadPageNum == 0 ? scorecard.Entries.SingleOrDefault(p => !p.IsPrimary && p.PlayerNum == 1) : scorecard.Entries.SingleOrDefault(p => !p.IsPrimary && p.PlayerNum == 3);
                        // Cleared first so a recycled holder does not keep the previous row's
                        // points when there is no second player entry.
                        viewHolder.Player2StablefordTextView.Text = null;
                        if (player2 != null)
                        {
                            var h = player2.Holes.FirstOrDefault(h => h.HoleIndex == holeIndex);
                            bool showPlayer2HandicapReferences = !ShouldHideHandicapReferences(scorecard, h);
                            SetTextColorForScore(viewHolder.GrossTextView2, context, hole: h, isPrimaryPlayer: false, isWHSRatedCourse: showPlayer2HandicapReferences);
                            int stablefordPointsPlayer2 = GetStablefordPoints(h);

                            viewHolder.Player2StablefordTextView.Text = showPlayer2HandicapReferences ? stablefordPointsPlayer2.ToString() : null;
                        }
                        else
                        {
                            ScoreNotEntered(viewHolder.GrossTextView2);
                        }
                    }
                    else
                    {
                        ScoreNotEntered(viewHolder.GrossTextView2);
                    }

                    // IsSideMatchOn is nullable; null counts as off.
                    if (scorecard.IsSideMatchOn == true)
                    {
                        var sidematch = GetSideMatch(scorecard);
                        // Running match total through this hole: the sum of every MatchScores item
                        // with HoleIndex up to holeIndex. With scores 1, 0, −1, 1 on holes 1–4,
                        // hole 4 shows a total of 1 and a current score of 1.
                        var sidematchtotal = sidematch?.MatchScores?.Where(h => h.HoleIndex <= holeIndex)?.Sum(s => s.Score);

                        var sidematchcurr = sidematch?.MatchScores?.FirstOrDefault(x => x.HoleIndex == holeIndex)?.Score;

                        // A hole score of 1 reads as won, 0 as halved and any negative as lost;
                        // null or a value above 1 gives an empty string.
                        string outCurrent = sidematchcurr == 1
                                            ? context.GetString(Resource.String.match_won_this_hole_label)
                                            : sidematchcurr == 0
                                                ? context.GetString(Resource.String.match_halved_this_hole_label)
                                                : sidematchcurr < 0
                                                    ? context.GetString(Resource.String.match_lost_this_hole_label)
                                                    : "";
                        // A total of 0 gives the all-square label, a positive total goes into the
                        // plus label, and a negative total is negated before the minus label, so
                        // −2 is passed as 2.
                        var backOut = sidematchtotal == 0
                                        ? context.GetString(Resource.String.side_match_all_square_label, String.Empty)
                                        : sidematchtotal > 0
                                            ? context.GetString(Resource.String.side_match_plus_label, sidematchtotal)
                                            : context.GetString(Resource.String.side_match_minus_label, -1 * sidematchtotal);

                        viewHolder.SidematchTextView.Text = context.GetString(Resource.String.match_score_string, backOut, outCurrent);
                    }


                    return;
                }
                else if (viewType == ScoreDateViewType)
                {
                    ScoreDateViewHolder viewHolder = (ScoreDateViewHolder)holder;

                    // Invisible hides the course and date views while keeping their space in the
                    // layout, unlike Gone.
                    viewHolder.CourseTextView.Visibility = ViewStates.Invisible;
                    viewHolder.DateTextView.Visibility = ViewStates.Invisible;

                    var player = _loadPageNum == 0 ? scorecard.Entries.SingleOrDefault(p => p.IsPrimary) : scorecard.Entries.SingleOrDefault(p => !p.IsPrimary && p.PlayerNum == 2);

                    viewHolder.Player1TextView.Text = player.PlayerName;
                    viewHolder.Player1StablefordTextView.Text = scorecard.GetScoreSummaryForPlayer(player.ScoreEntryStageId)?.TotalStablefordPointsText;
                    // Cleared before the player-count check so a recycled row does not show old
                    // points when no second player is bound.
                    viewHolder.Player2StablefordTextView.Text = null;

                    if (scorecard.GetPlayerCount() > 1)
                    {
                        var player2 = _loadPageNum == 0 ? scorecard.Entries.SingleOrDefault(p => !p.IsPrimary && p.PlayerNum == 1) : scorecard.Entries.SingleOrDefault(p => !p.IsPrimary && p.PlayerNum == 3);

                        if (player2 != null)
                        {
                            viewHolder.Player2TextView.Text = player2.PlayerName;
                            viewHolder.Player2StablefordTextView.Text = scorecard.GetScoreSummaryForPlayer(player2.ScoreEntryStageId)?.TotalStablefordPointsText;
                        }
                        else
                        {
                            viewHolder.Player2TextView.Text = string.Empty;
                        }
                    }
                }
                else if (viewType == ScoreSumViewType)
                {

                    var player = _loadPageNum == 0 ? scorecard.Entries.SingleOrDefault(p => p.IsPrimary) : scorecard.Entries.SingleOrDefault(p => !p.IsPrimary && p.PlayerNum == 2);

                    var scoreSumHolder = (ScoreSumViewHolder)holder;

                    int startIndex = holeIndex;
                    // The range is inclusive and nine holes long: start 1 gives 1–9, start 10
                    // gives 10–18.
                    int endIndex = (startIndex - 1) + HoleSectionRowCount;

                    // Both ends move by nine on a back-nine course, so a 9-hole back-nine card
                    // totals holes 10–18.
                    if (scorecard.Club.Course.Marker.IsBack9Course.HasValue && scorecard.Club.Course.Marker.IsBack9Course.Value)
                    {
                        startIndex += HoleSectionRowCount;
                        endIndex += HoleSectionRowCount;
                    }

                    // Used only for the par total; the gross totals come from the scorecard
                    // methods over the same inclusive range.
                    var holes = player.Holes.Where(h => h.HoleIndex >= startIndex && h.HoleIndex <= endIndex).ToList();

                    bool shouldUseAdjustedGrossScoreFormat = ShouldUseAdjustedGrossScoreFormat(scorecard, player.ScoreEntryStageId, startIndex, endIndex);
                    var (grossScore, adjustedGross) = GetTotalGrossAndAdjGross(scorecard, player.ScoreEntryStageId, startIndex, endIndex);

                    // The front/back label appears only when the bound player has more than nine
                    // holes; a start of 1 after any shift means front nine, anything else back
                    // nine. A 9-hole card leaves the label null.
                    scoreSumHolder.HoleTextView.Text = player.Holes.Count() > HoleSectionRowCount
                        ? context.GetString(startIndex == 1
                            ? Resource.String.front9
                            : Resource.String.back9)
                        : (string)null;
                    scoreSumHolder.ParTextView.Text = holes.Sum(h => h.Par).ToString();

                    // Three formats: a course that is not WHS-rated shows plain gross; otherwise,
                    // without the adjusted format, gross and adjusted are shown together when they
                    // differ (for example 47 and 45) and plain gross when equal; with the adjusted
                    // format only the adjusted figure is shown. The second column below repeats
                    // this for the other player.
                    if (!scorecard.IsWHSRatedCourse)
                    {
                        scoreSumHolder.GrossTextView.Text = grossScore.ToString();
                    }
                    else if (!shouldUseAdjustedGrossScoreFormat)
                    {
                        scoreSumHolder.GrossTextView.Text = (grossScore != adjustedGross) ? context.GetString(Resource.String.gross_adj_gross_score_string, grossScore, adjustedGross) : grossScore.ToString();
                    }
                    else
                    {
                        scoreSumHolder.GrossTextView.Text = context.GetString(Resource.String.adjusted_gross, adjustedGross);
                    }

                    if (scorecard.GetPlayerCount() > 1)
                    {
                        // player is reassigned to the second column's entry, chosen by page as in
                        // the other branches.
                        player = _loadPageNum == 0 ? scorecard.Entries.SingleOrDefault(p => !p.IsPrimary && p.PlayerNum == 1) : scorecard.Entries.SingleOrDefault(p => !p.IsPrimary && p.PlayerNum == 3);

                        if (player != null)
                        {
                            shouldUseAdjustedGrossScoreFormat = ShouldUseAdjustedGrossScoreFormat(scorecard, player.ScoreEntryStageId, startIndex, endIndex);
                            (grossScore, adjustedGross) = GetTotalGrossAndAdjGross(scorecard, player.ScoreEntryStageId, startIndex, endIndex);

                            if (!scorecard.IsWHSRatedCourse)
                            {
                                scoreSumHolder.GrossTextView2.Text = grossScore.ToString();
                            }
                            else if (!shouldUseAdjustedGrossScoreFormat)
                            {
                                scoreSumHolder.GrossTextView2.Text = (grossScore != adjustedGross) ? context.GetString(Resource.String.gross_adj_gross_score_string, grossScore, adjustedGross) : grossScore.ToString();
                            }
                            else
                            {
                                scoreSumHolder.GrossTextView2.Text = context.GetString(Resource.String.adjusted_gross, adjustedGross);
                            }
                        }
                        else
                        {
                            ScoreNotEntered(scoreSumHolder.GrossTextView2);
                        }
                    }

                    if (scorecard.IsSideMatchOn == true)
                    {
                        var sidematch = GetSideMatch(scorecard);
                        // The subtotal's match score sums only the holes in this nine's range and
                        // is formatted by GetMatchScoreTotalText; missing side-match data becomes
                        // 0, the all-square text.
                        var sidematchtotal = sidematch?.MatchScores?.Where(h => h.HoleIndex >= startIndex && h.HoleIndex <= endIndex)?.Sum(s => s.Score);

                        scoreSumHolder.SidematchTextView.Text = GetMatchScoreTotalText(sidematchtotal ?? 0, context);
                    }

                }
                else if (viewType == ScoreFooterViewType)
                {
                    var playerOne = _loadPageNum == 0 ? _scorecard.Entries.SingleOrDefault(p => p.IsPrimary) : _scorecard.Entries.SingleOrDefault(p => !p.IsPrimary && p.PlayerNum == 2);
                    ScoreFooterViewHolder viewHolder = (ScoreFooterViewHolder)holder;

                    // Null bounds request the totals over the player's whole card rather than one
                    // nine.
                    var (grossScore, adjustedGross) = GetTotalGrossAndAdjGross(_scorecard, playerOne.ScoreEntryStageId, null, null);
                    var shouldUseAdjustedGrossScoreFormat = ShouldUseAdjustedGrossScoreFormat(_scorecard, playerOne.ScoreEntryStageId, null, null);

                    viewHolder.HoleTextView.Text = context.GetString(Resource.String.total);
                    viewHolder.ParTextView.Text = playerOne.Holes?.Sum(h => h.Par).ToString();

                    // When handicap references are hidden, GetTotalGrossAndAdjGross returns the
                    // gross total twice, so the equal-values path shows plain gross.
                    if (!shouldUseAdjustedGrossScoreFormat)
                    {
                        viewHolder.GrossTextView.Text = (grossScore != adjustedGross) ? context.GetString(Resource.String.gross_adj_gross_score_string, grossScore, adjustedGross) : grossScore.ToString();
                    }
                    else
                    {
                        viewHolder.GrossTextView.Text = context.GetString(Resource.String.adjusted_gross, adjustedGross);
                    }

                    if (_scorecard.GetPlayerCount() > 1)
                    {
                        playerOne = _loadPageNum == 0 ? _scorecard.Entries.SingleOrDefault(p => !p.IsPrimary && p.PlayerNum == 1) : _scorecard.Entries.SingleOrDefault(p => !p.IsPrimary && p.PlayerNum == 3);

                        if (playerOne != null)
                        {
                            shouldUseAdjustedGrossScoreFormat = ShouldUseAdjustedGrossScoreFormat(_scorecard, playerOne.ScoreEntryStageId, null, null);
                            (grossScore, adjustedGross) = GetTotalGrossAndAdjGross(_scorecard, playerOne.ScoreEntryStageId, null, null);

                            if (!shouldUseAdjustedGrossScoreFormat)
                            {
                                viewHolder.GrossTextView2.Text = (grossScore != adjustedGross) ? context.GetString(Resource.String.gross_adj_gross_score_string, grossScore, adjustedGross) : grossScore.ToString();
                            }
                            else
                            {
                                viewHolder.GrossTextView2.Text = context.GetString(Resource.String.adjusted_gross, adjustedGross);
                            }
                        }
                        else
                        {
                            ScoreNotEntered(viewHolder.GrossTextView2);
                        }
                    }

                    if (_scorecard.IsSideMatchOn == true)
                    {
                        var sidematch = GetSideMatch(_scorecard);
                        // Whole-round match result: the sum of every hole's match score; missing
                        // data becomes 0.
                        int? matchresults = sidematch?.MatchScores?.Sum(s => s.Score);

                        viewHolder.SidematchTextView.Text = GetMatchScoreTotalText(matchresults ?? 0, context);
                    }
                }
            }
        }

        /// <summary>
        /// Inflates the layout for a view type and wraps it in the matching holder; hole rows in
        /// both modes get OnItemClick as their click handler. The final else serves
        /// ScoreFooterViewType and any id not listed.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var layoutInflater = LayoutInflater.FromContext(parent.Context);
            if (viewType == ScoreHoleViewType)
            {
                return new ScoreHoleViewHolder(layoutInflater.Inflate(Resource.Layout.scorecard_score_item, parent, false), OnItemClick);
            }
            else if (viewType == ScoreSumViewType)
            {
                return new ScoreSumViewHolder(layoutInflater.Inflate(Resource.Layout.scorecard_score_item_sum, parent, false));
            }
            else if (viewType == ScoreDateViewType)
            {
                return new ScoreDateViewHolder(layoutInflater.Inflate(Resource.Layout.scorecard_score_header, parent, false));
            }
            else if (viewType == ScoreHeaderViewType)
            {
                return new ScoreHeaderViewHolder(layoutInflater.Inflate(Resource.Layout.scorecard_score_item_header, parent, false));
            }
            else if (viewType == StatsOverviewViewType)
            {
                return new StatsOverviewViewHolder(layoutInflater.Inflate(Resource.Layout.scorecard_statistics_fragment, parent, false));
            }
            else if (viewType == StatsHeaderViewType)
            {
                return new StatsHeaderViewHolder(layoutInflater.Inflate(Resource.Layout.scorecard_statistics_item_header, parent, false));
            }
            else if (viewType == StatsHoleViewType)
            {
                return new StatsHoleItemViewHolder(layoutInflater.Inflate(Resource.Layout.scorecard_statistics_item, parent, false), OnItemClick);
            }
            else
            {
                return new ScoreFooterViewHolder(layoutInflater.Inflate(Resource.Layout.scorecard_score_item_total, parent, false));
            }
        }

        /// <summary>
        /// Must agree with GetItemCountInSection and GetItemViewType: stats mode uses two sections
        /// and every other mode one.
        /// </summary>
        public override int SectionCount => _viewMode == ViewMode.Stats ? 2 : 1;

        /// <summary>
        /// Sets the scorecard, page and mode together and then calls NotifyDataSetChanged so every
        /// row is counted and bound again with the new values. The mode defaults to ScoreEntry.
        /// </summary>
        public void SetScorecard(Scorecard scorecard, int loadPageNumber, ViewMode viewMode = ViewMode.ScoreEntry)
        {
            _loadPageNum = loadPageNumber;
            _scorecard = scorecard;
            _viewMode = viewMode;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Reads score, par and pickup flag from a hole and forwards them to the overload below.
        /// With isWHSRatedCourse true the adjusted score comes from GetAdjustedGrossForHole;
        /// otherwise it is the raw score, or 0 when there is none. A null hole leaves the view
        /// unchanged, and Par.Value throws if the hole has no par.
        /// </summary>
        public static void SetTextColorForScore(TextView textView, Context context, Scorecard.ScoreEntryRec.HoleScoreRec hole, bool isPrimaryPlayer, bool isWHSRatedCourse)
        {
            int? actualGross = hole?.HoleScore;
            // This line runs before the null check, so it only reads hole when hole is present.
            int adjustedGross = (isWHSRatedCourse == true && hole != null) ? hole.GetAdjustedGrossForHole() : actualGross.GetValueOrDefault();

            if (hole != null)
                SetTextColorForScore(textView, context, hole.Par.Value, actualGross, adjustedGross, hole.IsPickup ?? false);
        }

        /// <summary>
        /// Writes the score text, then colours the text and tints the view's background by the
        /// score's distance from par.
        /// </summary>
        public static void SetTextColorForScore(TextView textView, Context context, int par, int? actualGross, int adjustedGross, bool isPickup)
        {
            // Pickups and scores of 0 or −2 show only the adjusted score; a raw score above the
            // adjusted one shows both (for example 8 and 7); otherwise the raw score is shown, and
            // a null score gives an empty string.
            if (isPickup)
            {
                textView.Text = context.GetString(Resource.String.adjusted_gross, adjustedGross);
            }
            else if (actualGross == 0)
            {
                textView.Text = context.GetString(Resource.String.adjusted_gross, adjustedGross);
            }
            else if (actualGross == -2)
            {
                textView.Text = context.GetString(Resource.String.adjusted_gross, adjustedGross);
            }
            else if (actualGross > adjustedGross)
            {
                textView.Text = context.GetString(Resource.String.gross_adj_gross_score_string, (int)actualGross, adjustedGross);
            }
            else
            {
                textView.Text = actualGross.ToString();
            }

            var textColorPrimary = StyleUtil.GetStyleAttributeColor(context, Android.Resource.Attribute.TextColorPrimary);
            var textColorPrimaryInverse = StyleUtil.GetStyleAttributeColor(context, Android.Resource.Attribute.TextColorPrimaryInverse);

            // For a score of −2 the distance to par uses the adjusted score (par 4, adjusted 6 →
            // +2); a score above 0 uses the raw score (par 4, score 3 → −1); a null score gives
            // null.
            var scoreToPar = actualGross == -2
                            ? (int?)(adjustedGross - par)
                            : actualGross <= 0
                                ? (int?)adjustedGross
                                : actualGross - par;

            var background = DrawableCompat.Wrap(textView.Background);

            // A view without a background keeps the new text but gets no colour change.
            if (background == null)
            {
                return;
            }

            // Two or more under par tints green, one under red, one over teal, two or more over
            // black, each with the inverse text colour; level par uses the primary text colour
            // with a transparent tint. A null score gets inverse text and a transparent tint.
            if (actualGross != null)
            {
                if (scoreToPar <= -2)
                {
                    textView.SetTextColor((Color)textColorPrimaryInverse);
                    DrawableCompat.SetTint(background, ContextCompat.GetColor(context, Resource.Color.pureGreen));
                }
                else if (scoreToPar == -1)
                {
                    textView.SetTextColor((Color)textColorPrimaryInverse);
                    DrawableCompat.SetTint(background, ContextCompat.GetColor(context, Resource.Color.red));
                }
                else if (scoreToPar == 1)
                {
                    textView.SetTextColor((Color)textColorPrimaryInverse);
                    DrawableCompat.SetTint(background, ContextCompat.GetColor(context, Resource.Color.teal));
                }
                else if (scoreToPar >= 2)
                {
                    textView.SetTextColor((Color)textColorPrimaryInverse);
                    DrawableCompat.SetTint(background, (int)Color.Black);
                }
                else
                {
                    textView.SetTextColor((Color)textColorPrimary);
                    DrawableCompat.SetTint(background, (int)Color.Transparent);
                }
            }
            else
            {
                textView.SetTextColor((Color)textColorPrimaryInverse);
                DrawableCompat.SetTint(background, (int)Color.Transparent);
            }
        }

        /// <summary>
        /// Returns (gross total, figure to show as adjusted) for one entry, limited to
        /// startIndex..endIndex when given. When handicap references are hidden for that entry the
        /// second value is also the gross total, so callers comparing the pair find them equal.
        /// </summary>
        public static (int, int) GetTotalGrossAndAdjGross(Scorecard scorecard, int scoreEntryStageId, int? startIndex = null, int? endIndex = null)
        {
            SolsaVia.Core.Entities.Scorecards.Scorecard.ScoreEntryRec entry = GetPlayerEntry(scorecard, scoreEntryStageId);
            int grossTotal = scorecard.GetTotalGrossForPlayer(scoreEntryStageId, startIndex, endIndex);
            int adjustedGrossTotal = scorecard.GetTotalAdjustedGrossForPlayer(scoreEntryStageId, startIndex, endIndex);

            bool hideHandicapReferences = ShouldHideHanidcapReferencesForPlayer(scorecard, entry);

            return new(grossTotal, hideHandicapReferences ? grossTotal : adjustedGrossTotal);
        }

        /// <summary>
        /// Text for a cumulative match score: 0 gives the all-square label and a positive score the
        /// plus label (3 → label with 3); a negative score is the number with its own minus sign
        /// (−2 → "-2"), not the minus label used on hole rows.
        /// </summary>
        private string GetMatchScoreTotalText(int matchScore, Context context)
        {
            if (matchScore == 0)
            {
                return context.GetString(Resource.String.side_match_all_square_label, String.Empty);
            }
            else if (matchScore > 0)
            {
                return context.GetString(Resource.String.side_match_plus_label, matchScore);
            }
            else
            {
                return $"{matchScore}";
            }
        }
        /// <summary>
        /// Empties a score cell: removes any tint that SetTextColorForScore left on a recycled
        /// view, then clears the text.
        /// </summary>
        private void ScoreNotEntered(TextView textView)
        {
            var background = DrawableCompat.Wrap(textView.Background);

            if (background != null)
            {
                DrawableCompat.SetTint(background, (int)Color.Transparent);
            }

            textView.Text = String.Empty;
        }

        #region ScoreDateViewHolder

        private class ScoreDateViewHolder : RecyclerView.ViewHolder
        {
            public ScoreDateViewHolder(View itemView) : base(itemView)
            {
                CourseTextView = itemView.FindViewById<TextView>(Resource.Id.coursename);
                DateTextView = itemView.FindViewById<TextView>(Resource.Id.score_entry_date);
                MarkerTextView = itemView.FindViewById<TextView>(Resource.Id.markername);
                Player1TextView = itemView.FindViewById<TextView>(Resource.Id.player1);
                Player2TextView = itemView.FindViewById<TextView>(Resource.Id.player2);
                Player1StablefordTextView = itemView.FindViewById<TextView>(Resource.Id.player1_stableford);
                Player2StablefordTextView = itemView.FindViewById<TextView>(Resource.Id.player2_stableford);
            }

            public TextView CourseTextView { get; }
            public TextView DateTextView { get; }
            public TextView MarkerTextView { get; }
            public TextView Player1TextView { get; }
            public TextView Player2TextView { get; }
            public TextView Player1StablefordTextView { get; }
            public TextView Player2StablefordTextView { get; }
        }

        #endregion

        #region ScoreFooterViewHolder

        private class ScoreFooterViewHolder : RecyclerView.ViewHolder
        {
            public ScoreFooterViewHolder(View itemView) : base(itemView)
            {
                HoleTextView = itemView.FindViewById<TextView>(Resource.Id.hole);
                SidematchTextView = itemView.FindViewById<TextView>(Resource.Id.sidematch);
                GrossTextView = itemView.FindViewById<TextView>(Resource.Id.gross);
                GrossTextView2 = itemView.FindViewById<TextView>(Resource.Id.gross2);
                ParTextView = itemView.FindViewById<TextView>(Resource.Id.par);
            }

            public TextView HoleTextView { get; }
            public TextView SidematchTextView { get; }
            public TextView GrossTextView { get; }
            public TextView GrossTextView2 { get; }
            public TextView ParTextView { get; }
        }

        #endregion

        #region ScoreHeaderViewHolder

        /// <summary>
        /// Nothing is bound for this row; the holder only wraps the inflated view.
        /// </summary>
        private class ScoreHeaderViewHolder : RecyclerView.ViewHolder
        {
            public ScoreHeaderViewHolder(View itemView) : base(itemView)
            {

            }
        }

        #endregion

        #region ScoreHoleViewHolder

        private class ScoreHoleViewHolder : RecyclerView.ViewHolder
        {
            public ScoreHoleViewHolder(View itemView, Action<int> handler) : base(itemView)
            {
                // AdapterPosition is NoPosition while the holder has no bound position, so such
                // taps are dropped instead of passing -1 to the handler.
                itemView.Click += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) handler(AdapterPosition); };

                SidematchTextView = itemView.FindViewById<TextView>(Resource.Id.sidematch);
                GrossTextView = itemView.FindViewById<TextView>(Resource.Id.gross);
                GrossTextView2 = itemView.FindViewById<TextView>(Resource.Id.gross2);
                HoleTextView = itemView.FindViewById<TextView>(Resource.Id.hole);
                ParTextView = itemView.FindViewById<TextView>(Resource.Id.par);
                Player1StablefordTextView = itemView.FindViewById<TextView>(Resource.Id.player1_stableford);
                Player2StablefordTextView = itemView.FindViewById<TextView>(Resource.Id.player2_stableford);
            }

            public TextView SidematchTextView { get; }
            public TextView GrossTextView { get; }
            public TextView GrossTextView2 { get; }
            public TextView HoleTextView { get; }
            public TextView ParTextView { get; }
            public TextView Player1StablefordTextView { get; }
            public TextView Player2StablefordTextView { get; }
        }

        #endregion

        #region ScoreSumViewHolder

        private class ScoreSumViewHolder : RecyclerView.ViewHolder
        {
            public ScoreSumViewHolder(View itemView) : base(itemView)
            {
                SidematchTextView = itemView.FindViewById<TextView>(Resource.Id.sidematch);
                GrossTextView = itemView.FindViewById<TextView>(Resource.Id.gross);
                GrossTextView2 = itemView.FindViewById<TextView>(Resource.Id.gross2);
                HoleTextView = itemView.FindViewById<TextView>(Resource.Id.hole);
                ParTextView = itemView.FindViewById<TextView>(Resource.Id.par);
            }

            public TextView SidematchTextView { get; }
            public TextView GrossTextView { get; }
            public TextView GrossTextView2 { get; }
            public TextView HoleTextView { get; }
            public TextView ParTextView { get; }
        }

        #endregion

        /// <summary>
        /// Undefined is the field's default until SetScorecard runs; because only Stats is tested,
        /// it lays out like ScoreEntry.
        /// </summary>
        public enum ViewMode
        {
            Undefined = 0,
            ScoreEntry,
            Stats
        }

        private class StatsOverviewViewHolder : RecyclerView.ViewHolder
        {
            public StatsOverviewViewHolder(View itemView) : base(itemView)
            {
                // The ! operator only silences nullable warnings; a missing id still yields null
                // at run time.
                PuttingAverageTextView = itemView.FindViewById<TextView>(Resource.Id.putting_average_value_label)!;
                FairwayAccuracyTextView = itemView.FindViewById<TextView>(Resource.Id.fairway_accuracy_value_label)!;
                GreenInRegulationAccuracyTextView = itemView.FindViewById<TextView>(Resource.Id.green_in_regulation_accuracy_value_label)!;
                FairwayAccuracyComputationTextView = itemView.FindViewById<TextView>(Resource.Id.fairway_accuracy_computation_value_label)!;
                GreenInRegulationAccuracyComputationTextView = itemView.FindViewById<TextView>(Resource.Id.green_in_regulation_accuracy_computation_value_label)!;
                PuttingAverageComputationTextView = itemView.FindViewById<TextView>(Resource.Id.putting_average_computation_label)!;
            }

            public TextView PuttingAverageTextView { get; set; }
            public TextView FairwayAccuracyTextView { get; set; }
            public TextView GreenInRegulationAccuracyTextView { get; set; }
            public TextView FairwayAccuracyComputationTextView { get; set; }
            public TextView GreenInRegulationAccuracyComputationTextView { get; set; }
            public TextView PuttingAverageComputationTextView { get; set; }
        }

        private class StatsHeaderViewHolder : RecyclerView.ViewHolder
        {
            public StatsHeaderViewHolder(View itemView) : base(itemView)
            {
            }
        }

        private class StatsHoleItemViewHolder : RecyclerView.ViewHolder
        {
            public StatsHoleItemViewHolder(View itemView, Action<int> handler) : base(itemView)
            {
                itemView.Click += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) handler(AdapterPosition); };

                HoleTextView = itemView.FindViewById<TextView>(Resource.Id.hole)!;
                ParTextView = itemView.FindViewById<TextView>(Resource.Id.par)!;
                GrossTextView = itemView.FindViewById<TextView>(Resource.Id.gross)!;
                PuttsTextView = itemView.FindViewById<TextView>(Resource.Id.putts)!;
                FairwayTextView = itemView.FindViewById<TextView>(Resource.Id.fairway)!;
                GreenInRegulationTextView = itemView.FindViewById<TextView>(Resource.Id.green_in_regulation)!;
            }
            public TextView HoleTextView { get; }
            public TextView ParTextView { get; }
            public TextView GrossTextView { get; }
            public TextView PuttsTextView { get; }
            public TextView FairwayTextView { get; }
            public TextView GreenInRegulationTextView { get; }

        }

        /// <summary>
        /// HoleIndex is the shifted hole index in score-entry mode and the stat's unconverted
        /// HoleIndex in stats mode.
        /// </summary>
        public class ItemClickedEventArgs : EventArgs
        {
            public ItemClickedEventArgs(int holeIndex)
            {
                HoleIndex = holeIndex;
            }

            public int HoleIndex { get; set; }
        }

        public event EventHandler<ItemClickedEventArgs> ItemClicked;

        /// <summary>
        /// Receives the adapter position from a hole row's click. In stats mode only hole-stat rows
        /// raise the event; in score-entry mode only hole rows do, with the same back-nine shift
        /// OnBindViewHolder applies, so the reported index matches the hole shown.
        /// </summary>
        private void OnItemClick(int position)
        {
            var (positionInSection, section) = GetPositionInSection(position);

            if (_viewMode == ViewMode.Stats)
            {
                int viewType = GetItemViewType(section, positionInSection);
                if (viewType == StatsHoleViewType)
                {
                    // The header occupies row 0 of section 1, so the same minus-one offset as in
                    // binding selects the stat.
                    var holeStats = _scorecard!.Stats!.ScoreHoleStats![positionInSection - 1];
                    ItemClicked?.Invoke(this, new ItemClickedEventArgs(holeStats.HoleIndex));
                }

                return;
            }

            var (viewType2, _, holeIndex) = GetViewTypeAndIndexedScore(position);

            if (viewType2 != ScoreHoleViewType)
                return;

            if (_scorecard!.Club.Course.Marker.IsBack9Course == true)
                holeIndex += HoleSectionRowCount;

            ItemClicked?.Invoke(this, new ItemClickedEventArgs(holeIndex));
        }
    }
}
