/*
 * Binds competition rounds from a CompetitionRoundSelectService into rows of the scorecard player
 * layout and ticks those found in the service's selected rounds. SetData must be called before any
 * binding, because OnBindViewHolder reads _selectService. Row clicks are raised as ItemClicked
 * with the round at that position. The adapter itself changes no selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using SolsaVia.BusinessLogic;
using SolsaVia.Core.Entities.Competitions;
using SolsaVia.MyGolf.Mobile.Shared.UI.Scorecards;

namespace SolsaVia.MyGolf.Mobile.UI.Scorecards
{
    /// <summary>
    /// The competition rounds the new card can be entered in, ticked when selected. The service
    /// lists a round once per marker it is played from, so each round is shown once.
    /// </summary>
    public class CompetitionAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// This stays null until SetData, which must therefore come before the first bind.
        /// </summary>
        private CompetitionRoundSelectService _selectService;
        private IList<GetEligibleCompetitionRoundsResponse.EligibleCompetitionRoundRec> _rounds = new List<GetEligibleCompetitionRoundsResponse.EligibleCompetitionRoundRec>();

        public event EventHandler<ItemClickedEventArgs> ItemClicked;

        public void SetData(CompetitionRoundSelectService selectService, IList<GetEligibleCompetitionRoundsResponse.MarkerRec> markers)
        {
            _selectService = selectService;
            // Rounds are grouped by CompetitionRoundId, and the first of each group is kept. For
            // example, rows with ids 4, 4, 7 give two rows, 4 and 7, in first-seen order. A null
            // round list gives no rows.
            _rounds = selectService.CompetitionRounds?.GroupBy(r => r.CompetitionRoundId).Select(g => g.First()).ToList()
                ?? new List<GetEligibleCompetitionRoundsResponse.EligibleCompetitionRoundRec>();
            NotifyDataSetChanged();
        }

        public override int ItemCount => _rounds.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var round = _rounds[position];
            // The cast matches the holder type OnCreateViewHolder creates.
            var viewHolder = (PlayingPartnersAdapter.PlayerViewHolder)holder;
            viewHolder.PlayerText.Text = round.Name;
            viewHolder.SelectedCheckBox.Visibility = ViewStates.Visible;
            // The tick is decided by round id, so a selected copy of a duplicated round still
            // ticks its single row.
            viewHolder.SelectedCheckBox.Checked = _selectService.SelectedCompetitionRounds.Any(s => s.CompetitionRoundId == round.CompetitionRoundId);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.list_item_scorecard_player, parent, false);
            // The callback looks up _rounds at click time, so it uses whichever list SetData set
            // last.
            return new PlayingPartnersAdapter.PlayerViewHolder(view, position => ItemClicked?.Invoke(this, new ItemClickedEventArgs { CompetitionRound = _rounds[position] }));
        }

        public class ItemClickedEventArgs : EventArgs
        {
            public GetEligibleCompetitionRoundsResponse.EligibleCompetitionRoundRec CompetitionRound { get; set; }
        }
    }
}
