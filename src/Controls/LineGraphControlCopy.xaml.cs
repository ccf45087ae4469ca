/*
 * Plots a gauge's readings against time with DynamicDataDisplay and keeps the plot fed while the
 * control lives. Setting ControlGauge creates a fresh VoltagePointCollection, subscribes to the
 * gauge's CompleteGaugeDetails and rebuilds the line graph so that it is bound to that collection.
 * A timer with interval 500, started in the constructor, copies the latest detail with the current
 * time into a buffer. Batches of that buffer are then appended to the plotted collection on the UI
 * thread, but only while the graph is focused and the recording summary is hidden. String messages
 * sent through the MvvmLight Messenger, which is registered on Loaded, either open the threshold
 * dialog or reload the plot from GaugeDetails. Check boxes change the shared pen and marker to
 * show lines, points or both.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;
using Ixviro.Common;
using Ixviro.Models;
using Ixviro.Views;

namespace Ixviro.Controls
{
    /// <summary>
    /// Interaction logic for LineGraphControlCopy.xaml
    /// </summary>
    public partial class LineGraphControlCopy : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Registers the selected gauge record, which the threshold dialog uses to write the record
        /// back to file. The same line also declares PropertyChanged and the helper that raises it;
        /// every property callback below goes through that helper.
        /// </summary>
        public static readonly DependencyProperty ControlSelectedGaugeRecordProperty = DependencyProperty.Register("ControlSelectedGaugeRecord", typeof(GaugeRecord), typeof(LineGraphControlCopy), new PropertyMetadata(null, OnControlSelectedGaugeRecordPropertyChanged)); public event PropertyChangedEventHandler PropertyChanged; protected void OnPropertyChanged(string propertyName) { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }
        /// <summary>
        /// The static callback casts to the control, raises PropertyChanged and then forwards to
        /// the instance handler. Every dependency property in this class repeats this two-step
        /// pattern.
        /// </summary>
        private static void OnControlSelectedGaugeRecordPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e) { var usercontrol = dependencyObject as LineGraphControlCopy; usercontrol.OnPropertyChanged("ControlSelectedGaugeRecord"); usercontrol.OnControlSelectedGaugeRecordPropertyChanged(e); }
        /// <summary>
        /// Assigns the new value again through the CLR setter. WPF does not raise a change callback
        /// when the value is equal, so this does not recurse.
        /// </summary>
        private void OnControlSelectedGaugeRecordPropertyChanged(DependencyPropertyChangedEventArgs e) { ControlSelectedGaugeRecord = (GaugeRecord)e.NewValue; }
        public GaugeRecord ControlSelectedGaugeRecord { get { return (GaugeRecord)GetValue(ControlSelectedGaugeRecordProperty); } set { SetValue(ControlSelectedGaugeRecordProperty, value); } }

        public static readonly DependencyProperty ControlGaugeProperty = DependencyProperty.Register("ControlGauge", typeof(Gauge), typeof(LineGraphControlCopy), new PropertyMetadata(null, OnControlGaugePropertyChanged));
        /// <summary>
        /// Bindings and styles call SetValue directly and skip the CLR setter. This callback routes
        /// the change back through ControlGauge's setter so that its rebuild logic still runs.
        /// </summary>
        private static void OnControlGaugePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e) { var usercontrol = dependencyObject as LineGraphControlCopy; usercontrol.OnPropertyChanged("ControlGauge"); usercontrol.OnControlGaugePropertyChanged(e); }
        private void OnControlGaugePropertyChanged(DependencyPropertyChangedEventArgs e) { ControlGauge = e.NewValue as Gauge; }
        /// <summary>
        /// Setting a gauge rewires the data feed and rebuilds the plot. Setting null does nothing,
        /// so the previous subscription and graph stay in place.
        /// </summary>
        public Gauge ControlGauge
        {
            get { return (Gauge)GetValue(ControlGaugeProperty); }
            set
            {
                SetValue(ControlGaugeProperty, value);

                if (ControlGauge != null)
                {
                    // Detaches from the previous gauge's collection so the old gauge no longer
                    // calls into this control.
                    if (gaugeDetails != null)
                    {
                        gaugeDetails.CollectionChanged -= CompleteGaugeDetails_CollectionChanged;
                    }

                    // ControlTotalPoints is read only here. A value set after the gauge has no
                    // effect until a gauge is set again.
                    VoltagePointCollection = new VoltagePointCollection(ControlTotalPoints);

                    // The timer reads the last entry of this collection on each tick, so the live
                    // feed switches to the new gauge from this point on.
                    gaugeDetails = ControlGauge.CompleteGaugeDetails;

                    gaugeDetails.CollectionChanged += CompleteGaugeDetails_CollectionChanged;

                    plotter.Viewport.FitToView();

                    // ResetGraph needs VoltagePointCollection to exist, which is why the
                    // collection is created above first.
                    ResetGraph();

                    // Axis title visibility is applied only when a gauge is set. Changing the
                    // flags later does not update the titles until the next gauge assignment.
                    // Hidden keeps the title's layout space, unlike Collapsed.
                    if (ControlIsVerticalAxisTitleVisible)
                    {
                        verticalAxisTitle.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        verticalAxisTitle.Visibility = Visibility.Hidden;
                    }

                    if (ControlIsHorizontalAxisTitleVisible)
                    {
                        horizontalAxisTitle.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        horizontalAxisTitle.Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        /// <summary>
        /// Removes any existing line and marker graphs, empties the point collection and adds one
        /// new line graph bound to it. Points added to VoltagePointCollection afterwards show up on
        /// this graph.
        /// </summary>
        private void ResetGraph()
        {
            ClearLines();
            VoltagePointCollection.Clear();

            EnumerableDataSource<GaugeDetail> source = new EnumerableDataSource<GaugeDetail>(VoltagePointCollection);
            // X is the creation time converted through the date axis, and Y is the raw Reading.
            source.SetXMapping(x => dateAxis.ConvertToDouble(x.CreationTime));
            source.SetYMapping(y => y.Reading);

            // The tooltip shows the reading and the time to the second, for example "Reading :
            // 3.2" on one line and "Time      : 14:05:09" on the next.
            source.AddMapping(ShapeElementPointMarker.ToolTipTextProperty, s => $"Reading : {s.Reading}\nTime      : {s.CreationTime.ToString("HH:mm:ss")}");

            // Passes the shared linePen and pointMarker instances, so SetLinePointVisibility
            // changes the look of the current graph without rebuilding it.
            plotter.AddLineGraph(source, linePen, pointMarker, new PenDescription("-"));

            plotter.Legend.Visibility = Visibility.Hidden;
        }
        
        /// <summary>
        /// Single pen instance reused by every graph that ResetGraph builds. Its Thickness is 0
        /// when lines are switched off.
        /// </summary>
        private System.Windows.Media.Pen linePen = new System.Windows.Media.Pen(new SolidColorBrush(Colors.Green), 2);
        /// <summary>
        /// Single marker instance shared the same way. Its Size is 0 when points are switched off.
        /// </summary>
        private Microsoft.Research.DynamicDataDisplay.PointMarkers.CircleElementPointMarker pointMarker = new Microsoft.Research.DynamicDataDisplay.PointMarkers.CircleElementPointMarker()
        {
            Size = 10.0,
            Brush = new SolidColorBrush(Colors.Blue),
            Fill = new SolidColorBrush(Colors.Blue)
        };

        /// <summary>
        /// The collection currently subscribed to. It is kept so the ControlGauge setter can
        /// unsubscribe it, and the timer reads its last element.
        /// </summary>
        private ObservableCollection<GaugeDetail> gaugeDetails;

        /// <summary>
        /// Guards the Messenger registration so that repeated Loaded events do not register the
        /// handler more than once.
        /// </summary>
        public bool isRegistered = false;

        /// <summary>
        /// Handles every string broadcast through the Messenger. Strings other than the two cases
        /// below are ignored.
        /// </summary>
        private async void doWork(string message)
        {
            switch (message)
            {
                case "SetThreshhold":
                    {
                        // Opens the same threshold dialog as the button, passing no sender or
                        // event arguments.
                        Button_Click_1(null, null);
                        break;
                    }

                case "RefreshPlotData":
                    {
                        // Clears the plot before reloading. This reads ControlGauge and
                        // VoltagePointCollection, so a gauge must already have been set.
                        ResetGraph();

                        ObservableCollection<GaugeDetail> samples = new ObservableCollection<GaugeDetail>();

                        int i = 0;

                        // Reloads from GaugeDetails, while the live feed reads
                        // CompleteGaugeDetails.
                        foreach (GaugeDetail detail in ControlGauge.GaugeDetails)
                        {
                            samples.Add(detail);
                            i++;
                        }

                        // When the gauge has no details, one default-constructed GaugeDetail is
                        // plotted in their place.
                        if (samples.Count == 0)
                        {
                            samples.Add(new GaugeDetail());
                        }

                        // The background task immediately marshals back through Dispatcher.Invoke,
                        // so AddMany runs on the UI thread. The await then resumes before the view
                        // is fitted.
                        await Task.Run(() =>
                        {
                            this.Dispatcher.Invoke(() => { VoltagePointCollection.AddMany(samples); });
                        });

                        // Fits the view only for two or more samples, so a single point or the
                        // placeholder leaves the viewport as it is.
                        if (samples.Count > 1)
                        {
                            plotter.Viewport.FitToView();
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// The timer starts here, before any gauge exists. Its ticks do nothing until the
        /// ControlGauge setter assigns gaugeDetails.
        /// </summary>
        public LineGraphControlCopy()
        {
            InitializeComponent();

            ((FrameworkElement)Content).DataContext = this;

            ControlIsVerticalAxisTitleVisible = true;
            ControlIsHorizontalAxisTitleVisible = true;
            ControlIsThreshholdVisible = true;
            ControlIsLinesModeVisible = true;

            simulationTimer.Interval = 500;
            simulationTimer.Elapsed += Simulation_Elapsed;
            simulationTimer.Start();
        }

        /// <summary>
        /// Subscribed and unsubscribed by the ControlGauge setter but has no body. New details
        /// reach the plot only through the timer sampling the last entry.
        /// </summary>
        private void CompleteGaugeDetails_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            
        }
        
        /// <summary>
        /// Computes line thickness and marker size from the three check boxes. For example, only
        /// showPoints checked gives thickness 0 and size 8, while showBoth forces thickness 2 and
        /// size 8 whatever the other two boxes say.
        /// </summary>
        private void SetLinePointVisibility()
        {
            var lineThickNess = 0.0;
            if (showLines.IsChecked == true)
            {
                lineThickNess = 2.0;
            }

            var pointerSize = 0.0;
            // A null showPoints or showBoth simply contributes nothing.
            if (showPoints != null)
            {
                if (showPoints.IsChecked == true)
                {
                    pointerSize = 8;
                }
            }
            

            if (showBoth != null)
            {
                if (showBoth.IsChecked == true)
                {
                    lineThickNess = 2.0;
                    pointerSize = 8;
                }
            }
            

            linePen.Thickness = lineThickNess;
            pointMarker.Size = pointerSize;
        }

        private HighResolutionTimer simulationTimer = new HighResolutionTimer();
        /// <summary>
        /// On each tick, one copy of the latest detail is added to tempSamples. Once the buffer
        /// holds 5 to 9 entries, DrawPoint tries to flush it. At 10 or more the buffer is
        /// discarded. For example, while the graph is focused, ticks 1 to 4 only buffer and tick 5
        /// flushes all five points at once. While unfocused, ticks 5 to 9 fail to flush and tick 10
        /// drops the batch. Any exception is swallowed.
        /// </summary>
        private void Simulation_Elapsed(object sender, HighResolutionTimerElapsedEventArgs e)
        {
            try
            {
                if (gaugeDetails != null)
                {
                    var lastDetail = gaugeDetails.LastOrDefault();
                    if (lastDetail != null)
                    {
                        // The reading is repeated from the last detail with a fresh timestamp, so
                        // an unchanged reading still extends the line over time.
                        var gaugeDetail = lastDetail.ShallowCopy();
                        gaugeDetail.CreationTime = DateTime.Now;

                        tempSamples.Add(gaugeDetail);
                        int count = tempSamples.Count;
                        if (count > 4)
                        {
                            if (count < 10)
                            {
                                DrawPoint();
                            }
                            else
                            {
                                tempSamples = new ObservableCollection<GaugeDetail>();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Buffer shared between timer ticks and DrawPoint. It is replaced with a new collection
        /// instead of being cleared.
        /// </summary>
        private ObservableCollection<GaugeDetail> tempSamples = new ObservableCollection<GaugeDetail>();

        /// <summary>
        /// Dispatcher.Invoke blocks the caller until the action runs at Background priority. This
        /// means a successful flush has already replaced tempSamples by the time the tick handler
        /// continues. When the focus or summary check fails, the buffer is left as it is and keeps
        /// growing.
        /// </summary>
        private void DrawPoint()
        {
                try
                {
                    if (Application.Current != null)
                    {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                        new Action(() =>
                            {
                                if (ControlIsIsGraphFocused == true)
                                {
                                    if (Ixviro.Common.Globals.MainViewModel.IsRecordingSummaryVisible == false)
                                    {
                                        if (VoltagePointCollection != null)
                                        {
                                            VoltagePointCollection.AddMany(tempSamples);

                                            tempSamples = new ObservableCollection<GaugeDetail>();
                                        }
                                    }
                                }
                            }));
                    }
                }
                catch (Exception)
                {

                }
        }

        /// <summary>
        /// Removes only LineGraph and ElementMarkerPointsGraph children and leaves axes and other
        /// plotter elements in place.
        /// </summary>
        public void ClearLines()
        {
            Collection<IPlotterElement> lineTobeRemoved = new Collection<IPlotterElement>();

            foreach (IPlotterElement item in plotter.Children)
            {
                if (item is LineGraph || item is ElementMarkerPointsGraph)
                    lineTobeRemoved.Add(item);
            }

            // Removal happens in a second pass so that plotter.Children is not modified while it
            // is being enumerated.
            foreach (IPlotterElement item in lineTobeRemoved)
            {
                plotter.Children.Remove(item);
            }
        }

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged. MinVoltage below
        /// works the same way.
        /// </summary>
        public double MaxVoltage
        {
            get
            {
                return _maxVoltage;
            }
            set
            {
                _maxVoltage = value;
                OnPropertyChanged("MaxVoltage");
            }
        }

        public double MinVoltage
        {
            get
            {
                return _minVoltage;
            }
            set
            {
                _minVoltage = value;
                OnPropertyChanged("MinVoltage");
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when a different collection instance is assigned, which
        /// happens whenever a gauge is set.
        /// </summary>
        public VoltagePointCollection VoltagePointCollection
        {
            get
            {
                return _VoltagePointCollection;
            }
            set
            {
                if (_VoltagePointCollection != value)
                {
                    _VoltagePointCollection = value;
                    OnPropertyChanged("VoltagePointCollection");
                }
            }
        }

        /// <summary>
        /// Each of the boolean and integer properties below follows the callback pattern described
        /// for ControlSelectedGaugeRecord.
        /// </summary>
        public static readonly DependencyProperty ControlIsStaticGraphProperty = DependencyProperty.Register("ControlIsStaticGraph", typeof(bool), typeof(LineGraphControlCopy), new PropertyMetadata(false, OnControlIsStaticGraphPropertyChanged));
        private static void OnControlIsStaticGraphPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e) { var usercontrol = dependencyObject as LineGraphControlCopy; usercontrol.OnPropertyChanged("ControlIsStaticGraph"); usercontrol.OnControlIsStaticGraphPropertyChanged(e); }
        private void OnControlIsStaticGraphPropertyChanged(DependencyPropertyChangedEventArgs e) { ControlIsStaticGraph = Convert.ToBoolean(e.NewValue); }
        public bool ControlIsStaticGraph { get { return (bool)GetValue(ControlIsStaticGraphProperty); } set { SetValue(ControlIsStaticGraphProperty, value); } }

        public static readonly DependencyProperty ControlIsLinesModeVisibleProperty = DependencyProperty.Register("ControlIsLinesModeVisible", typeof(bool), typeof(LineGraphControlCopy), new PropertyMetadata(false, OnControlIsLinesModeVisiblePropertyChanged));
        private static void OnControlIsLinesModeVisiblePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e) { var usercontrol = dependencyObject as LineGraphControlCopy; usercontrol.OnPropertyChanged("ControlIsLinesModeVisible"); usercontrol.OnControlIsLinesModeVisiblePropertyChanged(e); }
        private void OnControlIsLinesModeVisiblePropertyChanged(DependencyPropertyChangedEventArgs e) { ControlIsLinesModeVisible = Convert.ToBoolean(e.NewValue); }
        public bool ControlIsLinesModeVisible { get { return (bool)GetValue(ControlIsLinesModeVisibleProperty); } set { SetValue(ControlIsLinesModeVisibleProperty, value); } }

        public static readonly DependencyProperty ControlIsVerticalAxisTitleVisibleProperty = DependencyProperty.Register("ControlIsVerticalAxisTitleVisible", typeof(bool), typeof(LineGraphControlCopy), new PropertyMetadata(false, OnControlIsVerticalAxisTitleVisiblePropertyChanged));
        private static void OnControlIsVerticalAxisTitleVisiblePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e) { var usercontrol = dependencyObject as LineGraphControlCopy; usercontrol.OnPropertyChanged("ControlIsVerticalAxisTitleVisible"); usercontrol.OnControlIsVerticalAxisTitleVisiblePropertyChanged(e); }
        private void OnControlIsVerticalAxisTitleVisiblePropertyChanged(DependencyPropertyChangedEventArgs e) { ControlIsVerticalAxisTitleVisible = Convert.ToBoolean(e.NewValue); }
        public bool ControlIsVerticalAxisTitleVisible { get { return (bool)GetValue(ControlIsVerticalAxisTitleVisibleProperty); } set { SetValue(ControlIsVerticalAxisTitleVisibleProperty, value); } }

        public static readonly DependencyProperty ControlIsHorizontalAxisTitleVisibleProperty = DependencyProperty.Register("ControlIsHorizontalAxisTitleVisible", typeof(bool), typeof(LineGraphControlCopy), new PropertyMetadata(false, OnControlIsHorizontalAxisTitleVisiblePropertyChanged));
        private static void OnControlIsHorizontalAxisTitleVisiblePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e) { var usercontrol = dependencyObject as LineGraphControlCopy; usercontrol.OnPropertyChanged("ControlIsHorizontalAxisTitleVisible"); usercontrol.OnControlIsHorizontalAxisTitleVisiblePropertyChanged(e); }
        private void OnControlIsHorizontalAxisTitleVisiblePropertyChanged(DependencyPropertyChangedEventArgs e) { ControlIsHorizontalAxisTitleVisible = Convert.ToBoolean(e.NewValue); }
        public bool ControlIsHorizontalAxisTitleVisible { get { return (bool)GetValue(ControlIsHorizontalAxisTitleVisibleProperty); } set { SetValue(ControlIsHorizontalAxisTitleVisibleProperty, value); } }

        /// <summary>
        /// Read only inside the ControlGauge setter, where it is passed to the new
        /// VoltagePointCollection.
        /// </summary>
        public static readonly DependencyProperty ControlTotalPointsProperty = DependencyProperty.Register("ControlTotalPoints", typeof(int), typeof(LineGraphControlCopy), new PropertyMetadata(0, OnControlTotalPointsPropertyChanged));
        private static void OnControlTotalPointsPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e) { var usercontrol = dependencyObject as LineGraphControlCopy; usercontrol.OnPropertyChanged("ControlTotalPoints"); usercontrol.OnControlTotalPointsPropertyChanged(e); }
        private void OnControlTotalPointsPropertyChanged(DependencyPropertyChangedEventArgs e) { ControlTotalPoints = Convert.ToInt32(e.NewValue); }
        public int ControlTotalPoints { get { return (int)GetValue(ControlTotalPointsProperty); } set { SetValue(ControlTotalPointsProperty, value); } }

        public static readonly DependencyProperty ControlIsThreshholdVisibleProperty = DependencyProperty.Register("ControlIsThreshholdVisible", typeof(bool), typeof(LineGraphControlCopy), new PropertyMetadata(false, OnControlIsThreshholdVisiblePropertyChanged));
        private static void OnControlIsThreshholdVisiblePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e) { var usercontrol = dependencyObject as LineGraphControlCopy; usercontrol.OnPropertyChanged("ControlIsThreshholdVisible"); usercontrol.OnControlIsThreshholdVisiblePropertyChanged(e); }
        private void OnControlIsThreshholdVisiblePropertyChanged(DependencyPropertyChangedEventArgs e) { ControlIsThreshholdVisible = Convert.ToBoolean(e.NewValue); }
        public bool ControlIsThreshholdVisible { get { return (bool)GetValue(ControlIsThreshholdVisibleProperty); } set { SetValue(ControlIsThreshholdVisibleProperty, value); } }

        /// <summary>
        /// Gates DrawPoint. The default is false, so buffered live points are never appended until
        /// a binding or caller sets it to true.
        /// </summary>
        public static readonly DependencyProperty ControlIsIsGraphFocusedProperty = DependencyProperty.Register("ControlIsIsGraphFocused", typeof(bool), typeof(LineGraphControlCopy), new PropertyMetadata(false, OnControlIsIsGraphFocusedPropertyChanged));
        private static void OnControlIsIsGraphFocusedPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e) { var usercontrol = dependencyObject as LineGraphControlCopy; usercontrol.OnPropertyChanged("ControlIsIsGraphFocused"); usercontrol.OnControlIsIsGraphFocusedPropertyChanged(e); }
        private void OnControlIsIsGraphFocusedPropertyChanged(DependencyPropertyChangedEventArgs e) { ControlIsIsGraphFocused = Convert.ToBoolean(e.NewValue); }
        public bool ControlIsIsGraphFocused { get { return (bool)GetValue(ControlIsIsGraphFocusedProperty); } set { SetValue(ControlIsIsGraphFocusedProperty, value); } }

        private double _maxVoltage;
        private double _minVoltage;
        private VoltagePointCollection _VoltagePointCollection;



        /// <summary>
        /// Marks every key event as handled so that no key press bubbles up past this control.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (isRegistered == false)
            {
                // Registers this control as the recipient for all string messages, each of which
                // is passed to doWork.
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<string>(
                this,
                new Action<string>(f => doWork(f))
                    );

                isRegistered = true;
            }
        }

        /// <summary>
        /// Refits the viewport to the points currently plotted.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            plotter.Viewport.FitToView();
        }

        /// <summary>
        /// The dialog edits a deep copy, so cancelling leaves ControlGauge untouched. After a save,
        /// only the upper limit, lower limit and limit flag are copied back.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            SetThreshholdView setThreshholdView = new SetThreshholdView();
            setThreshholdView.Gauge = ControlGauge.DeepCopy();
            setThreshholdView.ShowDialog();

            if (setThreshholdView.IsSaved)
            {
                ControlGauge.UpperLimit = setThreshholdView.Gauge.UpperLimit;
                ControlGauge.LowerLimit = setThreshholdView.Gauge.LowerLimit;
                ControlGauge.IsLimitEnabled = setThreshholdView.Gauge.IsLimitEnabled;
                // Writes the selected record to file under its Id. The save is skipped when no
                // record is selected, even though the gauge limits have already been updated.
                if (ControlSelectedGaugeRecord != null)
                {
                    (new GaugeRecord()).WriteToFile(ControlSelectedGaugeRecord.Id.ToString(), ControlSelectedGaugeRecord.SerializedObject(), false);
                }
            }
        }

        /// <summary>
        /// Checking and unchecking both recompute all three settings from the current state of the
        /// check boxes.
        /// </summary>
        private void ShowLines_Checked(object sender, RoutedEventArgs e)
        {
            SetLinePointVisibility();
        }

        /// <summary>
        /// Shares the same recomputation as ShowLines_Checked.
        /// </summary>
        private void ShowLines_Unchecked(object sender, RoutedEventArgs e)
        {
            SetLinePointVisibility();
        }
    }
}
