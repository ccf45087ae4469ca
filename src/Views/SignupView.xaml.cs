/*
 * Collects customer and card details into a request object bound to the window and checks that
 * each required field is filled in. It then passes the request to StripeWrapper.Initialize and
 * shows the returned message. Initialize returns a pair: the first item tells success from
 * failure, and the second is the text to display. Save closes the window after either outcome, and
 * Cancel closes with IsSaved false. Exceptions are logged and leave the window open.
 */
using Ixviro.Models;
using Ixviro.SoftwareLog;
using Ixviro.Wrappers;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows;

namespace Ixviro.Views
{
    /// <summary>
    /// Interaction logic for SignupView.xaml
    /// </summary>
    public partial class SignupView : Window, INotifyPropertyChanged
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

        StripeSignupRequest _StripeSignupRequest;
        public StripeSignupRequest StripeSignupRequest
        {
            get
            {
                return _StripeSignupRequest;
            }
            set
            {
                if (_StripeSignupRequest != value)
                {
                    _StripeSignupRequest = value;
                    OnPropertyChanged("StripeSignupRequest");
                }
            }
        }

        public SignupView()
        {
            try
            {
                InitializeComponent();
                this.DataContext = this;

                // Assigned after DataContext is set, so the setter's notification connects the
                // form bindings to this request.
                StripeSignupRequest = new StripeSignupRequest();
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, (new StackTrace()).GetFrame(0).GetMethod().Name);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checks run in field order and stop at the first blank one, so each click shows
                // at most one message. For example, a blank name together with a blank email
                // reports only the name. Only emptiness is tested here; the format of the card
                // number, expiry month, expiry year and CVC is not checked.
                if (string.IsNullOrWhiteSpace(StripeSignupRequest.CustomerName))
                {
                    MessageBox.Show("You must enter user name", "Enter user name", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (string.IsNullOrWhiteSpace(StripeSignupRequest.CustomerEmail))
                {
                    MessageBox.Show("You must enter user email", "Enter user email", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (string.IsNullOrWhiteSpace(StripeSignupRequest.CardNumber))
                {
                    MessageBox.Show("You must enter card number", "Enter card number", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (string.IsNullOrWhiteSpace(StripeSignupRequest.CardExpMonth))
                {
                    MessageBox.Show("You must enter card expiry month", "Enter card expiry month", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (string.IsNullOrWhiteSpace(StripeSignupRequest.CardExpYear))
                {
                    MessageBox.Show("You must enter card expiry year", "Enter card expiry year", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (string.IsNullOrWhiteSpace(StripeSignupRequest.CardCvc))
                {
                    MessageBox.Show("You must enter card CVC number", "Enter card CVC number", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var signupResponse = StripeWrapper.Initialize(StripeSignupRequest);

                // Item1 false shows Item2 as a warning and true shows it as a success notice; in
                // both cases Item2 is the text displayed.
                if (!signupResponse.Item1)
                {
                    WPFCustomMessageBox.CustomMessageBox.Show(signupResponse.Item2, "Alert!", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    WPFCustomMessageBox.CustomMessageBox.Show(signupResponse.Item2, "Success!", MessageBoxButton.OK, MessageBoxImage.Information);
                }

                // Runs after both outcomes, so IsSaved true only means Initialize returned a
                // response, not that signup succeeded.
                IsSaved = true;
                this.Close();
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, (new StackTrace()).GetFrame(0).GetMethod().Name);
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cancel path: IsSaved is set false explicitly before closing.
                IsSaved = false;

                this.Close();
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, (new StackTrace()).GetFrame(0).GetMethod().Name);
            }
        }
    }
}
