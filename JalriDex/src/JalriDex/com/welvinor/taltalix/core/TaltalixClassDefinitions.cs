/*
 * Builds and compares the sets of data classes two devices can exchange. Each class is a JSON
 * object holding a label, a type code, a version and a supported flag, all stored as strings.
 * LoadLocalClassDefinitions fills local light and heavy lists from data managers.
 * LoadRemoteClassDefinitions takes the peer's payload and, matching by type against the local
 * lists, sorts each remote class into supported or unsupported lists.
 * supportedLocalDefinitionsToJSONObject packages either the local lists (as sender) or the matched
 * lists (as receiver), together with a device description built at construction. State lives in
 * one shared instance, and local definitions must be loaded before remote ones, or no remote class
 * can be matched.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using com.welvinor.taltalix.core;
using com.welvinor.taltalix.managers;

using Newtonsoft;
using com.welvinor.taltalix.core.Objects;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Bson;

namespace JalriDex.com.welvinor.taltalix.core
{
    /**
     * Class Definition Object.
     */
    public class TaltalixClassDefinitionObject
    {
        private String title;
        private int dataType;
        private bool supported;

        /// <summary>
        /// Reads a definition built by createClassDefinition or cloned from a peer. Type and
        /// supported are stored there as text, so these typed reads depend on the JSON library
        /// converting that text to int and bool.
        /// </summary>
        public TaltalixClassDefinitionObject(JToken classDef)
        {
            this.title = classDef.Value<String>(TaltalixClassDefinitions.CLASS_DEFINITION_KEY_LABEL);
            this.dataType = classDef.Value<int>(TaltalixClassDefinitions.CLASS_DEFINITION_KEY_TYPE);
            this.supported = classDef.Value<bool>(TaltalixClassDefinitions.CLASS_DEFINITION_KEY_SUPPORTED);
        }

        public String Title { get { return this.title; } }
        public int DataType { get { return this.dataType; } }
        public bool Supported { get { return this.supported; } }
    }

    /**
     * Class Definitions
     * 
     * Manage the transfer configured based upon the set of capabilties of the device.
     * 
     * 
     */

    public class TaltalixClassDefinitions
    {
        /// <summary>
        /// Used as a prefix in debug output.
        /// </summary>
        private static String TAG = "TaltalixClassDefinitions";

        /// <summary>
        /// Set by LoadLocalClassDefinitions. It decides which lists
        /// supportedLocalDefinitionsToJSONObject sends, and the Unknown value makes it send an
        /// empty object.
        /// </summary>
        public enum EClassDefintionConfiguration {
            eClassDefinitionConfigurationAsUnknown,
            eClassDefinitionConfigurationAsSender,
            eClassDefinitionConfigurationAsReceiver,
        };

        public EClassDefintionConfiguration Configuration {get;set;}

        /// <summary>
        /// Light and heavy only choose which local list a definition goes into. Any other value is
        /// dropped by addClassDefinition.
        /// </summary>
        public enum EClassDefintionType {
            eClassDefinitionTypeUnknown,
            eClassDefinitionTypeLight,
            eClassDefinitionTypeHeavy,
        };

        /// <summary>
        /// Key names inside each class definition object and inside the exchanged payload. They are
        /// plain static fields, so every instance reads the same values.
        /// </summary>
        public static String CLASS_DEFINITION_KEY_TYPE = "class.data.type";
        public static String CLASS_DEFINITION_KEY_VERSION = "class.data.version";
        public static String CLASS_DEFINITION_KEY_LABEL = "class.data.label";
        public static String CLASS_DEFINITION_KEY_SUPPORTED = "class.data.supported";
        public static String CLASS_DEFINITION_KEY_LIGHT_CLASSES = "class.definition.key.local.light";
        public static String CLASS_DEFINITION_KEY_HEAVY_CLASSES = "class.definition.key.local.heavy";
        public static String CLASS_DEFINITION_KEY_DEVICE_INFO = "class.definition.key.device.information";
        public static String CLASS_DEFINITION_KEY_DEVICE = "device";
        public static String CLASS_DEFINITION_KEY_DEVICE_OS = "os";
        public static String CLASS_DEFINITION_KEY_DEVICE_OS_VERSION = "os.version";
        public static String CLASS_DEFINITION_KEY_DEVICE_IMEI = "imei";
        
        /// <summary>
        /// The local lists are rebuilt by LoadLocalClassDefinitions. The remote lists are replaced
        /// by the peer's arrays on each LoadRemoteClassDefinitions call and may become null if the
        /// payload lacks those keys.
        /// </summary>
        private JArray localClassLightDefinitions = null;
        private JArray localClassHeavyDefinitions = null;
        private JArray remoteClassLightDefinitions = null;
        private JArray remoteClassHeavyDefinitions = null;

        /// <summary>
        /// Results of matching remote classes against local ones. reset() empties them, and they
        /// are refilled only by LoadRemoteClassDefinitions.
        /// </summary>
        private JArray supportedLightDefinitions = null;
        private JArray unsupportedLightDefinitions = null;
        private JArray supportedHeavyDefinitions = null;
        private JArray unsupportedHeavyDefinitions = null;

        /// <summary>
        /// Created when the type is first used. Because the constructor asks
        /// TaltalixReplicationClient for the local device, that client must be usable at that
        /// moment.
        /// </summary>
        private static readonly TaltalixClassDefinitions instance = new TaltalixClassDefinitions();

        public static TaltalixClassDefinitions Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// All eight lists start empty rather than null, so the count and reset methods work before
        /// any load.
        /// </summary>
        public TaltalixClassDefinitions()
        {
            this.localClassLightDefinitions = new JArray();
            this.localClassHeavyDefinitions = new JArray();
            this.remoteClassLightDefinitions = new JArray();
            this.remoteClassHeavyDefinitions = new JArray();
            this.supportedLightDefinitions = new JArray();
            this.unsupportedLightDefinitions = new JArray();
            this.supportedHeavyDefinitions = new JArray();
            this.unsupportedHeavyDefinitions = new JArray();

            // Create Device Information 
            TaltalixPeerDevice d = TaltalixReplicationClient.Instance.getMyDevice();
            // Builds the device description sent under CLASS_DEFINITION_KEY_DEVICE_INFO and stores
            // it in mLocalDeviceDefinition.
            this.createDeviceDefinition(d.DisplayNameWithoutUUID, d.os, d.osVerison, d.imei);
        }

        private JObject mLocalDeviceDefinition = null;
        private JObject mRemoteDeviceDefinition = null;

        /// <summary>
        /// Returns the same object it stores as mLocalDeviceDefinition.
        /// </summary>
        private JObject createDeviceDefinition(String label, String os, String osVersion, String IMEI)
        {
            JObject result = null;

            // If a step throws, the partly filled object is still stored and returned, because
            // result is assigned before the failing step.
            try
            {
                result = new JObject();
                result[CLASS_DEFINITION_KEY_DEVICE] = label;
                result[CLASS_DEFINITION_KEY_DEVICE_OS] = os;
                result[CLASS_DEFINITION_KEY_DEVICE_OS_VERSION] = osVersion;
                result[CLASS_DEFINITION_KEY_DEVICE_IMEI] = IMEI;

                Debug.WriteLine(TAG, "deviceDef:" + result.ToString());

            }
            catch (Exception e)
            {
                Debug.WriteLine(TAG + " " + e);
            }

            this.mLocalDeviceDefinition = result;
            return (this.mLocalDeviceDefinition);
        }

        /// <summary>
        /// Each call clears both local lists first, so repeated calls do not duplicate entries. Six
        /// light classes and four heavy classes are added, in this order. Only contacts are marked
        /// supported. Each manager is created here just so its type, version and label can be read.
        /// </summary>
        public void LoadLocalClassDefinitions(EClassDefintionConfiguration config)
        {
            Configuration = config;
            this.localClassLightDefinitions.Clear();
            this.localClassHeavyDefinitions.Clear();

            // Contacts
            this.addClassDefinition(new TaltalixContactManager(), true, EClassDefintionType.eClassDefinitionTypeLight);

            // Apps
            this.addClassDefinition(new TaltalixAppManager(), false, EClassDefintionType.eClassDefinitionTypeLight);

            // Calendar
            this.addClassDefinition(new TaltalixCalendarManager(), false, EClassDefintionType.eClassDefinitionTypeLight);

            // CallLogs
            this.addClassDefinition(new TaltalixCallLogManager(), false, EClassDefintionType.eClassDefinitionTypeLight);

            // Messages
            this.addClassDefinition(new TaltalixMessageManager(), false, EClassDefintionType.eClassDefinitionTypeLight);

            // Reminders
            this.addClassDefinition(new TaltalixReminderManager(), false, EClassDefintionType.eClassDefinitionTypeLight);

            // Photos
            this.addClassDefinition(new TaltalixPhotoManager(), false, EClassDefintionType.eClassDefinitionTypeHeavy);

            // Audio
            this.addClassDefinition(new TaltalixAudioManager(), false, EClassDefintionType.eClassDefinitionTypeHeavy);

            // Video
            this.addClassDefinition(new TaltalixVideoManager(), false, EClassDefintionType.eClassDefinitionTypeHeavy);

            // Document
            this.addClassDefinition(new TaltalixDocumentManager(), false, EClassDefintionType.eClassDefinitionTypeHeavy);
        }

        /// <summary>
        /// As receiver, sends the peer's classes back with the supported flag rewritten. Union
        /// keeps the order of its inputs, so supported entries come first, then unsupported ones.
        /// As sender, sends the full local lists, including classes marked unsupported. Any other
        /// configuration returns an empty object.
        /// </summary>
        public JObject supportedLocalDefinitionsToJSONObject()
        {
            JObject result = new JObject();

            try
            {
                if (Configuration == EClassDefintionConfiguration.eClassDefinitionConfigurationAsReceiver)
                {
                    result[CLASS_DEFINITION_KEY_LIGHT_CLASSES] = new JArray(this.supportedLightDefinitions.Union(this.unsupportedLightDefinitions));
                    result[CLASS_DEFINITION_KEY_HEAVY_CLASSES] = new JArray(this.supportedHeavyDefinitions.Union(this.unsupportedHeavyDefinitions));
                    result[CLASS_DEFINITION_KEY_DEVICE_INFO] = mLocalDeviceDefinition;
                }
                else if (Configuration == EClassDefintionConfiguration.eClassDefinitionConfigurationAsSender)
                {
                    result[CLASS_DEFINITION_KEY_LIGHT_CLASSES] = this.localClassLightDefinitions;
                    result[CLASS_DEFINITION_KEY_HEAVY_CLASSES] = this.localClassHeavyDefinitions;
                    result[CLASS_DEFINITION_KEY_DEVICE_INFO] = mLocalDeviceDefinition;
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }

            Debug.WriteLine(result.ToString());
            return (result);
        }


        /// <summary>
        /// reset() runs first, so matches from an earlier peer never mix with this one. The outer
        /// catch logs any parse failure and stops partway, which can leave the result lists partly
        /// filled.
        /// </summary>
        public void LoadRemoteClassDefinitions(JObject remoteDefinitions)
        {
            try
            {
                reset();

                Debug.WriteLine(TAG, "loadRemoteDefinitions() jsonPayload:" + remoteDefinitions);
                // If the payload has no device information, nothing else is read and all result
                // lists stay empty.
                mRemoteDeviceDefinition = remoteDefinitions.Value<JObject>(CLASS_DEFINITION_KEY_DEVICE_INFO);

                if (null != this.mRemoteDeviceDefinition)
                {
                    // JSON Dictionaries are key/value pairs.
                    Debug.WriteLine(TAG, "loadRemoteDefinitions() announced:{" + CLASS_DEFINITION_KEY_DEVICE_INFO + ":" + this.mRemoteDeviceDefinition.ToString() + "}");

                    this.remoteClassLightDefinitions = remoteDefinitions.Value<JArray>(CLASS_DEFINITION_KEY_LIGHT_CLASSES);
                    this.remoteClassHeavyDefinitions = remoteDefinitions.Value<JArray>(CLASS_DEFINITION_KEY_HEAVY_CLASSES);

                    int remoteDataType;
                    bool remoteDataSupported;
                    int localDataType;
                    bool localDataSupported;
                    JObject definitionObject;

                    // Worked example (type numbers are only illustrations): remote light entries
                    // are type 3 "True", type 11 "True" and type 6 "False"; local entries are type
                    // 3 "True" and type 11 "False". Type 3 goes to supported. Type 11 goes to
                    // unsupported because the local side does not support it. Type 6 goes to
                    // unsupported because the remote side does not.
                    if (this.remoteClassLightDefinitions != null)
                    {
                        foreach (JToken remoteDefinitionObject in this.remoteClassLightDefinitions)
                        {
                            // Type and supported are read as text and parsed. A non-numeric type
                            // or a value other than true or false (in any case) throws and ends
                            // the whole load.
                            remoteDataType = Int32.Parse(remoteDefinitionObject.Value<String>(CLASS_DEFINITION_KEY_TYPE));
                            remoteDataSupported = Boolean.Parse(remoteDefinitionObject.Value<String>(CLASS_DEFINITION_KEY_SUPPORTED));

                            if (remoteDataSupported)
                            {
                                // Only the first local entry with the same type is used. If no
                                // local entry has that type, the remote class lands in neither
                                // list.
                                foreach (JToken localDefintionObject in this.localClassLightDefinitions)
                                {
                                    localDataType = Int32.Parse(localDefintionObject.Value<String>(CLASS_DEFINITION_KEY_TYPE));
                                    localDataSupported = Boolean.Parse(localDefintionObject.Value<String>(CLASS_DEFINITION_KEY_SUPPORTED));

                                    if (remoteDataType == localDataType)
                                    {
                                        if (localDataSupported)
                                        {
                                            // Cloned so the peer's own payload array is not
                                            // changed. The flag is written as "True" or "False"
                                            // text, matching what createClassDefinition stores.
                                            definitionObject = (JObject)remoteDefinitionObject.DeepClone();
                                            definitionObject[CLASS_DEFINITION_KEY_SUPPORTED] = true + "";
                                            this.supportedLightDefinitions.Add(definitionObject);
                                            // break from inner loop
                                            break;
                                        }
                                        else
                                        {
                                            definitionObject = (JObject)remoteDefinitionObject.DeepClone();
                                            definitionObject[CLASS_DEFINITION_KEY_SUPPORTED] = false + "";
                                            this.unsupportedLightDefinitions.Add(definitionObject);
                                            // break from inner loop.
                                            break;
                                        }
                                    }
                                }

                                /*
                                 * remote
                                 * supported
                                 * local
                                 * unsupported and not included on my list as one that will be sent.                                 
                                 */
                            }
                            else
                            {
                                // A class the peer does not support is recorded as unsupported
                                // without looking at the local lists.
                                definitionObject = (JObject)remoteDefinitionObject.DeepClone();
                                definitionObject[CLASS_DEFINITION_KEY_SUPPORTED] = false + "";
                                this.unsupportedLightDefinitions.Add(definitionObject);
                            }
                        }
                    }

                    // Heavy classes follow exactly the same matching rules as the light loop
                    // above.
                    if (this.remoteClassHeavyDefinitions != null)
                    {
                        foreach (JToken remoteDefinitionObject in this.remoteClassHeavyDefinitions)
                        {
                            remoteDataType = Int32.Parse(remoteDefinitionObject.Value<String>(CLASS_DEFINITION_KEY_TYPE));
                            remoteDataSupported = Boolean.Parse(remoteDefinitionObject.Value<String>(CLASS_DEFINITION_KEY_SUPPORTED));

                            if (remoteDataSupported)
                            {
                                foreach (JToken localDefintionObject in this.localClassHeavyDefinitions)
                                {
                                    localDataType = Int32.Parse(localDefintionObject.Value<String>(CLASS_DEFINITION_KEY_TYPE));
                                    localDataSupported = Boolean.Parse(localDefintionObject.Value<String>(CLASS_DEFINITION_KEY_SUPPORTED));

                                    if (remoteDataType == localDataType)
                                    {
                                        if (localDataSupported)
                                        {
                                            definitionObject = (JObject)remoteDefinitionObject.DeepClone();
                                            definitionObject[CLASS_DEFINITION_KEY_SUPPORTED] = true + "";
                                            this.supportedHeavyDefinitions.Add(definitionObject);
                                            // break from inner loop
                                            break;
                                        }
                                        else
                                        {
                                            definitionObject = (JObject)remoteDefinitionObject.DeepClone();
                                            definitionObject[CLASS_DEFINITION_KEY_SUPPORTED] = false + "";
                                            this.unsupportedHeavyDefinitions.Add(definitionObject);
                                            // break from inner loop.
                                            break;
                                        }
                                    }
                                }

                                /*
                                 * remote
                                 * supported
                                 * local
                                 * unsupported and not included on my list as one that will be sent.                                 
                                 */
                            }
                            else
                            {
                                definitionObject = (JObject)remoteDefinitionObject.DeepClone();
                                definitionObject[CLASS_DEFINITION_KEY_SUPPORTED] = false + "";
                                this.unsupportedHeavyDefinitions.Add(definitionObject);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(TAG, "loadRemoteDefinitions() " + e);
            }
        }

        /// <summary>
        /// Builds a definition from the manager's type, version and label, then appends it to the
        /// local list chosen by type.
        /// </summary>
        private void addClassDefinition(TaltalixDataManager manager, bool isSupported, EClassDefintionType type)
        {
            JObject definition = createClassDefinition(manager.ClassType, manager.ClassVersion, manager.ClassLabel, isSupported);

            if (definition != null)
            {
                switch (type)
                {
                    case EClassDefintionType.eClassDefinitionTypeLight:
                        localClassLightDefinitions.Add(definition);
                        break;
                    case EClassDefintionType.eClassDefinitionTypeHeavy:
                        localClassHeavyDefinitions.Add(definition);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// These counts are meaningful only after LoadRemoteClassDefinitions, and they size the
        /// ranges for the matching ...ForIndex methods.
        /// </summary>
        public int supportDataClassesLightCount()
        {
            return (this.supportedLightDefinitions.Count());
        }

        public int unsupportDataClassesLightCount()
        {
            return (this.unsupportedLightDefinitions.Count());
        }

        public int supportDataClassesHeavyCount()
        {
            return (this.supportedHeavyDefinitions.Count());
        }

        public int unsupportDataClassesHeavyCount()
        {
            return (this.unsupportedHeavyDefinitions.Count());
        }

        /// <summary>
        /// Empties only the four match-result lists. The local, remote and device definitions are
        /// left as they are.
        /// </summary>
        public void reset()
        {
            this.supportedLightDefinitions.RemoveAll();
            this.unsupportedLightDefinitions.RemoveAll();

            // Heavy Data
            this.supportedHeavyDefinitions.RemoveAll();
            this.unsupportedHeavyDefinitions.RemoveAll();
        }

        /// <summary>
        /// The index must be from 0 to the matching count minus 1, otherwise the array indexer
        /// throws. Each call wraps the entry in a new object.
        /// </summary>
        public TaltalixClassDefinitionObject supportedLightDataClassDefinitionForIndex(int index)
        {
            return new TaltalixClassDefinitionObject(supportedLightDefinitions[index]);
        }

        public TaltalixClassDefinitionObject unsupportedLightDataClassDefinitionForIndex(int index)
        {
            return new TaltalixClassDefinitionObject(unsupportedLightDefinitions[index]);
        }

        public TaltalixClassDefinitionObject supportedHeavyDataClassDefinitionForIndex(int index)
        {
            return new TaltalixClassDefinitionObject(supportedHeavyDefinitions[index]);
        }

        public TaltalixClassDefinitionObject unsupportedHeavyDataClassDefinitionForIndex(int index)
        {
            return new TaltalixClassDefinitionObject(unsupportedHeavyDefinitions[index]);
        }

        /**
         * create a class definition with the supplied underlying data
         */
        private JObject createClassDefinition(int type, int version, string label, bool supported)
        {
            // Every value is stored as a string: "" + type turns 3 into "3", and "" + supported
            // gives "True" or "False". These are the forms Int32.Parse and Boolean.Parse read back
            // in LoadRemoteClassDefinitions. The version is stored but not compared here.
            JObject result = null;

            try
            {
                result = new JObject();
                result[CLASS_DEFINITION_KEY_LABEL] = label;
                result[CLASS_DEFINITION_KEY_TYPE] = "" + type;
                result[CLASS_DEFINITION_KEY_VERSION] = "" + version;
                result[CLASS_DEFINITION_KEY_SUPPORTED] = "" + supported;
            }
            catch (Exception e)
            {
                Debug.WriteLine(TAG + " " + e);
            }

            return (result);
        }

    }
}
