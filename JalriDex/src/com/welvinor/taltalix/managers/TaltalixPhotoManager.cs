/*
 * Identifies the photo class to the engine by JalriDexConstants.DATATYPE_PHOTO, version 1 and the
 * label Photos; everything else is inherited from TaltalixMediaManager.
 */
using JalriDex.com.welvinor.taltalix.core;

namespace com.welvinor.taltalix.managers
{
    public class TaltalixPhotoManager : TaltalixMediaManager
    {
        #region OVERRIDDEN METHODS

        public override int ClassType
        {
            get { return JalriDexConstants.DATATYPE_PHOTO; }
        }

        public override int ClassVersion
        {
            get { return 1; }
        }

        public override string ClassLabel
        {
            get { return "Photos"; }
        }

        #endregion
    }
}
