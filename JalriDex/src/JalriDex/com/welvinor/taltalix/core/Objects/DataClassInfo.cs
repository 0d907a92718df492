/*
 * Holds one data-category row: a name, an item count, a numeric data type and a check-state icon
 * path that one of three setter methods chooses.
 */
namespace JalriDex.com.welvinor.taltalix.core.Objects
{
    public class DataClassInfo
    {
        public string ImagePath { get; set; }
        public string Name { get; set; }
        public int Count { get; set; }
        public string DisplayString
        {
            get
            {
                // For example, Name "Photos" with Count 12 yields "Photos (12)".
                return this.Name + " (" + this.Count + ")";
            }
        }

        public DataClassInfo(string name, int count)
        {
            Name = name;
            Count = count;
        }

        /// <summary>
        /// The constructor does not set this, so it stays 0 until assigned; ImagePath likewise
        /// stays null until a setter runs.
        /// </summary>
        public int DataType { get; set; }
        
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
    } // end DataClassInfo
} // end namespace
