/*
 * Shows a list of gauge details next to a recording's gauges, taking its data through dependency
 * properties. As in the graph control, each property change raises PropertyChanged and then writes
 * the new value back. A threshold button edits the selected gauge's limits on a deep copy in a
 * modal dialog; when the user saves and a record is selected, the record is written to file. The
 * constructor subscribes to the list's item collection, and an added item can scroll the list to
 * its end, at most once per 80 milliseconds and only while the auto-scroll checkbox is ticked.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Ixviro.Models;
using Ixviro.Views;

namespace Ixviro.Controls
{
    /// <summary>
    /// Interaction logic for RecordingSummaryControl.xaml
    /// </summary>
    public partial class RecordingSummaryControl : UserControl, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged

        /// <summary>
        /// Raised by each dependency property callback with the property's registered name, so
        /// bindings against this control refresh.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, and nothing is raised.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Dependency propeties

        /// <summary>
        /// Record written to file after the selected gauge's limits are saved; while it is null,
        /// saved limits stay in memory only.
        /// </summary>
        public GaugeRecord ControlSelectedGaugeRecord
        {
            get { return (GaugeRecord)GetValue(ControlSelectedGaugeRecordProperty); }
            set { SetValue(ControlSelectedGaugeRecordProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ControlSelectedGaugeRecord.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ControlSelectedGaugeRecordProperty =
            DependencyProperty.Register("ControlSelectedGaugeRecord", typeof(GaugeRecord), typeof(RecordingSummaryControl), new UIPropertyMetadata(null, OnControlSelectedGaugeRecordPropertyChanged));

        /// <summary>
        /// The metadata ties this callback to this control type, so the conversion gives the owner.
        /// PropertyChanged is raised before the instance method runs, the same order used by every
        /// callback below.
        /// </summary>
        static void OnControlSelectedGaugeRecordPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            RecordingSummaryControl control = dependencyObject as RecordingSummaryControl;
            control.OnPropertyChanged("ControlSelectedGaugeRecord");

            control.OnControlSelectedGaugeRecordPropertyChanged(e);
        }

        /// <summary>
        /// Assigning the value that is already current makes WPF report no change, so the callback
        /// is not entered again.
        /// </summary>
        void OnControlSelectedGaugeRecordPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            ControlSelectedGaugeRecord = (GaugeRecord)e.NewValue;
        }

        /// <summary>
        /// Item additions and removals reach bindings through the collection's own notifications
        /// rather than through this property.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Gauge> ControlGauges
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<Gauge>)GetValue(ControlGaugesProperty); }
            set { SetValue(ControlGaugesProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ControlGauges.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ControlGaugesProperty =
            DependencyProperty.Register("ControlGauges", typeof(System.Collections.ObjectModel.ObservableCollection<Gauge>), typeof(RecordingSummaryControl), new UIPropertyMetadata(null, OnControlGaugesPropertyChanged));

        static void OnControlGaugesPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            RecordingSummaryControl control = dependencyObject as RecordingSummaryControl;
            control.OnPropertyChanged("ControlGauges");

            control.OnControlGaugesPropertyChanged(e);
        }

        void OnControlGaugesPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            ControlGauges = (System.Collections.ObjectModel.ObservableCollection<Gauge>)e.NewValue;
        }

        /// <summary>
        /// Gauge the threshold button acts on; while it is null, the button click does nothing.
        /// </summary>
        public Gauge ControlSelectedGauge
        {
            get { return (Gauge)GetValue(ControlSelectedGaugeProperty); }
            set { SetValue(ControlSelectedGaugeProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ControlSelectedGauge.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ControlSelectedGaugeProperty =
            DependencyProperty.Register("ControlSelectedGauge", typeof(Gauge), typeof(RecordingSummaryControl), new UIPropertyMetadata(null, OnControlSelectedGaugePropertyChanged));

        static void OnControlSelectedGaugePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            RecordingSummaryControl control = dependencyObject as RecordingSummaryControl;
            control.OnPropertyChanged("ControlSelectedGauge");

            control.OnControlSelectedGaugePropertyChanged(e);
        }

        void OnControlSelectedGaugePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            ControlSelectedGauge = (Gauge)e.NewValue;
        }

        /// <summary>
        /// Registered default false, switched on in the constructor.
        /// </summary>
        public bool ControlIsPlotClearVisible
        {
            get { return (bool)GetValue(ControlIsPlotClearVisibleProperty); }
            set { SetValue(ControlIsPlotClearVisibleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsPlotClearVisible.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ControlIsPlotClearVisibleProperty =
            DependencyProperty.Register("ControlIsPlotClearVisible", typeof(bool), typeof(RecordingSummaryControl), new UIPropertyMetadata(false, OnControlIsPlotClearVisiblePropertyChanged));

        static void OnControlIsPlotClearVisiblePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            RecordingSummaryControl control = dependencyObject as RecordingSummaryControl;
            control.OnPropertyChanged("ControlIsPlotClearVisible");

            control.OnControlIsPlotClearVisiblePropertyChanged(e);
        }

        void OnControlIsPlotClearVisiblePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            ControlIsPlotClearVisible = Convert.ToBoolean(e.NewValue);
        }

        /// <summary>
        /// Registered default false; the constructor leaves it as is.
        /// </summary>
        public bool ControlIsMeasurementTab
        {
            get { return (bool)GetValue(ControlIsMeasurementTabProperty); }
            set { SetValue(ControlIsMeasurementTabProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsMeasurementTab.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ControlIsMeasurementTabProperty =
            DependencyProperty.Register("ControlIsMeasurementTab", typeof(bool), typeof(RecordingSummaryControl), new UIPropertyMetadata(false, OnControlIsMeasurementTabPropertyChanged));

        static void OnControlIsMeasurementTabPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            RecordingSummaryControl control = dependencyObject as RecordingSummaryControl;
            control.OnPropertyChanged("ControlIsMeasurementTab");

            control.OnControlIsMeasurementTabPropertyChanged(e);
        }

        void OnControlIsMeasurementTabPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            ControlIsMeasurementTab = Convert.ToBoolean(e.NewValue);
        }
        #endregion


        //Adding for scroll
        Border border = null;
        /// <summary>
        /// Template parts of the list, filled by SetAutoScrollProperties on the first auto-scroll
        /// and reused afterwards.
        /// </summary>
        ScrollViewer scrollViewer = null;
        /// <summary>
        /// Set at construction, so additions within the first 80 milliseconds do not scroll.
        /// </summary>
        private DateTime LastScroll = DateTime.Now;
        public RecordingSummaryControl()
        {
            // InitializeComponent builds the tree first; its root then takes this control as
            // DataContext.
            this.InitializeComponent();
            (this.Content as FrameworkElement).DataContext = this;
            // Overrides the registered default of false. The subscription below listens to
            // lstGaugeDetails.Items, which follows its bound source, so updates to the list drive
            // auto-scroll.
            ControlIsPlotClearVisible = true;

            ((INotifyCollectionChanged)lstGaugeDetails.Items).CollectionChanged += LstGaugeDetails_CollectionChanged;
        }

        private void BtnThreashhold_Click(object sender, RoutedEventArgs e)
        {
            if (ControlSelectedGauge != null)
            {
                var setThreshholdView = new SetThreshholdView();
                // Edits happen on a deep copy, so a cancelled dialog changes nothing.
                setThreshholdView.Gauge = this.ControlSelectedGauge.DeepCopy();

                // Blocks until the dialog closes, so IsSaved reflects the user's final choice.
                setThreshholdView.ShowDialog();

                if (setThreshholdView.IsSaved)
                {
                    // Only the limit values and the enable flag return to the bound gauge.
                    ControlSelectedGauge.UpperLimit = setThreshholdView.Gauge.UpperLimit;
                    ControlSelectedGauge.LowerLimit = setThreshholdView.Gauge.LowerLimit;
                    ControlSelectedGauge.IsLimitEnabled = setThreshholdView.Gauge.IsLimitEnabled;

                    if (ControlSelectedGaugeRecord != null)
                    {
                        // The instance only provides WriteToFile; the content is the selected
                        // record, serialized after the limit change and keyed by its Id.
                        GaugeRecord gauge = new GaugeRecord();
                        gauge.WriteToFile(ControlSelectedGaugeRecord.Id.ToString(), ControlSelectedGaugeRecord.SerializedObject(), false);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the list's applied template: its first visual child is taken as a Border, and that
        /// Border's first child as the ScrollViewer. The lookup runs only while border is null,
        /// then the result is cached. It needs the template applied, so it is called when scrolling
        /// rather than from the constructor.
        /// </summary>
        private void SetAutoScrollProperties()
        {
            if (this.border == null)
            {
                border = (Border)VisualTreeHelper.GetChild(lstGaugeDetails, 0);
                scrollViewer = (ScrollViewer)VisualTreeHelper.GetChild(border, 0);
            }
        }

        /// <summary>
        /// Limits scrolling to once per 80 milliseconds. With LastScroll at 0 ms, adds at 100, 150
        /// and 200 ms scroll at 100 and 200, while the add at 150 is skipped because only 50 ms
        /// have passed. Removes, resets and moves do not scroll.
        /// </summary>
        void LstGaugeDetails_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Scroll to end if new items were added
            if (DateTime.Now.Subtract(LastScroll).TotalMilliseconds > 80)
            {
                // IsChecked is a nullable bool; Convert.ToBoolean turns an indeterminate null into
                // false.
                if (Convert.ToBoolean(chkAutoScroll.IsChecked))
                {
                    if (e.Action == NotifyCollectionChangedAction.Add)
                    {
                        if (lstGaugeDetails != null)
                        {
                            // Invoke waits for the delegate, and Background priority runs it after
                            // pending layout and render work, so the new item is laid out before
                            // the list scrolls to its bottom.
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)(() =>
                            {
                                SetAutoScrollProperties();
                                scrollViewer.ScrollToBottom();
                            }));

                            // Taken after the synchronous scroll has finished, so the 80 ms window
                            // counts from its completion.
                            LastScroll = DateTime.Now;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loaded does no work here; setup happens in the constructor.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
