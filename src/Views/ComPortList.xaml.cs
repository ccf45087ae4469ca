/*
 * Shows a window listing the serial ports that WMI reports through Win32_SerialPort, minus those
 * already open in the list given to the constructor, and lets the user pick one. The constructor
 * fills ComPorts once. The window is its own DataContext, so the bindable properties raise
 * PropertyChanged to refresh the XAML. OK closes only when a port is selected and sets IsSaved
 * true; Cancel sets it false. SelectedComPort and IsSaved hold the outcome once the window closes.
 * Exceptions in the constructor and handlers are passed to HandleException.FoundException instead
 * of propagating.
 */
using Ixviro.Models;
using Ixviro.SoftwareLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ixviro.Views
{
    /// <summary>
    /// Interaction logic for ComPortList.xaml
    /// </summary>
    public partial class ComPortList : Window, INotifyPropertyChanged
    {
        private ObservableCollection<ComPort> _ComPorts;
        private ComPort _SelectedComPort;
        private bool _IsSaved;

        #region Property

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when something has subscribed; with no subscriber, nothing
        /// happens.
        /// </summary>
        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        List<SerialPort> ConnectedSerialPorts { get; set; }
        public ComPortList(List<SerialPort> p_ConnectedSerialPorts)
        {
            try
            {

                InitializeComponent();
                // Bindings resolve against this window's own properties. Assigning ComPorts
                // afterwards goes through its setter, so the bound list is notified.
                DataContext = this;

                ConnectedSerialPorts = p_ConnectedSerialPorts;
                ComPorts = new ObservableCollection<ComPort>();

                ManagementObjectSearcher searcher =
                    new ManagementObjectSearcher("SELECT * FROM Win32_SerialPort");

                foreach (ManagementObject queryObj in searcher.Get())
                {
                    // Ports are matched by exact name, so an open port named "COM3" hides the WMI
                    // entry whose DeviceID is "COM3". If the passed list is null, Any throws, and
                    // the catch below handles it.
                    if (!ConnectedSerialPorts.Any(x => x.PortName == queryObj["DeviceID"].ToString()))
                    {
                        ComPorts.Add(new ComPort() { DeviceID = queryObj["DeviceID"].ToString(), Caption = queryObj["Caption"].ToString() });
                    }
                }
            }
            catch (Exception ep)
            {
                // An exception partway through the WMI loop leaves ComPorts holding only the ports
                // added before the failure.
                HandleException.FoundException(ep, MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        public ObservableCollection<ComPort> ComPorts
        {
            get { return _ComPorts; }
            set
            {
                // Compares by reference, so assigning the same collection again raises no
                // notification.
                if (_ComPorts != value)
                {
                    _ComPorts = value;
                    OnPropertyChanged("ComPorts");
                }
            }
        }
        public ComPort SelectedComPort
        {
            get { return _SelectedComPort; }
            set
            {
                // Notifies only on an actual change; setting the same port twice raises nothing.
                if (_SelectedComPort != value)
                {
                    _SelectedComPort = value;
                    OnPropertyChanged("SelectedComPort");
                }
            }
        }

        public bool IsSaved
        {
            get { return _IsSaved; }
            set
            {
                if (_IsSaved != value)
                {
                    _IsSaved = value;
                    OnPropertyChanged("IsSaved");
                }
            }
        }
        #endregion


        /// <summary>
        /// OK Button
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stops the window from closing with IsSaved true while no port is selected.
                if(SelectedComPort == null)
                {
                    WPFCustomMessageBox.CustomMessageBox.Show("Select a dongle first", "Dongle not selected", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                // IsSaved is set before Close, so it already holds the result when the window
                // finishes closing.
                IsSaved = true;
                this.Close();
            }
            catch (Exception ep)
            {
                HandleException.FoundException(ep, MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        /// <summary>
        /// cancel button
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // An explicit false marks the window as cancelled, even if a port was highlighted.
                IsSaved = false;
                Close();
            }
            catch (Exception ep)
            {
                HandleException.FoundException(ep, MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        /// <summary>
        /// Window loaded
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove must only run while the left button is down, otherwise WPF throws. This
            // check lets the user drag the window by its grid.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
    }
}
