/*
 * Describes a peer device by its address, hardware, identifier and OS fields, filled in either
 * through the setters or from a JSON string keyed by JalriDexConstants. The derived names join
 * manufacturer, model and uuid. DisplayName turns spaces into underscores, DisplayNameWithoutUUID
 * leaves the uuid off, and getGroupName strips characters through allJoynCompliantChars. Equality
 * depends only on manufacturer, model, IMEI and UUID.
 */
using System;
using JalriDex.com.welvinor.taltalix.core;

namespace com.welvinor.taltalix.core.Objects
{
    public class TaltalixPeerDevice : IEquatable<TaltalixPeerDevice>
    {
        public TaltalixPeerDevice()
        {
        }

        public TaltalixPeerDevice(String jsonString)
        {
            // JObject.Parse throws on text that is not a JSON object, and any key missing from the
            // object leaves its property null.
            var jsonObject = Newtonsoft.Json.Linq.JObject.Parse(jsonString);
            ipAddress = jsonObject.Value<string>(JalriDexConstants.DEVICE_KEY_IP_ADDRESS);
            manufacture = jsonObject.Value<string>(JalriDexConstants.DEVICE_KEY_MANUFACTURE);
            model = jsonObject.Value<string>(JalriDexConstants.DEVICE_KEY_MODEL);
            imei = jsonObject.Value<string>(JalriDexConstants.DEVICE_KEY_IMEI);
            uuid = jsonObject.Value<string>(JalriDexConstants.DEVICE_KEY_UUID);
            os = jsonObject.Value<string>(JalriDexConstants.DEVICE_KEY_OS);
            osVerison = jsonObject.Value<string>(JalriDexConstants.DEVICE_KEY_OS_VERSION);
            alljoynSupported = jsonObject.Value<string>(JalriDexConstants.DEVICE_KEY_ALLJOYN_SUPPORTED);
            applicationDomain = jsonObject.Value<string>(JalriDexConstants.DEVICE_KEY_APPLICATION_DOMAIN);
        }

        public string ipAddress { get; set; }

        public string manufacture { get; set; }

        public string model { get; set; }

        public string imei { get; set; }

        public string uuid { get; set; }

        public string os { get; set; }

        public string osVerison { get; set; }

        public string applicationDomain { get; set; }

        public string alljoynSupported { get; set; }

        public string DisplayName
        {
            get
            {
                String hostName = null;
                // The manufacturer is left out when the model already contains it, and this check
                // is case-sensitive. With manufacturer Abc and uuid u1, the model "Abc One" gives
                // Abc_One_u1, while the model "X 2" gives Abc_X_2_u1.
                if (model.Contains(manufacture))
                {
                    hostName = model + "_" + uuid;
                }
                else
                {
                    hostName = manufacture + "_" + model + "_" + uuid;
                }
                
                return hostName.Replace(" ", "_");
            }
        }

        public string DisplayNameWithoutUUID
        {
            get
            {
                // Makes the same choice as DisplayName, but keeps spaces and adds no uuid.
                if (model.Contains(manufacture))
                {
                    return model;
                }
                else
                {
                    return manufacture + "_" + model;
                }
            }
        }

        public String getGroupName()
        {
            // With manufacturer Abc, model "Abc One" and uuid u_1, the raw name Abc.Abc One._u_1
            // becomes Abc.AbcOne.u1. Spaces, underscores and semicolons are removed, including the
            // underscore added before the uuid and any inside the fields, while dots remain.
            String groupName = this.manufacture + "." + this.model + "._" + uuid;
            return allJoynCompliantChars(groupName);
        }

        private String allJoynCompliantChars(String s)
        {
            return s.Replace(" ", "").Replace("_", "").Replace(";", "");
        }

        public bool Equals(TaltalixPeerDevice other)
        {
            // Uses ordinal string equality on these four fields, so the IP address, OS fields,
            // application domain and AllJoyn flag do not affect the result.
            if (this.manufacture == other.manufacture && this.model == other.model &&
                this.imei == other.imei && this.uuid == other.uuid)
            {
                return true;
            }
            return false;
        }
    }
}
