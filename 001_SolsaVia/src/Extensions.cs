/*
 * Scorecard helpers cover playing partners, entry lookup, stats text and ordinal hole labels. An
 * entry flagged Delete counts as removed, because every query here filters it out.
 * DeletePlayingPartner drops an unsaved entry outright but only flags one that has a
 * ScoreEntryStageId. IsPrimary separates the scorecard's own player from partners, and player
 * number 0 resolves to that player even when no entry exists.
 */
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.Environment.Configuration;
using System.Collections.Generic;
using System.Linq;

namespace SolsaVia
{
    public static class Extensions
    {
        /// <summary>
        /// Used whenever the scorecard or its ScorecardSettings is missing.
        /// </summary>
        private static readonly int DEFAULT_MAX_ALLOWED_PARTNERS = 3;

        // Playing Partners
        public static bool HasPlayingPartners(this Scorecard scorecard) => scorecard?.Entries?.Any(x => !x.IsPrimary && !x.Delete) ?? false;

        public static int GetPlayingPartnersCount(this Scorecard scorecard) => scorecard?.Entries?.Count(x => !x.IsPrimary && !x.Delete) ?? 0;

        public static bool PlayerExists(this Scorecard scorecard, int playerNum) => scorecard?.Entries?.Any(e => e.PlayerNum == playerNum && !e.Delete) ?? false;

        public static int GetMaxAllowedPartners(this Scorecard scorecard) => scorecard?.ScorecardSettings?.MaxPlayingPartners ?? DEFAULT_MAX_ALLOWED_PARTNERS;

        public static void AddPlayingPartner(this Scorecard scorecard, Scorecard.ScoreEntryRec entry)
        {
            // Entries is created on first use; the partner limit and duplicate player numbers are
            // not checked here.
            if (scorecard.Entries == null)
                scorecard.Entries = new List<Scorecard.ScoreEntryRec>();

            scorecard.Entries.Add(entry);
        }

        public static Scorecard.ScoreEntryRec GetEntryByPlayerNumber(this Scorecard scorecard, int playerNum)
        {
            // SingleOrDefault throws if two live entries share the player number.
            var entry = scorecard.Entries.Where(e => e.PlayerNum == playerNum && !e.Delete).SingleOrDefault();

            // For player 0 with no entry, a detached entry is built from the scorecard's player
            // with handicap 54 when none is set; it is not added to Entries.
            if (entry == null && playerNum == 0)
                entry = new Scorecard.ScoreEntryRec { PlayerName = scorecard.Player.Name, CourseHandicap = scorecard.Player.CourseHandicap ?? 54 };

            return entry;
        }

        public static void DeletePlayingPartner(this Scorecard scorecard, Scorecard.ScoreEntryRec entryRec)
        {
            var entry = scorecard.Entries.Where(e => !e.IsPrimary && e.PlayerNum == entryRec.PlayerNum && !e.Delete).SingleOrDefault();

            if (entry != null)
            {
                // A stage id of 0 means the entry was never stored, so it is removed from the
                // list. Otherwise it stays, flagged Delete, which hides it from every query here.
                if (entry.ScoreEntryStageId == 0)
                    scorecard.Entries.Remove(entry);
                else
                    entry.Delete = true;
            }
        }

        // Encapsulates the check to perform when determining whether or not certain scorecard elements should be editable
        public static bool EntryIsEditable(this Scorecard scorecard, int playerNum)
        {
            // Unlike GetEntryByPlayerNumber, player 0 without a real entry is not editable.
            return scorecard.Entries?.Any(e => e.PlayerNum == playerNum && !e.Delete) ?? false;  // Checks whether the entry details exist
        }

        // Extension forms of ScorecardUtils members that other callers name as plain statics
        public static SideMatch GetSideMatch(this Scorecard scorecard) => Utils.ScorecardUtils.GetSideMatch(scorecard);

        public static bool ShouldUseAdjustedGrossScoreFormat(this Scorecard scorecard, int scoreEntryStageId) => Utils.ScorecardUtils.ShouldUseAdjustedGrossScoreFormat(scorecard, scoreEntryStageId);

        // Stats
        public static int GetPlayerCount(this Scorecard scorecard) => scorecard?.Entries?.Count(x => !x.Delete) ?? 0;

        public static string GetFairwayCountText(this Scorecard scorecard)
        {
            // Example: 7 fairways hit and 5 missed gives "(7/12)".
            return string.Format("({0}/{1})", scorecard.Stats.FairwayHitCount, scorecard.Stats.FairwayHitCount + scorecard.Stats.FairwayMissCount);
        }

        public static string GetGreenInRegulationCountText(this Scorecard scorecard)
        {
            return string.Format("({0}/{1})", scorecard.Stats.GreenInRegulationHitCount, scorecard.Stats.GreenInRegulationHitCount + scorecard.Stats.GreenInRegulationMissCount);
        }

        public static string GetPuttsCountText(this Scorecard scorecard)
        {
            // No putts recorded yields null rather than "(0)".
            if (scorecard.Stats.PuttsCount == 0)
            {
                return null;
            }
            return string.Format("({0})", scorecard.Stats.PuttsCount);
        }

        /// <summary>
        /// Deleted entries are not filtered here, and the first match wins.
        /// </summary>
        public static Scorecard.ScoreEntryRec GetPlayerByEntryId(this Scorecard scorecard, int entryId) => scorecard.Entries.Where(se => se.ScoreEntryStageId == entryId).FirstOrDefault();

        /// <summary>
        /// Uses the primary entry's hole list when present, else 9 or 18 from NineHole; a null
        /// scorecard gives 0.
        /// </summary>
        public static int GetNumberOfHoles(this Scorecard scorecard) => scorecard != null ? scorecard.GetEntryByPlayerNumber(0)?.Holes?.Count ?? ((scorecard.NineHole) ? 9 : 18) : 0;

        // Ordinals
        public static string ToOrdinal(this string holeAlias)
        {
            // Non-numeric aliases such as "10A" are returned unchanged.
            if (!int.TryParse(holeAlias, out var number))
                return holeAlias;

            return number.ToOrdinal();
        }

        public static string ToOrdinal(this int number)
        {
            string suffix = "th";
            int lastTwoDigits = number % 100;

            // 11, 12 and 13 in the last two digits always take "th": 112 gives "112th", while 21
            // gives "21st" and 3 gives "3rd".
            if (lastTwoDigits < 11 || lastTwoDigits > 13)
            {
                switch (lastTwoDigits % 10)
                {
                    case 1:
                        suffix = "st";
                        break;
                    case 2:
                        suffix = "nd";
                        break;
                    case 3:
                        suffix = "rd";
                        break;
                }
            }

            return string.Format("{0}{1}", number, suffix);
        }
    }
}
