/*
 * Identifies the message class to the engine by JalriDexConstants.DATATYPE_MESSAGE, version 1 and
 * the label Messages; everything else is inherited from TaltalixDataManager.
 */
using JalriDex.com.welvinor.taltalix.core;

namespace com.welvinor.taltalix.managers
{
    public class TaltalixMessageManager : TaltalixDataManager
    {
        #region OVERRIDDEN METHODS

        public override int ClassType
        {
            get { return JalriDexConstants.DATATYPE_MESSAGE; }
        }

        public override int ClassVersion
        {
            get { return 1; }
        }

        public override string ClassLabel
        {
            get { return "Messages"; }
        }

        #endregion
    }
}
