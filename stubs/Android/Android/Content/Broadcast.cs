// Stands in for android.content's BroadcastReceiver and IntentFilter (the app's broadcasts go through LocalBroadcastManager).
using System.Collections.Generic;

namespace Android.Content
{
    public abstract partial class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public partial class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> _actions = new List<string>();

        public IntentFilter(string action) { _actions.Add(action); }

        public bool HasAction(string action) => _actions.Contains(action);
    }
}
