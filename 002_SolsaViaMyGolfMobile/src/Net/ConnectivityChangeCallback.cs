using System;

using Android.Net;

namespace SolsaVia.MyGolf.Mobile.Net
{
    /// <summary>
    /// This <see cref="ConnectivityManager.NetworkCallback"/> implementation notifies application when current network connectivity is changed.
    /// </summary>
    public class ConnectivityChangeCallback : ConnectivityManager.NetworkCallback
    {
        /// <summary>
        /// A callback function to notify about network connectivity change.
        /// </summary>
        private readonly Action _callback;

        /// <summary>
        /// Creates an instance of <see cref="ConnectivityChangeCallback"/>.
        /// </summary>
        /// <param name="callback">The callback to be executed when network connectivity status changes.</param>
        public ConnectivityChangeCallback(Action callback)
        {
            // Fails fast so OnAvailable and OnLost never have to null-check.
            _callback = callback ?? throw new ArgumentNullException(nameof(callback));
        }

        /// <inheritdoc />
        public override void OnAvailable(Network network)
        {
            base.OnAvailable(network);

            // Fires for each network that appears, so several calls can arrive for one change.
            _callback.Invoke();
        }

        /// <inheritdoc />
        public override void OnLost(Network network)
        {
            base.OnLost(network);

            _callback.Invoke();
        }

        /// <summary>
        /// Creates an instance <see cref="NetworkRequest"/> for listening to network connectivity changes.
        /// </summary>
        public static NetworkRequest CreateRequest()
        {
            // Adding both transports matches networks with either cellular or Wi-Fi.
            return new NetworkRequest.Builder()
                .AddTransportType(TransportType.Cellular)
                .AddTransportType(TransportType.Wifi)
                .Build();
        }
    }
}
