/*
 * Announces this device on the local network and listens for other devices' announcements over
 * UDP. Start binds one socket to the multicast port and joins the group, then binds a second
 * socket to the broadcast port. It then starts a timer on the UI dispatcher that sends a JSON
 * description of this device to both the group and the subnet broadcast address every five
 * seconds. Datagrams arriving on either socket are read as text, turned into a TaltalixPeerDevice
 * on the dispatcher and passed to the discovery service. Stop halts the timer and disposes both
 * sockets, also on the dispatcher.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Windows.Networking;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;
using com.welvinor.taltalix.core.Objects;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using JalriDex.com.welvinor.taltalix.core;

namespace com.welvinor.taltalix.core.Services
{
    public class BroadcastServer
    {

        private const int UDP_BROADCAST_PORT = 2048;
        private const int UDP_MULTICAST_PORT = 2049;
        /// <summary>
        /// Seconds between announcements, used as the timer interval.
        /// </summary>
        private const int UDP_BROADCAST_REPEAT_TIMEOUT = 5;
        private const String MULTICAST_IPADDRESS = "224.0.1.1";

        /// <summary>
        /// Supplies this device's details and IP address, and receives every peer parsed from
        /// incoming datagrams.
        /// </summary>
        private TaltalixDiscoveryService discoveryService;
        private DispatcherTimer timer;
        private DatagramSocket socketMulticast;
        private DatagramSocket socketBroadcast;
        private static string TAG = "BroadcastServer: ";

        public BroadcastServer(TaltalixDiscoveryService discoveryService)
        {
                        this.discoveryService = discoveryService;
        }

        public void Start()
        {
            // Setup runs on a worker task, and the steps run in order, so a failure stops
            // everything after it. For example, if the multicast bind throws, no broadcast socket
            // or timer is created; the exception is only logged.
            Task.Run(async delegate()
            {
                try
                {
                    socketMulticast = new DatagramSocket();
                    socketMulticast.MessageReceived += SocketOnMessageReceived;
                    // The port number is passed as a service-name string, so the socket listens on
                    // 2049 on all local addresses.
                    await socketMulticast.BindServiceNameAsync(UDP_MULTICAST_PORT.ToString(CultureInfo.InvariantCulture));
                    socketMulticast.JoinMulticastGroup(new HostName(MULTICAST_IPADDRESS));

                    socketBroadcast = new DatagramSocket();
                    socketBroadcast.MessageReceived += SocketOnMessageReceived;
                    await socketBroadcast.BindServiceNameAsync(UDP_BROADCAST_PORT.ToString(CultureInfo.InvariantCulture));

                    // A DispatcherTimer ticks on the thread that created it, so building it on the
                    // UI dispatcher makes BroadcastMessage run there too.
                    var dispatcher = Deployment.Current.Dispatcher;
                    dispatcher.BeginInvoke(new Action(delegate() {
                        timer = new DispatcherTimer();
                        timer.Interval = TimeSpan.FromSeconds(UDP_BROADCAST_REPEAT_TIMEOUT);
                        timer.Tick += BroadcastMessage;
                        timer.Start();
                    }));
                }
                catch (Exception ex)
                {
                    JalriDex.com.welvinor.taltalix.core.Analytics.TaltalixLog.LogException(TAG, "Start()", ex);
                }
            });
        }

        private void BroadcastMessage(object sender, EventArgs args)
        {
            // Nothing is sent on a tick while the discovery service reports no IP address.
            var broadcastAddress = GetBroadcastAddress();
            if (broadcastAddress != null)
            {
                var message = GetJSONMessage();
                // Both sends carry the same text; the tick does not wait for either, and each send
                // logs its own failure.
                var multicastMessageSend = SendMessage(socketMulticast, MULTICAST_IPADDRESS, message, UDP_MULTICAST_PORT);
                var broadcastMessageSend = SendMessage(socketBroadcast, broadcastAddress, message, UDP_BROADCAST_PORT);
            }
        }

        /// <summary>
        /// Opens an output stream to the given host and port, writes the message as UTF-8 bytes and
        /// flushes them with StoreAsync as one datagram; exceptions are logged, not rethrown.
        /// </summary>
        private async Task SendMessage(DatagramSocket socket, string ipAddress, string message, int port)
        {
            try
            {
                Debug.WriteLine(TAG + "SendMessage: Broadcast Address is: " + ipAddress);
                Debug.WriteLine(TAG + "SendMessage: Broadcast Message is: " + message);
                using (var stream =
                    await
                        socket.GetOutputStreamAsync(new HostName(ipAddress), port.ToString(CultureInfo.InvariantCulture)))
                {
                    using (var writer = new DataWriter(stream))
                    {
                        var data = Encoding.UTF8.GetBytes(message);
                        writer.WriteBytes(data);
                        await writer.StoreAsync();
                        // Detaching stops the writer's disposal from closing the stream, which the
                        // outer using disposes instead.
                        writer.DetachStream();
                    }
                }

            }
            catch (Exception ex)
            {
                JalriDex.com.welvinor.taltalix.core.Analytics.TaltalixLog.LogException(TAG, "SendMessage", ex);
            }
        }

        /// <summary>
        /// Reads the whole datagram as text, then defers parsing to the dispatcher; as an async
        /// void handler it returns to the socket at the first await.
        /// </summary>
        private async void SocketOnMessageReceived(DatagramSocket sender,
            DatagramSocketMessageReceivedEventArgs args)
        {
            Debug.WriteLine("UDP response received");
            var inputStream = args.GetDataStream();
            // 1024 is the size of the read buffer, not a limit on the message length.
            var stream = inputStream.AsStreamForRead(1024);
            using (var reader = new StreamReader(stream))
            {
                var text = await reader.ReadToEndAsync();
                Debug.WriteLine("Received: " + text);

                // A payload that TaltalixPeerDevice rejects is caught and logged on the
                // dispatcher, so the peer is dropped without affecting the sockets.
                Deployment.Current.Dispatcher.BeginInvoke(() => {
                    try
                    {
                        TaltalixPeerDevice newPeerDevice = new TaltalixPeerDevice(text);
                        discoveryService.DeviceUpdate(newPeerDevice);
                    }
                    catch (Exception ex)
                    {
                        JalriDex.com.welvinor.taltalix.core.Analytics.TaltalixLog.LogException(TAG, "SocketOnMessageReceived", ex);
                    }
                });
            }
        }

        /// <summary>
        /// Cleanup is queued on the dispatcher so the timer is stopped on its own thread; the null
        /// checks cover a Stop before Start has created them.
        /// </summary>
        public void Stop()
        {
            try
            {

                var dispatcher = Deployment.Current.Dispatcher;
                dispatcher.BeginInvoke(new Action(() =>
                {
                    Debug.WriteLine(TAG + "Stopping Broadcast");
                    timer?.Stop();
                    socketMulticast?.Dispose();
                    socketBroadcast?.Dispose();
                }));
            }
            catch (Exception e)
            {
                Debug.WriteLine(TAG + "Stop() Exception thrown: " + e.ToString());
            }
        }

        /// <summary>
        /// Builds one JSON object from this device's fields plus its current IP address, and ends
        /// it with CRLF.
        /// </summary>
        String GetJSONMessage()
        {
            TaltalixPeerDevice me = discoveryService.getMyDevice();
            JObject jsonObj = new JObject();
            jsonObj[JalriDexConstants.DEVICE_KEY_IP_ADDRESS] = discoveryService.getMyIpAddress();
            jsonObj[JalriDexConstants.DEVICE_KEY_MANUFACTURE] = me.manufacture;
            jsonObj[JalriDexConstants.DEVICE_KEY_MODEL] = me.model;
            jsonObj[JalriDexConstants.DEVICE_KEY_IMEI] = me.imei;
            jsonObj[JalriDexConstants.DEVICE_KEY_UUID] = me.uuid;
            jsonObj[JalriDexConstants.DEVICE_KEY_OS] = me.os;
            jsonObj[JalriDexConstants.DEVICE_KEY_OS_VERSION] = me.osVerison;
            jsonObj[JalriDexConstants.DEVICE_KEY_APPLICATION_DOMAIN] = me.applicationDomain;
            jsonObj[JalriDexConstants.DEVICE_KEY_ALLJOYN_SUPPORTED] = me.alljoynSupported;
            jsonObj[JalriDexConstants.DEVICE_KEY_TIMESTAMP] = "55";
            return jsonObj.ToString() + "\r\n";
        }

        String GetBroadcastAddress()
        {
            String broadcastAddress = null;
            String ipAddress = discoveryService.getMyIpAddress();

            if (ipAddress != null)
            {
                var ipParts = ipAddress.Split('.');
                broadcastAddress = ipParts[0] + "." + ipParts[1] + "." + ipParts[2] + ".255";
            }
            return (broadcastAddress);
        }

        /// <summary>
        /// Shutting down does exactly what Stop does.
        /// </summary>
        internal void ShutDown()
        {
            Stop();
        }
    }
}
