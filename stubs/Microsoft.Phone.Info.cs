// Stands in for the Windows Phone platform: what the phone tells of itself (PHONE_MANUFACTURER, PHONE_NAME,
// PHONE_FIRMWARE, PHONE_ID), and Ailon.WP.Utils' PhoneNameResolver.
using System;
using System.Security.Cryptography;
using System.Text;
using WindowsPhone;

namespace Microsoft.Phone.Info
{
    public static class DeviceStatus
    {
        public static string DeviceManufacturer
        {
            get { return PhoneSettings.Get("PHONE_MANUFACTURER", Environment.OSVersion.Platform.ToString()); }
        }

        public static string DeviceName
        {
            get { return PhoneSettings.Get("PHONE_NAME", Environment.MachineName); }
        }

        public static string DeviceFirmwareVersion
        {
            get { return PhoneSettings.Get("PHONE_FIRMWARE", Environment.OSVersion.Version.ToString()); }
        }
    }

    public static class DeviceExtendedProperties
    {
        /// <summary>"DeviceUniqueId": 20 bytes made from PHONE_ID; null for a property the phone does not have.</summary>
        public static object GetValue(string propertyName)
        {
            if (propertyName != "DeviceUniqueId")
            {
                return null;
            }
            string phoneId = PhoneSettings.Get("PHONE_ID", Environment.MachineName);
            return SHA1.HashData(Encoding.UTF8.GetBytes(phoneId));
        }
    }
}

namespace Ailon.WP.Utils
{
    public static class PhoneNameResolver
    {
        public static CanonicalPhoneName Resolve(string manufacturer, string model)
        {
            return new CanonicalPhoneName(model);
        }
    }

    /// <summary>The model name as the phone reports it: this stand-in keeps no table of models.</summary>
    public class CanonicalPhoneName
    {
        internal CanonicalPhoneName(string model)
        {
            CanonicalModel = model;
        }

        public string CanonicalModel { get; private set; }
    }
}
