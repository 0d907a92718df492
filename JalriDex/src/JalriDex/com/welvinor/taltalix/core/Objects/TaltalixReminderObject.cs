using com.welvinor.taltalix.core;
using Newtonsoft.Json.Linq;

namespace JalriDex.com.welvinor.taltalix.core.Objects
{
    class TaltalixReminderObject : TaltalixReplicationObject
    {
        /// <summary>
        /// Wraps a replication JSON object as a reminder item, passing DATATYPE_CALENDAR_REMINDER
        /// to the base constructor.
        /// </summary>
        public TaltalixReminderObject(JObject jsonData)
            : base(jsonData, JalriDexConstants.DATATYPE_CALENDAR_REMINDER)
        {
        }
    }
}
