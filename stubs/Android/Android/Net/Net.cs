// Stands in for android.net (Uri, ConnectivityManager.NetworkCallback, NetworkRequest): this phone is always online, so callbacks are never called.
using System.Collections.Generic;

namespace Android.Net
{
    public partial class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text) { _text = text; }

        public static Uri Parse(string uriString) => new Uri(uriString ?? throw new System.ArgumentNullException(nameof(uriString)));

        /// <summary>The host of a hierarchical URI, or null.</summary>
        public string Host => System.Uri.TryCreate(_text, System.UriKind.Absolute, out var uri) && uri.HostNameType != System.UriHostNameType.Unknown ? uri.Host : null;

        public override string ToString() => _text;
    }

    public partial class Network : Java.Lang.Object { }

    public enum TransportType
    {
        Cellular = 0,
        Wifi = 1
    }

    public partial class NetworkRequest : Java.Lang.Object
    {
        private NetworkRequest() { }

        public partial class Builder : Java.Lang.Object
        {
            private readonly List<TransportType> _transports = new List<TransportType>();

            public Builder AddTransportType(TransportType transportType)
            {
                _transports.Add(transportType);
                return this;
            }

            /// <summary>
            /// Build drops the transport types collected above, where Android's request carries
            /// them.
            /// </summary>
            public NetworkRequest Build() => new NetworkRequest();
        }
    }

    public partial class ConnectivityManager : Java.Lang.Object
    {
        public partial class NetworkCallback : Java.Lang.Object
        {
            public virtual void OnAvailable(Network network) { }

            public virtual void OnLost(Network network) { }
        }
    }
}
