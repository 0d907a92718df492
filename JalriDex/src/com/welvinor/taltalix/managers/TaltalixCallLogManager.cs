/*
 * Data manager for call logs. It supplies the call-log type constant, version 1 and the label
 * "Call Logs". It counts each call-log object it receives and reports the new total to the UI
 * delegate and the bound caption.
 */
using System.Diagnostics;
using com.welvinor.taltalix.core;
using com.welvinor.taltalix.core.Objects;
using JalriDex.com.welvinor.taltalix.core.Objects;
using JalriDex.com.welvinor.taltalix.core;

namespace com.welvinor.taltalix.managers
{
    public class TaltalixCallLogManager : TaltalixDataManager
    {
        #region CLASS CONSTRUCTORS / DE-CONSTRUCTORS

        private static string TAG = "TaltalixCallLogManager";

        #endregion


        #region OVERRIDDEN METHODS

        public override int ClassType
        {
            get { return JalriDexConstants.DATATYPE_CALLLOG; }
        }

        public override int ClassVersion
        {
            get { return 1; }
        }

        public override string ClassLabel
        {
            get { return "Call Logs"; }
        }

        /// <summary>
        /// Reads nothing; the count it already holds, zero on a new instance, is reported
        /// immediately as both the running and the final read total.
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
            // Replication objects of other types are skipped; matching ones are cast to
            // TaltalixCallLogObject and processed.
            if (obj.ClassType() == this.ClassType)
            {
                var callLogObject = (TaltalixCallLogObject)obj;

                // Because saving happens before the increment, an exception here leaves the count
                // and UI untouched.
                SaveCallLog(callLogObject);
                this.count++;
                Debug.WriteLine(TAG + "Received Call Log count is: " + this.count);
                // The caption is derived from label and count, so bound text such as "Call Logs
                // (7)" refreshes.
                this.NotifyPropertyChanged("DisplayString");
                this.uiDelegate.dataCountUpdated(this.count, this.ClassType);
            }
        }

        /// <summary>
        /// To save CallLog
        /// </summary>
        /// <param name="callLogObject"></param>
        private void SaveCallLog(TaltalixCallLogObject callLogObject)
        {
            throw new System.NotImplementedException();
        }

        #endregion
    }
}
