/*
 * Data manager for calendar events. It supplies the calendar type constant, version 1 and the
 * label "Calendar". Each calendar object it receives raises its count, which is then pushed to the
 * UI delegate and the bound caption.
 */
using System.Diagnostics;
using com.welvinor.taltalix.core;
using com.welvinor.taltalix.core.Objects;
using JalriDex.com.welvinor.taltalix.core.Objects;
using JalriDex.com.welvinor.taltalix.core;

namespace com.welvinor.taltalix.managers
{
    public class TaltalixCalendarManager : TaltalixDataManager
    {
        #region CLASS CONSTRUCTORS / DE-CONSTRUCTORS

        private static string TAG = "TaltalixCalendarManager";

        #endregion


        #region OVERRIDDEN METHODS

        public override int ClassType
        {
            get { return JalriDexConstants.DATATYPE_CALENDAR_EVENT; }
        }

        public override int ClassVersion
        {
            get { return 1; }
        }

        public override string ClassLabel
        {
            get { return "Calendar"; }
        }

        /// <summary>
        /// Performs no reading: the existing count, zero until objects are received, is sent to the
        /// delegate both as an update and as the completed read total.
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
            // Only objects reporting the calendar type are handled and cast to
            // TaltalixCalendarObject; every other type passes through untouched.
            if (obj.ClassType() == this.ClassType)
            {
                var taltalixCalendarObject = (TaltalixCalendarObject)obj;

                // The save precedes the increment, so an exception from SaveCalendar leaves the
                // count and UI unchanged.
                SaveCalendar(taltalixCalendarObject);
                this.count++;
                Debug.WriteLine(TAG + "Received Calendar count is: " + this.count);
                // Since DisplayString combines label and count, this refreshes bound text such as
                // "Calendar (2)".
                this.NotifyPropertyChanged("DisplayString");
                this.uiDelegate.dataCountUpdated(this.count, this.ClassType);
            }
        }

        /// <summary>
        /// Save Calendar
        /// </summary>
        /// <param name="calendarObject"></param>
        private void SaveCalendar(TaltalixCalendarObject calendarObject)
        {
            throw new System.NotImplementedException();
        }

        #endregion
    }
}
