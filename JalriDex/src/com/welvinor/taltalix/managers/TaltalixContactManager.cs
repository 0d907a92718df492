/*
 * Reads every contact on the phone, counts them, and sends them one at a time as JSON replication
 * objects; it also writes received contact objects into the app's own contact store. Reading
 * starts in InitDataAsync, whose search callback fills contactsReadEnumerator, which StartTransfer
 * later walks. Sending is a chain: SendNextContact builds jsonData for one contact and sends it
 * either at once or, when the contact has a picture, after the dispatcher-side JPEG encoding
 * raises AvatarCreatedEvent. ReplicationObjectJustSent then moves on to the next contact. Received
 * contacts go through HandleObjectReceived into SaveContact, which waits for the store opened by
 * the constructor and maps each JSON section onto a StoredContact.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using Microsoft.Phone.UserData;
using Microsoft.Phone;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Device.Location;
using Windows.Phone.PersonalInformation;
using Windows.Storage;
using Windows.Storage.Streams;
using Newtonsoft.Json.Linq;
using com.welvinor.taltalix.core;
using JalriDex.com.welvinor.taltalix.core.Analytics;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using JalriDex.com.welvinor.taltalix.core.Objects;
using JalriDex.com.welvinor.taltalix.core;

namespace com.welvinor.taltalix.managers
{
	public class TaltalixContactManager : TaltalixDataManager
	{	
		//READ VARS
		private ContactStore store;
		/// <summary>
		/// Task set by OpenContactStore and awaited in SaveContact before store is used, so a
		/// contact that arrives before the store is ready waits rather than seeing a null store.
		/// </summary>
		private Task storeOpened;
		/// <summary>
		/// Search results from Contacts_SearchCompleted; stays null until that callback has run, so
		/// the read step must finish before StartTransfer.
		/// </summary>
		private IEnumerable<Contact> contactsReadEnumerator = null;
		
		//SEND VARS
		private IEnumerator<Contact> contactsSendEnumerator = null;
		private object test;
		/// <summary>
		/// The contact currently being sent, shared by SendNextContact, the dispatcher lambda and
		/// SendContactObject. It is replaced for each contact, so only one contact may be in
		/// flight; the chain keeps to this because the next build starts only from
		/// ReplicationObjectJustSent.
		/// </summary>
		private JObject jsonData = null;
		
		private static string TAG = "TaltalixContactManager";
		
		public TaltalixContactManager ():base()
		{	
			// Opening starts at construction so the store is usually ready by the time the first
			// received contact is saved.
			OpenContactStore();
		}
         
        public void OpenContactStore()
        {
			// The task is stored rather than awaited, so the constructor returns at once while the
			// store opens on the thread pool.
			storeOpened = Task.Run(async () =>
			{
				store = await ContactStore.CreateOrOpenAsync(Windows.Phone.PersonalInformation.ContactStoreSystemAccessMode.ReadWrite, ContactStoreApplicationAccessMode.ReadOnly);
				// Runs within the same task, so anything awaiting storeOpened also waits for this
				// step before calling GetTaggedRemoteId.
				await (new RemoteIdHelper()).SetRemoteIdGuid(store);
			});
        }
		
		public override void InitDataAsync()
		{
			// An empty filter with FilterKind.None returns all contacts; the third argument is
			// only a state object handed back in the event args.
			Contacts myContacts = new Contacts();
			myContacts.SearchCompleted += new EventHandler<ContactsSearchEventArgs>(Contacts_SearchCompleted);
			myContacts.SearchAsync(string.Empty, FilterKind.None, "Contacts Test #1");
		}
		
		/// <summary>
		/// Counts the results one by one, raising a UI update per contact, then reports the final
		/// total. count is inherited and is not reset here, so a second search adds to the earlier
		/// total.
		/// </summary>
		private void Contacts_SearchCompleted(object sender, ContactsSearchEventArgs e)
		{			
			contactsReadEnumerator = e.Results;
			foreach(Contact c in contactsReadEnumerator) {
				count++;
				NotifyPropertyChanged("DisplayString");
				uiDelegate.dataCountReadUpdate(count, ClassType, ClassLabel);
			}
			
			uiDelegate.dataCountReadComplete(count, ClassType, ClassLabel);
		}
		
		public override void StartTransfer ()
		{
			// Needs a finished search: if contactsReadEnumerator is still null this line throws. A
			// new enumerator is taken each time, so a new transfer starts from the first contact.
			contactsSendEnumerator = contactsReadEnumerator.GetEnumerator();
			test = new object();
			
			// Contacts with a picture are sent from this handler once the avatar is encoded; each
			// call to StartTransfer adds one more subscription.
			AvatarCreatedEvent += new AvatarCreatedEventHandler(AvatarCreated);
			
			// Sends only the first contact; every later one is started by
			// ReplicationObjectJustSent after the previous send.
			SendNextContact();
		}
		
		/// <summary>
		/// Builds the JSON for the next contact and sends it, or reports completion when the
		/// enumerator is exhausted. Each section becomes an array of {type, value, label} objects
		/// whose type is always REPLICATION_TYPE_NOT_SUPPLIED.
		/// </summary>
		private void SendNextContact()
		{
			try {
							  
				if(contactsSendEnumerator.MoveNext()) {
					
					// The stop flag is checked only after advancing, so cancellation takes effect
					// at a contact boundary and the contact just reached is not sent.
					if (stopTransfer) {
						contactsSendEnumerator.Reset();
						contactsSendEnumerator = null;
						uiDelegate.dataManagerWasCancelled(this);		
						return;
					}
					
					Contact contact = contactsSendEnumerator.Current;

					jsonData = new JObject();

					// The same stable hash serves as both unique ID and source ID; the receiving
					// side looks up earlier copies by the unique ID.
					int contactID = StableHashCode(contact);
					jsonData[TaltalixContactObject.CONTACT_KEY_UNIQUE_ID] = contactID;
					jsonData[TaltalixContactObject.CONTACT_KEY_SOURCE_ID] = contactID;

					// With no CompleteName every name key is still written as "" and the nickname
					// as an empty array, so the receiver always finds each key.
					if (contact.CompleteName != null)
					{
						jsonData[TaltalixContactObject.CONTACT_KEY_FIRSTNAME] 		= (contact.CompleteName.FirstName 		!= null) ? contact.CompleteName.FirstName : "";
						jsonData[TaltalixContactObject.CONTACT_KEY_MIDDLE_NAME] 		= (contact.CompleteName.MiddleName		!= null) ? contact.CompleteName.MiddleName : "";
						jsonData[TaltalixContactObject.CONTACT_KEY_LASTNAME] 		= (contact.CompleteName.LastName		!= null) ? contact.CompleteName.LastName : "";
						jsonData[TaltalixContactObject.CONTACT_KEY_SUFFIX] 			= (contact.CompleteName.Suffix			!= null) ? contact.CompleteName.Suffix : "";
						jsonData[TaltalixContactObject.CONTACT_KEY_PREFIX] 			= (contact.CompleteName.Title			!= null) ? contact.CompleteName.Title : "";
						// The single nickname string is wrapped in a one-element array with an
						// empty label.
						JArray jsonNickname = new JArray();
						if (contact.CompleteName.Nickname != null)
						{
							JObject jsonNicknameObject = new JObject();
							jsonNicknameObject[TaltalixReplicationObject.REPLICATION_KEY_TYPE] 		= TaltalixReplicationObject.REPLICATION_TYPE_NOT_SUPPLIED;
							jsonNicknameObject[TaltalixReplicationObject.REPLICATION_KEY_VALUE] 		= contact.CompleteName.Nickname;
							jsonNicknameObject[TaltalixReplicationObject.REPLICATION_KEY_LABEL] 		= "";
							jsonNickname.Add(jsonNicknameObject);
						}
						jsonData[TaltalixContactObject.CONTACT_KEY_NICKNAME] 		= jsonNickname;
					}
					else
					{
						jsonData[TaltalixContactObject.CONTACT_KEY_FIRSTNAME] 		= "";
						jsonData[TaltalixContactObject.CONTACT_KEY_MIDDLE_NAME] 		= "";
						jsonData[TaltalixContactObject.CONTACT_KEY_LASTNAME] 		= "";
						jsonData[TaltalixContactObject.CONTACT_KEY_SUFFIX] 			= "";
						jsonData[TaltalixContactObject.CONTACT_KEY_PREFIX] 			= "";
						jsonData[TaltalixContactObject.CONTACT_KEY_NICKNAME] 		= new JArray();
					}

					JArray jsonPhone = new JArray();
					JObject jsonPhoneObject = null;
					IEnumerable<ContactPhoneNumber> phoneNumbers = contact.PhoneNumbers;
					string label = "";
					foreach (ContactPhoneNumber phoneNum in phoneNumbers)
					{
						jsonPhoneObject = new JObject();
						jsonPhoneObject[TaltalixReplicationObject.REPLICATION_KEY_TYPE] 		= TaltalixReplicationObject.REPLICATION_TYPE_NOT_SUPPLIED;
						jsonPhoneObject[TaltalixReplicationObject.REPLICATION_KEY_VALUE] 	= phoneNum.PhoneNumber;
						label = "";
						// These label strings are what SavePhoneNumbers matches on when receiving;
						// for example "Pager" has no case there and falls into its default
						// Telephone branch, and kinds not listed here are sent with "".
						switch (phoneNum.Kind)
						{
							case PhoneNumberKind.Mobile: 	label = "Mobile";	break;
							case PhoneNumberKind.Home: 	label = "Home";		break;
							case PhoneNumberKind.Work: 	label = "Work"; 	break;
							case PhoneNumberKind.Company: 	label = "Company"; 	break;
							case PhoneNumberKind.Pager: 	label = "Pager"; 	break;
							case PhoneNumberKind.HomeFax: 	label = "HomeFax"; 	break;
							case PhoneNumberKind.WorkFax: 	label = "WorkFax"; 	break;
							default: 							label = ""; 		break;
						}
						jsonPhoneObject[TaltalixReplicationObject.REPLICATION_KEY_LABEL] 	= label;
						jsonPhone.Add(jsonPhoneObject);
					}
					jsonData[TaltalixContactObject.CONTACT_KEY_PHONE] = jsonPhone;

				    JArray jsonEmail = new JArray();
					JObject jsonEmailObject = null;
				    IEnumerable<ContactEmailAddress> emailAddresses = contact.EmailAddresses;
				    foreach (ContactEmailAddress emailAdd in emailAddresses)
				    {
					    jsonEmailObject = new JObject();
					    jsonEmailObject[TaltalixReplicationObject.REPLICATION_KEY_TYPE] 		= TaltalixReplicationObject.REPLICATION_TYPE_NOT_SUPPLIED;
					    jsonEmailObject[TaltalixReplicationObject.REPLICATION_KEY_VALUE] 	= emailAdd.EmailAddress;
						label = "";
						// The receiving side ignores these labels: SaveEmailAddress assigns
						// addresses only by their position in the array.
						switch (emailAdd.Kind)
						{
							case EmailAddressKind.Personal: 	label = "Personal";	break;
							case EmailAddressKind.Work: 		label = "Work"; 	break;
							case EmailAddressKind.Other: 		label = "Other"; 	break;
							default: 								label = ""; 		break;
						}
					    jsonEmailObject[TaltalixReplicationObject.REPLICATION_KEY_LABEL] 	= label;
					    jsonEmail.Add(jsonEmailObject);
				    }
					jsonData[TaltalixContactObject.CONTACT_KEY_EMAIL] = jsonEmail;

					JArray jsonCompany = new JArray();
					JObject jsonCompanyObject = null;
				    IEnumerable<ContactCompanyInformation> companies = contact.Companies;
				    foreach (ContactCompanyInformation comp in companies)
				    {
						jsonCompanyObject = new JObject();
				        jsonCompanyObject[TaltalixReplicationObject.REPLICATION_KEY_TYPE] 		= TaltalixReplicationObject.REPLICATION_TYPE_NOT_SUPPLIED;
				        // Each company entry uses the organization key constant as its label and
				        // nests company name, job title and office location under the value key.
				        jsonCompanyObject[TaltalixReplicationObject.REPLICATION_KEY_LABEL] 		= TaltalixContactObject.CONTACT_KEY_ORGANIZATION;
					
						JObject jsonCompanyDetailObject = new JObject();
					    jsonCompanyDetailObject[TaltalixContactObject.CONTACT_KEY_ORGANIZATION] 	= (comp.CompanyName 		!= null) ? comp.CompanyName 		: "";
					    jsonCompanyDetailObject[TaltalixContactObject.CONTACT_KEY_JOB_TITLE] 	= (comp.JobTitle 			!= null) ? comp.JobTitle 			: "";
					    jsonCompanyDetailObject[TaltalixContactObject.CONTACT_KEY_WINDOWS_PHONE_ONLY_OFFICE_LOCATION] 			= (comp.OfficeLocation 		!= null) ? comp.OfficeLocation 		: "";
						jsonCompanyObject[TaltalixReplicationObject.REPLICATION_KEY_VALUE] 		= jsonCompanyDetailObject;
				        
						jsonCompany.Add(jsonCompanyObject);
				    }
					jsonData[TaltalixContactObject.CONTACT_KEY_COMPANY] = jsonCompany;

					JArray jsonPostalAddress = new JArray();
					JObject jsonPostalAddressObject = null;
					IEnumerable<Microsoft.Phone.UserData.ContactAddress> addresses = contact.Addresses;
				    foreach (Microsoft.Phone.UserData.ContactAddress contactAddress in addresses)
				    {
						jsonPostalAddressObject = new JObject();
						jsonPostalAddressObject[TaltalixReplicationObject.REPLICATION_KEY_TYPE] 		= TaltalixReplicationObject.REPLICATION_TYPE_NOT_SUPPLIED;
						label = "";
						switch (contactAddress.Kind)
						{
							case AddressKind.Home: 	label = "Home";	break;
							case AddressKind.Work: 	label = "Work"; 	break;
							case AddressKind.Other: 	label = "Other"; 	break;
							default: 								label = ""; 		break;
						}
						jsonPostalAddressObject[TaltalixReplicationObject.REPLICATION_KEY_LABEL] 	= label;

						// PO box and formatted address are always sent empty; AddressLine2 is sent
						// as the neighbourhood.
						CivicAddress address = contactAddress.PhysicalAddress;

						JObject jsonPostalAddressDetailObject = new JObject();
						jsonPostalAddressDetailObject[TaltalixContactObject.ADDRESS_KEY_STREET] 			= (address.AddressLine1 != null) 	? address.AddressLine1 		: "" ;
						jsonPostalAddressDetailObject[TaltalixContactObject.ADDRESS_KEY_NEIGHBOURHOOD] 	= (address.AddressLine2 != null) 	? address.AddressLine2 		: "";
						jsonPostalAddressDetailObject[TaltalixContactObject.ADDRESS_KEY_CITY] 			= (address.City != null) 			? address.City 				: "";
						jsonPostalAddressDetailObject[TaltalixContactObject.ADDRESS_KEY_REGION] 			= (address.StateProvince != null) 	? address.StateProvince 	: "";
						jsonPostalAddressDetailObject[TaltalixContactObject.ADDRESS_KEY_POSTCODE] 		= (address.PostalCode != null) 		? address.PostalCode 		: "";
						jsonPostalAddressDetailObject[TaltalixContactObject.ADDRESS_KEY_POBOX] 			= "";
						jsonPostalAddressDetailObject[TaltalixContactObject.ADDRESS_KEY_COUNTRY] 		= (address.CountryRegion != null) 	? address.CountryRegion 	: "";
						jsonPostalAddressDetailObject[TaltalixContactObject.ADDRESS_KEY_FORMATED] 		= "";

						jsonPostalAddressObject[TaltalixReplicationObject.REPLICATION_KEY_VALUE] 		= jsonPostalAddressDetailObject;
				        jsonPostalAddress.Add(jsonPostalAddressObject);
				    }
				    
					jsonData[TaltalixContactObject.CONTACT_KEY_POSTAL_ADDRESS] = jsonPostalAddress;
					
				    JArray jsonWebURL 		= new JArray();
					JObject jsonWebURLObject = null;
				    IEnumerable<string> webAddresses = contact.Websites;
				    foreach (string webAddress in webAddresses)
				    {
						jsonWebURLObject = new JObject();
						jsonWebURLObject[TaltalixReplicationObject.REPLICATION_KEY_TYPE] 		= TaltalixReplicationObject.REPLICATION_TYPE_NOT_SUPPLIED;
						jsonWebURLObject[TaltalixReplicationObject.REPLICATION_KEY_VALUE] 		= webAddress;
						jsonWebURLObject[TaltalixReplicationObject.REPLICATION_KEY_LABEL] 		= "";
				        
						jsonWebURL.Add(jsonWebURLObject);
				    }
					jsonData[TaltalixContactObject.CONTACT_KEY_WEBURL] 					 = jsonWebURL;

					JArray jsonEvent = new JArray();
					JObject jsonEventObject = null;
				    IEnumerable<System.DateTime> dates = contact.Birthdays;
				    foreach (System.DateTime date in dates)
				    {
						int day = date.Day;
						int month = date.Month;
						int year = date.Year;

						jsonEventObject = new JObject();
				        jsonEventObject[TaltalixReplicationObject.REPLICATION_KEY_TYPE] 		= TaltalixReplicationObject.REPLICATION_TYPE_NOT_SUPPLIED;
				        // Dates are formatted as year-month-day with two-digit month and day, e.g.
				        // 5 March 1990 gives "1990-03-05", a form SaveBirthday can parse back.
				        jsonEventObject[TaltalixReplicationObject.REPLICATION_KEY_VALUE] 	= year+"-"+month.ToString("00")+"-"+day.ToString("00");
				        jsonEventObject[TaltalixReplicationObject.REPLICATION_KEY_LABEL] 	= "Birthday";
				        
						jsonEvent.Add(jsonEventObject);
				    }
					jsonData[TaltalixContactObject.CONTACT_KEY_EVENT] 					 = jsonEvent;

					JArray jsonNotes = new JArray();
					JObject jsonNoteObject = null;
				    IEnumerable<string> notes = contact.Notes;
				    // Each note becomes its own entry; SaveNotes joins them with newlines on the
				    // receiving side.
				    foreach (string note in notes)
				    {
				        jsonNoteObject = new JObject();
				        jsonNoteObject[TaltalixReplicationObject.REPLICATION_KEY_TYPE] 		= TaltalixReplicationObject.REPLICATION_TYPE_NOT_SUPPLIED;
				        jsonNoteObject[TaltalixReplicationObject.REPLICATION_KEY_VALUE] 		= note;
				        jsonNoteObject[TaltalixReplicationObject.REPLICATION_KEY_LABEL] 		= "";
				        
				        jsonNotes.Add(jsonNoteObject);
				    }
					jsonData[TaltalixContactObject.CONTACT_KEY_NOTE] = jsonNotes;
					
					JArray jsonSignificantOthers = new JArray();
					JObject jsonSignificantOthersObject = null;
				    IEnumerable<string> significantOthers = contact.SignificantOthers;
				    foreach (string name in significantOthers)
				    {
				        jsonSignificantOthersObject = new JObject();
				        jsonSignificantOthersObject[TaltalixReplicationObject.REPLICATION_KEY_TYPE] 		= TaltalixReplicationObject.REPLICATION_TYPE_NOT_SUPPLIED;
				        jsonSignificantOthersObject[TaltalixReplicationObject.REPLICATION_KEY_VALUE] 	= name;
				        jsonSignificantOthersObject[TaltalixReplicationObject.REPLICATION_KEY_LABEL] 	= "";
				        
				        jsonSignificantOthers.Add(jsonSignificantOthersObject);
				    }
					jsonData[TaltalixContactObject.CONTACT_KEY_RELATED_NAMES] = jsonSignificantOthers;
					
					JArray jsonChildren = new JArray();
					JObject jsonChildrenObject = null;
				    IEnumerable<string> children = contact.Children;
				    foreach (string name in children)
				    {
				        jsonChildrenObject = new JObject();
				        jsonChildrenObject[TaltalixReplicationObject.REPLICATION_KEY_TYPE] 		= TaltalixReplicationObject.REPLICATION_TYPE_NOT_SUPPLIED;
				        jsonChildrenObject[TaltalixReplicationObject.REPLICATION_KEY_VALUE] 		= name;
				        jsonChildrenObject[TaltalixReplicationObject.REPLICATION_KEY_LABEL] 		= "";
				        
				        jsonChildren.Add(jsonChildrenObject);
				    }
					jsonData[TaltalixContactObject.CONTACT_KEY_CHILDREN] = jsonChildren;

					// GetPicture returns null when the contact has no picture, which selects the
					// direct-send branch below.
					Stream imageStream = contact.GetPicture();
				
					if(imageStream != null)
					{
						// WriteableBitmap work runs on the UI dispatcher; BeginInvoke returns at
						// once, so SendNextContact returns before this contact is sent and the
						// send happens later through AvatarCreatedEvent.
						Deployment.Current.Dispatcher.BeginInvoke(() =>
						{
							WriteableBitmap myImage = PictureDecoder.DecodeJpeg(imageStream);
							imageStream.Dispose();
					
							using(MemoryStream ms = new MemoryStream()){
							
								// Re-encodes at the decoded width and height, orientation 0 and
								// quality 100, then stores the bytes as Base64 under the avatar
								// key.
								myImage.SaveJpeg(ms, myImage.PixelWidth, myImage.PixelHeight, 0, 100);
								Byte[] imageBytes = ms.ToArray();
								jsonData[TaltalixContactObject.CONTACT_KEY_AVATAR_ICON] = System.Convert.ToBase64String(imageBytes);

								imageBytes = null;

								myImage = null;				
							
								// With no subscriber the contact is never sent and the chain stops
								// here, which is why StartTransfer subscribes before the first
								// send.
								if(AvatarCreatedEvent != null) {
									AvatarCreatedEvent(this, new AvatarCreatedEventArgs());
								}
							}
							
						});

					}else
					{
						// No picture: the contact is sent synchronously from here.
						SendContactObject();
					}
					
					
				}else
				{
					// Reached when MoveNext returns false, including for an empty contact list,
					// where count is reported unchanged.
					uiDelegate.dataTransferComplete(count, ClassType, ClassLabel);
				}
			}catch (Exception e)
			{
				// An exception ends the chain for this transfer: no object is sent, so
				// ReplicationObjectJustSent never calls back.
				TaltalixLog.LogException (TAG, "SendNextContact()", e);
			}
		}
		
		/// <summary>A hash of the contact's names, numbers and email addresses: the same in every session, unlike GetHashCode().</summary>
		private static int StableHashCode(Contact contact)
		{
			// Null name parts concatenate as empty text. Example: first name "Ann", last name
			// "Lee", no other name parts and one number "555" give the key "Ann||Lee|||555".
			// Contacts with identical names, numbers and emails therefore share an ID.
			string key = (contact.CompleteName == null) ? "" : contact.CompleteName.FirstName + "|" + contact.CompleteName.MiddleName + "|" + contact.CompleteName.LastName + "|" + contact.CompleteName.Suffix + "|" + contact.CompleteName.Title;
			foreach (ContactPhoneNumber phoneNum in contact.PhoneNumbers) key += "|" + phoneNum.PhoneNumber;
			foreach (ContactEmailAddress emailAdd in contact.EmailAddresses) key += "|" + emailAdd.EmailAddress;
			using (SHA1 sha1 = SHA1.Create())
			{
				// Takes the first four bytes of the SHA-1 digest as an int in BitConverter's byte
				// order, so the value is not derived from the per-process string hash.
				return BitConverter.ToInt32(sha1.ComputeHash(Encoding.UTF8.GetBytes(key)), 0);
			}
		}
		
		/// <summary>
		/// Called after the dispatcher encodes the avatar; at that point jsonData already holds the
		/// Base64 image.
		/// </summary>
		void AvatarCreated(object source, AvatarCreatedEventArgs e)
		{
			SendContactObject();
		}
		
		private void SendContactObject()
		{
			// Wraps whatever jsonData holds now, so it must run before SendNextContact replaces
			// jsonData for the next contact.
			TaltalixReplicationClient.Instance.SendObject(new TaltalixContactObject(jsonData));
		}
		
		public override void CancelTransfer ()
		{
			base.CancelTransfer();
		}
		
		public override void HandleObjectReceived (TaltalixReplicationObject obj)
		{
			// Objects of other data types are left to their own managers.
			if(obj.ClassType() == ClassType) {
				
				TaltalixContactObject jsonContact = (TaltalixContactObject)obj;

				//Save Contacts
				SaveContact(jsonContact);
				
				// count rises as soon as the save is queued, whether or not SaveContact later
				// succeeds.
				count++;
				
				
				Debug.WriteLine(TAG+"Received Contact count is: "+count);
				NotifyPropertyChanged("DisplayString");
				uiDelegate.dataCountUpdated(count, ClassType);
			}
		}
		
		public override void ReplicationObjectJustSent (int dataType)
		{
			// Only confirmations for contacts continue the chain; the next contact is built before
			// the UI count update.
			if(dataType == ClassType) {
				SendNextContact();
				
				uiDelegate.dataCountUpdated(count, dataType);
			}
		}
		
		//SAVE CONTACT ROUTINE AND HELPER METHODS BELOW
		private void SaveContact(TaltalixContactObject contactObject)
		{
			// Fire-and-forget: the caller does not wait, and any failure is only written to the
			// debug output.
			Task.Run(async () => {
				try {
					await storeOpened;
					//GET THE CONTACT FROM THE PHONE AND CREATE A NEW ONE IF ITS NEW TO THE PHONE
					string remoteID = await (new RemoteIdHelper()).GetTaggedRemoteId(store, contactObject.getUniqueID());
					// The unique ID is looked up through RemoteIdHelper; an empty result means
					// this contact has not been saved before and gets a new StoredContact.
					StoredContact phoneContact = null; 
					
					if (remoteID.Equals("")) 
					{
						phoneContact = new StoredContact(this.store);
					} else 
					{
						phoneContact = await store.FindContactByRemoteIdAsync(remoteID);
						// If the remote ID is known but no stored contact matches, a new one is
						// created under the same ID, so later transfers update it instead of
						// adding a duplicate.
						if(phoneContact == null) phoneContact = new StoredContact(this.store);
						phoneContact.RemoteId = remoteID;
					}				
					
					//NOW THAT WE HAVE THE CONTACT ITS TIME TO TRANSFER THE DATA INTO IT
					if (phoneContact != null) 
					{
						//GET THE CURRENT PROPERTIES OBJECT	
						IDictionary<string, object> props = await phoneContact.GetPropertiesAsync();
						
						//SAVE THE NAMES
						SaveNames(props, contactObject, phoneContact);
						
						//SAVE EMAIL ADDRESSES
						SaveEmailAddress(props, contactObject, phoneContact);
						
						//SAVE PHONE NUMBERS
						SavePhoneNumbers(props, contactObject, phoneContact);
						
						//SAVE BIRTHDAYS
						SaveBirthday(props, contactObject, phoneContact);
						
						//SAVE POSTAL ADDRESSES
						SavePostalAddresses(props, contactObject, phoneContact);
						
						//SAVE COMPANY INFORMATION
						SaveCompany(props, contactObject, phoneContact);
						
						//SAVE WEBSITE URL
						SaveWebsite(props, contactObject, phoneContact);
						
						//SAVE NOTES
						SaveNotes(props, contactObject, phoneContact);
						
						//SAVE RELATIONS
						SaveRelations(props, contactObject, phoneContact);
						
						//SAVE AVATAR IMAGE
						await SaveAvatarImage(props, contactObject, phoneContact);
						
						//WAIT AND SAVE CONTACT
						await phoneContact.SaveAsync();							
					}
					
				} catch (Exception e) {
					Debug.WriteLine(TAG+"SaveContact() : "+e);
				}
			});
		}
		
		/// <summary>
		/// Each non-empty name overwrites the single SignificantOther or Children property, so only
		/// the last non-empty entry of each list is kept; e.g. children "A" then "B" store "B".
		/// </summary>
		private void SaveRelations(IDictionary<string, object> props, TaltalixContactObject contactObject, StoredContact phoneContact)
		{			
			JArray relations = contactObject.getRelations();
			if (relations != null && relations.Count > 0) {
				string type = null, name = null, label = null;
				
				JObject obj;
				foreach (JToken item in relations) {
					// The cast throws for an entry that is not a JSON object, and the exception
					// reaches SaveContact's catch, so the contact is not saved.
					obj = (JObject) item;
					type = (string) obj.GetValue(TaltalixReplicationObject.REPLICATION_KEY_TYPE);
					name = (string) obj.GetValue(TaltalixReplicationObject.REPLICATION_KEY_VALUE);
					label = (string) obj.GetValue(TaltalixReplicationObject.REPLICATION_KEY_LABEL);
					
					if (name != null && name.Length > 0) 
					{
						//WE ARE GOING TO JUST DUMP THE RELATIONS AS SIGNIFICANT OTHERS
						props[KnownContactProperties.SignificantOther] = name;
					}
				}
			}
			
			JArray children = contactObject.getChildren();
			if (children != null && children.Count > 0) {
				string type = null, name = null, label = null;
				
				JObject obj;
				foreach (JToken item in children) {
					obj = (JObject) item;
					type = (string) obj.GetValue(TaltalixReplicationObject.REPLICATION_KEY_TYPE);
					name = (string) obj.GetValue(TaltalixReplicationObject.REPLICATION_KEY_VALUE);
					label = (string) obj.GetValue(TaltalixReplicationObject.REPLICATION_KEY_LABEL);
					
					if (name != null && name.Length > 0) 
					{
						props[KnownContactProperties.Children] = name;
					}
				}
			}
		}
		
		/// <summary>
		/// Non-empty notes are joined with newlines, e.g. "x", "" and "y" give "x\ny"; when every
		/// note is empty the property is left as it was.
		/// </summary>
		private void SaveNotes(IDictionary<string, object> props, TaltalixContactObject contactObject, StoredContact phoneContact)
		{
			JArray notes = contactObject.getNotes();
			if (notes != null && notes.Count > 0) {
				string type = null, note = null, label = null;
				string noteList = null;
					
				foreach (JObject item in notes) {
					type = (string) item.GetValue(TaltalixReplicationObject.REPLICATION_KEY_TYPE);
					note = (string) item.GetValue(TaltalixReplicationObject.REPLICATION_KEY_VALUE);
					label = (string) item.GetValue(TaltalixReplicationObject.REPLICATION_KEY_LABEL);
					
					if (note != null && note.Length > 0) 
					{
						noteList = (noteList == null) ? note : noteList + "\n" + note;
					}
				}
				
				if (noteList != null) {
					props[KnownContactProperties.Notes] = noteList;
				}
			}
		}
		
		/// <summary>
		/// Non-empty URLs are joined, each followed by ";", e.g. "a.com" and "b.org" give
		/// "a.com;b.org;". websiteList starts null, and appending a string to null yields the
		/// string.
		/// </summary>
		private void SaveWebsite(IDictionary<string, object> props, TaltalixContactObject contactObject, StoredContact phoneContact)
		{
			JArray websites = contactObject.getWebsites();
			if (websites != null && websites.Count > 0) {
				
				string type = null, website = null, label = null;
				string websiteList = null;
			
				foreach (JObject item in websites) {
					type = (string) item.GetValue(TaltalixReplicationObject.REPLICATION_KEY_TYPE);
					website = (string) item.GetValue(TaltalixReplicationObject.REPLICATION_KEY_VALUE);
					label = (string) item.GetValue(TaltalixReplicationObject.REPLICATION_KEY_LABEL);
					
					if (website != null && website.Length > 0) 
					{
						websiteList += website + ";";
					}
				}	
				
				if (websiteList != null && websiteList.Length > 0) {
					props[KnownContactProperties.Url] = websiteList;
				}
			}
		}		
		
		/// <summary>
		/// Writes the avatar bytes to a temporary file, sets it as the display picture and saves,
		/// then deletes the file. SaveContact awaits the returned task before its own final
		/// SaveAsync.
		/// </summary>
		private Task SaveAvatarImage(IDictionary<string, object> props, TaltalixContactObject contactObject, StoredContact phoneContact)
		{
			return Task.Run(async () => {
				try {
					StorageFolder photoTempsFolder = null;
					StorageFile photosTempFile = null;
					byte[] iconData = contactObject.getAvatarIcon();
			
					// A null icon means the contact has no avatar and the method does nothing.
					if (iconData != null) 
					{
						photoTempsFolder = await ApplicationData.Current.LocalFolder.CreateFolderAsync("Photo_Temp_Folder", CreationCollisionOption.OpenIfExists);
						// The file name holds the source ID, and ReplaceExisting overwrites any
						// file left from an earlier attempt for the same contact.
						photosTempFile = await photoTempsFolder.CreateFileAsync("photo_"+contactObject.getSourceID(), CreationCollisionOption.ReplaceExisting);
					
						uint cursor = 0;
						using (IRandomAccessStream stream = await photosTempFile.OpenAsync(FileAccessMode.ReadWrite)) 
						{
							using (MemoryStream memStream = new MemoryStream(iconData)) 
							{
								while (cursor < iconData.Length) 
								{
									cursor += await stream.WriteAsync(iconData.AsBuffer());
								}
							}
						}
					
						// The file is reopened read-only after the writing stream has been closed
						// by its using block, so the picture is read from completed data.
						using (IRandomAccessStream displayImage = await photosTempFile.OpenAsync(FileAccessMode.Read)) 
						{
							await phoneContact.SetDisplayPictureAsync(displayImage);
							await phoneContact.SaveAsync();
						}
					
						// Deletion waits until the read stream is closed; on an exception earlier
						// on, the file is left in the folder and the error is logged.
						await photosTempFile.DeleteAsync();
					}
				} catch (Exception e) {
					TaltalixLog.LogException(TAG, "SaveAvatarImage()", e);
				}
			});
		}
		
		/// <summary>
		/// All three values are written every time, whatever the getters return.
		/// </summary>
		private void SaveCompany(IDictionary<string, object> props, TaltalixContactObject contactObject, StoredContact phoneContact)
		{
			props[KnownContactProperties.CompanyName] = contactObject.getCompanyName();
			props[KnownContactProperties.JobTitle] = contactObject.getJobTitle();
			props[KnownContactProperties.OfficeLocation] = contactObject.getOfficeLocation();
		}
		
		/// <summary>
		/// Addresses are mapped by position, not label: index 0 goes to Address, 1 to WorkAddress,
		/// 2 to OtherAddress, and anything from index 3 on is ignored.
		/// </summary>
		private void SavePostalAddresses(IDictionary<string, object> props, TaltalixContactObject contactObject, StoredContact phoneContact)
		{
			JArray postalAddresses = contactObject.getPostalAddresses();
			if (postalAddresses != null && postalAddresses.Count > 0) {
				
				JToken element = null;
				JObject value = null;
				
				for (int i = postalAddresses.Count, j = 0; j < i; j++) 
				{
					//GET ADDRESS
					element = postalAddresses[j];
					// Each entry needs an object under the value key; without it value is null,
					// GetValue throws, and with no catch here the whole contact save is abandoned.
					value = element.Value<JObject>(TaltalixReplicationObject.REPLICATION_KEY_VALUE);
					
					//GET EACH FIELD FROM THE JSON
					string street = (string) value.GetValue(TaltalixContactObject.ADDRESS_KEY_STREET);
					string city = (string) value.GetValue(TaltalixContactObject.ADDRESS_KEY_CITY);
					string postcode = (string) value.GetValue(TaltalixContactObject.ADDRESS_KEY_POSTCODE);
					string pobox = (string) value.GetValue(TaltalixContactObject.ADDRESS_KEY_POBOX);
					string neighbourhood = (string) value.GetValue(TaltalixContactObject.ADDRESS_KEY_NEIGHBOURHOOD);
					string region = (string) value.GetValue(TaltalixContactObject.ADDRESS_KEY_REGION);
					string country = (string) value.GetValue(TaltalixContactObject.ADDRESS_KEY_COUNTRY);
					
					//CREATE THE ADDRESS OBJECT
					Windows.Phone.PersonalInformation.ContactAddress add = new Windows.Phone.PersonalInformation.ContactAddress();
					
					//MAP EACH FIELD
					add.StreetAddress = (street != null && !street.Equals("")) ? street : "" ;
					// Null or empty fields become "", so every mapped field is always set to a
					// string.
					add.PostalCode = (postcode != null && !postcode.Equals("")) ? postcode : "";
					add.Region = (region != null && !region.Equals("")) ? region : "";
					add.Country = (country != null && !country.Equals("")) ? country : "";
					add.Locality = (city != null && !city.Equals("")) ? city : "";
						
					//COPY ADDRESS AS CHANGED
					if (j == 0) props[KnownContactProperties.Address] = add;
					else if (j == 1) props[KnownContactProperties.WorkAddress] = add;
					else if (j == 2) props[KnownContactProperties.OtherAddress] = add;
					else break;
				}
			}
		}
		
		/// <summary>
		/// Parses the sent date with DateTime.Parse; a parse failure is caught here, so only the
		/// birthday is skipped and the other fields are still saved.
		/// </summary>
		private void SaveBirthday(IDictionary<string, object> props, TaltalixContactObject contactObject, StoredContact phoneContact)
		{
			try {
				string birthday = contactObject.getBirthday();
				if (birthday != null && !birthday.Equals(""))
				{
					// The resulting DateTime has no specified kind, so the DateTimeOffset takes
					// the phone's local offset.
					props[KnownContactProperties.Birthdate] = new DateTimeOffset(DateTime.Parse(birthday));
				}
			}catch (Exception e) {
				Debug.WriteLine(TAG+"SaveBirthday: "+e);
			}
		}
		
		/// <summary>
		/// The first number of a kind fills the primary slot and later ones fill the alternate
		/// slot, each overwriting the last; three "Mobile" numbers leave the third in
		/// AlternateMobileTelephone. ContainsKey also sees values already stored on an existing
		/// contact.
		/// </summary>
		private void SavePhoneNumbers(IDictionary<string, object> props, TaltalixContactObject contactObject, StoredContact phoneContact)
		{
			try {
				JArray phoneNumbers = contactObject.getPhoneNumbers();
				string type = null, phonenumber = null, label = null;
				
				foreach (JObject item in phoneNumbers) {
					type = (string) item.GetValue(TaltalixReplicationObject.REPLICATION_KEY_TYPE);
					phonenumber = (string) item.GetValue(TaltalixReplicationObject.REPLICATION_KEY_VALUE);
					label = (string) item.GetValue(TaltalixReplicationObject.REPLICATION_KEY_LABEL);
					
					// A null label throws here; the catch skips all remaining numbers but lets the
					// rest of the contact save.
					if (label.Equals("Mobile")) {
						if (!props.ContainsKey(KnownContactProperties.MobileTelephone)) 	props[KnownContactProperties.MobileTelephone] = phonenumber;
						else 								props[KnownContactProperties.AlternateMobileTelephone] = phonenumber;
						
					}else if (label.Equals("Home")) {
						if (!props.ContainsKey(KnownContactProperties.Telephone))			props[KnownContactProperties.Telephone] = phonenumber;
						else								props[KnownContactProperties.AlternateTelephone] = phonenumber;					
						
					}else if (label.Equals("Work")){
						if (!props.ContainsKey(KnownContactProperties.WorkTelephone))		props[KnownContactProperties.WorkTelephone] = phonenumber;
						else								props[KnownContactProperties.AlternateWorkTelephone] = phonenumber;
					
					}else if (label.Equals("Company")) {
						props[KnownContactProperties.CompanyTelephone] = phonenumber;
						
					}else if (label.Equals("HomeFax")) {
						props[KnownContactProperties.HomeFax] = phonenumber;
						
					}else if (label.Equals("WorkFax")) {
						props[KnownContactProperties.WorkFax] = phonenumber;
						
					}else {
						// Empty, unknown and "Pager" labels are stored like "Home" numbers.
						if (!props.ContainsKey(KnownContactProperties.Telephone))			props[KnownContactProperties.Telephone] = phonenumber;
						else								props[KnownContactProperties.AlternateTelephone] = phonenumber;
					}
				}
			} catch (Exception e) {
				Debug.WriteLine(TAG+"SavePhoneNumbers: "+e);
			}
		}
		
		private void SaveEmailAddress(IDictionary<string, object> props, TaltalixContactObject contactObject, StoredContact phoneContact)
		{
			//GET THE EMAIL ADDRESSES		
			try {
				JArray emailAddresses = contactObject.getEmailAddresses();
				
				// Labels are ignored: the first three addresses go to Email, WorkEmail and
				// OtherEmail in order, and any more are dropped.
				if (emailAddresses.Count > 0) {
					props[KnownContactProperties.Email] = emailAddresses[0].Value<string>(TaltalixReplicationObject.REPLICATION_KEY_VALUE);
				}
				
				if (emailAddresses.Count > 1) {
					props[KnownContactProperties.WorkEmail] = emailAddresses[1].Value<string>(TaltalixReplicationObject.REPLICATION_KEY_VALUE);
				}
				
				if (emailAddresses.Count > 2) {
					props[KnownContactProperties.OtherEmail] = emailAddresses[2].Value<string>(TaltalixReplicationObject.REPLICATION_KEY_VALUE);
				}
			} catch (Exception e) {
				Debug.WriteLine(TAG+"SaveEmailAddress: "+e);
			}
		}
		
		private void SaveNames(IDictionary<string, object> props, TaltalixContactObject contactObject, StoredContact phoneContact)
		{	
			// Given and family names are set directly on the contact; the other name parts go into
			// the property dictionary, with the middle name as AdditionalName.
			phoneContact.GivenName = contactObject.getFirstName();
			phoneContact.FamilyName = contactObject.getLastName();		
					
			props[KnownContactProperties.HonorificPrefix] = contactObject.getPrefixName();
			props[KnownContactProperties.HonorificSuffix] = contactObject.getSuffixName();
			props[KnownContactProperties.Nickname] = contactObject.getNickname();
			props[KnownContactProperties.AdditionalName] = contactObject.getMiddleName();		
		}
		
		/// <summary>
		/// Signature of AvatarCreatedEvent, raised on the dispatcher once a contact's picture has
		/// been encoded into jsonData.
		/// </summary>
		public delegate void AvatarCreatedEventHandler(object source, AvatarCreatedEventArgs e);
		public event AvatarCreatedEventHandler AvatarCreatedEvent;

		/// <summary>
		/// Compared with incoming objects' ClassType and with sent-object confirmations, and passed
		/// to every UI callback.
		/// </summary>
		public override int ClassType {
			get {
				return JalriDexConstants.DATATYPE_CONTACT;
			}
		}

		public override int ClassVersion {
			get {
				return 1;
			}
		}

		public override string ClassLabel {
			get {
				return "Contacts";
			}
		}
	}
}
