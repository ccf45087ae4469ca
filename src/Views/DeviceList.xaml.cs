/*
 * Shows a modal window with two lists of BLE devices and moves single devices between them:
 * CompleteBleDevices holds the ones not chosen and BleDevices the chosen ones. Both collections
 * start empty; their public setters let them be replaced, and each set raises PropertyChanged so
 * bound lists switch to the new collection. The two selection properties hold the item picked in
 * each list, and the add and remove buttons move that item across. IsSaved is set true by one
 * button and false by the other just before the window closes, telling a confirmed choice from a
 * cancelled one.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using Ixviro.SoftwareLog;
using Windows_BLE;

namespace Ixviro.Views
{
    /// <summary>
    /// Interaction logic for DeviceList.xaml
    /// </summary>
    public partial class DeviceList : Window, INotifyPropertyChanged
    {
        #region Property: CompleteBleDevices (member: _CompleteBleDevices)
        /// <summary>
        /// Devices available to add; a device moved into BleDevices is taken out of here and comes
        /// back when removed.
        /// </summary>
        private ObservableCollection<BLEDevice> _CompleteBleDevices;
        public ObservableCollection<BLEDevice> CompleteBleDevices
        {
            get
            {
                return _CompleteBleDevices;
            }
            set
            {
                if (_CompleteBleDevices != value)
                {
                    _CompleteBleDevices = value;
                    OnPropertyChanged("CompleteBleDevices");
                }
            }
        }
        #endregion

        #region Property: SelectedCompleteBleDevice (member: _SelectedCompleteBleDevice)
        /// <summary>
        /// Read by BtnAddDevice_Click; null means nothing to move, and the click is ignored.
        /// </summary>
        private BLEDevice _SelectedCompleteBleDevice;
        public BLEDevice SelectedCompleteBleDevice
        {
            get
            {
                return _SelectedCompleteBleDevice;
            }
            set
            {
                if (_SelectedCompleteBleDevice != value)
                {
                    _SelectedCompleteBleDevice = value;
                    OnPropertyChanged("SelectedCompleteBleDevice");
                }
            }
        }
        #endregion

        #region Property: BleDevices (member: _BleDevices)
        private ObservableCollection<BLEDevice> _BleDevices;
        public ObservableCollection<BLEDevice> BleDevices
        {
            get
            {
                return _BleDevices;
            }
            set
            {
                if (_BleDevices != value)
                {
                    _BleDevices = value;
                    OnPropertyChanged("BleDevices");
                }
            }
        }
        #endregion

        #region Property: SelectedBleDevice (member: _SelectedBleDevice)
        /// <summary>
        /// Read by BtnRemoveDevice_Click; null makes that click do nothing.
        /// </summary>
        private BLEDevice _SelectedBleDevice;
        public BLEDevice SelectedBleDevice
        {
            get
            {
                return _SelectedBleDevice;
            }
            set
            {
                if (_SelectedBleDevice != value)
                {
                    _SelectedBleDevice = value;
                    OnPropertyChanged("SelectedBleDevice");
                }
            }
        }
        #endregion

        #region Property: IsSaved (member: _IsSaved)
        /// <summary>
        /// Starts false, so closing the window through its frame leaves it false, just as the
        /// cancel button does.
        /// </summary>
        private bool _IsSaved;
        public bool IsSaved
        {
            get
            {
                return _IsSaved;
            }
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

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public DeviceList()
        {
            try
            {
                InitializeComponent();
                this.DataContext = this;

                // Created here so the add and remove handlers find collections to work on as soon
                // as the window exists.
                BleDevices = new ObservableCollection<BLEDevice>();
                CompleteBleDevices = new ObservableCollection<BLEDevice>();
            }
            catch (Exception ex)
            {
                HandleException.FoundException(
                    ex,
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name,
                    true, true);
            }
        }

        #region UI Events

        /// <summary>
        /// Confirms the choice: the flag is set before closing so it is already in place once the
        /// window has closed.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.IsSaved = true;
                this.Close();
            }
            catch (Exception ex)
            {
                HandleException.FoundException(
                    ex,
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name,
                    true, true); ;
            }
        }

        /// <summary>
        /// Sets false explicitly, which also undoes an earlier true.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                this.IsSaved = false;
                this.Close();
            }
            catch (Exception ex)
            {
                HandleException.FoundException(
                    ex,
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name,
                    true, true);
            }
        }
        #endregion

        /// <summary>
        /// Nothing runs on load; the lists keep whatever they held when the window opened.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HandleException.FoundException(
                    ex,
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name,
                    true, true);
            }
        }

        private void BtnAddDevice_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedCompleteBleDevice == null) return;
            // Adding before removing matters: both calls read the selection property, and if
            // removing the item from its bound list clears that selection, a read after the
            // removal would give null.
            BleDevices.Add(SelectedCompleteBleDevice);
            CompleteBleDevices.Remove(SelectedCompleteBleDevice);
        }

        private void BtnRemoveDevice_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedBleDevice == null) return;
            // Mirrors the add path, in the same order for the same reason.
            CompleteBleDevices.Add(SelectedBleDevice);
            BleDevices.Remove(SelectedBleDevice);
        }
    }
}
