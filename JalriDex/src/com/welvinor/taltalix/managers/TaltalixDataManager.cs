/*
 * Base class for the per-type data managers. Subclasses override ClassType, ClassVersion,
 * ClassLabel and the transfer and receive hooks, while this class keeps the received count, builds
 * the display caption and manages the selection icon. Property changes are raised on the UI
 * dispatcher, so managers can be bound in the UI and updated from other threads.
 */
using System.ComponentModel;
using System.Windows;
using com.welvinor.taltalix.core;
using com.welvinor.taltalix.core.Interfaces;

namespace com.welvinor.taltalix.managers
{
    /// <summary>
    /// Abstract master class for managing data types
    /// </summary>
    public abstract class TaltalixDataManager : INotifyPropertyChanged, TaltalixTransferListener
    {
        /// <summary>
        /// CLASS VARIABLES
        /// </summary>
        public TaltalixDataManagerUIDelegate uiDelegate;

        /// <summary>
        /// Number of objects received; subclasses increment it and Count exposes it.
        /// </summary>
        protected int count;
        protected int itemsTotal;
        /// <summary>
        /// Set only by the base CancelTransfer.
        /// </summary>
        protected bool stopTransfer;
        public event PropertyChangedEventHandler PropertyChanged;

        #region CLASS CONSTRUCTORS / DE-CONSTRUCTORS

        public TaltalixDataManager()
        {
            // INITIALIZE LISTS / VARIABLES
            this.count = 0;
            this.itemsTotal = 0;
            this.stopTransfer = false;
        }

        #endregion

        #region VIRTUAL METHODS

        public virtual void InitDataAsync()
        {
            throw new System.Exception("Not implemented");
        }

        public virtual void StartTransfer()
        {
            throw new System.Exception("Not implemented");
        }

        public virtual void CancelTransfer()
        {
            this.stopTransfer = true;
        }

        public virtual void HandleObjectReceived(TaltalixReplicationObject obj)
        {
            // Not implemented here
        }

        public virtual void ReplicationObjectJustSent(int dataType)
        {
            // Not implemented here
        }

        /// <summary>
        /// Plain auto-properties here; the shown subclasses override them with getter-only
        /// constants, so setting them on those subclasses does not change what they return.
        /// </summary>
        public virtual int ClassType
        {
            get;
            set;
        }

        public virtual int ClassVersion
        {
            get;
            set;
        }

        public virtual string ClassLabel
        {
            get;
            set;
        }

        #endregion

        public int Count
        {
            get { return this.count; }
        }

        public int ItemsTotal
        {
            get;
            set;
        }

        /// <summary>
        /// Combines label and count: ClassLabel "Calendar" with count 4 gives "Calendar (4)".
        /// </summary>
        public string DisplayString
        {
            get { return string.Concat(this.ClassLabel, " (", this.Count, ")"); }
        }

        private bool isSelected;

        /// <summary>
        /// Stores the flag without raising PropertyChanged and without changing ImagePath.
        /// </summary>
        public bool isChecked
        {
            get { return isSelected; }
            set { isSelected = value; } 
        }

        /// <summary>
        /// BeginInvoke queues the event on the UI dispatcher, so callers on any thread return at
        /// once; handlers, and the null check, run later on the UI thread.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            });
        }

        protected string imagePath;

        public string ImagePath
        {
            get
            {
                return imagePath;
            }
            set
            {
                this.imagePath = value;
                NotifyPropertyChanged("ImagePath");
            }
        }

        /// <summary>
        /// Each Set method only swaps ImagePath to a fixed asset path, which raises a change
        /// notification for a bound icon.
        /// </summary>
        public void SetChecked()
        {
            this.ImagePath = "/Assets/images/check.png";
        }

        public void SetUnChecked()
        {
            this.ImagePath = "/Assets/images/uncheck.png";
        }

        public void SetXChecked()
        {
            this.ImagePath = "/Assets/images/xcheck.png";
        }

        public void SetBlankChecked()
        {
            this.ImagePath = "/Assets/images/blankcheck.png";
        }

        public void SetTicked()
        {
            this.ImagePath = "/Assets/images/tick.png";
        }
    }
}
