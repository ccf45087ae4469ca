/*
 * Turns float dependency properties into needle and range-mark angles from -90 to 90 degrees, and
 * into scale labels, for XAML bound to this instance. A stored property can change through its CLR
 * setter or through WPF calling its static change callback. The callback raises PropertyChanged
 * for that property and then writes the new value back through the same setter. The setter stores
 * the value and raises PropertyChanged for each computed property that depends on it. The computed
 * properties keep no state and recalculate from the current values on every read.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace Ixviro.Controls
{
    /// <summary>
    /// Interaction logic for CustomGauge.xaml
    /// </summary>
    public partial class CustomGauge : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given property name; the null check skips the call when
        /// nothing has subscribed.
        /// </summary>
        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #region Constructor

        public CustomGauge()
        {
            // Content is set only by InitializeComponent, so the DataContext assignment must
            // follow it. That assignment makes the root element's bindings read this control's own
            // properties. The UserControl itself keeps its inherited DataContext, so bindings that
            // a parent sets on the gauge are unaffected.
            InitializeComponent();

            (this.Content as FrameworkElement).DataContext = this;
        }

        #endregion   
        
        #region Dependency Properties
        
        /// <summary>
        /// Defaults to 0, as do DialMin and the other float properties. With both limits at 0,
        /// every angle reads -90 or 90, as DialAngle shows.
        /// </summary>
        public static readonly DependencyProperty DialMaxProperty =
            DependencyProperty.Register
                (
                    "DialMax",
                    typeof(float),
                    typeof(CustomGauge),
                    new PropertyMetadata((float)0, new PropertyChangedCallback(OnDialMaxPropertyChanged))
                );

        /// <summary>
        /// Runs for every change route, including bindings and styles that call SetValue directly
        /// and skip the CLR setter. Raising the name here and then passing through the setter makes
        /// the dependent notifications fire on those routes too.
        /// </summary>
        private static void OnDialMaxPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            CustomGauge control = dependencyObject as CustomGauge;
            control.OnPropertyChanged("DialMax");
            control.OnDialMaxPropertyChanged(e);
        }

        private void OnDialMaxPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Writing back the value WPF just stored calls SetValue with an equal value. WPF does
            // not treat that as a change, so this callback is not re-entered and the setter only
            // adds its notifications.
            this.DialMax = (float)e.NewValue;
        }

        public float DialMax
        {
            get { return (float)GetValue(DialMaxProperty); }
            // Names every computed property derived from DialMax so that bound elements refresh; a
            // new computed property that uses DialMax must be added here.
            set
            {
                SetValue(DialMaxProperty, value);
                OnPropertyChanged("DialMax");
                OnPropertyChanged("DialAngle");
                OnPropertyChanged("DialRightValue");
                OnPropertyChanged("DialLeftValue");
                OnPropertyChanged("DialCenterValue");
                OnPropertyChanged("RangeMinAngle");
                OnPropertyChanged("RangeMaxAngle");
            }
        }

        public static readonly DependencyProperty DialMinProperty =
           DependencyProperty.Register
               (
                   "DialMin",
                   typeof(float),
                   typeof(CustomGauge),
                   new PropertyMetadata((float)0, new PropertyChangedCallback(OnDialMinPropertyChanged))
               );

        private static void OnDialMinPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            CustomGauge control = dependencyObject as CustomGauge;
            control.OnPropertyChanged("DialMin");
            control.OnDialMinPropertyChanged(e);
        }

        private void OnDialMinPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            this.DialMin = (float)e.NewValue;
        }

        public float DialMin
        {
            get { return (float)GetValue(DialMinProperty); }
            // Unlike DialMax, this setter raises no notification for DialMin itself; the static
            // callback raises it.
            set
            {
                SetValue(DialMinProperty, value);
                OnPropertyChanged("DialAngle");
                OnPropertyChanged("DialRightValue");
                OnPropertyChanged("DialLeftValue");
                OnPropertyChanged("DialCenterValue");
                OnPropertyChanged("RangeMinAngle");
                OnPropertyChanged("RangeMaxAngle");
            }
        }

       
        public static readonly DependencyProperty DialValueProperty =
            DependencyProperty.Register
                (
                    "DialValue",
                    typeof(float),
                    typeof(CustomGauge),
                    new PropertyMetadata((float)0, new PropertyChangedCallback(OnDialValuePropertyChanged))
                );

        private static void OnDialValuePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            CustomGauge control = dependencyObject as CustomGauge;
            control.OnPropertyChanged("DialValue");
            control.OnDialValuePropertyChanged(e);
        }

        private void OnDialValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            this.DialValue = (float)e.NewValue;            
        }

        public float DialValue
        {
            get { return (float)GetValue(DialValueProperty); }
            // Only the needle angle depends on DialValue; the scale labels and range angles do
            // not.
            set 
            {
                SetValue(DialValueProperty, value);
                OnPropertyChanged("DialAngle");
            }
        }

       
        /// <summary>
        /// Maps DialValue linearly onto -90..90 around the scale midpoint: 180 divided by the span,
        /// times the distance from the midpoint. For DialMin 0, DialMax 100 and DialValue 75,
        /// midVal is 50, netVal is 100 and the angle is 1.8 × 25 = 45.
        /// </summary>
        public float DialAngle
        {
            get
            {
                float midVal = (this.DialMax + this.DialMin) / 2;
                float netVal = this.DialMax - this.DialMin;
                float angle = (180 / netVal) * (this.DialValue - midVal);

                // Values at or below DialMin pin to -90, and values above DialMax pin to 90. When
                // DialMin equals DialMax, every value takes one of these two branches, so an angle
                // computed from a zero span is never returned.
                if (DialValue <= DialMin)
                {
                    return -90;
                }
                else if (DialValue > DialMax)
                {
                    return 90;
                }
                else
                {
                    return angle;
                }
            }
        }

        /// <summary>
        /// Label a quarter of the way from DialMin to DialMax; for 0..100 it is (50 + 0) / 2 = 25.
        /// </summary>
        public float DialLeftValue
        {
            get
            {
                float midVal = (this.DialMax + this.DialMin) / 2;
                return (midVal + this.DialMin) / 2;

            }
        }

        /// <summary>
        /// Midpoint label; for 0..100 it is 50.
        /// </summary>
        public float DialCenterValue
        {
            get
            {
                return (this.DialMax + this.DialMin) / 2;
            }
        }

        /// <summary>
        /// Label three quarters of the way up; for 0..100 it is (100 + 50) / 2 = 75.
        /// </summary>
        public float DialRightValue
        {
            get
            {
                float midVal = (this.DialMax + this.DialMin) / 2;
                return (this.DialMax + midVal) / 2;
            }
        }

        #endregion

        /// <summary>
        /// Its setter refreshes only RangeMinAngle. The DialMin and DialMax setters also refresh
        /// both range angles, because the mapping depends on the dial limits.
        /// </summary>
        public static readonly DependencyProperty RangeMinValueProperty =
          DependencyProperty.Register
              (
                  "RangeMinValue",
                  typeof(float),
                  typeof(CustomGauge),
                  new PropertyMetadata((float)0, new PropertyChangedCallback(OnRangeMinValuePropertyChanged))
              );

        private static void OnRangeMinValuePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            CustomGauge control = dependencyObject as CustomGauge;
            control.OnPropertyChanged("RangeMinValue");
            control.OnRangeMinValuePropertyChanged(e);
        }

        private void OnRangeMinValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            this.RangeMinValue = (float)e.NewValue;
        }

        public float RangeMinValue
        {
            get { return (float)GetValue(RangeMinValueProperty); }
            set
            {
                SetValue(RangeMinValueProperty, value);
                OnPropertyChanged("RangeMinAngle");
            }
        }

        /// <summary>
        /// Uses the same mapping and clamping as DialAngle, applied to RangeMinValue. For DialMin
        /// 0, DialMax 100 and RangeMinValue 20, the angle is 1.8 × (20 − 50) = −54.
        /// </summary>
        public float RangeMinAngle
        {
            get
            {
                float midVal = (this.DialMax + this.DialMin) / 2;
                float netVal = this.DialMax - this.DialMin;
                float angle = (180 / netVal) * (this.RangeMinValue - midVal);

                if (RangeMinValue <= DialMin)
                {
                    return -90;
                }
                else if (RangeMinValue > DialMax)
                {
                    return 90;
                }
                else
                {
                    return angle;
                }
            }
        }

        public static readonly DependencyProperty RangeMaxValueProperty =
         DependencyProperty.Register
             (
                 "RangeMaxValue",
                 typeof(float),
                 typeof(CustomGauge),
                 new PropertyMetadata((float)0, new PropertyChangedCallback(OnRangeMaxValuePropertyChanged))
             );

        private static void OnRangeMaxValuePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            CustomGauge control = dependencyObject as CustomGauge;
            control.OnPropertyChanged("RangeMaxValue");
            control.OnRangeMaxValuePropertyChanged(e);
        }

        private void OnRangeMaxValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            this.RangeMaxValue = (float)e.NewValue;
        }

        public float RangeMaxValue
        {
            get { return (float)GetValue(RangeMaxValueProperty); }
            set
            {
                SetValue(RangeMaxValueProperty, value);
                OnPropertyChanged("RangeMaxAngle");
            }
        }

        /// <summary>
        /// Uses the same mapping as DialAngle, applied to RangeMaxValue. For 0..100 with
        /// RangeMaxValue 90, the angle is 1.8 × 40 = 72. A RangeMaxValue of 100 sits at the top
        /// limit but is not above it, so it yields the computed 90.
        /// </summary>
        public float RangeMaxAngle
        {
            get
            {
                float midVal = (this.DialMax + this.DialMin) / 2;
                float netVal = this.DialMax - this.DialMin;
                float angle = (180 / netVal) * (this.RangeMaxValue - midVal);

                if (RangeMaxValue <= DialMin)
                {
                    return -90;
                }
                else if (RangeMaxValue > DialMax)
                {
                    return 90;
                }
                else
                {
                    return angle;
                }
            }
        }

        /// <summary>
        /// Text property with a null default. No computed property depends on it, so its setter
        /// raises nothing, and its notification comes only from the static callback.
        /// </summary>
        public static readonly DependencyProperty UnitProperty =
            DependencyProperty.Register
                (
                    "Unit",
                    typeof(string),
                    typeof(CustomGauge),
                    new PropertyMetadata(null, new PropertyChangedCallback(OnUnitPropertyChanged))
                );

        private static void OnUnitPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            CustomGauge control = dependencyObject as CustomGauge;
            control.OnPropertyChanged("Unit");
            control.OnUnitPropertyChanged(e);
        }

        private void OnUnitPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            this.Unit = (string)e.NewValue;
        }

        public string Unit
        {
            get { return (string)GetValue(UnitProperty); }
            set
            {
                SetValue(UnitProperty, value);                
            }
        }

        /// <summary>
        /// Follows the same pattern as Unit: a null default and no dependent properties.
        /// </summary>
        public static readonly DependencyProperty DeviceNameProperty =
            DependencyProperty.Register
                (
                    "DeviceName",
                    typeof(string),
                    typeof(CustomGauge),
                    new PropertyMetadata(null, new PropertyChangedCallback(OnDeviceNamePropertyChanged))
                );

        private static void OnDeviceNamePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            CustomGauge control = dependencyObject as CustomGauge;
            control.OnPropertyChanged("DeviceName");
            control.OnDeviceNamePropertyChanged(e);
        }

        private void OnDeviceNamePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            this.DeviceName = (string)e.NewValue;
        }

        public string DeviceName
        {
            get { return (string)GetValue(DeviceNameProperty); }
            set
            {
                SetValue(DeviceNameProperty, value);
            }
        }
    }   
}
