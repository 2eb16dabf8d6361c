using System;
using System.Collections.Generic;
using System.Linq;
using SolsaVia.Core;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Competitions;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.Security;
using static SolsaVia.Core.Entities.Scorecards.Scorecard;
using static SolsaVia.Core.Entities.Scorecards.Scorecard.CompetitionRec;

namespace SolsaVia.Utils
{
    public static class CompetitionEntryHelper
    {
        public static bool IsTeamCompetition(CompetitionRec competition)
        {
            // If only 1 player is allowed in any of the competition types, then this
            // competition should not be treated as a team competition
            return competition.CompetitionTypes.Any(ct => ct.NoOfPlayers > 1);
        }

        public static bool PlayerIsInTeam(Core.Entities.Scorecards.Scorecard scorecard, int memberOrNonAffiliateId)
        {
            // Matches a team in any registered competition, not one particular competition.
            var q = from c in scorecard.RegisteredCompetitions where c.Team != null
                    from p in c.Team.Players where p.MemberOrNonAffiliateId == memberOrNonAffiliateId
                    select p;
            return (q.FirstOrDefault() != null) ? true : false;
        }

        public static bool AllowSelectTeamPartner(Core.Entities.Scorecards.Scorecard scorecard, CompetitionRec competition)
        {
            return ((IsTeamCompetition(competition) &&
                     competition.AllowEditTeam &&
                     (scorecard.ScorecardSettings?.AllowSelectTeamPartner ?? true) &&
                     scorecard.HasPlayingPartners()) ? true : false);
        }

        public static Core.Entities.Competitions.PlayerEligibility.CompetitionRec GetPlayerEligibility(int competitionId, int memberOrNonAffiliateId, IList<PlayerEligibility> playerEligibilities)
        {
            // A null list or no match both return null.
            if (playerEligibilities == null) return null;

            var q = from pe in playerEligibilities where pe.MemberOrNonAffiliateId == memberOrNonAffiliateId
                    from c in pe.Competitions where c.CompetitionId == competitionId
                    select c;
            return q.FirstOrDefault();
        }

        public static int MaxNumberOfPartnersInTeam(Core.Entities.Scorecards.Scorecard.CompetitionRec competition)
        {
            var q = from ct in competition.CompetitionTypes where ct.NoOfPlayers > 1
                    orderby ct.NoOfPlayers descending
                    select ct.NoOfPlayers;
            // Returns the largest team size minus the entering player. Types of 1, 2 and 4 players
            // give 3; with no type above 1, FirstOrDefault yields 0 and the result is -1.
            return q.FirstOrDefault() - 1;
        }

        public static bool RequireTeamPartners(Core.Entities.Scorecards.Scorecard scorecard)
        {
            if (scorecard.ScorecardSettings?.AllowSelectTeamPartner == false)
                return false;

            // A competition with several team types appears once per type; duplicates are harmless
            // because any match returns true.
            var teamCompetitions = from rc in scorecard.RegisteredCompetitions
                                   from ct in rc.CompetitionTypes
                                   where ct.NoOfPlayers > 1
                                   select rc;
            foreach (var c in teamCompetitions)
                if (c.Team == null || c.Team?.Players?.Count() == 0)
                    return true;
            return false;
        }

        public static string ConstructTeamName(IList<CompetitionPlayerEntry> players, ISecurityManager securityManager)
        {
            var user = securityManager.User.Profile;
            if (players == null || players.Count == 0) return string.Empty;

            string teamName = string.Empty;

            // Create a collection of all players - including this player - to sort by the players
            // last name (Grid display sorting issue)
            var allPlayers = players.Select(p => p.LastName).ToList();
            allPlayers.Add(user.LastName);
            allPlayers.OrderBy(name => name).ToList().ForEach(name => { teamName += name + "+"; });
            // Drops the trailing "+"; players Smith and Adams with user Jones give
            // "Adams+Jones+Smith".
            teamName = teamName.Remove(teamName.Length - 1);

            return teamName;
        }

        /// <summary>
        /// The handicap index value defines the maximum value of a number of factors to determine suitability and eligibility 
        /// for special competition types. The EGA restricts a player with a handicap index above 54.4 from entering such a competition. 
        /// Most club competitions conform to this restriction therefore the index is saved for all players registered under a club. 
        /// This flag allows competition owners (club admins) to allow all handicap ranges from entering non-restricted 
        /// invitationals - and give the opportunity to increase the standard of the playing field.
        /// </summary>
        public static bool IsValidHandicapIndex(decimal? handicapIndex)
        {
            // A null index throws InvalidOperationException from Value. The result is true only
            // above 54.4, so exactly 54.4 returns false.
            return (float)handicapIndex.Value > 54.4f ? true : false;
        }
    }
}
