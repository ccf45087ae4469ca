using System;
using System.Reflection;
using System.Threading;
using Cryptlex;
using Ixviro.Models;
using Ixviro.ViewModels;
using Ixviro.Wrappers;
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
            var timer = (Timer)typeof(SettingsViewModel).GetField("ValidateLicenseTimer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(settings);
            using (var stopped = new ManualResetEvent(false))
            {
                timer.Dispose(stopped);
                stopped.WaitOne(5000);
            }

            Assert.False(main.IsLicenseActive);
        }

        [Fact]
        public void CryptlexLoginActivationAndDeactivationAreRefused()
        {
            Assert.Equal("Incorrect email or password.", CryptlexWrapper.LoginUser("user@example.com", "secret"));
            Assert.Throws<LexActivatorException>(() => CryptlexWrapper.ActivateLicense("AAAA-BBBB-CCCC"));
            Assert.Equal(Tuple.Create(false, "License deactivation failed"), CryptlexWrapper.DeactivateLicense());
        }
    }
}
