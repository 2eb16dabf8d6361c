/*
 * Lists the players in the order given, then a footer row only while error messages are set,
 * joining them one per line. Player rows reuse the playing-partners view holder, which reports a
 * tap by its position through ItemClicked. Setting players or errors redraws every row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities.Competitions;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.MyGolf.Mobile.Shared.UI.Scorecards;

namespace SolsaVia.MyGolf.Mobile.UI.Scorecards
{
    /// <summary>
    /// The card's playing partners, ticked when they are in the team, then a footer with the
    /// form's error. Row N is player N of the list given, so the fragment can index it directly.
    /// </summary>
    public class SetupTeamAdapter : RecyclerView.Adapter
    {
        private const int PlayerItem = 0;
        private const int FooterItem = 1;

        /// <summary>
        /// Empty until SetCompetitionData; a null list becomes an empty one, so ItemCount and
        /// binding need no null checks.
        /// </summary>
        private IList<CompetitionPlayerEntry> _players = new List<CompetitionPlayerEntry>();
        /// <summary>
        /// Must not be set to null: ItemCount reads its Count on every layout.
        /// </summary>
        private IDictionary<int, string> _errorMessages = new Dictionary<int, string>();

        public event EventHandler<ItemClickedEventArgs> ItemClicked;

        public void SetCompetitionData(Scorecard.CompetitionRec competition, IList<CompetitionPlayerEntry> players)
        {
            _players = players ?? new List<CompetitionPlayerEntry>();
            NotifyDataSetChanged();
        }

        public void SetErrorMessages(Dictionary<int, string> errorMessages)
        {
            _errorMessages = errorMessages;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// The fragment has ticked the players already in the team; the rows are redrawn.
        /// </summary>
        public void SetEligibilityResult(IList<PlayerEligibility> eligibilities)
        {
            NotifyDataSetChanged();
        }

        /// <summary>
        /// With 4 players and 2 errors there are 5 rows, and row 4 is the footer; with no errors
        /// there are 4 rows and no footer.
        /// </summary>
        public override int ItemCount => _players.Count + (_errorMessages.Count > 0 ? 1 : 0);

        /// <summary>
        /// Any position past the players is the footer, which exists only while errors are set.
        /// </summary>
        public override int GetItemViewType(int position) => position < _players.Count ? PlayerItem : FooterItem;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The holder's type decides the binding, which matches the view type because
            // OnCreateViewHolder makes one holder type for each view type.
            if (holder is PlayingPartnersAdapter.PlayerViewHolder viewHolder)
            {
                var player = _players[position];
                viewHolder.PlayerText.Text = player.Name;
                viewHolder.DetailText.Text = player.CourseHandicapText;
                // Made visible here because this shared layout is also used where the check box is
                // hidden.
                viewHolder.SelectedCheckBox.Visibility = ViewStates.Visible;
                viewHolder.SelectedCheckBox.Checked = player.Selected;
            }
            else
            {
                var footerText = holder.ItemView.FindViewById<TextView>(Resource.Id.cardFooterText);
                footerText.Text = string.Join("\n", _errorMessages.Values);
                footerText.Visibility = ViewStates.Visible;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.From(parent.Context);
            if (viewType == FooterItem)
            {
                return new FooterViewHolder(inflater.Inflate(Resource.Layout.card_footer_view, parent, false));
            }
            // The reported position is also the player's index in the list, as player rows come
            // first.
            return new PlayingPartnersAdapter.PlayerViewHolder(inflater.Inflate(Resource.Layout.list_item_scorecard_player, parent, false),
                position => ItemClicked?.Invoke(this, new ItemClickedEventArgs { Position = position }));
        }

        public class ItemClickedEventArgs : EventArgs
        {
            public int Position { get; set; }
        }

        private class FooterViewHolder : RecyclerView.ViewHolder
        {
            public FooterViewHolder(View itemView) : base(itemView)
            {
            }
        }
    }
}
