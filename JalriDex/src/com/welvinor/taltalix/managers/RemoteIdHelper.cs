using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Windows.Phone.PersonalInformation;

namespace com.welvinor.taltalix.managers
{
    /// <summary>
    /// Remote ids in the contact store are tagged with the store's own instance id, so that a
    /// contact saved by one install of the app is not taken for another's.
    /// </summary>
    public class RemoteIdHelper
    {
        /// <summary>
        /// Extended-property key holding this store's instance id.
        /// </summary>
        private const string ContactStoreLocalInstanceIdKey = "LocalInstanceId";

        /// <summary>
        /// Gives the store its instance id, once.
        /// </summary>
        public async Task SetRemoteIdGuid(ContactStore store)
        {
            IDictionary<string, object> storeProperties = await store.LoadExtendedPropertiesAsync();
            // Runs only while the key is absent, so the first id stays for the life of the store.
            if (!storeProperties.ContainsKey(ContactStoreLocalInstanceIdKey))
            {
                storeProperties[ContactStoreLocalInstanceIdKey] = Guid.NewGuid().ToString();
                await store.SaveExtendedPropertiesAsync(new ReadOnlyDictionary<string, object>(storeProperties));
            }
        }

        /// <summary>
        /// The remote id tagged with the store's instance id; "" where the store has none, or there is no remote id.
        /// </summary>
        public async Task<string> GetTaggedRemoteId(ContactStore store, string remoteId)
        {
            IDictionary<string, object> storeProperties = await store.LoadExtendedPropertiesAsync();

            object instanceId;
            if (string.IsNullOrEmpty(remoteId) || !storeProperties.TryGetValue(ContactStoreLocalInstanceIdKey, out instanceId))
            {
                return "";
            }
            // For example, instance id "G" and remote id "42" give "G_42".
            return instanceId + "_" + remoteId;
        }
    }
}
