// Stands in for the Windows Phone platform: host names and the phone's own address (PHONE_ADDRESS, on Wi-Fi).
using System.Collections.Generic;
using Windows.Networking.Connectivity;
using WindowsPhone;

namespace Windows.Networking
{
    public sealed class HostName
    {
        public HostName(string hostName)
        {
            RawName = hostName;
        }

        public string RawName { get; private set; }

        public string DisplayName
        {
            get { return RawName; }
        }

        public IPInformation IPInformation { get; internal set; }
    }
}

namespace Windows.Networking.Connectivity
{
    public static class NetworkInformation
    {
        private const uint IanaInterfaceTypeWiFi = 71;

        public static IReadOnlyList<HostName> GetHostNames()
        {
            // Gives exactly one host name, PHONE_ADDRESS, always on a Wi-Fi adapter; the platform
            // lists every local host name of each adapter.
            HostName address = new HostName(PhoneSettings.Address);
            address.IPInformation = new IPInformation(new NetworkAdapter(IanaInterfaceTypeWiFi));
            return new List<HostName> { address };
        }
    }

    public sealed class IPInformation
    {
        internal IPInformation(NetworkAdapter networkAdapter)
        {
            NetworkAdapter = networkAdapter;
        }

        public NetworkAdapter NetworkAdapter { get; private set; }
    }

    public sealed class NetworkAdapter
    {
        internal NetworkAdapter(uint ianaInterfaceType)
        {
            IanaInterfaceType = ianaInterfaceType;
        }

        public uint IanaInterfaceType { get; private set; }
    }
}
