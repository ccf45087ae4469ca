/*
 * A small window that shows a bound message and closes itself about two seconds after it is built,
 * or sooner through its button. The constructor starts a DispatcherTimer whose first tick closes
 * the window, and the Closed handler stops that timer so it raises no further ticks. Any exception
 * goes to FoundException with the class and method names.
 */
using Ixviro.SoftwareLog;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace Ixviro.Views
{
    /// <summary>
    /// Interaction logic for AutoCloseMessageView.xaml
    /// </summary>
    public partial class AutoCloseMessageView : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
        /// <summary>
        /// The timer is created with the window and runs on its dispatcher, so Tick runs on the UI
        /// thread and may call Close directly.
        /// </summary>
        DispatcherTimer dispatcherTimer = new DispatcherTimer();
        public AutoCloseMessageView()
        {
            try
            {
                InitializeComponent();
                // The window is its own data context, so the XAML binds straight to Message.
                this.DataContext = this;
                dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                // The interval is two seconds (days, hours, minutes, seconds), so the message
                // stays up for about that long.
                dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 2);
                dispatcherTimer.Start();
                // Stopping here means a tick already queued after a manual close does not call
                // Close a second time.
                this.Closed += (s, e) => dispatcherTimer.Stop();
            }
            catch (Exception ex)
            {
                ex.FoundException(
                    System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                ex.FoundException(
                   System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                   new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        string _Message;
        /// <summary>
        /// Gets/Sets _Message
        /// </summary>
        public string Message
        {
            get
            {
                return _Message;
            }
            set
            {
                // Notifies only on a real change, so setting the same text again does not trigger
                // a binding update.
                if (_Message != value)
                {
                    _Message = value;
                    OnPropertyChanged("Message");
                }
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                ex.FoundException(
                   System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                   new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
    }
}
