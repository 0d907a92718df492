namespace com.welvinor.taltalix.managers
{
    public class TaltalixDocumentManager : TaltalixMediaManager
    {
        #region OVERRIDDEN METHODS

        public override int ClassType
        {
            get { return 7; }
        }

        public override int ClassVersion
        {
            get { return 1; }
        }

        public override string ClassLabel
        {
            get { return "Documents"; }
        }

        #endregion
    }
}
