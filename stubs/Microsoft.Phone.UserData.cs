// Stands in for the Windows Phone platform: the phone's address book, read from PHONE_HOME/contacts.json
// (a JSON list whose fields mirror Contact's members; "Picture" names a JPEG file in PHONE_HOME).
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.IO;
using System.Windows;
using Newtonsoft.Json;
using WindowsPhone;

namespace Microsoft.Phone.UserData
{
    public enum FilterKind
    {
        None,
    }

    public enum PhoneNumberKind
    {
        Mobile,
        Home,
        Work,
        Company,
        Pager,
        HomeFax,
        WorkFax,
    }

    public enum EmailAddressKind
    {
        Personal,
        Work,
        Other,
    }

    public enum AddressKind
    {
        Home,
        Work,
        Other,
    }

    public class CompleteName
    {
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Suffix { get; set; }
        public string Title { get; set; }
        public string Nickname { get; set; }
    }

    public class ContactPhoneNumber
    {
        public string PhoneNumber { get; set; }
        public PhoneNumberKind Kind { get; set; }
    }

    public class ContactEmailAddress
    {
        public string EmailAddress { get; set; }
        public EmailAddressKind Kind { get; set; }
    }

    public class ContactCompanyInformation
    {
        public string CompanyName { get; set; }
        public string JobTitle { get; set; }
        public string OfficeLocation { get; set; }
    }

    public class ContactAddress
    {
        public AddressKind Kind { get; set; }
        public CivicAddress PhysicalAddress { get; set; }
    }

    public class Contact
    {
        [JsonProperty]
        private string Picture = null;

        public CompleteName CompleteName { get; set; }
        public IEnumerable<ContactPhoneNumber> PhoneNumbers { get; set; } = new List<ContactPhoneNumber>();
        public IEnumerable<ContactEmailAddress> EmailAddresses { get; set; } = new List<ContactEmailAddress>();
        public IEnumerable<ContactCompanyInformation> Companies { get; set; } = new List<ContactCompanyInformation>();
        public IEnumerable<ContactAddress> Addresses { get; set; } = new List<ContactAddress>();
        public IEnumerable<string> Websites { get; set; } = new List<string>();
        public IEnumerable<DateTime> Birthdays { get; set; } = new List<DateTime>();
        public IEnumerable<string> Notes { get; set; } = new List<string>();
        public IEnumerable<string> SignificantOthers { get; set; } = new List<string>();
        public IEnumerable<string> Children { get; set; } = new List<string>();

        /// <summary>The contact's picture, or null where it has none.</summary>
        public Stream GetPicture()
        {
            return Picture == null ? null : File.OpenRead(Path.Combine(PhoneSettings.Home, Picture));
        }
    }

    public class ContactsSearchEventArgs : EventArgs
    {
        internal ContactsSearchEventArgs(IEnumerable<Contact> results)
        {
            Results = results;
        }

        public IEnumerable<Contact> Results { get; private set; }
    }

    public class Contacts
    {
        public event EventHandler<ContactsSearchEventArgs> SearchCompleted;

        /// <summary>Reads the address book and raises SearchCompleted on the dispatcher. FilterKind.None finds every contact.</summary>
        public void SearchAsync(string filter, FilterKind filterKind, object state)
        {
            // The filter, filterKind and state arguments are ignored, so every contact in the file
            // is returned; the platform narrows results by the filter and hands state back in the
            // event arguments.
            Deployment.Current.Dispatcher.BeginInvoke(delegate()
            {
                string addressBook = Path.Combine(PhoneSettings.Home, "contacts.json");
                List<Contact> results = File.Exists(addressBook)
                    ? JsonConvert.DeserializeObject<List<Contact>>(File.ReadAllText(addressBook))
                    : new List<Contact>();

                EventHandler<ContactsSearchEventArgs> handler = SearchCompleted;
                if (handler != null)
                {
                    handler(this, new ContactsSearchEventArgs(results));
                }
            });
        }
    }
}

namespace System.Device.Location
{
    public class CivicAddress
    {
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string City { get; set; }
        public string StateProvince { get; set; }
        public string PostalCode { get; set; }
        public string CountryRegion { get; set; }
    }
}
