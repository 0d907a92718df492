/*
 * Reads contact fields out of a replication JSON object held by the base class, with each getter
 * looking up its key from the constants below. The name getters cast the token to a string and
 * return an empty string, after logging, when the value is missing or the cast fails. List fields
 * come back as the raw JArray, or null when absent, for callers to walk. Birthday, nickname and
 * the organisation fields go one level deeper: into event entries matched by label, or into the
 * value object of the first nickname or company entry.
 */
#region

using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using com.welvinor.taltalix.core;
using JalriDex.com.welvinor.taltalix.core.Analytics;

#endregion

namespace JalriDex.com.welvinor.taltalix.core.Objects
{
    internal class TaltalixContactObject : TaltalixReplicationObject
    {
        /// <summary>
        /// These keys are public static and not readonly, so assigning a new value changes the key
        /// every instance reads from then on. Dotted keys such as the phonetic or organisation ones
        /// are looked up by GetValue and Value as one literal property name, not as a nested path.
        /// </summary>
        public static string CONTACT_KEY_FIRSTNAME = "firstname";
        public static string CONTACT_KEY_LASTNAME = "lastname";
        public static string CONTACT_KEY_MIDDLE_NAME = "middlename";
        public static string CONTACT_KEY_EMAIL = "email";
        public static string CONTACT_KEY_PHONE = "phone";
        public static string CONTACT_KEY_POSTAL_ADDRESS = "address";
        /// <summary>
        /// Holds the same string as CONTACT_KEY_POSTAL_ADDRESS, so both constants name the same
        /// property in any object they are used on.
        /// </summary>
        public static string ADDRESS_KEY_FORMATED = "address";
        public static string ADDRESS_KEY_POBOX = "pobox";
        public static string ADDRESS_KEY_STREET = "street";
        public static string ADDRESS_KEY_NEIGHBOURHOOD = "neighbourhood";
        public static string ADDRESS_KEY_CITY = "city";
        public static string ADDRESS_KEY_REGION = "region";
        public static string ADDRESS_KEY_POSTCODE = "postcode";
        public static string ADDRESS_KEY_COUNTRY = "country";
        public static string CONTACT_KEY_PREFIX = "prefix";
        public static string CONTACT_KEY_SUFFIX = "suffix";
        public static string CONTACT_KEY_NICKNAME = "nickname";
        public static string CONTACT_KEY_FIRST_NAME_PHONETIC = "phonetic.firstname";
        public static string CONTACT_KEY_LAST_NAME_PHONETIC = "phonetic.lastname";
        public static string CONTACT_KEY_MIDDLE_NAME_PHONETIC = "phonetic.middlename";
        public static string CONTACT_KEY_ORGANIZATION = "organisation.company";
        public static string CONTACT_KEY_JOB_TITLE = "organisation.title";
        public static string CONTACT_KEY_DEPARTMENT = "organisation.department";
        public static string CONTACT_KEY_WINDOWS_PHONE_ONLY_OFFICE_LOCATION = "organisation.office.location";
        /// <summary>
        /// Names the array whose first entry's value object holds the organisation properties read
        /// by getCompanyName, getJobTitle and getOfficeLocation.
        /// </summary>
        public static string CONTACT_KEY_COMPANY = "company";
        /// <summary>
        /// Not a top-level key: getBirthday compares it, ignoring case, with the label of each
        /// event entry.
        /// </summary>
        public static string CONTACT_KEY_BIRTHDAY = "Birthday";
        public static string CONTACT_KEY_NOTE = "note";
        public static string CONTACT_KEY_CREATION_DATE = "creationdate";
        public static string CONTACT_KEY_MODIFICATION_DATE = "modificationdate";
        public static string CONTACT_KEY_RELATED_NAMES = "relation";
        public static string CONTACT_KEY_INSTANT_MESSAGE = "im";
        public static string CONTACT_KEY_SOCIAL_PROFILE = "socialprofile";
        public static string CONTACT_KEY_SOURCE_ID = "rawaccount.sourceid";
        public static string CONTACT_KEY_EVENT = "event";
        public static string CONTACT_KEY_WEBURL = "web";
        public static string CONTACT_KEY_IM_SERVICE = "service.label";
        public static string CONTACT_KEY_IM_USERNAME = "username";
        public static string CONTACT_KEY_AVATAR_ICON = "icon.avatar";
        public static string CONTACT_KEY_UNIQUE_ID = "rawaccount.sync3";
        public static string CONTACT_KEY_CHILDREN = "children";
        private const string TAG = "TaltalixContactObject";

        /// <summary>
        /// Returns the same type constant that the constructor passes to the base.
        /// </summary>
        public override int ClassType()
        {
            return JalriDexConstants.DATATYPE_CONTACT;
        }


        /// <summary>
        /// Hands the JSON and the contact type to the base; every getter reads the data through the
        /// inherited jsonObject.
        /// </summary>
        public TaltalixContactObject(JObject jsonData)
            : base(jsonData, JalriDexConstants.DATATYPE_CONTACT)
        {
        }

        #region Getters and Setters

        /// <summary>
        /// GetValue returns null for a missing key and the string cast keeps that null, so the
        /// check maps it to empty. An array or object value makes the cast throw, and the catch
        /// also returns empty. The middle, last, prefix, suffix and phonetic getters follow the
        /// same pattern.
        /// </summary>
        public String getFirstName()
        {
            String value = string.Empty;
            try
            {
                value = (String) jsonObject.GetValue(CONTACT_KEY_FIRSTNAME);
                if (value == null) value = string.Empty;
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "getFirstName()", e);
                value = string.Empty;
            }
            return value;
        }

        public String getMiddleName()
        {
            String value = string.Empty;
            try
            {
                value = (String) jsonObject.GetValue(CONTACT_KEY_MIDDLE_NAME);
                if (value == null) value = string.Empty;
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "getMiddleName()", e);
                value = string.Empty;
            }
            return value;
        }

        public String getLastName()
        {
            String value = string.Empty;
            try
            {
                value = (String) jsonObject.GetValue(CONTACT_KEY_LASTNAME);
                if (value == null) value = string.Empty;
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "getLastName()", e);
                value = string.Empty;
            }
            return value;
        }

        public String getPrefixName()
        {
            String value = string.Empty;
            try
            {
                value = (String) jsonObject.GetValue(CONTACT_KEY_PREFIX);
                if (value == null) value = string.Empty;
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "getPrefixName()", e);
                value = string.Empty;
            }
            return value;
        }

        public String getSuffixName()
        {
            String value = string.Empty;
            try
            {
                value = (String) jsonObject.GetValue(CONTACT_KEY_SUFFIX);
                if (value == null) value = string.Empty;
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "getSuffixName()", e);
                value = string.Empty;
            }
            return value;
        }

        /// <summary>
        /// Nicknames are stored as an array of entries, and only the first entry's
        /// REPLICATION_KEY_VALUE is returned. A missing key, an empty array or a missing value each
        /// give an empty string. A non-array value makes the cast throw, which is logged and leaves
        /// the empty default.
        /// </summary>
        public String getNickname() //returns just single value of nickName. Good for WP
        {
            String value = string.Empty;
            try
            {
                var nickNameJSON = (JArray) jsonObject.GetValue(CONTACT_KEY_NICKNAME);
                if (nickNameJSON != null && nickNameJSON.Count > 0)
                {
                    var nickNameItem = nickNameJSON.First;
                    value = nickNameItem.Value<String>(REPLICATION_KEY_VALUE);
                }
                if (value == null) value = string.Empty;
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "getNickName()", e);
            }
            return value;
        }


        public String getFirstNamePhonetic()
        {
            String value = string.Empty;
            try
            {
                value = (String) jsonObject.GetValue(CONTACT_KEY_FIRST_NAME_PHONETIC);
                if (value == null) value = string.Empty;
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "getFirstNamePhonetic()", e);
                value = string.Empty;
            }
            return value;
        }

        public String getMiddleNamePhonetic()
        {
            String value = string.Empty;
            try
            {
                value = (String) jsonObject.GetValue(CONTACT_KEY_MIDDLE_NAME_PHONETIC);
                if (value == null) value = string.Empty;
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "getMiddleNamePhonetic", e);
                value = string.Empty;
            }
            return value;
        }

        public String getLastNamePhonetic()
        {
            String value = string.Empty;
            try
            {
                value = (String) jsonObject.GetValue(CONTACT_KEY_LAST_NAME_PHONETIC);
                if (value == null) value = string.Empty;
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "getLastNamePhonetic()", e);
                value = string.Empty;
            }
            return value;
        }

        /// <summary>
        /// Returns the stored array itself, or null when the key is absent. A value that is not an
        /// array makes the cast throw, and nothing here catches it. The phone, address, website,
        /// note, relation and children getters behave the same way.
        /// </summary>
        public JArray getEmailAddresses()
        {
            return (JArray) jsonObject.GetValue(CONTACT_KEY_EMAIL);
        }

        public JArray getPhoneNumbers()
        {
            return (JArray) jsonObject.GetValue(CONTACT_KEY_PHONE);
        }

        /// <summary>
        /// Scans the event entries in order for the label Birthday in any case and rebuilds a
        /// year-month-day value from its parsed parts, stopping at the first one that parses:
        /// 1985-03-07 becomes 1985-3-7. A birthday entry that is empty or does not split into three
        /// integers is passed over, but its raw value stays in birthday. So with no later match,
        /// that last raw value is returned, or null if no entry had the label.
        /// </summary>
        public string getBirthday()
        {
            string birthday = null;
            var eventsArray = (JArray) jsonObject.GetValue(CONTACT_KEY_EVENT);
            if (eventsArray != null && eventsArray.Count > 0)
            {
                JToken eventBirthday = null;
                string label = null;

                int eventArrayCount = eventsArray.Count();

                for (int i = 0; i < eventArrayCount; i++)
                {
                    eventBirthday = eventsArray[i];
                    label = eventBirthday.Value<String>(REPLICATION_KEY_LABEL);
                    if (CONTACT_KEY_BIRTHDAY.Equals(label, StringComparison.OrdinalIgnoreCase))
                    {
                        birthday = eventBirthday.Value<String>(REPLICATION_KEY_VALUE);
                        if (birthday == null || birthday.Equals(""))
                            continue;

                        // Splitting on '-' means another separator, or a trailing time such as
                        // 1985-03-07T10:00, does not yield three integer parts, so the value is
                        // not rebuilt.
                        string[] dateParts = birthday.Split('-');

                        int year, month, day;
                        if (dateParts.Length == 3 && int.TryParse(dateParts[0], out year) &&
                            int.TryParse(dateParts[1], out month) && int.TryParse(dateParts[2], out day))
                        {
                            birthday = year + "-" + month + "-" + day; //Replace 03 to 3 
                            break;
                        }
                    }
                }
            }
            return birthday;
        }

        public JArray getPostalAddresses()
        {
            return (JArray) jsonObject.GetValue(CONTACT_KEY_POSTAL_ADDRESS);
        }

        /// <summary>
        /// Returns empty when the company array is absent or empty. Otherwise it reads the first
        /// entry's REPLICATION_KEY_VALUE object, and a missing organisation key there gives null
        /// rather than empty. Later company entries are ignored.
        /// </summary>
        public string getCompanyName()
        {
            string value = "";
            var companyArray = (JArray) jsonObject.GetValue(CONTACT_KEY_COMPANY);
            if (companyArray != null && companyArray.Count > 0)
            {
                var companyObject = companyArray[0].Value<JObject>(REPLICATION_KEY_VALUE);
                value = companyObject.Value<String>(CONTACT_KEY_ORGANIZATION);
            }
            return value;
        }

        /// <summary>
        /// Same lookup as getCompanyName, but reads the title property of the first company entry.
        /// </summary>
        public string getJobTitle()
        {
            string value = "";
            var companyArray = (JArray) jsonObject.GetValue(CONTACT_KEY_COMPANY);

            if (companyArray != null && companyArray.Count > 0)
            {
                var companyObject = companyArray[0].Value<JObject>(REPLICATION_KEY_VALUE);
                value = companyObject.Value<String>(CONTACT_KEY_JOB_TITLE);
            }

            return value;
        }
            /// <summary>
            /// Returns null when the key is absent. Unlike the name getters, this has no catch, so
            /// a non-scalar value throws to the caller; getSourceID works the same way.
            /// </summary>
            public string getUniqueID()
            {
                return (String)jsonObject.GetValue(CONTACT_KEY_UNIQUE_ID);
            }

            public string getSourceID()
            {
                return (String)jsonObject.GetValue(CONTACT_KEY_SOURCE_ID);
            }

            /// <summary>
            /// Decodes the stored base64 text into bytes, or returns null when the key is absent.
            /// Convert.FromBase64String throws FormatException on malformed text, and that
            /// exception reaches the caller.
            /// </summary>
            public byte[] getAvatarIcon()
            {
                byte[] returnValue = null;
                var base64String = (String)jsonObject.GetValue(CONTACT_KEY_AVATAR_ICON);
                if(base64String != null)
                {
                    returnValue = Convert.FromBase64String(base64String);
                }


                return returnValue;
            }

            public JArray getWebsites()
            {
                return (JArray)jsonObject.GetValue(CONTACT_KEY_WEBURL);
            }


            /// <summary>
            /// Same lookup as getCompanyName, reading the office location property of the first
            /// company entry.
            /// </summary>
            internal string getOfficeLocation()
            {
                string value = "";
                var companyArray = (JArray)jsonObject.GetValue(CONTACT_KEY_COMPANY);

                if (companyArray != null && companyArray.Count > 0)
                {
                    JObject companyObject = companyArray[0].Value<JObject>(REPLICATION_KEY_VALUE);
                    value = companyObject.Value<String>(CONTACT_KEY_WINDOWS_PHONE_ONLY_OFFICE_LOCATION);
                }

                return value;
            }


            internal JArray getNotes()
            {
                return (JArray)jsonObject.GetValue(CONTACT_KEY_NOTE);
            }

            internal JArray getRelations()
            {
                return (JArray)jsonObject.GetValue(CONTACT_KEY_RELATED_NAMES);
            }

            internal JArray getChildren()
            {
                return (JArray)jsonObject.GetValue(CONTACT_KEY_CHILDREN);
            }

        #endregion
    }
}
