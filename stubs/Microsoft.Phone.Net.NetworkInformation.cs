// Stands in for the Windows Phone platform: the phone's Wi-Fi, on while PHONE_WIFI names a network.
using System;
using System.Collections;
using System.Collections.Generic;
using WindowsPhone;

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType
    {
        Wireless80211,
    }

    public enum NetworkNotificationType
    {
        InterfaceConnected,
        InterfaceDisconnected,
        CharacteristicUpdate,
    }

    public class NetworkInterfaceInfo
    {
        internal NetworkInterfaceInfo(string interfaceName)
        {
            // Every interface here is a Wireless80211 one; the platform's NetworkInterfaceList
            // also lists mobile broadband and other kinds.
            InterfaceType = NetworkInterfaceType.Wireless80211;
            InterfaceName = interfaceName;
        }

        public NetworkInterfaceType InterfaceType { get; private set; }
        public string InterfaceName { get; private set; }
    }

    /// <summary>The phone's network interfaces: the Wi-Fi one while Wi-Fi is on.</summary>
    public class NetworkInterfaceList : IEnumerable<NetworkInterfaceInfo>
    {
        private readonly List<NetworkInterfaceInfo> interfaces = new List<NetworkInterfaceInfo>();

        public NetworkInterfaceList()
        {
            if (DeviceNetworkInformation.IsWiFiEnabled)
            {
                interfaces.Add(new NetworkInterfaceInfo(PhoneSettings.WiFi));
            }
        }

        public IEnumerator<NetworkInterfaceInfo> GetEnumerator()
        {
            return interfaces.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class NetworkNotificationEventArgs : EventArgs
    {
        internal NetworkNotificationEventArgs(NetworkInterfaceInfo networkInterface, NetworkNotificationType notificationType)
        {
            NetworkInterface = networkInterface;
            NotificationType = notificationType;
        }

        public NetworkInterfaceInfo NetworkInterface { get; private set; }
        public NetworkNotificationType NotificationType { get; private set; }
    }

    public static class DeviceNetworkInformation
    {
        /// <summary>Raised when the machine's network comes or goes, as the Wi-Fi connecting or disconnecting.</summary>
        public static event EventHandler<NetworkNotificationEventArgs> NetworkAvailabilityChanged;

        static DeviceNetworkInformation()
        {
            System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged += delegate(object sender, System.Net.NetworkInformation.NetworkAvailabilityEventArgs e)
            {
                EventHandler<NetworkNotificationEventArgs> handler = NetworkAvailabilityChanged;
                if (handler != null)
                {
                    // Always names the Wi-Fi interface and only reports connected or disconnected,
                    // never CharacteristicUpdate, whichever of the machine's networks changed.
                    handler(null, new NetworkNotificationEventArgs(new NetworkInterfaceInfo(PhoneSettings.WiFi),
                        e.IsAvailable ? NetworkNotificationType.InterfaceConnected : NetworkNotificationType.InterfaceDisconnected));
                }
            };
        }

        public static bool IsWiFiEnabled
        {
            get { return PhoneSettings.WiFi.Length > 0; }
        }
    }
}
