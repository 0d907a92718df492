/*
 * Media data manager for the audio type. It supplies its type constant, version 1 and the label
 * "Music", and counts the audio objects it receives, informing the UI delegate and bindings after
 * each one.
 */
using System.Diagnostics;
using com.welvinor.taltalix.core;
using com.welvinor.taltalix.core.Objects;
using JalriDex.com.welvinor.taltalix.core.Objects;
using JalriDex.com.welvinor.taltalix.core;

namespace com.welvinor.taltalix.managers
{
    public class TaltalixAudioManager : TaltalixMediaManager
    {
        #region CLASS CONSTRUCTORS / DE-CONSTRUCTORS

        private static string TAG = "TaltalixAudioManager";

        #endregion


        #region OVERRIDDEN METHODS

        public override int ClassType
        {
            get { return JalriDexConstants.DATATYPE_AUDIO; }
        }

        public override int ClassVersion
        {
            get { return 1; }
        }

        public override string ClassLabel
        {
            get { return "Music"; }
        }

        /// <summary>
        /// Nothing is loaded; the count as it stands, zero on a fresh instance, goes to the
        /// delegate as both the progress and the completed read total.
        /// </summary>
        public override void InitDataAsync()
        {
            uiDelegate.dataCountReadUpdate(this.count, this.ClassType, this.ClassLabel);
            uiDelegate.dataCountReadComplete(this.count, this.ClassType, this.ClassLabel);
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
            // Any replication object may be passed in; only those whose ClassType equals the audio
            // type are cast to TaltalixAudioObject and handled.
            if (obj.ClassType() == this.ClassType)
            {
                var audioObject = (TaltalixAudioObject)obj;

                // SaveAudio runs first, so if it throws, neither the count nor the UI changes.
                SaveAudio(audioObject);
                this.count++;
                Debug.WriteLine(TAG + "Received Audio count is: " + this.count);
                // The caption depends on count, so its change notice updates bound text such as
                // "Music (5)".
                this.NotifyPropertyChanged("DisplayString");
                this.uiDelegate.dataCountUpdated(this.count, this.ClassType);
            }
        }

        /// <summary>
        /// To Save Audio Info
        /// </summary>
        /// <param name="audioObject"></param>
        private void SaveAudio(TaltalixAudioObject audioObject)
        {
            throw new System.NotImplementedException();
        }

        #endregion
    }
}
