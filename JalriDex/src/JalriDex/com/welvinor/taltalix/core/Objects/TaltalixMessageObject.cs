/*
 * Wraps a replication JSON object as a message item, passing DATATYPE_MESSAGE to the base
 * constructor.
 */
using com.welvinor.taltalix.core;
using Newtonsoft.Json.Linq;

namespace JalriDex.com.welvinor.taltalix.core.Objects
{
    class TaltalixMessageObject : TaltalixReplicationObject
    {
        public TaltalixMessageObject(JObject jsonData)
            : base(jsonData, JalriDexConstants.DATATYPE_MESSAGE)
        {
        }
    }
}
