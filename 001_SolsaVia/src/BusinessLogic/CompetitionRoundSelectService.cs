using System.Collections.Generic;
using System.Linq;
using static SolsaVia.Core.Entities.Competitions.GetEligibleCompetitionRoundsResponse;

namespace SolsaVia.BusinessLogic
{
    /// <summary>
    /// The competition rounds chosen for a new scorecard, kept in step with its marker. A round
    /// is listed once for each marker it can be played from.
    /// </summary>
    public class CompetitionRoundSelectService
    {
        public CompetitionRoundSelectService(List<EligibleCompetitionRoundRec> competitionRounds)
        {
            CompetitionRounds = competitionRounds;
        }

        public List<EligibleCompetitionRoundRec> CompetitionRounds { get; }

        public List<SelectedCompetitionRound> SelectedCompetitionRounds { get; } = new List<SelectedCompetitionRound>();

        /// <summary>
        /// The markers every selected round can be played from; null while none is selected.
        /// </summary>
        public List<int> CompetitionRoundMarkerIds => SelectedCompetitionRounds.Count == 0
            ? null
            : SelectedCompetitionRounds.Select(s => (IEnumerable<int>)s.MarkerIds).Aggregate((a, b) => a.Intersect(b)).ToList();

        /// <summary>
        /// Selects the round, or unselects it when it is selected. Once a marker is chosen only a
        /// round played from it can be selected.
        /// </summary>
        public void SelectCompetitionRound(EligibleCompetitionRoundRec competitionRound, int? markerId)
        {
            var selected = SelectedCompetitionRounds.FirstOrDefault(s => s.CompetitionRoundId == competitionRound.CompetitionRoundId);
            if (selected != null)
            {
                SelectedCompetitionRounds.Remove(selected);
                return;
            }

            var markerIds = MarkerIdsOf(competitionRound.CompetitionRoundId);
            if (markerId != null)
            {
                if (!markerIds.Contains(markerId.Value)) return;
                markerIds = new List<int> { markerId.Value };
            }

            SelectedCompetitionRounds.Add(new SelectedCompetitionRound { CompetitionRoundId = competitionRound.CompetitionRoundId, MarkerIds = markerIds });
        }

        /// <summary>
        /// The chosen marker narrows each selected round to it; a round not played from it is
        /// unselected.
        /// </summary>
        public void SelectMarker(int markerId)
        {
            SelectedCompetitionRounds.RemoveAll(s => !MarkerIdsOf(s.CompetitionRoundId).Contains(markerId));
            SelectedCompetitionRounds.ForEach(s => s.MarkerIds = new List<int> { markerId });
        }

        private List<int> MarkerIdsOf(int competitionRoundId) =>
            CompetitionRounds?.Where(r => r.CompetitionRoundId == competitionRoundId && r.MarkerId != null).Select(r => r.MarkerId.Value).ToList() ?? new List<int>();

        public class SelectedCompetitionRound
        {
            public int CompetitionRoundId { get; set; }
            public List<int> MarkerIds { get; set; }
        }
    }
}
