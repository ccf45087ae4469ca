/*
 * Sets up process-wide state when the application object is built: it starts the Bugsnag WPF
 * client, records whether the app runs as a ClickOnce network deployment, and registers automatic
 * Entity Framework migrations. It then fixes one of two cultures for every thread and for WPF
 * element formatting, and switches shutdown to explicit. The dispatcher handler reports an
 * unhandled UI exception, logs it and marks it handled so the application keeps running.
 */
using System;
using System.Reflection;
using System.Data.Entity;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using Ixviro.DataContext;
using Ixviro.SoftwareLog;
using System.Deployment.Application;
using Ixviro.Common;

namespace Ixviro
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>    
    public partial class App : Application
    {
        public App()
        {
            Bugsnag.Clients.WPFClient.Start();
            
            try
            {
                // If reading the deployment state throws, the exception is logged and the flag
                // keeps its previous value.
                Globals.IsNetworkDeployed = ApplicationDeployment.IsNetworkDeployed;
            }
            catch(Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name, false, true);
            }
            
            // When a SqlServerCeContext is first used, pending migrations from the Configuration
            // class are applied to bring the schema to the latest version.
            Database.SetInitializer(
                new MigrateDatabaseToLatestVersion<SqlServerCeContext, Ixviro.Migrations.Configuration>());
            System.Windows.FrameworkCompatibilityPreferences.KeepTextBoxDisplaySynchronizedWithTextProperty = false;
                        
            CultureInfo ci = null;

            // Only the decimal separator decides the culture: a system using "," gets de-DE and
            // every other system gets en-US.
            if (Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator.Equals(","))
            {
                ci = new CultureInfo("de-DE");
            }
            else
            {
                ci = new CultureInfo("en-US");

            }
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;

            // Also applied as the default for threads created later, so they format numbers the
            // same way as the UI thread.
            CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentUICulture = ci;

            // WPF elements format bound values with their Language, which defaults to en-US, so
            // this override makes bindings use the chosen culture.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(
                    XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));           

            try
            {
                // The application then exits only on an explicit Shutdown call, such as the one in
                // MainWindow's Closing handler.
                App.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            }
            catch
            {

            }
            
        }

        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            Bugsnag.Clients.WPFClient.NotifyAsync(e.Exception);
            HandleException.FoundException(e.Exception, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name, true, true);
            e.Handled = true;
        }
    }
}
