/*
 * Data manager for the applications type. It gives the base class its type constant, version 1 and
 * the label "Applications". It counts the app objects it receives and keeps the UI delegate and
 * bindings up to date.
 */
using System.Diagnostics;
using com.welvinor.taltalix.core;
using com.welvinor.taltalix.core.Objects;
using JalriDex.com.welvinor.taltalix.core.Objects;
using JalriDex.com.welvinor.taltalix.core;

namespace com.welvinor.taltalix.managers
{
    public class TaltalixAppManager : TaltalixDataManager
    {
        #region CLASS CONSTRUCTORS / DE-CONSTRUCTORS

        private static string TAG = "TaltalixAppManager";

        #endregion


        #region OVERRIDDEN METHODS

        public override int ClassType
        {
            get { return JalriDexConstants.DATATYPE_APPS; }
        }

        public override int ClassVersion
        {
            get { return 1; }
        }

        public override string ClassLabel
        {
            get { return "Applications"; }
        }

        /// <summary>
        /// No data is read here; the current count, zero unless objects have already arrived, is
        /// reported at once as both the running and the final read total.
        /// </summary>
        public override void InitDataAsync()
        {
            this.uiDelegate.dataCountReadUpdate(this.count, this.ClassType, this.ClassLabel);
            this.uiDelegate.dataCountReadComplete(this.count, this.ClassType, this.ClassLabel);
        }

        public override void StartTransfer()
        {
            throw new System.Exception("Not implemented");
        }

        public override void CancelTransfer()
        {
            throw new System.Exception("Not implemented");
        }

        /// <summary>
        /// To handle object received
        /// </summary>
        /// <param name="obj"></param>
        public override void HandleObjectReceived(TaltalixReplicationObject obj)
        {
            // Objects of any other type are ignored, so any replication object can be passed in; a
            // match is cast to TaltalixAppObject.
            if (obj.ClassType() == this.ClassType)
            {
                var taltalixAppObject = (TaltalixAppObject)obj;

                // Saving comes before counting, so if SaveApp throws, the count and UI are not
                // updated.
                SaveApp(taltalixAppObject);
                this.count++;
                Debug.WriteLine(TAG + "Received App count is: " + this.count);
                // DisplayString is built from the label and count, so this refreshes a bound
                // caption such as "Applications (3)".
                this.NotifyPropertyChanged("DisplayString");
                this.uiDelegate.dataCountUpdated(this.count, this.ClassType);
            }
        }

        /// <summary>
        /// Save App Informations
        /// </summary>
        /// <param name="appObject"></param>
        private void SaveApp(TaltalixAppObject appObject)
        {
            throw new System.NotImplementedException();
        }

        #endregion
    }
}
