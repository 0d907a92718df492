/*
 * Identifies the document class to the engine by JalriDexConstants.DATATYPE_DOCUMENT, version 1
 * and the label Documents; everything else is inherited from TaltalixMediaManager.
 */
using JalriDex.com.welvinor.taltalix.core;

namespace com.welvinor.taltalix.managers
{
    public class TaltalixDocumentManager : TaltalixMediaManager
    {
        #region OVERRIDDEN METHODS

        public override int ClassType
        {
            get { return JalriDexConstants.DATATYPE_DOCUMENT; }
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
