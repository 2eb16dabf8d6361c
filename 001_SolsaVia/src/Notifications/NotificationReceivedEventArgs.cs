/*
 * Carries a received notification's payload to handlers as an untyped dictionary.
 */
using System;
using System.Collections;

namespace SolsaVia.Notifications
{
    public class NotificationReceivedEventArgs : EventArgs
    {
        public IDictionary Notification { get; set; }
    }
}
