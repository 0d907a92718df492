/*
 * Identifies the video class to the engine by JalriDexConstants.DATATYPE_VIDEO, version 1 and the
 * label Videos; everything else is inherited from TaltalixMediaManager.
 */
using JalriDex.com.welvinor.taltalix.core;

namespace com.welvinor.taltalix.managers
{
    public class TaltalixVideoManager : TaltalixMediaManager
    {
        #region OVERRIDDEN METHODS

        public override int ClassType
        {
            get { return JalriDexConstants.DATATYPE_VIDEO; }
        }

        public override int ClassVersion
        {
            get { return 1; }
        }

        public override string ClassLabel
        {
            get { return "Videos"; }
        }

        #endregion
    }
}
