/*
 * Lets a user sign in with an email and password, then activates the first license found for that
 * account and closes. The window is its own DataContext, so the XAML binds to LoginEmail,
 * LoginPassword and LoginCommand. The command runs sign-in, license lookup and activation in that
 * order. The caller reads IsSaved after the window closes to learn whether the activation step was
 * reached. Exceptions from any step go to HandleException along with this class and method name.
 */
using Ixviro.Common;
using Ixviro.SoftwareLog;
using Ixviro.Wrappers;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace Ixviro.Views
{
    /// <summary>
    /// Interaction logic for ActivateLicenseView.xaml
    /// </summary>
    public partial class ActivateLicenseView : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given property name only when a handler is attached, so
        /// an unobserved window never invokes a null delegate.
        /// </summary>
        void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        string _LoginEmail;
        public string LoginEmail
        {
            get
            {
                return _LoginEmail;
            }
            set
            {
                if (_LoginEmail != value)
                {
                    _LoginEmail = value;
                    OnPropertyChanged("LoginEmail");
                }
            }
        }

        string _LoginPassword;
        public string LoginPassword
        {
            get
            {
                return _LoginPassword;
            }
            set
            {
                if (_LoginPassword != value)
                {
                    _LoginPassword = value;
                    OnPropertyChanged("LoginPassword");
                }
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

        RelayCommand _LoginCommand;
        public ICommand LoginCommand
        {
            get
            {
                if (_LoginCommand == null)
                {
                    // The command is created on the first get and cached, so every binding
                    // receives the same instance.
                    _LoginCommand = new RelayCommand(p => ExecuteLoginCommand(p));
                }
                return _LoginCommand;
            }
        }

        private void ExecuteLoginCommand(object p)
        {
            try
            {
                // A non-blank return is an error message to show the user; a null or blank return
                // means sign-in succeeded and the flow continues.
                var licenseUserLoginResult = CryptlexWrapper.LoginUser(LoginEmail, LoginPassword);

                if (!string.IsNullOrWhiteSpace(licenseUserLoginResult))
                {
                    WPFCustomMessageBox.CustomMessageBox.Show(licenseUserLoginResult, "Validate", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var licenses = CryptlexWrapper.GetLicenses();

                // With no licenses the window stays open, no message is shown and IsSaved keeps
                // its value.
                if (licenses.Any())
                {
                    // Only the first license's key is activated; any further licenses are ignored.
                    var key = licenses.FirstOrDefault().key;
                    var licenseActivateResult = CryptlexWrapper.ActivateLicense(key);

                    // The window closes with IsSaved true whatever ActivateLicense returned.
                    IsSaved = true;

                    Close();
                }
            }
            catch (Exception ex)
            {
                // Frame 0 of a fresh StackTrace is the current method, so the log records this
                // method's name.
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, (new StackTrace()).GetFrame(0).GetMethod().Name);
            }
        }

        public ActivateLicenseView()
        {
            try
            {
                InitializeComponent();
                // Pointing DataContext at the window itself lets the XAML bindings resolve against
                // the properties declared here.
                this.DataContext = this;
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, (new StackTrace()).GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Closes without touching IsSaved, so it stays false unless the login flow completed.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
