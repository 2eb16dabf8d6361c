// Stands in for Firebase Cloud Messaging's service side: the app's messaging service is a plain service, and a test may hand it a message.
using System.Collections.Generic;

namespace Firebase.Messaging
{
    public partial class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }

    public partial class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data) { Data = data; }

        public IDictionary<string, string> Data { get; }
    }
}
