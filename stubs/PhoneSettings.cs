// Stands in for the Windows Phone platform: the settings that say which phone this process plays.
// Each is an environment variable, read when it is used (see README.md).
using System;
using System.IO;
using System.Net;

namespace WindowsPhone
{
    internal static class PhoneSettings
    {
        internal static string Get(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return value != null ? value : fallback;
        }

        /// <summary>The phone's Wi-Fi IPv4 address.</summary>
        internal static string Address
        {
            get { return Get("PHONE_ADDRESS", "127.0.0.1"); }
        }

        internal static bool IsLoopback
        {
            get { return IPAddress.IsLoopback(IPAddress.Parse(Address)); }
        }

        /// <summary>The name of the Wi-Fi network the phone is on; empty when Wi-Fi is off.</summary>
        internal static string WiFi
        {
            get { return Get("PHONE_WIFI", "PhoneWiFi"); }
        }

        /// <summary>The folder that holds the phone's data.</summary>
        internal static string Home
        {
            get { return Path.GetFullPath(Get("PHONE_HOME", "phone")); }
        }
    }
}
