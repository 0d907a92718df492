/*
 * Wraps a replication JSON object as a setting item, passing DATATYPE_SETTING to the base
 * constructor for its type.
 */
using com.welvinor.taltalix.core;
using Newtonsoft.Json.Linq;
using JalriDex.com.welvinor.taltalix.core.Analytics;

namespace JalriDex.com.welvinor.taltalix.core.Objects
{
    class TaltalixSettingObject : TaltalixReplicationObject
    {
        public TaltalixSettingObject(JObject jsonData)
            : base(jsonData, JalriDexConstants.DATATYPE_SETTING)
        {
        }
    }
}
