/*
 * Watches the phone's network notifications, reports Wi-Fi changes through a static event, and
 * answers whether Wi-Fi is connected. The static constructor hooks the system notification the
 * first time any member of the class is used, so subscribing to WiFiConnectionChanged is enough to
 * start listening. Notifications for non-wireless interfaces are dropped. The rest become a
 * connected flag and an interface name, which go to subscribers with a null sender. The connected
 * check combines the Wi-Fi enabled setting with the name of a wireless interface found by scanning
 * the interface list.
 */
using System;
using System.Linq;
using System.Diagnostics;

using Microsoft.Phone.Net.NetworkInformation;

namespace JalriDex.com.welvinor.taltalix.core
{
    public static class TaltalixNetworkManager
    {
        public static event EventHandler<WiFiConnectionChangedEventArgs> WiFiConnectionChanged;
        public static event EventHandler<SocketConnectionChangedEventArgs> SocketConnectionChanged;

        static TaltalixNetworkManager()
        {
            DeviceNetworkInformation.NetworkAvailabilityChanged += 
                new EventHandler<NetworkNotificationEventArgs>(ChangeDetected);
        } // end TaltalixNetworkManager constructor

        private static void ChangeDetected(object sender, NetworkNotificationEventArgs e)
        {
            Debug.WriteLine("ChangeDetected(): " + e.NetworkInterface.InterfaceType);
            // Only 802.11 interfaces get past this point, so changes on cellular or other
            // interfaces never raise the event.
            if (e.NetworkInterface.InterfaceType != NetworkInterfaceType.Wireless80211)
                return;

            bool connected = false;
            string sInfo = string.Empty;
            string sName = string.Empty;

            switch (e.NotificationType)
            {
                case NetworkNotificationType.InterfaceConnected:
                    sInfo = "Connected to ";
                    sName = e.NetworkInterface.InterfaceName;
                    connected = true;
                    break;
                // A disconnect leaves sName empty, so subscribers get false with an empty name.
                case NetworkNotificationType.InterfaceDisconnected:
                    sInfo = "Disconnected from ";
                    connected = false;
                    break;
                case NetworkNotificationType.CharacteristicUpdate:
                    sInfo = "Characteristics changed for ";
                    sName = e.NetworkInterface.InterfaceName;
                    connected = true;
                    break;
                // Any other notification type also reports false with an empty name.
                default:
                    sInfo = "Unknown change with ";
                    break;
            }

            // The event is raised only when at least one handler is subscribed.
            if (WiFiConnectionChanged != null)
            {
                WiFiConnectionChangedEventArgs eventInfo = new WiFiConnectionChangedEventArgs(connected, sName);
                WiFiConnectionChanged(null, eventInfo);
            }
        } // end ChangeDetected

        public static bool isConnected
        {
            get
            {
                bool isCapable = DeviceNetworkInformation.IsWiFiEnabled;
                // Returns the Wi-Fi enabled setting only when a wireless interface with a
                // non-empty name exists; with no such interface the answer is false even if Wi-Fi
                // is switched on.
                if ((WiFiNetworkName() != null) && (WiFiNetworkName().Length > 0))
                    return isCapable;
                else
                    return false;
            }
        } // end isConnected

        public static string WiFiNetworkName()
        {
            string ssid = null;
            NetworkInterfaceList networkInterfaceList = new NetworkInterfaceList();

            // Scans every listed interface; if several are wireless, the last one's name is kept,
            // and null is returned when none is.
            foreach (NetworkInterfaceInfo networkInterfaceInfo in networkInterfaceList)
            {
                if (networkInterfaceInfo.InterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    ssid = networkInterfaceInfo.InterfaceName;
                }
            }
            return ssid;
        } // end WiFiNetworkName

    } // end TaltalixNetworkManager
} // end  namespace
