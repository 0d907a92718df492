// Stands in for the Windows Phone platform: the app's own contact store, kept in PHONE_HOME/ContactStore,
// one JSON file a saved contact (its names, RemoteId, properties and picture), and the store's own properties
// in the JSON file ExtendedProperties.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Windows.Storage.Streams;
using WindowsPhone;

namespace Windows.Phone.PersonalInformation
{
    public enum ContactStoreSystemAccessMode
    {
        ReadWrite,
    }

    public enum ContactStoreApplicationAccessMode
    {
        ReadOnly,
    }

    public static class KnownContactProperties
    {
        public const string HonorificPrefix = "HonorificPrefix";
        public const string HonorificSuffix = "HonorificSuffix";
        public const string Nickname = "Nickname";
        public const string AdditionalName = "AdditionalName";
        public const string Email = "Email";
        public const string WorkEmail = "WorkEmail";
        public const string OtherEmail = "OtherEmail";
        public const string MobileTelephone = "MobileTelephone";
        public const string AlternateMobileTelephone = "AlternateMobileTelephone";
        public const string Telephone = "Telephone";
        public const string AlternateTelephone = "AlternateTelephone";
        public const string WorkTelephone = "WorkTelephone";
        public const string AlternateWorkTelephone = "AlternateWorkTelephone";
        public const string CompanyTelephone = "CompanyTelephone";
        public const string HomeFax = "HomeFax";
        public const string WorkFax = "WorkFax";
        public const string Birthdate = "Birthdate";
        public const string Address = "Address";
        public const string WorkAddress = "WorkAddress";
        public const string OtherAddress = "OtherAddress";
        public const string CompanyName = "CompanyName";
        public const string JobTitle = "JobTitle";
        public const string OfficeLocation = "OfficeLocation";
        public const string Url = "Url";
        public const string Notes = "Notes";
        public const string SignificantOther = "SignificantOther";
        public const string Children = "Children";
    }

    public class ContactAddress
    {
        public string StreetAddress { get; set; }
        public string Locality { get; set; }
        public string PostalCode { get; set; }
        public string Region { get; set; }
        public string Country { get; set; }
    }

    public class ContactStore
    {
        private ContactStore(string folder)
        {
            Folder = folder;
        }

        internal string Folder { get; private set; }

        /// <summary>
        /// Both access arguments are ignored; on the phone they set what the system and other apps
        /// may do with the store.
        /// </summary>
        public static Task<ContactStore> CreateOrOpenAsync(ContactStoreSystemAccessMode access, ContactStoreApplicationAccessMode sharing)
        {
            string folder = Path.Combine(PhoneSettings.Home, "ContactStore");
            Directory.CreateDirectory(folder);
            return Task.FromResult(new ContactStore(folder));
        }

        private string ExtendedPropertiesFile
        {
            get { return Path.Combine(Folder, "ExtendedProperties"); }
        }

        /// <summary>The store's own properties, as last saved.</summary>
        public Task<IDictionary<string, object>> LoadExtendedPropertiesAsync()
        {
            // Values come back as Json.NET makes them for object, not as they were saved: a saved
            // int reads back as long, a nested object as a JObject.
            IDictionary<string, object> properties = File.Exists(ExtendedPropertiesFile)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(ExtendedPropertiesFile))
                : new Dictionary<string, object>();
            return Task.FromResult(properties);
        }

        public Task SaveExtendedPropertiesAsync(IReadOnlyDictionary<string, object> data)
        {
            File.WriteAllText(ExtendedPropertiesFile, JsonConvert.SerializeObject(data));
            return Task.CompletedTask;
        }

        /// <summary>The saved contact with that RemoteId, or null.</summary>
        public Task<StoredContact> FindContactByRemoteIdAsync(string id)
        {
            foreach (string file in Directory.GetFiles(Folder, "*.json"))
            {
                JObject saved = JObject.Parse(File.ReadAllText(file));
                if (saved.Value<string>("RemoteId") == id)
                {
                    return Task.FromResult(new StoredContact(this, saved));
                }
            }
            return Task.FromResult<StoredContact>(null);
        }
    }

    public class StoredContact
    {
        private readonly ContactStore store;
        private readonly object saving = new object();
        private string id;
        private IDictionary<string, object> properties = new Dictionary<string, object>();
        private byte[] displayPicture;

        public StoredContact(ContactStore store)
        {
            this.store = store;
        }

        internal StoredContact(ContactStore store, JObject saved)
        {
            this.store = store;
            id = saved.Value<string>("Id");
            RemoteId = saved.Value<string>("RemoteId");
            GivenName = saved.Value<string>("GivenName");
            FamilyName = saved.Value<string>("FamilyName");
            // Property values are read back the same way, so an int saved here returns as long.
            properties = saved["Properties"].ToObject<Dictionary<string, object>>();
            displayPicture = (byte[])saved["DisplayPicture"];
        }

        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string RemoteId { get; set; }

        public Task<IDictionary<string, object>> GetPropertiesAsync()
        {
            return Task.FromResult(properties);
        }

        public async Task SetDisplayPictureAsync(IInputStream stream)
        {
            using (MemoryStream picture = new MemoryStream())
            {
                // Only this stub's StreamAdapter is accepted; any other IInputStream throws
                // InvalidCastException, where the phone takes any input stream.
                await ((StreamAdapter)stream).Stream.CopyToAsync(picture);
                displayPicture = picture.ToArray();
            }
        }

        /// <summary>Writes the contact to its own file; saving it again updates that file.</summary>
        public Task SaveAsync()
        {
            lock (saving)
            {
                if (id == null)
                {
                    id = System.Guid.NewGuid().ToString("N");
                }
                JObject saved = new JObject();
                saved["Id"] = id;
                saved["RemoteId"] = RemoteId;
                saved["GivenName"] = GivenName;
                saved["FamilyName"] = FamilyName;
                saved["Properties"] = JObject.FromObject(properties);
                saved["DisplayPicture"] = displayPicture;
                File.WriteAllText(Path.Combine(store.Folder, id + ".json"), saved.ToString(Formatting.Indented));
            }
            return Task.CompletedTask;
        }
    }
}
