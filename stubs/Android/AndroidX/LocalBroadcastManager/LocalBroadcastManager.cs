// Stands in for androidx.localbroadcastmanager: broadcasts within the app, delivered on the UI thread to the receivers whose filter names the action.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.StandIn;

namespace AndroidX.LocalBroadcastManager.Content
{
    public partial class LocalBroadcastManager : Java.Lang.Object
    {
        private static LocalBroadcastManager _instance;
        private static Android.App.Application _application;
        private readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> _receivers = new List<(BroadcastReceiver, IntentFilter)>();

        /// <summary>One manager per app process.</summary>
        public static LocalBroadcastManager GetInstance(Context context)
        {
            if (_instance == null || _application != Host.Application)
            {
                _instance = new LocalBroadcastManager();
                _application = Host.Application;
            }
            return _instance;
        }

        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            if (receiver != null)
                _receivers.Add((receiver, filter));
        }

        public void UnregisterReceiver(BroadcastReceiver receiver) => _receivers.RemoveAll(r => r.Receiver == receiver);

        public bool SendBroadcast(Intent intent)
        {
            // Only the action is matched here, whereas AndroidX matches the whole filter,
            // including its data type, scheme and categories.
            var receivers = _receivers.Where(r => r.Filter.HasAction(intent.Action)).Select(r => r.Receiver).ToList();
            foreach (var receiver in receivers)
                Looper.MainLooper.Post(() =>
                {
                    if (_receivers.Any(r => r.Receiver == receiver))
                        receiver.OnReceive(Host.Application, intent);
                });
            return receivers.Count > 0;
        }
    }
}
