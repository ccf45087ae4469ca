/*
 * Code-behind for the main window, which creates and binds the MainViewModel on load and may
 * restore the gauge backup of the last session. Named string messages from the MvvmLight Messenger
 * run storyboards that slide panels in and out. The gauge list scrolls to the bottom when items
 * are added, and its scroll offset is kept in the view model across unload and reload. Gauges on
 * the freeform canvas are moved and resized through shared fields: a left press records the
 * grabbed control and its offset, the move or resize handle picks a mode, the canvas mouse move
 * applies the change, and releasing the button ends it. Closing is refused while recording;
 * otherwise connections are disposed, the layout is saved and the application is shut down
 * explicitly.
 */
using Ixviro.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Ixviro.Common;
using Ixviro.Models;
using System.Windows.Threading;
using Ixviro.Helpers;
using DevExpress.Xpf.Charts;
using GalaSoft.MvvmLight.Messaging;
using Ixviro.Controls;
using MessageBox = WPFCustomMessageBox.CustomMessageBox;

namespace Ixviro
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>    
    public partial class MainWindow : Window
    {
        #region Animations

        /// <summary>
        /// True while the gauge slide panel is shown; toggled or cleared by doWork.
        /// </summary>
        public bool IsGaugeIn = false;
        /// <summary>
        /// Starts true, so the first click on the bottom bar button slides the bar out.
        /// </summary>
        public bool IsBottomSlideIn = true;
        public bool IsRightPanelIn = false;

        /// <summary>
        /// Cached from the visual tree of lstGauges the first time an auto-scroll runs.
        /// </summary>
        private Border border = null;
        private ScrollViewer scrollViewer = null;
        private DateTime LastScroll = DateTime.Now;

        private Canvas GaugeCanvas = null;
        /// <summary>
        /// Both flags are cleared on every left press; MouseMove tests resize before move.
        /// </summary>
        private bool IsResizeMode = false;
        private bool IsMoveMode = false;

        public MainWindow()
        {
            InitializeComponent();
            ((System.Collections.Specialized.INotifyCollectionChanged)lstGauges.Items).CollectionChanged += LstGauges_CollectionChanged;
        }

        /// <summary>
        /// Expects the first visual child of lstGauges to be a Border whose first child is a
        /// ScrollViewer. If the tree differs, the cast exception is swallowed and the fields stay
        /// null.
        /// </summary>
        private void SetAutoScrollProperties()
        {
            try
            {
                if (border == null)
                {
                    border = (Border)VisualTreeHelper.GetChild(lstGauges, 0);
                    scrollViewer = (ScrollViewer)VisualTreeHelper.GetChild(border, 0);
                }
            }
            catch
            {

            }
        }

        private bool isAutoScrollNeeded = false;

        /// <summary>
        /// Only an Add action requests a scroll, and the flag is cleared right after the scroll
        /// runs, so each added gauge triggers one scroll to the bottom.
        /// </summary>
        private void LstGauges_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {


                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                {
                    if (lstGauges != null)
                    {
                        isAutoScrollNeeded = true;
                        LastScroll = DateTime.Now;
                    }
                }

                if (isAutoScrollNeeded)
                {
                    // Background priority lets higher-priority dispatcher work, such as layout of
                    // the new item, run before the scroll.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        SetAutoScrollProperties();
                        scrollViewer.ScrollToBottom();
                    }));
                    isAutoScrollNeeded = false;
                }

            }
            catch
            {

            }
        }

        /// <summary>
        /// The backup is used only if it holds at least one gauge and either the prompt setting is
        /// off or the user answers Yes; otherwise an empty GaugeRecord is created.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            MainViewModel viewModel = new MainViewModel();
            this.DataContext = viewModel;
            GaugeRecord backup = GaugeRecord.LoadBackup();
            if (backup != null && backup.Gauges.Any() && (!viewModel.Settings.PromptForBackupRestore || MessageBox.Show("Restore the panels and readings of the last session?", "Restore backup", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes))
            {
                viewModel.GaugeRecord = backup;
            }
            if (viewModel.GaugeRecord == null)
            {
                viewModel.GaugeRecord = new GaugeRecord();
            }


            // Every string sent through the default Messenger goes to doWork, which ignores any
            // string it does not know.
            Messenger.Default.Register<string>(this, (f) => doWork(f));

            // The canvas is found by name inside the template of itemsControl, so the drag
            // handling works only once the template has produced it.
            GaugeCanvas = (Canvas)UIChildFinder.FindChild(itemsControl, "GaugeCanvas", typeof(Canvas));

            GaugeCanvas.PreviewMouseMove += MouseMove;

            var width = this.canvasScroll.ActualWidth;

            // Leaves a 50-unit margin: a scroll area 1000 wide gives a canvas width of 950.
            viewModel.FreeformCanvasWidth = width - 50;
        }
        /// <summary>
        /// Maps message names to storyboards in the window resources. GaugeSlideAnimation toggles
        /// the gauge panel and shows the gray overlay while the panel is in, and GaugeSlideOut
        /// always closes it.
        /// </summary>
        private void doWork(string message)
        {
            if (message == "GaugeSlideAnimation")
            {
                if (IsGaugeIn == false)
                {
                    Storyboard SldeIn = (Storyboard)this.Resources["GaugeSlideIn"];
                    SldeIn.Begin(this);
                    gridGray.Visibility = Visibility.Visible;
                }
                else
                {
                    Storyboard SldeOut = (Storyboard)this.Resources["GaugeSlideOut"];
                    SldeOut.Begin(this);
                    gridGray.Visibility = Visibility.Hidden;
                }
                IsGaugeIn = !IsGaugeIn;
            }
            else if (message == "GaugeSlideOut")
            {
                Storyboard SldeOut = (Storyboard)this.Resources["GaugeSlideOut"];
                SldeOut.Begin(this);
                gridGray.Visibility = Visibility.Hidden;
                IsGaugeIn = false;
            }
            else if (message == "GaugeSettingsAnimation")
            {
                Storyboard SldeIn = (Storyboard)this.Resources["SettingsSlideIn"];
                // The Completed handler is removed before being added so that repeated messages
                // never attach it more than once.
                SldeIn.Completed -= new EventHandler(MyStoryboard_Completed);
                SldeIn.Completed += new EventHandler(MyStoryboard_Completed);
                SldeIn.Begin(this);
            }
            else if (message == "HideGaugeSettingsPanel")
            {
                var model = this.DataContext as MainViewModel;


                // Every gauge loses its settings selection before the panel slides out.
                foreach (Ixviro.Models.Gauge gauge in model.GaugeRecord.Gauges)
                {
                    gauge.IsSettingsSelected = false;
                }
                Storyboard SldeOut = (Storyboard)this.Resources["SettingsSlideOut"];
                SldeOut.Completed -= new EventHandler(MyStoryboard_Completed);
                SldeOut.Completed += new EventHandler(MyStoryboard_Completed);
                SldeOut.Begin(this);
            }
            else if (message == "ShowDashboardEditMenu")
            {
                ShowDashboardEditMenu();
            }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            doWork("HideGaugeSettingsPanel");
        }

        /// <summary>
        /// After a settings panel finishes sliding, the selected gauge is brought into view in the
        /// list.
        /// </summary>
        private void MyStoryboard_Completed(object sender, EventArgs e)
        {
            lstGauges.ScrollIntoView(lstGauges.SelectedItem);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var model = this.DataContext as MainViewModel;
            if (model.IsRecording)
            {

            }
        }

        /// <summary>
        /// Toggles the bottom bar, flipping IsBottomSlideIn after starting the matching storyboard.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (IsBottomSlideIn == true)
            {
                Storyboard SldeOut = (Storyboard)this.Resources["BottomBarSlideOut"];
                SldeOut.Begin(this);
            }
            else
            {
                Storyboard SldeIn = (Storyboard)this.Resources["BottomBarSlideIn"];
                SldeIn.Begin(this);
            }
            IsBottomSlideIn = !IsBottomSlideIn;
        }

        /// <summary>
        /// Toggles the mode combo box drop-down; Button_Click_5 does the same.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            ModeCombo.IsDropDownOpen = !ModeCombo.IsDropDownOpen;
        }

        /// <summary>
        /// Marking every preview key press handled stops the button from reacting to the keyboard.
        /// </summary>
        private void Button_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            ModeCombo.IsDropDownOpen = !ModeCombo.IsDropDownOpen;
        }

        /// <summary>
        /// Acts only while a gauge is grabbed and the left button is held. In resize mode, width is
        /// FirstResizeXPos plus pointer X minus the gauge's left: left 100, grab offset 5 and
        /// pointer at 300 give 205; non-positive sizes are ignored. In move mode the press offset
        /// is subtracted so the grabbed point stays under the cursor: pressed 20 in with the
        /// pointer at 250 gives a left of 230.
        /// </summary>
        private void MouseMove(object sender, MouseEventArgs e)
        {
            if (MovingObject != null)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    if (IsResizeMode)
                    {    
                        double w = FirstResizeXPos + e.GetPosition(GaugeCanvas).X - GaugeLeftPosition;
                        if(w > 0)
                            (MovingObject as Control).Width = w;
                        double h = FirstResizeYPos + e.GetPosition(GaugeCanvas).Y - GaugeTopPosition;
                        if (h > 0)
                            (MovingObject as Control).Height = h;
                    }
                    else if(IsMoveMode)
                    {
                        var gauge = (MovingObject as GaugeControl).ControlGauge;
                        gauge.LeftPosition = e.GetPosition(GaugeCanvas).X - FirstXPos;
                        gauge.TopPosition = e.GetPosition(GaugeCanvas).Y - FirstYPos;
                    }
                }
            }
        }

        #endregion


        /// <summary>
        /// Toggles the right panel, flipping IsRightPanelIn after starting the matching storyboard.
        /// </summary>
        private void ShowHideRightPanelButton_Click(object sender, RoutedEventArgs e)
        {
            if (IsRightPanelIn == true)
            {
                Storyboard SldeOut = (Storyboard)this.Resources["RightPanelSlideOut"];
                SldeOut.Begin(this);
            }
            else
            {
                Storyboard SldeIn = (Storyboard)this.Resources["RightPanelSlideIn"];
                SldeIn.Begin(this);
            }
            IsRightPanelIn = !IsRightPanelIn;
        }

        /// <summary>
        /// Reuses the single edit view held by Globals.MainViewModel, owned by this window and
        /// bound to the same view model. The Done handler is removed before it is added, so
        /// repeated calls attach it once.
        /// </summary>
        private void ShowDashboardEditMenu()
        {
            Globals.MainViewModel.dashboardEditView.Owner = this;
            var m = this.DataContext as MainViewModel;
            m.IsDashboardEditable = true;
            Globals.MainViewModel.dashboardEditView.DataContext = m;
            Globals.MainViewModel.dashboardEditView.Show();

            Globals.MainViewModel.dashboardEditView.btnDone.Click -= BtnDone_Click;
            Globals.MainViewModel.dashboardEditView.btnDone.Click += BtnDone_Click;
        }
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            ShowDashboardEditMenu();
        }

        /// <summary>
        /// Hides rather than closes the edit view, so ShowDashboardEditMenu can show it again.
        /// </summary>
        private void BtnDone_Click(object sender, RoutedEventArgs e)
        {
            var m = this.DataContext as MainViewModel;
            m.IsDashboardEditable = false;

            Globals.MainViewModel.dashboardEditView.Hide();
        }

        /// <summary>
        /// Closing is cancelled while recording. Otherwise the server and client disposals are
        /// started but not awaited, the layout is written to LastDashboardLayout.mff under
        /// Globals.BasePath, and Shutdown is called because the application shuts down only on an
        /// explicit call.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            MainViewModel model = this.DataContext as MainViewModel;

            if (model.IsRecording)
            {
                MessageBox.Show("Software is currently in recording mode. Stop recording before closing application", "Recording Mode", MessageBoxButton.OK, MessageBoxImage.Hand);

                e.Cancel = true;
            }
            else
            {
                model.server.DisposeAsync();
                model.client.DisposeAsync();
                model.ExportDashboardLayoutToFile(Globals.BasePath + @"\LastDashboardLayout.mff", false);
               
                Application.Current.Shutdown();
            }
        }

        #region ChartCode
        /// <summary>
        /// Resets both axes of chartControl to an automatic visual range, undoing any zoom or
        /// scroll.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {

            var diagram = (XYDiagram2D)chartControl.Diagram;
            diagram.AxisX.ActualVisualRange.SetAuto();
            diagram.AxisY.ActualVisualRange.SetAuto();
        }

        /// <summary>
        /// Same reset for realChartControl.
        /// </summary>
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            var diagram = (XYDiagram2D)realChartControl.Diagram;
            diagram.AxisX.ActualVisualRange.SetAuto();
            diagram.AxisY.ActualVisualRange.SetAuto();

        }

        private void Button_Click_6(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Saves the selected gauge by DeviceAddress: if a stored gauge matches, its Id is copied
        /// onto the selection and Update runs; otherwise the selection is inserted as new.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var viewModel = this.DataContext as MainViewModel;
            if (viewModel.SelectedGauge != null)
            {
                var g = Ixviro.Models.Gauge.Get().FirstOrDefault(x => x.DeviceAddress == viewModel.SelectedGauge.DeviceAddress);
                if (g != null)
                {
                    g.BandColor = viewModel.SelectedGauge.BandColor;
                    viewModel.SelectedGauge.Id = g.Id;
                    viewModel.SelectedGauge.Update();
                }
                else
                {
                    viewModel.SelectedGauge.Insert();
                }
            }
        }
        #endregion

        /// <summary>
        /// Restores the offset stored on unload, so the list keeps its scroll position when it
        /// leaves and re-enters the visual tree.
        /// </summary>
        private void lstGauges_Loaded(object sender, RoutedEventArgs e)
        {
            Decorator border = VisualTreeHelper.GetChild(lstGauges, 0) as Decorator;
            if (border != null)
            {
                var scrollViewer = border.Child as ScrollViewer;
                if (scrollViewer != null)
                {
                    scrollViewer.ScrollToVerticalOffset((this.DataContext as MainViewModel).ScrollOffset);
                }
            }
        }
        /// <summary>
        /// Returns early without a view model, so there is nowhere to store the offset.
        /// </summary>
        private void lstGauges_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext as MainViewModel == null) return;

            Decorator border = VisualTreeHelper.GetChild(lstGauges, 0) as Decorator;
            if (border != null)
            {
                var scrollViewer = border.Child as ScrollViewer;
                if (scrollViewer != null)
                {
                    (this.DataContext as MainViewModel).ScrollOffset = scrollViewer.VerticalOffset;
                }
            }
        }


        /// <summary>
        /// Used only by button1_Click and separate from IsRightPanelIn, although both drive the
        /// same storyboards.
        /// </summary>
        bool IsRightPanelSlideIn { get; set; }
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            if (IsRightPanelSlideIn == true)
            {
                Storyboard SldeOut = (Storyboard)this.Resources["RightPanelSlideOut"];
                SldeOut.Begin(this);
            }
            else
            {
                Storyboard SldeIn = (Storyboard)this.Resources["RightPanelSlideIn"];
                SldeIn.Begin(this);
            }
            IsRightPanelSlideIn = !IsRightPanelSlideIn;
        }

        /// <summary>
        /// Records the gauge's canvas position and the pointer offset inside the handle at the
        /// start of a resize. It reads MovingObject, so the window's left-press handler must
        /// already have set it.
        /// </summary>
        private void GaugeControl_ResizePreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IsResizeMode = true;
            GaugeLeftPosition = (MovingObject as GaugeControl).ControlGauge.LeftPosition;
            GaugeTopPosition = (MovingObject as GaugeControl).ControlGauge.TopPosition;
            FirstResizeXPos = e.GetPosition(sender as Control).X;
            FirstResizeYPos = e.GetPosition(sender as Control).Y;
        }

        /// <summary>
        /// Also makes the grabbed gauge the selected gauge of the view model.
        /// </summary>
        private void GaugeControl_MovePreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IsMoveMode = true;
            var gauge = (MovingObject as GaugeControl).ControlGauge;
            Globals.MainViewModel.SelectedGauge = gauge;
        }

        /// <summary>
        /// Pointer offset inside the grabbed gauge control at the press; MouseMove subtracts it.
        /// </summary>
        double FirstXPos;
        double FirstYPos;

        /// <summary>
        /// Canvas position of the gauge when a resize starts.
        /// </summary>
        double GaugeLeftPosition;
        double GaugeTopPosition;

        /// <summary>
        /// Sender of the last left press, cast to GaugeControl wherever it is used; null means
        /// nothing is grabbed.
        /// </summary>
        object MovingObject;
        /// <summary>
        /// Clearing MovingObject ends any move or resize, since MouseMove does nothing without it.
        /// </summary>
        private void PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MovingObject = null;


            FirstXPos = e.GetPosition(sender as Control).X;
            FirstYPos = e.GetPosition(sender as Control).Y;
        }

        /// <summary>
        /// Pointer offset inside the resize handle when a resize starts.
        /// </summary>
        double FirstResizeXPos;
        double FirstResizeYPos;
        /// <summary>
        /// Brings the pressed gauge to the top: the other gauges are renumbered from 0 in list
        /// order and the pressed one gets Count. With gauges A, B and C, pressing B gives A 0, C 1
        /// and B 3.
        /// </summary>
        private void PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IsResizeMode = false;
            IsMoveMode = false;
            FirstXPos = e.GetPosition(sender as Control).X;
            FirstYPos = e.GetPosition(sender as Control).Y;

            MovingObject = sender;

            var gauge = (MovingObject as GaugeControl).ControlGauge;
            int i = 0;
            for (int j = 0; j < Globals.MainViewModel.GaugeRecord.Gauges.Count; j++)
            {
                if (Globals.MainViewModel.GaugeRecord.Gauges[j] != gauge)
                {
                    Globals.MainViewModel.GaugeRecord.Gauges[j].ZIndex = i;
                    i++;
                }
            }
            gauge.ZIndex = Globals.MainViewModel.GaugeRecord.Gauges.Count;
        }

        /// <summary>
        /// Forwards the tree selection to the view model unchanged.
        /// </summary>
        private void MeasurementTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            (this.DataContext as MainViewModel).MeasurementTreeSelection = e.NewValue;
        }

        /// <summary>
        /// The null-conditional skips the command when no view model is bound yet.
        /// </summary>
        private void GaugeSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (this.DataContext as MainViewModel)?.GaugeSourceChangedCommand.Execute(null);
        }
    }
}
