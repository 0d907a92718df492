/*
 * Shared constants for the device-to-device transfer. They include %s format strings for device
 * and group names, and key names for data, progress, transfer-log, device and method-call maps.
 * They also include numeric codes for data classes, platforms and screens, and the method names
 * passed between devices. Every member is a compile-time constant except DATATYPE_UNKNOWN. No
 * member holds state or runs code.
 */
using System;


using Newtonsoft;

using JalriDex.com.welvinor.taltalix.core.Analytics;

using com.welvinor.taltalix.managers;



namespace JalriDex.com.welvinor.taltalix.core
{
    public static class JalriDexConstants
    {
        /// <summary>
        /// These formats use %s placeholders, and the trailing comments list the parts filled in,
        /// in order. For example, kGroupNameIDFormat takes a service ID, a device label and a
        /// device ID.
        /// </summary>
        public const String kDeviceLabelFormat = "%s - %s";
        public const String kGroupNameIDFormat = "%s.%s._%s";  /** TaltalixService.TaltalixServiceID + "." + deviceLabel (includes OS and Version) + "._" + deviceID (includes IMEI or UUID if IMEI is not available) */
        public const String kGroupNameDisplayFormat = "%s - %s (%s)"; /** deviceLabel + " - "  + TaltalixService.TaltalixServiceDomain + " (" + TaltalixService.TaltalixServiceID + ")" */

        /// <summary>
        /// The separator and prefix are the same text as the literal "." and "._" pieces of
        /// kGroupNameIDFormat.
        /// </summary>
        public const String kGroupNameSeperator = ".";
        public const String kGroupNameUUIDPrefix = "_";
        /// <summary>
        /// Lists three characters: an apostrophe, a space and a question mark.
        /// </summary>
        public const String kGroupNameIllegalCharacters = "' ?";
        public const String CRLF = "\n\r";
        public const String NULL_TERMINATOR = "\0";

        /// <summary>
        /// Key names for describing one data class in a map: its name, type code, item count, size
        /// in bytes, and whether it is supported and selected.
        /// </summary>
        public const String DATA_NAME_KEY = "data.name";
        public const String DATA_TYPE_KEY = "data.type";
        public const String DATA_COUNT_KEY = "data.count";
        public const String DATA_BYTES_KEY = "data.bytes";
        public const String DATA_SUPPORTED_KEY = "data.supported";
        public const String DATA_SELECTED_KEY = "data.selected";

        /// <summary>
        /// Keys of a progress-setup map: the transfer type, the list of keys and the list of
        /// skipped keys.
        /// </summary>
        public const String PROGRESS_SETUP_KEY_TRANSFER_TYPE = "progress.setup.key.transfer.type";
        public const String PROGRESS_SETUP_KEY_LIST = "progress.setup.key.list";
        public const String PROGRESS_SETUP_KEY_LIST_SKIPPED = "progress.setup.key.skipped.list";

        public const String TaltalixDataReceivedNotification = "taltalix.data.received.notification";

        /**
         *  data classes for both light and heavy data sets
         *  
         */
        public const int DATATYPE_ACCOUNT = 1;
        /// <summary>
        /// Codes run from 1 to 14 for single data classes, then 20 to 22 for calendar parts, 30 for
        /// playlists, and 100 and 101 for class definitions and progress setup. A new code must
        /// pick a number not yet taken.
        /// </summary>
        public const int DATATYPE_CONTACT_GROUP = 2;
        public const int DATATYPE_CONTACT = 3;
        public const int DATATYPE_CONTACT_RINGTONE = 4;
        public const int DATATYPE_REMINDER = 5;
        public const int DATATYPE_CALENDAR_EVENT = 6;
        public const int DATATYPE_DOCUMENT = 7;
        public const int DATATYPE_MESSAGE = 8;
        public const int DATATYPE_CALLLOG = 9;
        public const int DATATYPE_SETTING = 10;
        public const int DATATYPE_APPS = 11;
        public const int DATATYPE_AUDIO = 12;
        public const int DATATYPE_PHOTO = 13;
        public const int DATATYPE_VIDEO = 14;
        public const int DATATYPE_CALENDAR = 20;
        public const int DATATYPE_CALENDAR_REMINDER = 21;
        public const int DATATYPE_CALENDAR_ATTENDEE = 22;
        public const int DATATYPE_AUDIO_PLAYLIST = 30;
        public const int DATATYPE_CLASS_DEFINITION = 100;
        public const int DATATYPE_PROGRESS_SETUP = 101;

        /// <summary>
        /// Unlike the codes above, this is a static field, not a const. It therefore cannot be used
        /// as a switch case label and can be reassigned at run time.
        /// </summary>
        public static int DATATYPE_UNKNOWN = 0;

        /// <summary>
        /// Platform codes start at 0 for unknown, so an int left at its default reads as unknown.
        /// </summary>
        public const int PLATFORM_TYPE_UNKNOWN = 0;
        public const int PLATFORM_TYPE_IOS = 1;
        public const int PLATFORM_TYPE_ANDROID = 2;
        public const int PLATFORM_TYPE_WINDOWS = 3;
        public const int PLATFORM_TYPE_NOKIA_ASHA = 4;
        public const int PLATFORM_TYPE_BLACKBERRY = 5;
        public const int PLATFORM_TYPE_SERIES_40 = 6;

        /// <summary>
        /// Key names for one transfer-log record: store id, start and end times, sender and
        /// receiver, light and heavy classes announced and received, recommended apps and errors.
        /// </summary>
        public const String TRANSFER_LOG_KEY_STORE_ID = "store.id";
        public const String TRANSFER_LOG_KEY_START_TIMESTAMP = "start.time";
        public const String TRANSFER_LOG_KEY_END_TIMESTAMP = "end.time";
        public const String TRANSFER_LOG_KEY_SENDER = "sender";
        public const String TRANSFER_LOG_KEY_RECEIVER = "receiver";
        public const String TRANSFER_LOG_KEY_ANNOUNCED_LIGHT = "announced.light";
        public const String TRANSFER_LOG_KEY_RECEIVED_LIGHT = "received.light";
        public const String TRANSFER_LOG_KEY_ANNOUNCED_HEAVY = "announced.heavy";
        public const String TRANSFER_LOG_KEY_RECEIVED_HEAVY = "received.heavy";
        public const String TRANSFER_LOG_KEY_RECOMMENDED_APPS = "apps.recommended";
        public const String TRANSFER_LOG_KEY_ERRORS = "errors";

        /// <summary>
        /// Key names for a device description map. The key text of DEVICE_KEY_IMEI is "deviceID",
        /// not "imei", so it differs from the "imei" key used in class definitions.
        /// </summary>
        public const String DEVICE_KEY_IP_ADDRESS = "ipAddress";
        public const String DEVICE_KEY_MANUFACTURE = "manufacture";
        public const String DEVICE_KEY_MODEL = "model";
        public const String DEVICE_KEY_UUID = "uuid";
        public const String DEVICE_KEY_IMEI = "deviceID";
        public const String DEVICE_KEY_OS = "os";
        public const String DEVICE_VALUE_OS = "WindowsPhone";
        public const String DEVICE_KEY_OS_VERSION = "os.version";
        public const String DEVICE_KEY_APPLICATION_DOMAIN = "appplicationDomain";
        public const String DEVICE_VALUE_APPLICATION_DOMAIN = "com.switch.N.walk";
        /// <summary>
        /// AllJoyn support is written as the lower-case strings "true" or "false", not as a JSON
        /// boolean.
        /// </summary>
        public const String DEVICE_KEY_ALLJOYN_SUPPORTED = "AllJoynSupported";
        public const String DEVICE_VALUE_ALLJOYN_SUPPORTED = "true";
        public const String DEVICE_VALUE_ALLJOYN_NOT_SUPPORTED = "false";
        public const String DEVICE_KEY_TIMESTAMP = "timestamp";

        /// <summary>
        /// Key names for describing a method call as a map. The map holds the method name and an
        /// arguments entry, where each argument has a type tag and a value. It also holds a return
        /// entry with its own type and value.
        /// </summary>
        public const String METHOD_NAME = "methodName";
        public const String METHOD_ARGUMENTS = "methodArguments";
        public const String METHOD_ARGUMENT_TYPE = "methodArgumentType";
        public const String METHOD_ARGUMENT_VALUE = "methodArgumentValue";
        public const String METHOD_RETURN = "methodReturn";
        public const String METHOD_RETURN_TYPE = "methodReturnType";
        public const String METHOD_RETURN_VALUE = "methodReturnValue";

        /// <summary>
        /// Type tags for an argument value, one for each kind from BOOLEAN to JSON_OBJECT.
        /// </summary>
        public const String METHOD_ARGUMENT_PRIMATIVE_TYPE_BOOLEAN = "BOOLEAN";
        public const String METHOD_ARGUMENT_PRIMATIVE_TYPE_SHORT = "SHORT";
        public const String METHOD_ARGUMENT_PRIMATIVE_TYPE_INTEGER = "INTEGER";
        public const String METHOD_ARGUMENT_PRIMATIVE_TYPE_LONG = "LONG";
        public const String METHOD_ARGUMENT_PRIMATIVE_TYPE_DOUBLE = "DOUBLE";
        public const String METHOD_ARGUMENT_PRIMATIVE_TYPE_BYTE = "BYTE";
        public const String METHOD_ARGUMENT_PRIMATIVE_TYPE_STRING = "STRING";
        public const String METHOD_ARGUMENT_PRIMATIVE_TYPE_JSON_OBJECT = "JSON_OBJECT";

        /// <summary>
        /// Return type tag for a method that yields no value.
        /// </summary>
        public const String METHOD_RETURN_TYPE_VOID = "VOID";

        /// <summary>
        /// Boolean arguments are written as upper-case TRUE or FALSE text. This differs from the
        /// lower-case AllJoyn values and from the "True"/"False" text stored in class definitions.
        /// </summary>
        public const String PRIMATIVE_TYPE_BOOLEAN_TRUE = "TRUE";
        public const String PRIMATIVE_TYPE_BOOLEAN_FALSE = "FALSE";

        /// <summary>
        /// Key naming the device that sent a method call, followed by the picture-pairing method
        /// names for start, complete and cancel.
        /// </summary>
        public const String METHOD_SENDER = "fromDevice";
        public const String METHOD_NAME_START_PICTURE_PAIRING = "startPicturePairing";
        public const String METHOD_NAME_COMPLETE_PICTURE_PAIRING = "completePicturePairing";
        public const String METHOD_NAME_CANCEL_PICTURE_PAIRING = "cancelPicturePairing";

        public const String METHOD_NAME_TRANSFER_MANIFEST = "transferManifest";
        public const String METHOD_NAME_SEND_OBJECT = "sendObject";

        /// <summary>
        /// The constant name says "transfer complete", but the text sent is "endTransfer". Matching
        /// is done on the text, not the name.
        /// </summary>
        public const String METHOD_NAME_TRANSFER_COMPLETE = "endTransfer";
        public const String METHOD_NAME_EXCHANGE_CLASS_DEFINITIONS = "exchangeClassDefinitions";

        public const String METHOD_NAME_SHOW_SCREEN = "ShowScreen";

        public const String METHOD_NAME_CANCEL_TRANSFER = "cancelTransfer";

        /// <summary>
        /// Method names for asking whether a file exists and for reporting a received file.
        /// </summary>
        public const String METHOD_NAME_DOES_FILE_EXIST = "DoesFileExist";
        public const String METHOD_NAME_FILE_RECEIVED = "FileReceived";

        public const String METHOD_NAME_KEEP_ALIVE = "keepAlive";

        /// <summary>
        /// Screen codes start at 1, so 0 does not name any screen.
        /// </summary>
        public enum EScreenNames
        {
            eScreenHeavyDataClasses = 1,
            eScreenRecommendedApps = 2,
        };

    }
}
