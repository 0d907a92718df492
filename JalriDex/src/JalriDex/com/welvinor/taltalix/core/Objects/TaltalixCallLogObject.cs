/*
 * Wraps a received JSON payload as a call log record, stamping that data type into it.
 */
using Newtonsoft.Json.Linq;
using com.welvinor.taltalix.core;

namespace JalriDex.com.welvinor.taltalix.core.Objects
{
    class TaltalixCallLogObject : TaltalixReplicationObject
    {
        public TaltalixCallLogObject(JObject jsonData)
            : base(jsonData, JalriDexConstants.DATATYPE_CALLLOG)
        {
        }
    }
}
