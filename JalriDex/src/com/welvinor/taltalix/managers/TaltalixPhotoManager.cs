namespace com.welvinor.taltalix.managers
{
    public class TaltalixPhotoManager : TaltalixMediaManager
    {
        #region OVERRIDDEN METHODS

        public override int ClassType
        {
            get { return 13; }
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
