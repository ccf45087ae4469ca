/*
 * Shows a Gauge model inside a user control and lets the user drag and resize it on a canvas when
 * the dashboard is editable. The control is its own binding source: its content's DataContext is
 * set to the control itself, and each dependency property also raises PropertyChanged. A
 * left-button press records the grabbed element and the pointer's offset, canvas mouse-move writes
 * a new Left, Top or Width into the ControlState kept in that element's Tag, and releasing the
 * button ends the drag. Assigning a Gauge subscribes to its range events, which undo any change
 * that would put the lower range above the upper range.
 */
using Ixviro.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Ixviro.Controls
{
    /// <summary>
    /// Interaction logic for GaugeControl.xaml
    /// </summary>
    public partial class GaugeControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Drag mode flags; mouse-move tests IsResizeMode first, so resizing wins when both are
        /// true.
        /// </summary>
        bool IsMoveMode = false;
        bool IsResizeMode = false;

        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Raises the PropertyChanged event
        /// </summary>
        /// <param name="propertyName">The name of the property that has changed.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // The check skips raising the event when nothing has subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region CLR Properties

        #region ControlIsExpandVisible...................................................
        public bool ControlIsExpandVisible
        {
            // The wrappers only read and write the dependency property; the change callbacks
            // further down raise PropertyChanged.
            get { return (bool)GetValue(ControlIsExpandVisibleProperty); }
            set { SetValue(ControlIsExpandVisibleProperty, value); }
        }
        #endregion ControlIsExpandVisible................................................

        #region ControlIsCollapseVisible...................................................
        public bool ControlIsCollapseVisible
        {
            get { return (bool)GetValue(ControlIsCollapseVisibleProperty); }
            set { SetValue(ControlIsCollapseVisibleProperty, value); }
        }
        #endregion ControlIsCollapseVisible................................................

        #region ControlIsSettingsVisible...................................................
        public bool ControlIsSettingsVisible
        {
            get { return (bool)GetValue(ControlIsSettingsVisibleProperty); }
            set { SetValue(ControlIsSettingsVisibleProperty, value); }
        }
        #endregion ControlIsSettingsVisible................................................

        #region ControlIsResizeVisible...................................................
        public bool ControlIsResizeVisible
        {
            get { return (bool)GetValue(ControlIsResizeVisibleProperty); }
            set { SetValue(ControlIsResizeVisibleProperty, value); }
        }
        #endregion ControlIsResizeVisible................................................

        #region ControlIsCloseVisible...................................................
        public bool ControlIsCloseVisible
        {
            get { return (bool)GetValue(ControlIsCloseVisibleProperty); }
            set { SetValue(ControlIsCloseVisibleProperty, value); }
        }
        #endregion ControlIsCloseVisible................................................

        #region ControlIsDashboardEditable...................................................
        public bool ControlIsDashboardEditable
        {
            get { return (bool)GetValue(ControlIsDashboardEditableProperty); }
            set { SetValue(ControlIsDashboardEditableProperty, value); }
        }
        #endregion ControlIsDashboardEditable................................................

        #region ControlGauge...................................................
        public Gauge ControlGauge
        {
            // The setter's subscriptions run only when this CLR setter is called; the change
            // callback calls it too, so a Gauge assigned through a binding also gets its range
            // handlers.
            get { return (Gauge)GetValue(ControlGaugeProperty); }
            set
            {
                SetValue(ControlGaugeProperty, value);
                if (ControlGauge != null)
                {
                    ControlGauge.UpperRangeChanged += ControlGauge_UpperRangeChanged;
                    ControlGauge.LowerRangeChanged += ControlGauge_LowerRangeChanged;
                }
            }
        }

        /// <summary>
        /// Receives the lower range it had before the change; equal ranges are accepted. Example:
        /// with upper 100 and lower changed from 0 to 150, an error box is shown and lower goes
        /// back to 0.
        /// </summary>
        private void ControlGauge_LowerRangeChanged(float p_PreviousValue)
        {
            if (ControlGauge.LowerRange > ControlGauge.UpperRange)
            {
                MessageBox.Show("Lower range can not be greater than upper range", "Invalid value", MessageBoxButton.OK, MessageBoxImage.Error);
                ControlGauge.LowerRange = p_PreviousValue;
            }
        }

        /// <summary>
        /// The mirror of the lower-range check: with lower 20 and upper changed from 100 to 10, the
        /// error is shown and upper goes back to 100.
        /// </summary>
        private void ControlGauge_UpperRangeChanged(float p_PreviousValue)
        {
            if (ControlGauge.UpperRange < ControlGauge.LowerRange)
            {
                MessageBox.Show("Upper range can not be less than lower range", "Invalid value", MessageBoxButton.OK, MessageBoxImage.Error);
                ControlGauge.UpperRange = p_PreviousValue;
            }
        }
        #endregion ControlGauge................................................
        #endregion CLR Properties

        #region Fields
        /// <summary>
        /// Backing field for Value, which raises PropertyChanged only when the number actually
        /// changes.
        /// </summary>
        private double _Value;
        #endregion

        #region Properties
        #region ResizePreviewMouseLeftButtonDown................................
        /// <summary>
        /// Subscribers attach directly to the resize handle's preview left-button event, so sender
        /// is the handle and positions read from it are relative to the handle.
        /// </summary>
        public event MouseButtonEventHandler ResizePreviewMouseLeftButtonDown
        {
            add
            {
                ResizeControl1.AddHandler(PreviewMouseLeftButtonDownEvent, value);
            }
            remove
            {
                ResizeControl1.RemoveHandler(PreviewMouseLeftButtonDownEvent, value);
            }
        }
        #endregion ResizePreviewMouseLeftButtonDown...................................

        #region MovePreviewMouseLeftButtonDown................................
        /// <summary>
        /// The same forwarding for the move handle's preview left-button event.
        /// </summary>
        public event MouseButtonEventHandler MovePreviewMouseLeftButtonDown
        {
            add
            {
                MoveControl1.AddHandler(PreviewMouseLeftButtonDownEvent, value);
            }
            remove
            {
                MoveControl1.RemoveHandler(PreviewMouseLeftButtonDownEvent, value);
            }
        }
        #endregion MovePreviewMouseLeftButtonDown...................................
        #endregion




        #region Find the parent layut control internal methods
        /// <summary>
        /// Breadth-first search of the visual tree that returns the shallowest ScrollViewer,
        /// including root itself, or null when none is found.
        /// </summary>
        private static ScrollViewer FindScrollViewer(DependencyObject root)
        {
            var queue = new Queue<DependencyObject>(new[] { root });

            do
            {
                DependencyObject item = queue.Dequeue();
                if (item is ScrollViewer)
                    return (ScrollViewer)item;

                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(item); i++)
                    queue.Enqueue(VisualTreeHelper.GetChild(item, i));
            } while (queue.Count > 0);

            return null;
        }
        #endregion Find the parent layut control internal methods

        #region Double property updated
        public double Value
        {
            get { return _Value; }
            set
            {
                if (_Value != value)
                {
                    _Value = value;
                    OnPropertyChanged("Value");
                }
            }
        }
        #endregion double property updated

        #region Constructor and Handlers
        public GaugeControl()
        {
            // Bindings in the XAML content resolve against this control's own properties, because
            // the content's DataContext is set to the control.
            InitializeComponent();
            (Content as FrameworkElement).DataContext = this;

            // Close, settings and expand start visible; collapse, resize and editable keep their
            // registered default of false.
            ControlIsCloseVisible = true;
            ControlIsSettingsVisible = true;
            ControlIsExpandVisible = true;
            Value = 12;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Mouse tracking is attached to the canvas only once the control is loaded and its
            // template parts exist.
            GaugeCanvas.PreviewMouseMove += GaugeCanvas_PreviewMouseMove;
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// A drag moves anything only when the dashboard is editable, the gauge is a custom panel,
        /// a press has set MovingObject, and the left button is still held.
        /// </summary>
        private void GaugeCanvas_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!ControlIsDashboardEditable) return;
            if (!ControlGauge.IsCustomPanel) return;
            if (MovingObject != null)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // The grabbed element's Tag must hold the ControlState whose Left, Top and
                    // Width place it on the canvas.
                    ControlState c = (MovingObject as FrameworkElement).Tag as ControlState;

                    if (IsResizeMode == true)
                    {
                        // The width runs from the element's left edge to the pointer, plus the
                        // offset of the press inside the handle. Example: a handle offset of 4, a
                        // left edge of 100 and the pointer at 300 give a width of 204; widths of
                        // zero or less are ignored.
                        double NewWidth = FirstResizeXPos + e.GetPosition(GaugeCanvas).X - GaugeLeftPosition;
                        if (NewWidth > 0)
                        {
                            c.Width = NewWidth;
                        }
                    }
                    else if (IsMoveMode == true)
                    {
                        // Subtracting the press offset keeps the element from jumping under the
                        // pointer. Example: grabbed at 10,5 and moved to 110,45 on the canvas, it
                        // is placed at Left 100, Top 40.
                        c.Left = e.GetPosition(GaugeCanvas).X - FirstXPos;
                        c.Top = e.GetPosition(GaugeCanvas).Y - FirstYPos;
                    }
                }
            }

        }
        /// <summary>
        /// MovingObject must already be set by the general press handler, because its Tag is read
        /// without a null check. This handler captures the element's current position and the
        /// offset of the press inside the handle.
        /// </summary>
        private void GaugeControl_ResizePreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) 
        {
            ControlState c = (MovingObject as FrameworkElement).Tag as ControlState;
            IsResizeMode = true;
            GaugeLeftPosition = c.Left;
            GaugeTopPosition = c.Top;
            FirstResizeXPos = e.GetPosition((sender as Control)).X;
            FirstResizeYPos = e.GetPosition((sender as Control)).Y;
        }
        /// <summary>
        /// Clearing MovingObject stops mouse-move from changing anything until the next press.
        /// </summary>
        private void PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MovingObject = null;
            FirstXPos = e.GetPosition((sender as Control)).X;
            FirstYPos = e.GetPosition((sender as Control)).Y;
        }

        /// <summary>
        /// The element being dragged, or null when there is no drag. It is set from the press
        /// handler's sender.
        /// </summary>
        private object MovingObject;
        /// <summary>
        /// Offset of the press inside the resize handle, captured when the resize starts.
        /// </summary>
        private double FirstResizeXPos;
        private double FirstResizeYPos;
        /// <summary>
        /// Offset of the press inside the grabbed element, subtracted from canvas positions while
        /// moving.
        /// </summary>
        private double FirstXPos;
        private double FirstYPos;

        /// <summary>
        /// The element's Left and Top when the resize started; the resize width is measured from
        /// this left edge.
        /// </summary>
        private double GaugeLeftPosition;
        private double GaugeTopPosition;

        private void PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Each new press starts in move mode, and the resize handler may switch it to resize
            // afterwards.
            IsResizeMode = false;
            IsMoveMode = true;
            FirstXPos = e.GetPosition((sender as Control)).X;
            FirstYPos = e.GetPosition((sender as Control)).Y;
            MovingObject = sender;
        }

        #endregion Constructor and Handlers


        #region DependencyProperty =========================================

        #region ControlIsExpandVisible...................................................
        /// <summary>
        /// Defaults to false. The change callback raises PropertyChanged and then writes the new
        /// value back through the CLR setter. The write-back stores an equal value, so the change
        /// callback does not fire again and the two cannot loop.
        /// </summary>
        public static readonly DependencyProperty ControlIsExpandVisibleProperty =
            DependencyProperty.Register("ControlIsExpandVisible", typeof(bool), typeof(GaugeControl),
            new PropertyMetadata(false, new PropertyChangedCallback(OnControlIsExpandVisiblePropertyChanged)));

        private static void OnControlIsExpandVisiblePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // The cast is not checked because this callback is registered only for GaugeControl.
            var g = (dependencyObject as GaugeControl);
            g.OnPropertyChanged("ControlIsExpandVisible");
            g.OnControlIsExpandVisiblePropertyChanged(e);
        }
        private void OnControlIsExpandVisiblePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Convert.ToBoolean turns the boxed new value back into a bool for the CLR setter.
            ControlIsExpandVisible = Convert.ToBoolean(e.NewValue);
        }
        #endregion ControlIsExpandVisible................................................

        #region ControlIsCollapseVisible...................................................
        /// <summary>
        /// Registered with the same default, change callback and write-back as
        /// ControlIsExpandVisible.
        /// </summary>
        public static readonly DependencyProperty ControlIsCollapseVisibleProperty =
            DependencyProperty.Register("ControlIsCollapseVisible", typeof(bool), typeof(GaugeControl),
            new PropertyMetadata(false, new PropertyChangedCallback(OnControlIsCollapseVisiblePropertyChanged)));

        private static void OnControlIsCollapseVisiblePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var g = (dependencyObject as GaugeControl);
            g.OnPropertyChanged("ControlIsCollapseVisible");
            g.OnControlIsCollapseVisiblePropertyChanged(e);
        }
        private void OnControlIsCollapseVisiblePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            ControlIsCollapseVisible = Convert.ToBoolean(e.NewValue);
        }
        #endregion ControlIsCollapseVisible................................................

        #region ControlIsSettingsVisible...................................................
        /// <summary>
        /// Registered with the same default, change callback and write-back as
        /// ControlIsExpandVisible.
        /// </summary>
        public static readonly DependencyProperty ControlIsSettingsVisibleProperty =
            DependencyProperty.Register("ControlIsSettingsVisible", typeof(bool), typeof(GaugeControl),
            new PropertyMetadata(false, new PropertyChangedCallback(OnControlIsSettingsVisiblePropertyChanged)));

        private static void OnControlIsSettingsVisiblePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var g = (dependencyObject as GaugeControl);
            g.OnPropertyChanged("ControlIsSettingsVisible");
            g.OnControlIsSettingsVisiblePropertyChanged(e);
        }
        private void OnControlIsSettingsVisiblePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            ControlIsSettingsVisible = Convert.ToBoolean(e.NewValue);
        }
        #endregion ControlIsSettingsVisible................................................

        #region ControlIsResizeVisible...................................................
        /// <summary>
        /// Registered with the same default, change callback and write-back as
        /// ControlIsExpandVisible.
        /// </summary>
        public static readonly DependencyProperty ControlIsResizeVisibleProperty =
            DependencyProperty.Register("ControlIsResizeVisible", typeof(bool), typeof(GaugeControl),
            new PropertyMetadata(false, new PropertyChangedCallback(OnControlIsResizeVisiblePropertyChanged)));

        private static void OnControlIsResizeVisiblePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var g = (dependencyObject as GaugeControl);
            g.OnPropertyChanged("ControlIsResizeVisible");
            g.OnControlIsResizeVisiblePropertyChanged(e);
        }
        private void OnControlIsResizeVisiblePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            ControlIsResizeVisible = Convert.ToBoolean(e.NewValue);
        }
        #endregion ControlIsResizeVisible................................................

        #region ControlIsCloseVisible...................................................
        /// <summary>
        /// Registered with the same default, change callback and write-back as
        /// ControlIsExpandVisible.
        /// </summary>
        public static readonly DependencyProperty ControlIsCloseVisibleProperty =
            DependencyProperty.Register("ControlIsCloseVisible", typeof(bool), typeof(GaugeControl),
            new PropertyMetadata(false, new PropertyChangedCallback(OnControlIsCloseVisiblePropertyChanged)));

        private static void OnControlIsCloseVisiblePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var g = (dependencyObject as GaugeControl);
            g.OnPropertyChanged("ControlIsCloseVisible");
            g.OnControlIsCloseVisiblePropertyChanged(e);
        }
        private void OnControlIsCloseVisiblePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            ControlIsCloseVisible = Convert.ToBoolean(e.NewValue);
        }
        #endregion ControlIsCloseVisible................................................

        #region ControlIsDashboardEditable...................................................
        /// <summary>
        /// Mouse-move checks this flag first, so drags change nothing while it is false.
        /// </summary>
        public static readonly DependencyProperty ControlIsDashboardEditableProperty =
            DependencyProperty.Register("ControlIsDashboardEditable", typeof(bool), typeof(GaugeControl),
            new PropertyMetadata(false, new PropertyChangedCallback(OnControlIsDashboardEditablePropertyChanged)));

        private static void OnControlIsDashboardEditablePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var g = (dependencyObject as GaugeControl);
            g.OnPropertyChanged("ControlIsDashboardEditable");
            g.OnControlIsDashboardEditablePropertyChanged(e);
        }
        private void OnControlIsDashboardEditablePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            ControlIsDashboardEditable = Convert.ToBoolean(e.NewValue);
        }
        #endregion ControlIsDashboardEditable................................................

        #region ControlGauge...................................................
        /// <summary>
        /// Defaults to null; the change callback below moves the range handlers from the old gauge
        /// to the new one.
        /// </summary>
        public static readonly DependencyProperty ControlGaugeProperty =
            DependencyProperty.Register("ControlGauge", typeof(Gauge), typeof(GaugeControl),
            new PropertyMetadata(null, new PropertyChangedCallback(OnControlGaugePropertyChanged)));

        private static void OnControlGaugePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var g = (dependencyObject as GaugeControl);
            g.OnPropertyChanged("ControlGauge");
            g.OnControlGaugePropertyChanged(e);
        }
        private void OnControlGaugePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing the replaced gauge stops this control from validating or rolling back
            // its ranges after it is swapped out.
            if (e.OldValue is Gauge oldGauge)
            {
                oldGauge.UpperRangeChanged -= ControlGauge_UpperRangeChanged;
                oldGauge.LowerRangeChanged -= ControlGauge_LowerRangeChanged;
            }
            // Calling the CLR setter subscribes the new gauge. Bindings set the dependency
            // property without calling that setter, so this step is what gives a bound gauge its
            // range checks.
            ControlGauge = (e.NewValue as Gauge);
        }
        #endregion ControlGauge................................................
        #endregion DependencyProperty
    }
}
