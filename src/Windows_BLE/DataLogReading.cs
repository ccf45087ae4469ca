/*
 * Holds one logged sample as a bindable object, with a numeric timestamp that has derived date and
 * text views, and optional pressure and temperature values. Each setter raises change notification
 * only when the value differs.
 */
using Ixviro.Common;
using System;

namespace Windows_BLE
{
    public class DataLogReading: BindableBase
    {
        private double _TimeStamp;

        public double TimeStamp
        {
            get { return _TimeStamp; }
            set
            {
                // Equal values are skipped, so assigning the same timestamp again raises no
                // notification.
                if (_TimeStamp != value)
                {
                    _TimeStamp = value;
                    OnPropertyChanged("TimeStamp");
                }
            }
        }
        /// <summary>
        /// Computed on each read from TimeStampDate, using DateTime's default current-culture
        /// format.
        /// </summary>
        public string TimeStampString
        {
            get
            {
                return TimeStampDate.ToString();
            }
        }
       

        public DateTime TimeStampDate
        {
            // Converted by the UnixTimeStampToDateTime extension on every read, with nothing
            // cached.
            get { return TimeStamp.UnixTimeStampToDateTime(); }
        }

        /// <summary>
        /// Null means no pressure value. The lifted != treats null to null as no change and null to
        /// a number as a change.
        /// </summary>
        private float? _PressureReading;
        public float? PressureReading
        {
            get { return _PressureReading; }
            set
            {
                if (_PressureReading != value)
                {
                    _PressureReading = value;
                    OnPropertyChanged("PressureReading");
                }
            }
        }
        /// <summary>
        /// Null means no temperature value, and it is compared the same way as pressure.
        /// </summary>
        private float? _TemperatureReading;
        public float? TemperatureReading
        {
            get { return _TemperatureReading; }
            set
            {
                if (_TemperatureReading != value)
                {
                    _TemperatureReading = value;
                    OnPropertyChanged("TemperatureReading");
                }
            }
        }
    }
}
