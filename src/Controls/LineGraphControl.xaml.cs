/*
 * Hosts a chart of gauge readings as a WPF user control whose settings arrive through dependency
 * properties. Each property change is also raised on PropertyChanged, so the control's own XAML
 * can bind to it, because that XAML uses the control as its data context. Every property takes the
 * same path: WPF calls a static callback, which raises PropertyChanged with the property name and
 * then passes the change to an instance method that writes the new value back. Button handlers
 * reset the chart's axis ranges or edit a gauge's limits in a modal dialog and then persist the
 * selected record. Checkbox handlers switch the line and point series on and off.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixviro.Models;
using Ixviro.Views;

namespace Ixviro.Controls
{
    /// <summary>
    /// Interaction logic for LineGraphControl.xaml
    /// </summary>
    public partial class LineGraphControl : UserControl, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged

        /// <summary>
        /// Raised by each dependency property callback below, carrying the property's registered
        /// name so bindings against this control refresh.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event field is null, so the check skips raising it rather
            // than throwing.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Dependency propeties

        /// <summary>
        /// Record that holds the gauges shown; the limit dialog handler writes it to file by its Id
        /// when it is not null.
        /// </summary>
        public GaugeRecord ControlSelectedGaugeRecord
        {
            get { return (GaugeRecord)GetValue(ControlSelectedGaugeRecordProperty); }
            set { SetValue(ControlSelectedGaugeRecordProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ControlSelectedGaugeRecord.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ControlSelectedGaugeRecordProperty =
            DependencyProperty.Register("ControlSelectedGaugeRecord", typeof(GaugeRecord), typeof(LineGraphControl), new UIPropertyMetadata(null, OnControlSelectedGaugeRecordPropertyChanged));

        /// <summary>
        /// WPF calls this after the effective value changes, and the metadata registers it for this
        /// control type, so the as conversion yields the owning control. PropertyChanged is raised
        /// first, so data-context bindings refresh, and then the change is forwarded to the
        /// instance method. Every other property in this region follows the same two-step path.
        /// </summary>
        static void OnControlSelectedGaugeRecordPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            LineGraphControl control = dependencyObject as LineGraphControl;
            control.OnPropertyChanged("ControlSelectedGaugeRecord");

            control.OnControlSelectedGaugeRecordPropertyChanged(e);
        }

        /// <summary>
        /// Writes the new value back through the setter. It already equals the current value, so
        /// WPF sees no change and does not call the callback again, which prevents a loop.
        /// </summary>
        void OnControlSelectedGaugeRecordPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            ControlSelectedGaugeRecord = (GaugeRecord)e.NewValue;
        }

        /// <summary>
        /// Gauge whose limits the threshold button edits; the dialog receives a deep copy, and only
        /// the limit fields are copied back into this object.
        /// </summary>
        public Models.Gauge ControlGauge
        {
            get { return (Models.Gauge)GetValue(ControlGaugeProperty); }
            set { SetValue(ControlGaugeProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ControlGauge.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ControlGaugeProperty =
            DependencyProperty.Register("ControlGauge", typeof(Models.Gauge), typeof(LineGraphControl), new UIPropertyMetadata(null, OnControlGaugePropertyChanged));

        static void OnControlGaugePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            LineGraphControl control = dependencyObject as LineGraphControl;
            control.OnPropertyChanged("ControlGauge");

            control.OnControlGaugePropertyChanged(e);
        }

        void OnControlGaugePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // WPF stores only Gauge or null for this property, so the as conversion here behaves
            // the same as the casts used by the other callbacks.
            ControlGauge = e.NewValue as Models.Gauge;
        }

        /// <summary>
        /// As an ObservableCollection, it lets bindings follow added and removed details without
        /// the property itself changing.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<GaugeDetail> ControlGaugeDetails

        {
            get { return (System.Collections.ObjectModel.ObservableCollection<GaugeDetail>)GetValue(ControlGaugeDetailsProperty); }
            set { SetValue(ControlGaugeDetailsProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ControlGaugeDetails.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ControlGaugeDetailsProperty =
            DependencyProperty.Register("ControlGaugeDetails", typeof(System.Collections.ObjectModel.ObservableCollection<GaugeDetail>), typeof(LineGraphControl), new UIPropertyMetadata(null, OnControlGaugeDetailsPropertyChanged));

        static void OnControlGaugeDetailsPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            LineGraphControl control = dependencyObject as LineGraphControl;
            control.OnPropertyChanged("ControlGaugeDetails");

            control.OnControlGaugeDetailsPropertyChanged(e);
        }

        void OnControlGaugeDetailsPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            ControlGaugeDetails = (System.Collections.ObjectModel.ObservableCollection<GaugeDetail>)e.NewValue;
        }

        /// <summary>
        /// Registered with default false, and the constructor leaves it that way.
        /// </summary>
        public bool ControlIsStaticGraph
        {
            get { return (bool)GetValue(ControlIsStaticGraphProperty); }
            set { SetValue(ControlIsStaticGraphProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsStaticGraph.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ControlIsStaticGraphProperty =
            DependencyProperty.Register("ControlIsStaticGraph", typeof(bool), typeof(LineGraphControl), new UIPropertyMetadata(false, OnControlIsStaticGraphPropertyChanged));

        static void OnControlIsStaticGraphPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            LineGraphControl control = dependencyObject as LineGraphControl;
            control.OnPropertyChanged("ControlIsStaticGraph");

            control.OnControlIsStaticGraphPropertyChanged(e);
        }

        void OnControlIsStaticGraphPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // NewValue is always a boxed bool here because the property is registered with that
            // type, so Convert.ToBoolean returns it unchanged.
            ControlIsStaticGraph = Convert.ToBoolean(e.NewValue);
        }

        /// <summary>
        /// The constructor turns this on, but the handlers that show lines and points below read
        /// the three checkboxes, not this flag.
        /// </summary>
        public bool ControlIsLinesModeVisible
        {
            get { return (bool)GetValue(ControlIsLinesModeVisibleProperty); }
            set { SetValue(ControlIsLinesModeVisibleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsLinesModeVisible.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ControlIsLinesModeVisibleProperty =
            DependencyProperty.Register("ControlIsLinesModeVisible", typeof(bool), typeof(LineGraphControl), new UIPropertyMetadata(false, OnControlIsLinesModeVisiblePropertyChanged));

        static void OnControlIsLinesModeVisiblePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            LineGraphControl control = dependencyObject as LineGraphControl;
            control.OnPropertyChanged("ControlIsLinesModeVisible");

            control.OnControlIsLinesModeVisiblePropertyChanged(e);
        }

        void OnControlIsLinesModeVisiblePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Same write-back as the other callbacks; the equal value keeps WPF from calling the
            // callback a second time.
            ControlIsLinesModeVisible = Convert.ToBoolean(e.NewValue);
        }

        /// <summary>
        /// Starts true: the constructor overrides the registered default of false.
        /// </summary>
        public bool ControlIsVerticalAxisTitleVisible
        {
            get { return (bool)GetValue(ControlIsVerticalAxisTitleVisibleProperty); }
            set { SetValue(ControlIsVerticalAxisTitleVisibleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsVerticalAxisTitleVisible.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ControlIsVerticalAxisTitleVisibleProperty =
            DependencyProperty.Register("ControlIsVerticalAxisTitleVisible", typeof(bool), typeof(LineGraphControl), new UIPropertyMetadata(false, OnControlIsVerticalAxisTitleVisiblePropertyChanged));

        static void OnControlIsVerticalAxisTitleVisiblePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            LineGraphControl control = dependencyObject as LineGraphControl;
            control.OnPropertyChanged("ControlIsVerticalAxisTitleVisible");

            control.OnControlIsVerticalAxisTitleVisiblePropertyChanged(e);
        }

        void OnControlIsVerticalAxisTitleVisiblePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            ControlIsVerticalAxisTitleVisible = Convert.ToBoolean(e.NewValue);
        }

        /// <summary>
        /// Starts true in the same way as the vertical title flag.
        /// </summary>
        public bool ControlIsHorizontalAxisTitleVisible
        {
            get { return (bool)GetValue(ControlIsHorizontalAxisTitleVisibleProperty); }
            set { SetValue(ControlIsHorizontalAxisTitleVisibleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsHorizontalAxisTitleVisible.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ControlIsHorizontalAxisTitleVisibleProperty =
            DependencyProperty.Register("ControlIsHorizontalAxisTitleVisible", typeof(bool), typeof(LineGraphControl), new UIPropertyMetadata(false, OnControlIsHorizontalAxisTitleVisiblePropertyChanged));

        static void OnControlIsHorizontalAxisTitleVisiblePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            LineGraphControl control = dependencyObject as LineGraphControl;
            control.OnPropertyChanged("ControlIsHorizontalAxisTitleVisible");

            control.OnControlIsHorizontalAxisTitleVisiblePropertyChanged(e);
        }

        void OnControlIsHorizontalAxisTitleVisiblePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            ControlIsHorizontalAxisTitleVisible = Convert.ToBoolean(e.NewValue);
        }

        /// <summary>
        /// Registered with default 0; Convert.ToInt32 in the callback returns the boxed int
        /// unchanged.
        /// </summary>
        public int ControlTotalPoints
        {
            get { return (int)GetValue(ControlTotalPointsProperty); }
            set { SetValue(ControlTotalPointsProperty, value); }
        }

        // Using a DependencyProperty as the backing store for TotalPoints.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ControlTotalPointsProperty =
            DependencyProperty.Register("ControlTotalPoints", typeof(int), typeof(LineGraphControl), new UIPropertyMetadata(0, OnControlTotalPointsPropertyChanged));

        static void OnControlTotalPointsPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            LineGraphControl control = dependencyObject as LineGraphControl;
            control.OnPropertyChanged("ControlTotalPoints");

            control.OnControlTotalPointsPropertyChanged(e);
        }

        void OnControlTotalPointsPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            ControlTotalPoints = Convert.ToInt32(e.NewValue);

        }
        //Threshholds
        public bool ControlIsThreshholdVisible
        {
            // Registered default false, but set to true by the constructor.
            get { return (bool)GetValue(ControlIsThreshholdVisibleProperty); }
            set { SetValue(ControlIsThreshholdVisibleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsThreshholdVisible.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ControlIsThreshholdVisibleProperty =
            DependencyProperty.Register("ControlIsThreshholdVisible", typeof(bool), typeof(LineGraphControl), new UIPropertyMetadata(false, OnControlIsThreshholdVisiblePropertyChanged));

        static void OnControlIsThreshholdVisiblePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            LineGraphControl control = dependencyObject as LineGraphControl;
            control.OnPropertyChanged("ControlIsThreshholdVisible");

            control.OnControlIsThreshholdVisiblePropertyChanged(e);
        }

        void OnControlIsThreshholdVisiblePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            ControlIsThreshholdVisible = Convert.ToBoolean(e.NewValue);


        }
        //Graph focused
        public bool ControlIsIsGraphFocused
        {
            // Registered default false, and not touched by the constructor.
            get { return (bool)GetValue(ControlIsIsGraphFocusedProperty); }
            set { SetValue(ControlIsIsGraphFocusedProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsIsGraphFocused.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ControlIsIsGraphFocusedProperty =
            DependencyProperty.Register("ControlIsIsGraphFocused", typeof(bool), typeof(LineGraphControl), new UIPropertyMetadata(false, OnControlIsIsGraphFocusedPropertyChanged));

        static void OnControlIsIsGraphFocusedPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            LineGraphControl control = dependencyObject as LineGraphControl;
            control.OnPropertyChanged("ControlIsIsGraphFocused");

            control.OnControlIsIsGraphFocusedPropertyChanged(e);
        }

        void OnControlIsIsGraphFocusedPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            ControlIsIsGraphFocused = Convert.ToBoolean(e.NewValue);


        }
        #endregion
        /// <summary>
        /// Static, so a single value is shared by every LineGraphControl instance rather than held
        /// per control.
        /// </summary>
        public static bool isRegistered = false;
        public LineGraphControl()
        {

            // InitializeComponent must run first so that Content holds the XAML root. That root,
            // not the UserControl, then gets this control as DataContext, so inner bindings reach
            // these properties while the UserControl's own DataContext stays free for whatever the
            // host binds.
            this.InitializeComponent();
            (this.Content as FrameworkElement).DataContext = this;
            // These four flags start true here, overriding their registered default of false; each
            // assignment also runs its change callback and raises PropertyChanged.
            ControlIsVerticalAxisTitleVisible = true;
            ControlIsHorizontalAxisTitleVisible = true;
            ControlIsThreshholdVisible = true;
            ControlIsLinesModeVisible = true;

        }

        /// <summary>
        /// Marking every key event handled stops it from bubbling further up the element tree from
        /// this control.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

            // The cast expects chReadings to use a DevExpress two-dimensional XY diagram; any
            // other diagram type would throw InvalidCastException here.
            var diagram = (DevExpress.Xpf.Charts.XYDiagram2D)chReadings.Diagram;
            // SetAuto returns each axis's visible range to automatic, undoing any zoom or scroll
            // the user applied on both axes.
            diagram.AxisX.ActualVisualRange.SetAuto();
            diagram.AxisY.ActualVisualRange.SetAuto();

        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // The dialog edits a deep copy, so cancelling leaves the bound gauge untouched. This
            // handler expects ControlGauge to be set before the button is used.
            var setThreshholdView = new SetThreshholdView();
            setThreshholdView.Gauge = this.ControlGauge.DeepCopy();

            // ShowDialog blocks until the dialog closes, so IsSaved is read only after the user
            // has finished.
            setThreshholdView.ShowDialog();

            if (setThreshholdView.IsSaved)
            {
                // Only the two limits and the enable flag are copied back into the bound gauge;
                // any other change made on the copy is dropped with it.
                ControlGauge.UpperLimit = setThreshholdView.Gauge.UpperLimit;
                ControlGauge.LowerLimit = setThreshholdView.Gauge.LowerLimit;
                ControlGauge.IsLimitEnabled = setThreshholdView.Gauge.IsLimitEnabled;

                // Without a selected record, the new limits stay in memory only.
                if(ControlSelectedGaugeRecord != null)
                {
                    // A new GaugeRecord is created just to call WriteToFile. The content written
                    // is the selected record, serialized after the limits changed, and it is keyed
                    // by that record's Id.
                    GaugeRecord gauge = new GaugeRecord();
                    gauge.WriteToFile(ControlSelectedGaugeRecord.Id.ToString(), ControlSelectedGaugeRecord.SerializedObject(), false);
                }
            }
        }

        /// <summary>
        /// Shared by the Checked and Unchecked events, so visibility is recomputed from all three
        /// checkboxes each time. For example, showPoints checked alone hides lineSeries and shows
        /// pointSeries, and showBoth checked shows both. Comparing with true treats an
        /// indeterminate null as unchecked.
        /// </summary>
        private void ShowLines_Checked(object sender, RoutedEventArgs e)
        {
            lineSeries.Visible = showLines.IsChecked == true || showBoth.IsChecked == true;
            pointSeries.Visible = showPoints.IsChecked == true || showBoth.IsChecked == true;
        }

        private void ShowLines_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking needs the same recomputation, so it delegates to the Checked handler.
            ShowLines_Checked(sender, e);
        }

        /// <summary>
        /// Loaded does no work; all setup happens in the constructor.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e) { }
    }
   
}
