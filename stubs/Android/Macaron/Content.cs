// Stands in for Macaron.Content (a broadcast receiver that runs an action), written from the app's calls.
using System;
using Android.Content;

namespace Macaron.Content
{
    public partial class SimpleBroadcastReceiver : BroadcastReceiver
    {
        private readonly Action<Intent> _onReceive;

        public SimpleBroadcastReceiver(Action<Intent> onReceive) { _onReceive = onReceive; }

        public override void OnReceive(Context context, Intent intent) => _onReceive(intent);
    }
}
