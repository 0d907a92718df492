/*
 * Wraps a replication JSON object as a document item, passing DATATYPE_DOCUMENT to the base
 * constructor.
 */
using com.welvinor.taltalix.core;
using Newtonsoft.Json.Linq;

namespace JalriDex.com.welvinor.taltalix.core.Objects
{
    class TaltalixDocumentObject : TaltalixReplicationObject
    {
        public TaltalixDocumentObject(JObject jsonData)
            : base(jsonData, JalriDexConstants.DATATYPE_DOCUMENT)
        {
        }
    }
}
