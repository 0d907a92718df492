/*
 * Wraps a received JSON payload as a calendar event record, stamping that data type into it.
 */
using Newtonsoft.Json.Linq;
using com.welvinor.taltalix.core;

namespace JalriDex.com.welvinor.taltalix.core.Objects
{
    class TaltalixCalendarObject : TaltalixReplicationObject
    {
        public TaltalixCalendarObject(JObject jsonData)
            : base(jsonData, JalriDexConstants.DATATYPE_CALENDAR_EVENT)
        {
        }
    }
}
