using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.Core.Entities.Stats;
using SolsaVia.Environment.Configuration;
using static SolsaVia.Core.Entities.Scorecards.Scorecard;
using static SolsaVia.Core.Entities.Scorecards.Scorecard.ScoreEntryRec;

namespace SolsaVia.Utils
{
    /// <summary>
    /// The scoring rules of a digital scorecard. A hole score of null is not entered; 0 and -2
    /// (or IsPickup) mark a pickup, which counts as the hole's maximum score.
    /// </summary>
    public static class ScorecardUtils
    {
        /// <summary>
        /// The highest score one hole can take on the card.
        /// </summary>
        private const short MaxHoleScore = 20;

        // Holes and scores
        public static bool RoundHasStarted(Scorecard scorecard) => scorecard?.Entries?.Any(e => !e.Delete && e.Holes?.Any(h => h.HoleScore != null) == true) == true;

        /// <summary>
        /// A back-nine card keeps its holes and stats under 10–18 while its pages count from 1,
        /// so 3 becomes 12 there; an index of 10 or more is already a card index.
        /// </summary>
        public static int GetHoleStatHoleIndexProperly(this int holeIndex, Scorecard scorecard) =>
            scorecard?.Club?.Course?.Marker?.IsBack9Course == true && holeIndex < 10 ? holeIndex + 9 : holeIndex;

        /// <summary>
        /// A hole with no stat yet gets an empty one, added to the round's stats so what is set on
        /// it is kept.
        /// </summary>
        public static ScoreHoleStat GetScoreHoleStatByHoleIndex(Scorecard scorecard, int holeIndex)
        {
            var stat = scorecard.Stats.ScoreHoleStats.FirstOrDefault(s => s.HoleIndex == holeIndex);
            if (stat == null)
            {
                stat = new ScoreHoleStat { ScorecardId = scorecard.Id, HoleIndex = holeIndex };
                scorecard.Stats.ScoreHoleStats.Add(stat);
            }
            return stat;
        }

        /// <summary>
        /// Hides the playing handicap, strokes and Stableford points of the player the hole
        /// belongs to; a hole on no entry hides them.
        /// </summary>
        public static bool ShouldHideHandicapReferences(Scorecard scorecard, HoleScoreRec hole) =>
            ShouldHideHanidcapReferencesForPlayer(scorecard, hole == null ? null : scorecard.Entries?.FirstOrDefault(e => e.Holes?.Contains(hole) == true));

        /// <summary>
        /// Handicap figures need a rated course and a course handicap for the player.
        /// </summary>
        public static bool ShouldHideHanidcapReferencesForPlayer(Scorecard scorecard, ScoreEntryRec entry) =>
            !scorecard.IsWHSRatedCourse || entry?.CourseHandicap == null;

        // Entries and pickup
        public static ScoreEntryRec GetPlayerEntry(Scorecard scorecard, int scoreEntryStageId) => scorecard.GetPlayerByEntryId(scoreEntryStageId);

        /// <summary>
        /// A hole not played scores net par: par plus the strokes received when they count.
        /// </summary>
        public static short CalculateScoreForNotAttempted(HoleScoreRec hole, bool countHandicapStrokes) =>
            (short)(hole.Par.GetValueOrDefault() + (countHandicapStrokes ? hole.StrokeAllocation.GetValueOrDefault() : 0));

        /// <summary>
        /// A pickup scores net double bogey: two over net par.
        /// </summary>
        public static short CalculateScoreForPickup(HoleScoreRec hole, bool countHandicapStrokes) =>
            (short)(CalculateScoreForNotAttempted(hole, countHandicapStrokes) + 2);

        /// <summary>
        /// True for a hole with no score that the player has gone past: a hole later in the
        /// order of play, which begins at the start tee, has a score.
        /// </summary>
        public static bool IsHoleNotAttempted(Scorecard scorecard, int playerNum, int holeIndex)
        {
            var holes = scorecard.GetEntryByPlayerNumber(playerNum)?.Holes;
            var hole = holes?.FirstOrDefault(h => h.HoleIndex == holeIndex);
            if (hole == null || hole.HoleScore != null) return false;

            var order = PlayOrder(scorecard, holeIndex);
            return holes.Any(h => h.HoleScore != null && PlayOrder(scorecard, h.HoleIndex) > order);
        }

        public static short GetAdjustedScoreIfAboveMaximum(short score) => Math.Min(score, MaxHoleScore);

        // Per-hole values
        /// <summary>
        /// Net double bogey, the most a hole counts for handicapping; null without a par.
        /// </summary>
        public static int? GetMaxScoreForHole(this HoleScoreRec hole) => hole?.Par == null ? null : CalculateScoreForPickup(hole, true);

        /// <summary>
        /// 0 for a hole not entered; a pickup counts as the maximum, any other score is capped at
        /// it.
        /// </summary>
        public static int GetAdjustedGrossForHole(this HoleScoreRec hole)
        {
            if (hole?.HoleScore == null) return 0;
            var max = hole.GetMaxScoreForHole();
            return IsPickedUp(hole) ? max.GetValueOrDefault() : Math.Min(hole.HoleScore.Value, max ?? hole.HoleScore.Value);
        }

        /// <summary>
        /// Two points for net par, one more per stroke under and one less per stroke over, never
        /// below 0; a pickup scores 0. Null until the hole has a score and a par.
        /// </summary>
        public static int? TryGetStablefordPoints(this HoleScoreRec hole)
        {
            if (hole?.HoleScore == null || hole.Par == null) return null;
            if (IsPickedUp(hole)) return 0;
            return Math.Max(0, hole.Par.Value + hole.StrokeAllocation.GetValueOrDefault() + 2 - hole.HoleScore.Value);
        }

        public static int GetStablefordPoints(HoleScoreRec hole) => hole.TryGetStablefordPoints() ?? 0;

        // Totals over the holes from startIndex to endIndex, both included; null leaves that end open.
        public static PlayerScoreSummaryRec GetScoreSummaryForPlayer(this Scorecard scorecard, int scoreEntryStageId)
        {
            var scored = scorecard.GetPlayerByEntryId(scoreEntryStageId)?.Holes?.Where(h => h.HoleScore != null).ToList() ?? new List<HoleScoreRec>();
            var overPar = scored.Sum(h => (IsPickedUp(h) ? h.GetMaxScoreForHole().GetValueOrDefault() : h.HoleScore.Value) - h.Par.GetValueOrDefault());

            return new PlayerScoreSummaryRec
            {
                LastEnteredScoreAtHoleNo = scored.OrderBy(h => PlayOrder(scorecard, h.HoleIndex)).LastOrDefault()?.HoleIndex ?? 0,
                NumberOfHolesScored = scored.Count,
                TotalOverParText = overPar == 0 ? "E" : overPar.ToString("+0;-0"),
                TotalStablefordPointsText = scored.Sum(h => h.TryGetStablefordPoints() ?? 0).ToString()
            };
        }

        /// <summary>
        /// The strokes entered; pickups add nothing.
        /// </summary>
        public static int GetTotalGrossForPlayer(this Scorecard scorecard, int scoreEntryStageId, int? startIndex = null, int? endIndex = null) =>
            HolesInRange(scorecard, scoreEntryStageId, startIndex, endIndex).Where(h => h.HoleScore > 0).Sum(h => (int)h.HoleScore.Value);

        public static int GetTotalAdjustedGrossForPlayer(this Scorecard scorecard, int scoreEntryStageId, int? startIndex = null, int? endIndex = null) =>
            HolesInRange(scorecard, scoreEntryStageId, startIndex, endIndex).Sum(h => h.GetAdjustedGrossForHole());

        /// <summary>
        /// With a pickup in the range the gross total is short, so only the adjusted total is
        /// shown.
        /// </summary>
        public static bool ShouldUseAdjustedGrossScoreFormat(Scorecard scorecard, int scoreEntryStageId, int? startIndex = null, int? endIndex = null) =>
            scorecard.PlayerDidPickupOnHole(scoreEntryStageId, startIndex, endIndex);

        public static bool PlayerDidPickupOnHole(this Scorecard scorecard, int scoreEntryStageId, int? startIndex = null, int? endIndex = null) =>
            HolesInRange(scorecard, scoreEntryStageId, startIndex, endIndex).Any(h => h.HoleScore != null && IsPickedUp(h));

        // Side match: each hole scores 1 when the player wins it, 0 halved, -1 lost.
        public static SideMatch GetSideMatch(Scorecard scorecard)
        {
            var sideMatch = string.IsNullOrEmpty(scorecard.SideMatchJSON) ? null : JsonConvert.DeserializeObject<SideMatch>(scorecard.SideMatchJSON);
            sideMatch ??= new SideMatch();
            sideMatch.MatchScores ??= new List<SideMatch.MatchScore>();
            return sideMatch;
        }

        /// <summary>
        /// Holes up for the player: positive is up, negative down, 0 all square.
        /// </summary>
        public static int GetOverallMatchScores(this Scorecard scorecard) => GetSideMatch(scorecard).MatchScores.Sum(s => s.Score);

        // Submission
        /// <summary>
        /// Holes of the player's own entry with no score; at submission every one of them counts.
        /// </summary>
        public static int NumberOfHolesNotAttempted(this Scorecard scorecard) => PrimaryEntry(scorecard)?.Holes?.Count(h => h.HoleScore == null) ?? 0;

        public static bool HasHoleNotAttempted(this Scorecard scorecard) => scorecard.NumberOfHolesNotAttempted() > 0;

        /// <summary>
        /// Handicapping needs at least 14 holes scored on an 18-hole card and 7 on a 9-hole card.
        /// </summary>
        public static bool ScorecardEligibleForHandicapping(this Scorecard scorecard)
        {
            var holes = PrimaryEntry(scorecard)?.Holes;
            if (holes == null || holes.Count == 0) return false;
            return holes.Count(h => h.HoleScore != null) >= (holes.Count <= 9 ? 7 : 14);
        }

        /// <summary>
        /// A score that counts for handicap or for a competition is attested.
        /// </summary>
        public static bool RequireAttester(this Scorecard scorecard) => scorecard.IsWHSRatedCourse || scorecard.RegisteredCompetitions?.Count > 0;

        /// <summary>
        /// The playing partners; guests only when the attester may also be typed in.
        /// </summary>
        public static IList<ScoreEntryRec> GetEligibleAttesters(this Scorecard scorecard, bool allowFreeTextInputForAttester) =>
            scorecard.Entries?.Where(e => !e.IsPrimary && !e.Delete && (allowFreeTextInputForAttester || !e.IsGuest)).ToList() ?? new List<ScoreEntryRec>();

        /// <summary>
        /// A registered player must attest when the union asks for the attester's passport id or
        /// the attester verifies the score in the app. A player from another union is identified
        /// by the golfer id instead.
        /// </summary>
        public static bool RequireRegisteredPlayerAsAttester(this MyGolfAppFeatures features, Scorecard scorecard, ScorecardPlayer attester) =>
            scorecard.RequireAttester()
            && (features?.RequireAttesterPassportId == true || scorecard.ScorecardSettings?.ScoreVerificationWorkflowEnabled == true)
            && attester?.IsInternationalGolfer != true;

        /// <summary>
        /// An attester signs on the device unless a registered player is required and the one
        /// chosen is identified by passport or member id.
        /// </summary>
        public static bool RequireAttesterSignature(this MyGolfAppFeatures features, Scorecard scorecard, ScorecardPlayer attester) =>
            scorecard.RequireAttester()
            && !(features.RequireRegisteredPlayerAsAttester(scorecard, attester) && !attester.IsGuest && (attester.PassportId > 0 || attester.MemberOrNonAffiliateId > 0));

        // Display
        public static bool ShouldShowPlayerStatsInScoreInput(Scorecard scorecard) => scorecard?.Stats != null && BaseApp.Features?.PlayerStats == true;

        /// <summary>
        /// A plus handicap is held as a negative number and shown with "+".
        /// </summary>
        public static string GetPlayingHandicapText(int playingHandicap) => playingHandicap < 0 ? "+" + -playingHandicap : playingHandicap.ToString();

        public static string GetHandicapIndexText(decimal? handicapIndex) =>
            handicapIndex == null ? string.Empty : (handicapIndex < 0 ? "+" : "") + Math.Abs(handicapIndex.Value).ToString("0.0", CultureInfo.InvariantCulture);

        /// <summary>
        /// Reads "12.3", "12,3" or a plus handicap "+1.2" (as -1.2); anything else gives null.
        /// </summary>
        public static bool TryParseHandicapIndex(string text, out decimal? handicapIndex)
        {
            handicapIndex = null;
            var value = text?.Trim().Replace(',', '.');
            var plus = value?.StartsWith("+") == true;
            if (!decimal.TryParse(plus ? value.Substring(1) : value, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var index))
                return false;

            handicapIndex = plus ? -index : index;
            return true;
        }

        private static bool IsPickedUp(HoleScoreRec hole) => hole.HoleScore == 0 || hole.HoleScore == -2 || hole.IsPickup == true;

        private static ScoreEntryRec PrimaryEntry(Scorecard scorecard) => scorecard.Entries?.FirstOrDefault(e => e.IsPrimary && !e.Delete);

        private static IEnumerable<HoleScoreRec> HolesInRange(Scorecard scorecard, int scoreEntryStageId, int? startIndex, int? endIndex) =>
            scorecard.GetPlayerByEntryId(scoreEntryStageId)?.Holes?.Where(h => (startIndex == null || h.HoleIndex >= startIndex) && (endIndex == null || h.HoleIndex <= endIndex))
            ?? Enumerable.Empty<HoleScoreRec>();

        /// <summary>
        /// Position of a hole in the round: holes before the start tee are played last.
        /// </summary>
        private static int PlayOrder(Scorecard scorecard, int holeIndex)
        {
            var startHole = scorecard.StartTees?.FirstOrDefault(t => t.Id == scorecard.StartTeeId)?.TeeNo;
            return holeIndex < startHole ? holeIndex + 100 : holeIndex;
        }
    }
}
