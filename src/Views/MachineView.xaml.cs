/*
 * A dialog that edits one Machine and its front image and saves it, reporting through IsSaved
 * whether the user saved or cancelled. The constructor binds the window to itself and starts with
 * a new Machine, which is inserted on save because its Id is 0; a Machine with a non-zero Id is
 * updated instead. The front image is stored as a byte array taken from a chosen JPG file or from
 * one photo captured in a CameraView dialog, and it can be cleared.
 */
using Ixviro.Models;
using Ixviro.SoftwareLog;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Ixviro.Views
{
    /// <summary>
    /// Interaction logic for MachineView.xaml
    /// </summary>
    public partial class MachineView : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }


        /// <summary>
        /// Starts true, which the view binds to for the first focus.
        /// </summary>
        private bool _InitialFocused = true;
        public MachineView()
        {
            try
            {
                InitializeComponent();
                this.DataContext = this;
                Machine = new Machine();
            }
            catch (Exception ex)
            {
                ex.FoundException(
                    System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        /// <summary>
        /// Setting the value it already holds first sets it to false and notifies, then sets it
        /// back and notifies again. Bindings therefore see a change even when, for example, true is
        /// assigned over true.
        /// </summary>
        public bool InitialFocused
        {
            get { return _InitialFocused; }
            set
            {
                if (_InitialFocused == value)
                {
                    _InitialFocused = false;
                    OnPropertyChanged("InitialFocused");
                }
                _InitialFocused = value;
                OnPropertyChanged("InitialFocused");
            }
        }

        bool _IsSaved;
        /// <summary>
        /// Gets or sets the value of _IsSaved
        /// </summary>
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

        Machine _Machine;
        /// <summary>
        /// Gets or sets the value of _Machine
        /// </summary>
        public Machine Machine
        {
            get
            {
                return _Machine;
            }
            set
            {
                if (_Machine != value)
                {
                    _Machine = value;
                    OnPropertyChanged("Machine");
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A non-empty validation message stops the save and leaves the dialog open.
                string validationResult = Machine.ValidateMachine();
                if (!String.IsNullOrWhiteSpace(validationResult))
                {
                    WPFCustomMessageBox.CustomMessageBox.Show(validationResult, "Validation error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Id 0 marks a machine that is not yet stored.
                if (Machine.Id == 0)
                {
                    Machine.Insert();
                }
                else
                {
                    Machine.Update();
                }

                // IsSaved is set true only after the insert or update returns; an exception skips
                // it and leaves the window open.
                this.IsSaved = true;
                this.Close();
            }
            catch (Exception ex)
            {
                ex.FoundException(
                   System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                   new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                this.IsSaved = false;
                this.Close();
            }
            catch (Exception ex)
            {
                ex.FoundException(
                   System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                   new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }


        /// <summary>
        /// Holds the last camera dialog opened by Capture_Click.
        /// </summary>
        public volatile IncidentSystem.Views.CameraView view;
        private void Select_Click(object sender, RoutedEventArgs e)
        {

            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            // Only .jpg files are offered.
            dialog.Filter = "Image Files (*.jpg)|*.jpg";
            System.Windows.Forms.DialogResult result = dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // The image is converted to bytes inside the using block, so the loaded Image is
                // disposed once FrontImage holds its bytes.
                using (var image = System.Drawing.Image.FromFile(dialog.FileName))
                    Machine.MachineImage.FrontImage = Common.Globals.imageToByteArray(image);
            }
        }

        private void Capture_Click(object sender, RoutedEventArgs e)
        {
            view = new IncidentSystem.Views.CameraView();
            // The camera dialog allows a single capture, and ShowDialog blocks until it closes.
            view.MaxCaptureAllowed = 1;
            view.ShowDialog();

            var selectedImages = view.CapturedImages.Where(x => x.IsSelected).ToList();
            // If no captured image is selected, the current front image is left unchanged;
            // otherwise the first selected image replaces it.
            if (selectedImages.Count > 0)
            {

                Machine.MachineImage.FrontImage = Common.Globals.imageToByteArray(view.CapturedImages.Where(x => x.IsSelected).First().Image);
            }
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the byte array removes the front image from the machine.
            Machine.MachineImage.FrontImage = null;
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // The window is dragged only while the left button is held as the mouse moves over the
            // grid.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                  new System.Action(
            () =>
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                    DragMove();
            }));
        }
    }
}
