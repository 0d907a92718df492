/*
 * Wraps one JSON entry describing a data class in a setup progress report and reads its type,
 * label, count and byte total. Each getter reads its key from the stored object when called. On a
 * conversion failure it logs the exception and returns a default.
 */
using System;
using Newtonsoft.Json.Linq;
using JalriDex.com.welvinor.taltalix.core.Analytics;

namespace JalriDex.com.welvinor.taltalix.core.Objects
{
    public class TaltalixProgressSetupItem
    {
        private const string TAG = "TaltalixProgressSetupItem";

        protected JObject jsonObject;

        public TaltalixProgressSetupItem(JObject jsonData)
        {
            this.jsonObject = jsonData;
        }

        // ex) {"data.class.label":"photo", "data.class.type":10, "data.count":30, "data.bytes":12340}
        public int GetDataType()
        {
            int retVal = JalriDexConstants.DATATYPE_UNKNOWN;
            try
            {
                // Value<int> gives 0 for a missing key instead of throwing, so DATATYPE_UNKNOWN
                // comes back only when the stored value cannot convert, such as text or a JSON
                // null.
                retVal = jsonObject.Value<int>(TaltalixClassDefinitions.CLASS_DEFINITION_KEY_TYPE);
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "GetDataType()", e);
                retVal = JalriDexConstants.DATATYPE_UNKNOWN;
            }

            return retVal;
        }

        public string GetDataName()
        {
            string retVal = "";
            try
            {
                // A missing key makes Value return null, not the empty default.
                retVal = jsonObject.Value<String>(TaltalixClassDefinitions.CLASS_DEFINITION_KEY_LABEL);
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "GetDataName()", e);
                retVal = "";
            }

            return retVal;
        }

        public int GetDataCount()
        {
            int retVal = 0;
            try
            {
                // The count is read as int, so a stored integer beyond int range fails to convert
                // and the catch returns 0. The byte total below is read as long, so it can exceed
                // that range.
                retVal = jsonObject.Value<int>(JalriDexConstants.DATA_COUNT_KEY);
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "GetDataCount()", e);
                retVal = 0;
            }

            return retVal;
        }

        public long GetDataBytes()
        {
            long retVal = 0;
            try
            {
                retVal = jsonObject.Value<long>(JalriDexConstants.DATA_BYTES_KEY);
            }
            catch (Exception e)
            {
                TaltalixLog.LogException(TAG, "GetDataBytes()", e);
                retVal = 0;
            }

            return retVal;
        }

    }
}
