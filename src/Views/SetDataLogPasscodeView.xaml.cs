/*
 * Collects a four-digit passcode and its confirmation in a window that binds to itself. Each
 * PasswordBox change copies its text into EnteredPassword or ConfirmPassword. Those setters re-run
 * SetIsSavedEnabled, so IsSaveEnabled and ValidationError keep up with the current pair. Key and
 * text-input handlers limit what can be typed. Save re-checks emptiness and match before setting
 * IsSaved and closing, and cancel sets IsSaved false and closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using Ixviro.Common;
using System.Windows.Input;


namespace Ixviro.Views
{
    /// <summary>
    /// Interaction logic for SetDataLogPasscodeView.xaml
    /// </summary>
    public partial class SetDataLogPasscodeView : Window, INotifyPropertyChanged
    {

        /// <summary>
        /// IsSaved records how the window was closed: it is true only from the save path and false
        /// from cancel.
        /// </summary>
        private bool _IsSaved;
        public bool IsSaved
        {
            set
            {
                if (_IsSaved != value)
                {
                    _IsSaved = value;
                    OnPropertyChanged("IsSaved");

                }
            }
            get
            {
                return _IsSaved;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public SetDataLogPasscodeView()
        {
            this.InitializeComponent();
            DataContext = this;
            // Running validation once here sets the starting state: with both passcodes null the
            // error reads 'Enter Passcode' and IsSaveEnabled is false.
            SetIsSavedEnabled();

        }

        private string _EnteredPassword;
        public string EnteredPassword
        {
            set
            {
                if (_EnteredPassword != value)
                {
                    _EnteredPassword = value;
                    OnPropertyChanged("EnteredPassword");
                    // Re-validating on every change keeps the save flag and the message in step
                    // with typing; ConfirmPassword does the same.
                    SetIsSavedEnabled();
                }
            }
            get
            {
                return _EnteredPassword;
            }
        }

        private string _ConfirmPassword;
        public string ConfirmPassword
        {
            set
            {
                if (_ConfirmPassword != value)
                {
                    _ConfirmPassword = value;
                    OnPropertyChanged("ConfirmPassword");
                    SetIsSavedEnabled();
                }
            }
            get
            {
                return _ConfirmPassword;
            }
        }

        /// <summary>
        /// Resets to disabled with no message, then checks in a fixed order and reports only the
        /// first failure: empty passcode, IsNumeric, a length of exactly 4, empty confirmation,
        /// then mismatch. For example, a numeric '123' stops at the 4-digit message. '1234' with
        /// confirmation '1243' stops at the mismatch message. Only '1234' with '1234' enables save.
        /// </summary>
        public void SetIsSavedEnabled()
        {
            IsSaveEnabled = false;
            ValidationError = "";

            if (string.IsNullOrWhiteSpace(EnteredPassword))
            {
                ValidationError = "Enter Passcode";
            }
            else if (!EnteredPassword.IsNumeric())
            {
                ValidationError = "Passcode must be of digits only";
            }
            else if (EnteredPassword.Length != 4)
            {
                ValidationError = "Passcode must be of 4-digits";
            }
            else if (string.IsNullOrWhiteSpace(ConfirmPassword))
            {
                ValidationError = "Enter Confirmation Passcode";
            }
            else if (EnteredPassword != ConfirmPassword)
            {
                ValidationError = "Confirmation Passcode does not match";
            }
            else
                IsSaveEnabled = true;



        }

        private bool _IsSaveEnabled;
        public bool IsSaveEnabled
        {
            set
            {
                if (_IsSaveEnabled != value)
                {
                    _IsSaveEnabled = value;
                    OnPropertyChanged("IsSaveEnabled");

                }
            }
            get
            {
                return _IsSaveEnabled;
            }
        }

        private string _ValidationError;
        public string ValidationError
        {
            set
            {
                if (_ValidationError != value)
                {
                    _ValidationError = value;
                    OnPropertyChanged("ValidationError");

                }
            }
            get
            {
                return _ValidationError;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // This handler repeats only the empty and mismatch checks; on success IsSaved is set
            // before Close, so it is already true once the window has closed.
            if (string.IsNullOrWhiteSpace(EnteredPassword))
            {
                WPFCustomMessageBox.CustomMessageBox.Show("Passcode can not be empty", "Empty Passcode", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else if (EnteredPassword != ConfirmPassword)
            {
                WPFCustomMessageBox.CustomMessageBox.Show("Confirmation passcode does not match", "Passcodes do not match", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                IsSaved = true;
                this.Close();
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            IsSaved = false;
            this.Close();
        }

        private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Tab always gets through so focus can still move; any other key is swallowed once the
            // box already holds four or more characters.
            if (e.Key != Key.Tab)
            {
                if (((PasswordBox)sender).Password.Length >= 4)
                {
                    e.Handled = true;
                }
            }
        }

        private void PasswordBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Text that matches Globals.NumberRegex is marked handled and never reaches the box;
            // text that does not match is inserted.
            e.Handled = Ixviro.Common.Globals.NumberRegex.IsMatch(e.Text);
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password is not a bindable property, so the value is pushed into
            // EnteredPassword by hand here, which also triggers validation.
            EnteredPassword = ((PasswordBox)sender).Password;
        }

        private void ConfirmPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ConfirmPassword = ((PasswordBox)sender).Password;
        }
    }
}
