/*
 * Runs a TCP endpoint on port 6000 that both accepts socket connections from peer devices and
 * opens them, reads text messages from them and writes JSON messages back. Incoming and outgoing
 * sockets both go into the shared connections list and into WaitForData. WaitForData reads until a
 * chunk ends with CRLF or the null-terminator constant, hands each '\0'-separated piece to the
 * discovery service, then calls itself to wait for the next message. The active flag gates every
 * read loop.
 */
using Windows.Networking;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;
using System.Diagnostics;
using System.Threading.Tasks;
using JalriDex.com.welvinor.taltalix.core.Analytics;
using System;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using com.welvinor.taltalix.core.Objects;
using JalriDex.com.welvinor.taltalix.core;

namespace com.welvinor.taltalix.core.Services
{
    public class TransactionServer
    {
        private TaltalixDiscoveryService discoveryService;
        private StreamSocketListener listener;
        /// <summary>
        /// Every accepted or opened socket, in the order added; SendData writes only to the last
        /// one, and ShutDown and DisconnectFromDevice dispose and clear them all.
        /// </summary>
        private List<StreamSocket> connections;
        private static string TAG = "TransactionServer: ";
        private static string TCP_PORT = "6000";
        /// <summary>
        /// False until Start binds the port; WaitForData checks it before the first read and before
        /// each further chunk.
        /// </summary>
        private bool active;
        public TransactionServer(TaltalixDiscoveryService discoveryService)
        {
            connections = new List<StreamSocket>();
            this.discoveryService = discoveryService;
            listener = new StreamSocketListener();
            listener.ConnectionReceived += OnConnectionReceived;

        }

        /// <summary>
        /// Binding is what makes the listener accept connections. Callers cannot await this async
        /// void method or see its errors: a failed bind is only logged with its SocketErrorStatus,
        /// and active is not set.
        /// </summary>
        public async void Start()
        {
           
            try
            {
                await listener.BindServiceNameAsync(TCP_PORT);
                active = true;
                Debug.WriteLine(TAG + "Have started socket on port " + TCP_PORT + "of the machine (TCP) monitoring");
            }
            catch (Exception exception)
            {
                SocketErrorStatus errStatus = SocketError.GetStatus(exception.HResult);

                Debug.WriteLine(TAG + "errStatus: " + errStatus);
                Debug.WriteLine(TAG + exception.ToString());
            }
        }

        /// <summary>
        /// Only clears the flag; sockets and the listener stay open, but read loops stop at their
        /// next check.
        /// </summary>
        public void Stop() {
            active = false;
        }

        private void OnConnectionReceived(StreamSocketListener sender, StreamSocketListenerConnectionReceivedEventArgs args)
        {
            try
            {
                connections.Add(args.Socket);
                Debug.WriteLine(TAG + "The server received from: " + args.Socket.Information.RemoteHostName.RawName + ":" + args.Socket.Information.RemotePort + " Socket connection");
                WaitForData(args.Socket);
            }
            catch (Exception exception)
            {
                SocketErrorStatus errStatus = SocketError.GetStatus(exception.HResult);

                Debug.WriteLine(TAG + "errStatus: " + errStatus);
                Debug.WriteLine(TAG + exception.ToString());
            }
        }


        private async void WaitForData(StreamSocket socket)
        {
            try
            {
                if (this.active) {
                    DataReader dataReader = new DataReader(socket.InputStream);
                    // Partial lets LoadAsync complete as soon as any bytes are available, up to
                    // 4096, instead of waiting for a full buffer.
                    dataReader.InputStreamOptions = Windows.Storage.Streams.InputStreamOptions.Partial;

                    uint BufferSize = 4096;

                    uint BytesRead = await dataReader.LoadAsync(BufferSize);
                    if (BytesRead == 0)
                    {
                        // The peer has closed its side: stop reading
                        discoveryService.SocketClosed();
                        return;
                    }

                    StringBuilder sb = new StringBuilder();

                    string chunk = "";
                    // A message may arrive in several chunks: a first chunk without a terminator
                    // is appended and another load follows, and a later chunk ending with CRLF
                    // ends the loop. Only the end of each chunk is checked.
                    while (BytesRead > 0 && this.active)
                    {
                        chunk = dataReader.ReadString(BytesRead);
                        sb.Append(chunk);

                        bool hasRead = chunk.EndsWith(JalriDexConstants.CRLF);
                        bool hasTerminated = chunk.EndsWith(JalriDexConstants.NULL_TERMINATOR);
                        if (hasRead || hasTerminated) {
                            break;
                        }

                        BytesRead = await dataReader.LoadAsync(BufferSize);
                    }

                    // Process Data Received

                    Debug.WriteLine(TAG + "Received data: " + sb);
                    // One read can carry several '\0'-separated messages, each trimmed and
                    // forwarded on its own; a trailing '\0' leaves a final empty piece, which is
                    // forwarded too.
                    foreach (string message in sb.ToString().Split('\0'))
                    {
                        discoveryService.handleDataReceived(message.Trim());
                    }
                    // Detaching leaves the socket's input stream open, so the recursive call below
                    // can read the next message with a new DataReader.
                    dataReader.DetachStream();


                    // Re-set again for next packet
                    this.WaitForData(socket);
                }
            }
            catch (Exception e)
            {

                TaltalixLog.LogException(TAG, "WaitForData()", e);

                discoveryService.SocketClosed();
            }
        }

        public async void SendData(JObject json) {
            try
            {
                if (connections.Count > 0)
                {
                    String jsonString = json.ToString(Newtonsoft.Json.Formatting.None);
                    // Matches the framing WaitForData looks for: an object holding a:1 becomes
                    // {"a":1} followed by CRLF and the terminator constant.
                    string jsonTerminatedString = jsonString + JalriDexConstants.CRLF + JalriDexConstants.NULL_TERMINATOR;


                    Debug.WriteLine("Sending: " + jsonTerminatedString);
                    StreamSocket socket = connections.Last<StreamSocket>();
                    DataWriter dataWriter = new DataWriter(socket.OutputStream);
                    dataWriter.WriteString(jsonTerminatedString);
                    await dataWriter.StoreAsync();
                    await dataWriter.FlushAsync();
                    dataWriter.DetachStream();
                }
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "SendData()", e);
            }
        }

        private delegate void WriteMessageDelegate(String msg);

        /// <summary>
        /// Connects to the peer's ipAddress on the same port, then registers the socket and starts
        /// reading; a failed connect is logged and rethrown, and the socket is not added.
        /// </summary>
        public async Task OpenConnection(TaltalixPeerDevice peerDevice)
        {

            try
            {
                string clientHost = peerDevice.ipAddress;
                StreamSocket socket = new StreamSocket();

                await socket.ConnectAsync(new HostName(clientHost), TCP_PORT);
                connections.Add(socket);
                WaitForData(socket);

            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "OpenConnection", e);
                throw;
            }
         

        }
        internal void ShutDown()
        {
            foreach (StreamSocket connection in connections)
            {
                connection.Dispose();
            }
            connections.Clear();
            listener.Dispose();
        }

        /// <summary>
        /// Clears active while disposing every connection, then restores its previous value, so
        /// connections made later are read again; the listener stays bound. If a dispose throws, it
        /// is logged and active is left false.
        /// </summary>
        public void DisconnectFromDevice()
        {
            bool wasActive = active;
            try
            {
                active = false;
                foreach (StreamSocket connection in connections)
                {
                    connection.Dispose();
                }
                connections.Clear();   
                active = wasActive;
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "DisconnectFromDevice()", e);
            }
        }
    }
}
