namespace com.welvinor.taltalix.managers
{
    public class TaltalixMessageManager : TaltalixDataManager
    {
        #region OVERRIDDEN METHODS

        public override int ClassType
        {
            get { return 8; }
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
