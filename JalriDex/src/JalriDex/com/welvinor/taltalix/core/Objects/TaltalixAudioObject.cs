/*
 * Wraps a received JSON payload as an audio record, stamping the audio data type into it.
 */
using Newtonsoft.Json.Linq;
using com.welvinor.taltalix.core;

namespace JalriDex.com.welvinor.taltalix.core.Objects
{
    class TaltalixAudioObject : TaltalixReplicationObject
    {
        public TaltalixAudioObject(JObject jsonData)
            : base(jsonData, JalriDexConstants.DATATYPE_AUDIO)
        {
        }
    }
}
