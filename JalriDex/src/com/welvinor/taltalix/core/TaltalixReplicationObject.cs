/*
 * Base for replication records: holds the received JObject with an integer data type and stamps
 * that type into the JSON, so ToJSON returns a payload that carries its own type.
 */
using System;
using Newtonsoft.Json.Linq;
using JalriDex.com.welvinor.taltalix.core;

namespace com.welvinor.taltalix.core
{
    public abstract class TaltalixReplicationObject
    {
        public static string REPLICATION_KEY_LABEL = "label";
        public static string REPLICATION_KEY_TYPE = "type";
        public static string REPLICATION_KEY_VALUE = "value";
        public static string REPLICATION_TYPE_NOT_SUPPLIED = "type.not.supplied";

        protected JObject jsonObject;
        protected int dataType;

        public TaltalixReplicationObject(JObject json, int dataType)
        {
            this.jsonObject = json;
            this.dataType = dataType;
            // The JObject is stored by reference, not copied, so this write also changes the
            // caller's object. Any existing type value is overwritten; for example, a payload
            // marked as audio but wrapped as TaltalixAppObject reports the apps type.
            this.jsonObject[JalriDexConstants.DATA_TYPE_KEY] = this.dataType;
        }

        public virtual int ClassType()
        {
            // Subclasses must override this, because the base version always throws.
            throw new Exception("Not implemented");
        }

        public JObject ToJSON()
        {
            return this.jsonObject;
        }
    }
} // end namespace
