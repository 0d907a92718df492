// Stands in for the Windows Phone platform: WinRT's sockets over System.Net.Sockets, with real traffic.
// UDP binds every address, shared with the other phones on the machine; a phone on a loopback address
// sends and joins multicast through the loopback interface. TCP listens on PHONE_ADDRESS.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;
using WindowsPhone;
using NetSocket = System.Net.Sockets.Socket;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Networking.Sockets
{
    public enum SocketErrorStatus
    {
        Unknown,
    }

    public static class SocketError
    {
        /// <summary>.NET's socket errors carry no WinRT error code, so every status is Unknown.</summary>
        public static SocketErrorStatus GetStatus(int hresult)
        {
            return SocketErrorStatus.Unknown;
        }
    }

    public sealed class DatagramSocketMessageReceivedEventArgs
    {
        private readonly byte[] datagram;

        internal DatagramSocketMessageReceivedEventArgs(byte[] datagram)
        {
            this.datagram = datagram;
        }

        public IInputStream GetDataStream()
        {
            return new StreamAdapter(new MemoryStream(datagram));
        }
    }

    public sealed class DatagramSocket : IDisposable
    {
        private readonly NetSocket socket = new NetSocket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

        public event TypedEventHandler<DatagramSocket, DatagramSocketMessageReceivedEventArgs> MessageReceived;

        public Task BindServiceNameAsync(string localServiceName)
        {
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.EnableBroadcast = true;
            if (PhoneSettings.IsLoopback)
            {
                socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
            }
            socket.Bind(new IPEndPoint(IPAddress.Any, int.Parse(localServiceName)));
            Task.Run(Receive);
            return Task.CompletedTask;
        }

        public void JoinMulticastGroup(HostName host)
        {
            IPAddress phoneInterface = PhoneSettings.IsLoopback ? IPAddress.Loopback : IPAddress.Any;
            socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership,
                new MulticastOption(IPAddress.Parse(host.RawName), phoneInterface));
        }

        public Task<IOutputStream> GetOutputStreamAsync(HostName remoteHostName, string remoteServiceName)
        {
            IPEndPoint remote = new IPEndPoint(IPAddress.Parse(remoteHostName.RawName), int.Parse(remoteServiceName));
            return Task.FromResult<IOutputStream>(new DatagramOutputStream(socket, remote));
        }

        private async Task Receive()
        {
            byte[] buffer = new byte[65536];
            try
            {
                while (true)
                {
                    SocketReceiveFromResult result = await socket.ReceiveFromAsync(buffer, SocketFlags.None, new IPEndPoint(IPAddress.Any, 0));
                    TypedEventHandler<DatagramSocket, DatagramSocketMessageReceivedEventArgs> handler = MessageReceived;
                    if (handler != null)
                    {
                        // Unlike WinRT, whose event arguments also give the sender's address and
                        // port, these arguments carry only the datagram's bytes.
                        handler(this, new DatagramSocketMessageReceivedEventArgs(buffer.AsSpan(0, result.ReceivedBytes).ToArray()));
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                // Disposed: no more datagrams.
            }
            catch (System.Net.Sockets.SocketException)
            {
                // Closed while waiting: no more datagrams.
            }
        }

        public void Dispose()
        {
            socket.Dispose();
        }

        /// <summary>Sends what a DataWriter stores as one datagram.</summary>
        private sealed class DatagramOutputStream : IOutputStream
        {
            private readonly NetSocket socket;
            private readonly IPEndPoint remote;

            internal DatagramOutputStream(NetSocket socket, IPEndPoint remote)
            {
                this.socket = socket;
                this.remote = remote;
            }

            public async Task<uint> WriteAsync(IBuffer buffer)
            {
                return (uint)await socket.SendToAsync(((ByteBuffer)buffer).Bytes, SocketFlags.None, remote);
            }

            public Task FlushAsync()
            {
                return Task.CompletedTask;
            }

            public void Dispose()
            {
            }
        }
    }

    public sealed class StreamSocketInformation
    {
        internal StreamSocketInformation(IPEndPoint remote)
        {
            RemoteHostName = new HostName(remote.Address.ToString());
            RemotePort = remote.Port.ToString();
        }

        public HostName RemoteHostName { get; private set; }
        public string RemotePort { get; private set; }
    }

    public sealed class StreamSocket : IDisposable
    {
        private StreamAdapter stream;

        public StreamSocket()
        {
        }

        internal StreamSocket(NetSocket connected)
        {
            Attach(connected);
        }

        public IInputStream InputStream
        {
            get { return stream; }
        }

        public IOutputStream OutputStream
        {
            get { return stream; }
        }

        public StreamSocketInformation Information { get; private set; }

        public async Task ConnectAsync(HostName remoteHostName, string remoteServiceName)
        {
            NetSocket socket = new NetSocket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            await socket.ConnectAsync(remoteHostName.RawName, int.Parse(remoteServiceName));
            Attach(socket);
        }

        private void Attach(NetSocket socket)
        {
            stream = new StreamAdapter(new NetworkStream(socket, true));
            Information = new StreamSocketInformation((IPEndPoint)socket.RemoteEndPoint);
        }

        public void Dispose()
        {
            if (stream != null)
            {
                stream.Dispose();
            }
        }
    }

    public sealed class StreamSocketListenerConnectionReceivedEventArgs
    {
        internal StreamSocketListenerConnectionReceivedEventArgs(StreamSocket socket)
        {
            Socket = socket;
        }

        public StreamSocket Socket { get; private set; }
    }

    public sealed class StreamSocketListener : IDisposable
    {
        private TcpListener listener;

        public event TypedEventHandler<StreamSocketListener, StreamSocketListenerConnectionReceivedEventArgs> ConnectionReceived;

        public Task BindServiceNameAsync(string localServiceName)
        {
            // Listens on PHONE_ADDRESS alone, where the WinRT listener binds the service name on
            // every local address.
            listener = new TcpListener(IPAddress.Parse(PhoneSettings.Address), int.Parse(localServiceName));
            listener.Start();
            Task.Run(Accept);
            return Task.CompletedTask;
        }

        private async Task Accept()
        {
            try
            {
                while (true)
                {
                    NetSocket accepted = await listener.AcceptSocketAsync();
                    TypedEventHandler<StreamSocketListener, StreamSocketListenerConnectionReceivedEventArgs> handler = ConnectionReceived;
                    if (handler != null)
                    {
                        handler(this, new StreamSocketListenerConnectionReceivedEventArgs(new StreamSocket(accepted)));
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                // Disposed: no more connections.
            }
            catch (System.Net.Sockets.SocketException)
            {
                // Stopped while waiting: no more connections.
            }
        }

        /// <summary>Stops listening; the port is free again.</summary>
        public void Dispose()
        {
            if (listener != null)
            {
                listener.Stop();
            }
        }
    }
}
