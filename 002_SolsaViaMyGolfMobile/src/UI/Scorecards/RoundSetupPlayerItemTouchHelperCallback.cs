using System;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities.Scorecards;
using ItemTouchHelper = AndroidX.RecyclerView.Widget.ItemTouchHelper;

namespace SolsaVia.MyGolf.Mobile.UI.Scorecards
{
    /// <summary>
    /// Lets a playing partner's row in round setup be swiped away, and reports the swipe as an
    /// event; the fragment removes the partner and offers an undo.
    /// </summary>
    public class RoundSetupPlayerItemTouchHelperCallback : ItemTouchHelper.SimpleCallback
    {
        public RoundSetupPlayerItemTouchHelperCallback(Scorecard scorecard, int dragDirs, int swipeDirs) : base(dragDirs, swipeDirs)
        {
        }

        public override int GetSwipeDirs(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
        {
            // Only partner rows move: the user's own row, the empty slots, headers, footers and
            // competitions stay. The adapter is asked, as it holds the current scorecard.
            var adapter = (RoundSetupAdapter)recyclerView.GetAdapter();
            var (positionInSection, section) = adapter.GetPositionInSection(viewHolder.AdapterPosition);
            return section == 1 && adapter.GetItemViewType(section, positionInSection) == RoundSetupAdapter.ViewType.PlayerItem
                ? base.GetSwipeDirs(recyclerView, viewHolder) : 0;
        }

        public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
        {
            return false;
        }

        public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
        {
            PlayerEntryItemSwiped?.Invoke(this, new PlayerEntryItemSwipedArgs(viewHolder.AdapterPosition));
        }

        public event EventHandler<PlayerEntryItemSwipedArgs> PlayerEntryItemSwiped;

        public class PlayerEntryItemSwipedArgs : EventArgs
        {
            public PlayerEntryItemSwipedArgs(int adapterPosition)
            {
                AdapterPosition = adapterPosition;
            }

            public int AdapterPosition { get; }
        }
    }
}
