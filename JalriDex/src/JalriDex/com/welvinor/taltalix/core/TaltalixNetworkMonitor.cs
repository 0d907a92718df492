/*
 * Defines event argument types for reporting a change in WiFi connection, with the network name,
 * and a change in socket connection state.
 */
using System;
using System.Net.Sockets;
using Windows.Networking;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;


namespace JalriDex.com.welvinor.taltalix.core
{
    /// <summary>
    /// Both values are set once in the constructor and are read-only after that.
    /// </summary>
    public class WiFiConnectionChangedEventArgs : EventArgs
    {
        bool isConnected;
        String networkName;

        public WiFiConnectionChangedEventArgs(bool isConnected, String networkName)
        {
            this.isConnected = isConnected;
            this.networkName = networkName;
        }

        public bool IsConnected
        {
            get
            {
                return isConnected;
            }
        }

        public String NetworkName
        {
            get
            {
                return networkName;
            }
        }
    }

    public class SocketConnectionChangedEventArgs : EventArgs
    {

        /// <summary>
        /// The default value of this enum is eSocketConnectionUnknown, because it is the first
        /// member and equals 0.
        /// </summary>
        public enum ESocketConnectState
        {
            eSocketConnectionUnknown,
            eSocketConnectionNotConnected,
            eSocketConnectionConnected,
            eSocketConnectionError,
        };

        ESocketConnectState socketState;

        public SocketConnectionChangedEventArgs(ESocketConnectState socketState)
        {
            this.socketState = socketState;
        }

        public ESocketConnectState SocketState
        {
            get { return this.socketState; }
        }
    }

}
