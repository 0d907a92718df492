/*
 * Wraps a received JSON payload as an apps record, stamping the apps data type into it.
 */
using Newtonsoft.Json.Linq;
using com.welvinor.taltalix.core;

namespace JalriDex.com.welvinor.taltalix.core.Objects
{
    class TaltalixAppObject : TaltalixReplicationObject
    {
        public TaltalixAppObject(JObject jsonData)
            : base(jsonData, JalriDexConstants.DATATYPE_APPS)
        {
        }
    }
}
