/*
 * Wraps a replication JSON object as a video item, passing DATATYPE_VIDEO to the base constructor.
 */
using com.welvinor.taltalix.core;
using Newtonsoft.Json.Linq;

namespace JalriDex.com.welvinor.taltalix.core.Objects
{
    class TaltalixVideoObject : TaltalixReplicationObject
    {
        public TaltalixVideoObject(JObject jsonData)
            : base(jsonData, JalriDexConstants.DATATYPE_VIDEO)
        {
        }
    }
}
