/*
 * Lists the competitions a scorecard is entered in, reusing the player row layout and view holder
 * from PlayingPartnersAdapter. The competition name goes in the main text and its team name, if
 * there is one, in the detail text. Tapping a row does nothing.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities.Scorecards;

namespace SolsaVia.MyGolf.Mobile.Shared.UI.Scorecards
{
    /// <summary>
    /// The competitions the card is entered in, with the team the player is in for each.
    /// </summary>
    public class CompetitionsAdapter : RecyclerView.Adapter
    {
        private readonly Scorecard _scorecard;

        public CompetitionsAdapter(Scorecard scorecard)
        {
            _scorecard = scorecard;
        }

        /// <summary>
        /// A scorecard with no competition list shows an empty list.
        /// </summary>
        public override int ItemCount => _scorecard.RegisteredCompetitions?.Count ?? 0;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var competition = _scorecard.RegisteredCompetitions[position];
            var viewHolder = (PlayingPartnersAdapter.PlayerViewHolder)holder;
            viewHolder.PlayerText.Text = competition.Name;
            // Without a team the detail text is cleared, so a recycled row does not keep another
            // competition's team.
            viewHolder.DetailText.Text = competition.Team?.TeamName;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.list_item_scorecard_player, parent, false);
            return new PlayingPartnersAdapter.PlayerViewHolder(view, position => { });
        }
    }
}
