// Stands in for Google Play services' common API (availability, GoogleApiClient): Play services are available and a client connects at once.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Gms.Common
{
    public partial class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;

        /// <summary>
        /// Fixed answers: no failure here ever has a resolution, and starting one does nothing.
        /// </summary>
        public bool HasResolution => false;

        public string ErrorMessage => null;

        public void StartResolutionForResult(Activity activity, int requestCode) { }
    }

    public partial class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

        public bool IsUserResolvableError(int errorCode) => false;

        public Dialog GetErrorDialog(Activity activity, int errorCode, int requestCode) => new Dialog(activity);
    }
}

namespace Android.Gms.Common.Apis
{
    /// <summary>An API a client is built with (location services, places).</summary>
    public partial class Api : Java.Lang.Object
    {
        internal Api() { }
    }

    /// <summary>Connecting always succeeds: the callbacks hear OnConnected on the UI thread.</summary>
    public partial class GoogleApiClient : Java.Lang.Object
    {
        private readonly List<IConnectionCallbacks> _callbacks;
        private readonly List<IOnConnectionFailedListener> _failedListeners;

        private GoogleApiClient(List<IConnectionCallbacks> callbacks, List<IOnConnectionFailedListener> failedListeners)
        {
            _callbacks = callbacks;
            _failedListeners = failedListeners;
        }

        public bool IsConnected { get; private set; }

        private bool _connecting;

        public void Connect()
        {
            // Connecting cannot fail here. Failed listeners are stored but never told, and
            // OnConnected always comes with a null hint on a later turn of the main looper.
            if (IsConnected || _connecting)
                return;
            _connecting = true;
            Looper.MainLooper.Post(() =>
            {
                _connecting = false;
                IsConnected = true;
                foreach (var callback in _callbacks.ToArray())
                    callback.OnConnected(null);
            });
        }

        public void Disconnect() => IsConnected = false;

        public void RegisterConnectionCallbacks(IConnectionCallbacks listener)
        {
            if (!_callbacks.Contains(listener))
                _callbacks.Add(listener);
        }

        public void UnregisterConnectionCallbacks(IConnectionCallbacks listener) => _callbacks.Remove(listener);

        public void RegisterConnectionFailedListener(IOnConnectionFailedListener listener)
        {
            if (!_failedListeners.Contains(listener))
                _failedListeners.Add(listener);
        }

        public void UnregisterConnectionFailedListener(IOnConnectionFailedListener listener) => _failedListeners.Remove(listener);

        public partial interface IConnectionCallbacks
        {
            void OnConnected(Bundle connectionHint);
            void OnConnectionSuspended(int cause);
        }

        public partial interface IOnConnectionFailedListener
        {
            void OnConnectionFailed(Common.ConnectionResult result);
        }

        public partial class Builder : Java.Lang.Object
        {
            private readonly List<IConnectionCallbacks> _callbacks = new List<IConnectionCallbacks>();
            private readonly List<IOnConnectionFailedListener> _failedListeners = new List<IOnConnectionFailedListener>();

            public Builder(Context context) { }

            public Builder(Context context, IConnectionCallbacks connectedListener, IOnConnectionFailedListener connectionFailedListener)
            {
                _callbacks.Add(connectedListener);
                _failedListeners.Add(connectionFailedListener);
            }

            public Builder AddApi(Api api) => this;

            public Builder AddConnectionCallbacks(IConnectionCallbacks listener)
            {
                _callbacks.Add(listener);
                return this;
            }

            public Builder AddOnConnectionFailedListener(IOnConnectionFailedListener listener)
            {
                _failedListeners.Add(listener);
                return this;
            }

            /// <summary>
            /// Builds even with no API added, where Play services throws an
            /// IllegalArgumentException asking for at least one addApi call.
            /// </summary>
            public GoogleApiClient Build() => new GoogleApiClient(_callbacks, _failedListeners);
        }
    }
}

namespace Android.Gms.Common.Api
{
    /// <summary>Play services' API results (the app imports the namespace).</summary>
    internal sealed class PendingResult { }
}
