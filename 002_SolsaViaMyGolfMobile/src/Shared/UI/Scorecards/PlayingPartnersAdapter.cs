/*
 * Shows a scorecard's players as rows of name plus course handicap, or a guest label for guests. A
 * tap on a row becomes a PlayerSelected event carrying that player's score entry. The caller fills
 * the list through SetData, which replaces the whole list and redraws every row.
 * CompetitionsAdapter also uses the nested PlayerViewHolder.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities.Scorecards;

namespace SolsaVia.MyGolf.Mobile.Shared.UI.Scorecards
{
    /// <summary>
    /// The players on the card who may attest it; tapping one picks them as the attester.
    /// </summary>
    public class PlayingPartnersAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Starts as an empty list so the adapter can be attached and shows no rows before SetData
        /// is called.
        /// </summary>
        private IList<Scorecard.ScoreEntryRec> _players = new List<Scorecard.ScoreEntryRec>();

        public event EventHandler<PlayerSelectedEventArgs> PlayerSelected;

        public void SetData(IList<Scorecard.ScoreEntryRec> players)
        {
            _players = players;
            NotifyDataSetChanged();
        }

        public override int ItemCount => _players.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var player = _players[position];
            var viewHolder = (PlayerViewHolder)holder;
            viewHolder.PlayerText.Text = player.PlayerName;
            // Guests show the guest label instead of a handicap.
            viewHolder.DetailText.Text = player.IsGuest ? holder.ItemView.Context.GetString(Resource.String.guest) : player.CourseHandicapText;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.list_item_scorecard_player, parent, false);
            // The handler reads _players when the tap happens, so after SetData a tap picks from
            // the new list at the row's current position.
            return new PlayerViewHolder(view, position => PlayerSelected?.Invoke(this, new PlayerSelectedEventArgs { Player = _players[position] }));
        }

        public class PlayerSelectedEventArgs : EventArgs
        {
            public Scorecard.ScoreEntryRec Player { get; set; }
        }

        internal class PlayerViewHolder : RecyclerView.ViewHolder
        {
            public PlayerViewHolder(View itemView, Action<int> handler) : base(itemView)
            {
                // AdapterPosition is NoPosition while a row is being removed or laid out. Such
                // taps are dropped rather than used as an index into the list.
                itemView.Click += (s, e) => { if (AdapterPosition != RecyclerView.NoPosition) handler(AdapterPosition); };
                PlayerText = itemView.FindViewById<TextView>(Resource.Id.playerText);
                DetailText = itemView.FindViewById<TextView>(Resource.Id.playerDetailText);
                SelectedCheckBox = itemView.FindViewById<CheckBox>(Resource.Id.playerCheckBox);
            }

            public TextView PlayerText { get; }
            public TextView DetailText { get; }
            public CheckBox SelectedCheckBox { get; }
        }
    }
}
