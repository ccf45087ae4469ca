/*
 * Lists scanned Bluetooth devices, lets the user pick some, checks each pick against the
 * activation codes in settings, and then asks the shared MainViewModel to connect them.
 * ConnectDevices does the selection-count check, the eight-sensor limit and the code checks, then
 * locks the list, stops scanning and calls ConnectToIndices. As connected devices are added to
 * MainViewModel.bleDevices, BleDevices_CollectionChanged marks matching rows, gives each new
 * device a display name from its saved gauge, and attaches it to a panel. When the manager reports
 * that all devices are connected, the window re-checks SY2/SY3 devices, closes any that fail, and
 * then closes itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using FontAwesome.WPF;
using Ixviro.ViewModels;
using Windows_BLE;

namespace Ixviro.Views
{
    /// <summary>
    /// Interaction logic for FormScanWPF.xaml
    /// </summary>
    public partial class FormScanWPF : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Shared view model passed in by the caller; this window subscribes to two of its events
        /// and must unsubscribe, or the handlers keep this window alive.
        /// </summary>
        public MainViewModel MainViewModel { get; set; }
        /// <summary>
        /// Rows shown in deviceListBox. ConnectDevices indexes this list by a row's position in
        /// deviceListBox.Items, so the list box must show these rows in this same order.
        /// </summary>
        private ObservableCollection<ScanedDevice> _deviceNameList = new ObservableCollection<ScanedDevice>();
        public ObservableCollection<ScanedDevice> deviceNameList
        {
            get { return _deviceNameList; }
            set
            {
                _deviceNameList = value;
                OnPropertyChanged("deviceNameList");
            }
        }

        public FormScanWPF(MainViewModel p_MainViewModel)
        {
            InitializeComponent();

            this.DataContext = this;

            MainViewModel = p_MainViewModel;
            // Both subscriptions go to objects that outlive the window. They are removed in
            // RemoveHandlers, either on close or once all devices are connected.
            MainViewModel.bleDevices.CollectionChanged += BleDevices_CollectionChanged;
            MainViewModel.SelectedBleManager.AllDeviceConnectedCallback += SelectedBleManager_AllDeviceConnectedCallback;
            Closed += (s, e) => { if (deviceListBox.IsEnabled) RemoveHandlers(); }; // a window that started connecting keeps them until its devices are connected
        }

        /// <summary>
        /// Unsubscribing a handler that is no longer attached does nothing, so calling this from
        /// both the Closed handler and the all-connected callback is harmless.
        /// </summary>
        private void RemoveHandlers()
        {
            MainViewModel.bleDevices.CollectionChanged -= BleDevices_CollectionChanged;
            MainViewModel.SelectedBleManager.AllDeviceConnectedCallback -= SelectedBleManager_AllDeviceConnectedCallback;
        }

        private void SelectedBleManager_AllDeviceConnectedCallback()
        {
            // Invoke is synchronous: the thread that raised the callback waits until this body,
            // including the modal error box, has finished on the UI thread.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                  new System.Action(
                                                  () =>
                                                  {
                                                      // Detached first, so the CollectionChanged handler
                                                      // does not run for devices closed further down.
                                                      RemoveHandlers();
                                                      bool okay = true;
                                                      List<String> codes = new List<string>();
                                                      // Codes of every stored activation; a device passes
                                                      // only if its derived string is one of these.
                                                      foreach (var activation in Common.Globals.MainViewModel.Settings.Activations)
                                                      {
                                                          codes.Add(activation.Code);
                                                      }
                                                      String selected = "";
                                                        var sys_list = new List<BLEDevice>();
                                                      foreach (var device in MainViewModel.bleDevices)
                                                      {
                                                          String name = device.deviceName;
                                                          // Only devices whose name contains SY3 or SY2 are
                                                          // renamed and checked here; all others pass
                                                          // untouched.
                                                          if (name.Contains("SY3") || name.Contains("SY2"))
                                                          {
                                                              // The last four characters of the serial string
                                                              // become the name suffix. A serial ending in 12345
                                                              // gives 2345, so an SY3 device is renamed
                                                              // SY308-2345. A name containing both SY3 and SY2
                                                              // takes the second branch and becomes SY289-.
                                                              String shortSerialNumber = device.serialNumberString.Substring(device.serialNumberString.Length - 4);
                                                          
                                                              if (name.Contains("SY3"))
                                                              {
                                                                  name = "SY308-" + shortSerialNumber;
                                                              }
                                                              if (name.Contains("SY2"))
                                                              {
                                                                  name = "SY289-" + shortSerialNumber;
                                                              }
                                                              
                                                              device.deviceName = name;
                                                              // Characters 2, 4, 3 and 0 of the last five serial
                                                              // characters are used in that order. For a serial
                                                              // ending in 12345 this picks 3, 5, 4, 1; each is
                                                              // mapped through mapAChar and the results are
                                                              // joined.
                                                              String serialNumber = device.serialNumberString.Substring(device.serialNumberString.Length - 5);
                                                              char[] serialNumberArray = serialNumber.ToCharArray();
                                                              char[] mapCharArray = { serialNumberArray[2], serialNumberArray[4], serialNumberArray[3], serialNumberArray[0] };
                                                              string decodedString = "";
                                                              for (int i = 0; i < 4; i++)
                                                              {
                                                                  decodedString += mapAChar(mapCharArray[i]);
                                                              }

                                                              // A failing device is queued for closing. selected
                                                              // keeps only the name of the last failing device,
                                                              // and that name is the one the message shows.
                                                              if (!codes.Contains(decodedString))
                                                              {
                                                                  okay = false;
                                                                  selected = name;
                                                                    sys_list.Add(device);
                                                              }                                                            
                                                          }
                                                      }
                                                      if (!okay)
                                                      {
                                                            foreach(var device in sys_list)
                                                            {
                                                             // Every failing SY device is closed through the view
                                                             // model before the message appears, using the flag
                                                             // values shown.
                                                             MainViewModel.ExecuteCloseDeviceCommand(device, false, false, true);
                                                            }

                                                          WPFCustomMessageBox.CustomMessageBox.Show(selected + " is not a compatible device, please contact Ixviro for more information", "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                                                      }
                                                      // The window closes whether or not any device
                                                      // failed.
                                                      this.Close();
                                                  }));

        }

        /// <summary>
        /// This runs on any change to bleDevices, not only additions. The first pass sets
        /// IsConnected on every row whose Name equals a connected device's deviceName; it only ever
        /// sets the flag to true.
        /// </summary>
        private void BleDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The saved gauges are loaded again on every change and are used to name the new
            // devices.
            ObservableCollection<Models.Gauge> gauges = Models.Gauge.Get();
            foreach (var device in MainViewModel.bleDevices)
            {
                var row = deviceNameList.FirstOrDefault(x => x.Name == device.deviceName);

                if (row != null) row.IsConnected = true;
            }

            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    BLEDevice dev = (item as BLEDevice);
                    if (dev != null)
                    {
                        // A saved gauge matches a device by address. Its non-blank GaugeName
                        // becomes the display name; otherwise, or when no gauge matches, the
                        // display name is the device name.
                        Models.Gauge gauge = gauges.Where(x => x.DeviceAddress == dev.deviceAddress).FirstOrDefault();
                        if (gauge != null)
                        {
                            if (!String.IsNullOrWhiteSpace(gauge.GaugeName))
                            {
                                dev.displayName = gauge.GaugeName;
                            }
                            else
                            {
                                dev.displayName = dev.deviceName;
                            }

                        }
                        else
                        {
                            dev.displayName = dev.deviceName;
                        }
                        // Each newly added device is attached to a panel right away.
                        MainViewModel.AutoConnectDeviceToPanel(dev);
                    }
                }
            }
        }
    

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        /// <summary>
        /// Runs all checks before anything changes. Any failure shows a message and returns with
        /// the list still enabled and the scan still running.
        /// </summary>
        private void ConnectDevices()
        {


            if (deviceListBox.SelectedItems.Count == 0)
            {
                WPFCustomMessageBox.CustomMessageBox.Show("Select the device(s) you want to connect.", "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }


            // At most eight sensors may be connected at once. With 3 connected and 6 selected, 9
            // is over 8, so the call is refused and the message says to select no more than |3 −
            // 8| = 5.
            if (this.deviceListBox.SelectedItems.Count + MainViewModel.SelectedBleManager.connectedSensorCount > 8)
            {
                WPFCustomMessageBox.CustomMessageBox.Show("Selected device number exceeding connection limit. Select no more than " + Math.Abs(MainViewModel.SelectedBleManager.connectedSensorCount - 8) + " devices to continue", "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            bool okay = true;
            List<String> codes = new List<string>();
            foreach (var activation in Common.Globals.MainViewModel.Settings.Activations)
            {
                codes.Add(activation.Code);
            }
            String selected = "";
            // A name can match more than one of the branches below, and it must pass each branch
            // it matches. The first failure breaks out of the loop.
            foreach (Object selectedItem in this.deviceListBox.SelectedItems)
            {
                int index = this.deviceListBox.Items.IndexOf(selectedItem);


                String name = deviceNameList[index].Name;
                bool isLoadCell = deviceNameList[index].IsLoadCell;

                if (name.Contains("Bosch") || name.Contains("GLM") || (name.Contains("DISTO")))
                {

                    // For Bosch, GLM or DISTO names, the last four characters of the name are
                    // mapped in their own order.
                    String serialNumber = name.Substring(name.Length - 4);
                    char[] serialNumberArray = serialNumber.ToCharArray();

                    string decodedString = "";
                    for (int i = 0; i < 4; i++)
                    {
                        decodedString += mapAChar(serialNumberArray[i]);
                    }

                    if (!codes.Contains(decodedString))
                    {
                        okay = false;
                        selected = name;
                        break;
                    }
                }
                if (name.Contains("DWL"))
                {

                    // For DWL names, the last eight characters are used at positions 7, 1, 4, 6,
                    // 3. A name ending in ABCDEFGH gives H, B, E, G, D, and those five characters
                    // are mapped and joined.
                    String serialNumber = name.Substring(name.Length - 8);
                    char[] serialNumberArray = serialNumber.ToCharArray();
                    char[] mapCharArray = { serialNumberArray[7], serialNumberArray[1], serialNumberArray[4], serialNumberArray[6], serialNumberArray[3] };
                    string decodedString = "";
                    for (int i = 0; i < 5; i++)
                    {
                        decodedString += mapAChar(mapCharArray[i]);
                    }


                    if (!codes.Contains(decodedString))
                    {
                        okay = false;
                        selected = name;
                        break;
                    }
                }
                if (isLoadCell)
                {
                    // For load cells, the last four characters of the name are used at positions
                    // 3, 1, 0, 2, so a name ending in WXYZ gives Z, X, W, Y.
                    String serialNumber = name.Substring(name.Length - 4);
                    char[] serialNumberArray = serialNumber.ToCharArray();
                    char[] mapCharArray = { serialNumberArray[3], serialNumberArray[1], serialNumberArray[0], serialNumberArray[2] };
                    string decodedString = "";
                    for (int i = 0; i < 4; i++)
                    {
                        decodedString += mapAChar(mapCharArray[i]);
                    }


                    if (!codes.Contains(decodedString))
                    {
                        okay = false;
                        selected = name;
                        break;
                    }
                }



            }
            // One failing device blocks the whole selection; nothing is connected.
            if (!okay)
            {
                WPFCustomMessageBox.CustomMessageBox.Show(selected + " is not a compatible device, please contact Ixviro for more information", "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // From here the window is in its connecting state. Because deviceListBox is disabled,
            // the Closed handler leaves the event handlers in place until the all-connected
            // callback removes them.
            this.button1.IsEnabled = false;
            List<int> selectedIndexList = new List<int>();
            this.picIndicator.Visibility = Visibility.Visible;
            // Indices are taken from the list box positions, matching how the view model is
            // expected to address its scan results.
            foreach (Object selectedItem in this.deviceListBox.SelectedItems)
                selectedIndexList.Add(this.deviceListBox.Items.IndexOf(selectedItem));


            this.title.Text = "CONNECTING DEVICES";
            this.deviceListBox.IsEnabled = false;


            // Scanning stops before connecting begins.
            MainViewModel.SelectedBleManager.BLEScanStop();


            MainViewModel.ConnectToIndices(selectedIndexList.ToArray(), this.deviceListBox.SelectedItems.Count);



        }
        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            ConnectDevices();
        }

        /// <summary>
        /// Closes without connecting. If connecting has already started, the handlers stay
        /// attached, so the all-connected callback can still run afterwards.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The connect button is enabled as soon as something is selected. Clearing the selection
        /// does not disable it again here; ConnectDevices rejects an empty selection itself.
        /// </summary>
        private void deviceListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (this.deviceListBox.SelectedItems.Count > 0)
            {
                this.button1.IsEnabled = true;
            }
        }
        /// <summary>
        /// Maps one character to a fixed short string, and the check joins these strings for each
        /// chosen character. Characters outside the listed cases, such as lowercase letters, all
        /// map to the default string.
        /// </summary>
        private string mapAChar(char aChar)
        {
            switch (aChar)
            {
                case '0': return "CU8";
                case '1': return "TA";
                case '2': return "0P";
                case '3': return "NR";
                case '4': return "3T2";
                case '5': return "VH";
                case '6': return "IK8";
                case '7': return "EQ";
                case '8': return "R94";
                case '9': return "PEW";
                case 'A': return "9IE";
                case 'B': return "27Y";
                case 'C': return "LS";
                case 'D': return "Y2";
                case 'E': return "1A";
                case 'F': return "P0";
                case 'G': return "13";
                case 'H': return "81";
                case 'I': return "F1";
                case 'J': return "5K";
                case 'K': return "RW2";
                case 'L': return "NT";
                case 'M': return "1PO";
                case 'N': return "62";
                case 'O': return "6D";
                case 'P': return "2U";
                case 'Q': return "L3";
                case 'R': return "CR2";
                case 'S': return "L5T";
                case 'T': return "SW";
                case 'U': return "8Q";
                case 'V': return "3J7";
                case 'W': return "2M";
                case 'Y': return "FW";
                case 'Z': return "4RS";
                default: return "AE";
            }
        }

        /// <summary>
        /// Selects every row and connects them, so the eight-sensor limit and the code checks apply
        /// to the whole list.
        /// </summary>
        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            deviceListBox.SelectAll();   
            ConnectDevices();
        }
    }
}
