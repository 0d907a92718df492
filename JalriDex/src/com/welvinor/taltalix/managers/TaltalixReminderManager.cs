/*
 * Identifies the reminder class to the engine by JalriDexConstants.DATATYPE_REMINDER, version 1
 * and the label Reminders; everything else is inherited from TaltalixDataManager.
 */
using JalriDex.com.welvinor.taltalix.core;

namespace com.welvinor.taltalix.managers
{
    public class TaltalixReminderManager : TaltalixDataManager
    {
        #region OVERRIDDEN METHODS

        public override int ClassType
        {
            get { return JalriDexConstants.DATATYPE_REMINDER; }
        }

        public override int ClassVersion
        {
            get { return 1; }
        }

        public override string ClassLabel
        {
            get { return "Reminders"; }
        }

        #endregion
    }
}
