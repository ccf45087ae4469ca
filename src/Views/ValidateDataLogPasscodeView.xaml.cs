/*
 * Asks for a four-digit passcode and keeps the save button state and an error text in step with
 * what is typed. The PasswordBox handlers copy its content into EnteredPassword, whose setter
 * reruns SetIsSavedEnabled, so IsSaveEnabled and ValidationError are recomputed on every change.
 * The constructor runs the check once, so the window opens with saving disabled and a prompt
 * shown. OK and Cancel set IsSaved to true or false and close.
 */
using Ixviro.Common;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ixviro.Views
{
    /// <summary>
    /// Interaction logic for ValidateDataLogPasscodeView.xaml
    /// </summary>
    public partial class ValidateDataLogPasscodeView : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        bool _IsSaved;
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

        string _EnteredPassword;
        public string EnteredPassword
        {
            get
            {
                return _EnteredPassword;
            }
            set
            {
                if (_EnteredPassword != value)
                {
                    _EnteredPassword = value;
                    OnPropertyChanged("EnteredPassword");

                    // Validation runs only on a real change; assigning the same string again skips
                    // it.
                    SetIsSavedEnabled();
                }
            }
        }

        string _ConfirmPassword;
        public string ConfirmPassword
        {
            get
            {
                return _ConfirmPassword;
            }
            set
            {
                if (_ConfirmPassword != value)
                {
                    _ConfirmPassword = value;
                    OnPropertyChanged("ConfirmPassword");

                    // This also triggers revalidation, but the check itself looks only at
                    // EnteredPassword.
                    SetIsSavedEnabled();
                }
            }
        }

        /// <summary>
        /// Resets both outputs first, then reports only the first failing rule, in order: empty,
        /// not numeric, wrong length. For example, null or "  " gives "Enter Passcode", "12a4"
        /// gives the digits message, and "123" or "12345" gives the length message. "0042" passes,
        /// enables save and leaves ValidationError empty.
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
            else IsSaveEnabled = true;
        }

        bool _IsSaveEnabled;
        public bool IsSaveEnabled
        {
            get
            {
                return _IsSaveEnabled;
            }
            set
            {
                if (_IsSaveEnabled != value)
                {
                    _IsSaveEnabled = value;
                    OnPropertyChanged("IsSaveEnabled");
                }
            }
        }

        string _ValidationError;
        public string ValidationError
        {
            get
            {
                return _ValidationError;
            }
            set
            {
                if (_ValidationError != value)
                {
                    _ValidationError = value;
                    OnPropertyChanged("ValidationError");
                }
            }
        }

        public ValidateDataLogPasscodeView()
        {
            InitializeComponent();
            this.DataContext = this;

            // EnteredPassword is still null here, so the window opens showing "Enter Passcode"
            // with saving disabled.
            SetIsSavedEnabled();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            IsSaved = true;
            this.Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            IsSaved = false;
            this.Close();
        }

        private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            var passwordBox = sender as PasswordBox;
            // Once the box already holds four or more characters, the key event is marked handled.
            if (passwordBox.Password.Length >= 4)
            {
                e.Handled = true;
            }
        }

        private void PasswordBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // When Globals.NumberRegex matches the typed text, the input is marked handled and
            // that text does not reach the box.
            e.Handled = Globals.NumberRegex.IsMatch(e.Text);
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password is not a dependency property and cannot be bound, so the value
            // is pushed into EnteredPassword here, which triggers validation.
            EnteredPassword = ((PasswordBox)sender).Password;
        }
    }
}
