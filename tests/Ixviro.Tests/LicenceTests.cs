/*
 * Checks that building a SettingsViewModel leads its licence-validation timer to set
 * IsLicenseActive to false on the globally registered main view model.
 */
using System.Reflection;
using System.Threading;
using Ixviro.Models;
using Ixviro.ViewModels;
using Xunit;

namespace Ixviro.Tests
{
    [Collection("BasePath")]
    public class LicenceTests
    {
        [Fact]
        public void SettingsStartMarksTheCryptlexLicenceInactive()
        {
            var main = ViewModelSupport.MainViewModel(new Settings());
            main.IsLicenseActive = true;

            var settings = new SettingsViewModel();
            // The timer is private, so it is read by reflection. Timer.Dispose(WaitHandle) signals
            // once callbacks already queued have completed, so the assert sees their effect. The
            // wait gives up after 5000 ms.
            var timer = (Timer)typeof(SettingsViewModel).GetField("ValidateLicenseTimer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(settings);
            using (var stopped = new ManualResetEvent(false))
            {
                timer.Dispose(stopped);
                stopped.WaitOne(5000);
            }

            Assert.False(main.IsLicenseActive);
        }
    }
}
