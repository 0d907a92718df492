/*
 * Wraps a replication JSON object as a photo item, passing DATATYPE_PHOTO to the base constructor.
 */
using com.welvinor.taltalix.core;
using Newtonsoft.Json.Linq;

namespace JalriDex.com.welvinor.taltalix.core.Objects
{
    class TaltalixPhotoObject : TaltalixReplicationObject
    {
        public TaltalixPhotoObject(JObject jsonData)
            : base(jsonData, JalriDexConstants.DATATYPE_PHOTO)
        {
        }
    }
}
