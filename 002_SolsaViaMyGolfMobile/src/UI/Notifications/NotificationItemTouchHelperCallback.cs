using System;
using System.Collections.Generic;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities;

namespace SolsaVia.MyGolf.Mobile.UI.Notifications
{
    /// <summary>
    /// Lets inbox message rows be swiped away and reports the swipe as an event; it deletes
    /// nothing itself. Friend request, ad and progress rows do not move.
    /// </summary>
    public class NotificationItemTouchHelperCallback : ItemTouchHelper.SimpleCallback
    {
        private readonly IList<Message> _notifications;

        public NotificationItemTouchHelperCallback(IList<Message> notifications, int dragDirs, int swipeDirs) : base(dragDirs, swipeDirs)
        {
            _notifications = notifications;
        }

        public event EventHandler<NotificationItemSwipedEventArgs> NotificationItemSwiped;

        public override int GetSwipeDirs(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
        {
            // View type 0 is NotificationAdapter's message row.
            return _notifications != null && recyclerView.GetAdapter().GetItemViewType(viewHolder.AdapterPosition) == 0
                ? base.GetSwipeDirs(recyclerView, viewHolder)
                : 0;
        }

        public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
        {
            return false;
        }

        public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
        {
            NotificationItemSwiped?.Invoke(this, new NotificationItemSwipedEventArgs(viewHolder.AdapterPosition));
        }

        public class NotificationItemSwipedEventArgs : EventArgs
        {
            public NotificationItemSwipedEventArgs(int adapterPosition)
            {
                AdapterPosition = adapterPosition;
            }

            public int AdapterPosition { get; }
        }
    }
}
