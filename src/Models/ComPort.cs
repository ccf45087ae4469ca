/*
 * Holds a serial port's device ID and caption as bindable strings. Each setter calls
 * OnPropertyChanged only when the new value differs, and ToString joins both for display.
 */
using Ixviro.Common;

namespace Ixviro.Models
{
    public class ComPort : BindableBase
    {
        private string _DeviceID;
        private string _Caption;
        public string DeviceID
        {
            get { return _DeviceID; }
            set
            {
                if (_DeviceID != value)
                {
                    _DeviceID = value;
                    OnPropertyChanged(nameof(DeviceID));
                }
            }
        }
        public string Caption
        {
            get { return _Caption; }
            set
            {
                if (_Caption != value)
                {
                    _Caption = value;
                    OnPropertyChanged(nameof(Caption));
                }
            }
        }

        /// <summary>
        /// Joins the two with a hyphen; a null part concatenates as empty, so DeviceID "COM3" with
        /// a null Caption gives "COM3-".
        /// </summary>
        public override string ToString()
        {
            return DeviceID + "-" + Caption;
        }
    }
}
