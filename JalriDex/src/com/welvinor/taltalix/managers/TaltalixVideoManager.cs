namespace com.welvinor.taltalix.managers
{
    public class TaltalixVideoManager : TaltalixMediaManager
    {
        #region OVERRIDDEN METHODS

        public override int ClassType
        {
            get { return 14; }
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
