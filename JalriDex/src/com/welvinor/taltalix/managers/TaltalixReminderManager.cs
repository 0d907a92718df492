namespace com.welvinor.taltalix.managers
{
    public class TaltalixReminderManager : TaltalixDataManager
    {
        #region OVERRIDDEN METHODS

        public override int ClassType
        {
            get { return 5; }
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
