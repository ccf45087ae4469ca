/*
 * Checks how the private scan callback decides, from each device's name and the load-cell flag
 * queued for it, whether the listed device counts as a load cell.
 */
using System.Linq;
using System.Reflection;
using Windows_BLE;
using Xunit;

namespace Ixviro.Tests
{
    public class ScanTests
    {
        [Fact]
        public void DeviceAdmittedByTheCrosbyServiceIsALoadCellUnderAnyName()
        {
            var manager = new BLEManager();
            foreach (var (name, crosbyService) in new[] { ("Crosby 7", true), ("BlueDial 01", false), ("850019 02", false) })
            {
                // as a scan fills its lists
                manager.addressList.Add("0" + manager.addressList.Count + " 11 22 33 44 55 ");
                manager.loadCellList.Add(crosbyService);
                // The callback is private and gets only the name. It runs after the address and
                // load-cell flag for that device are appended and before its address type.
                typeof(BLEManager).GetMethod("deviceListAddCallback", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(manager, new object[] { name });
                manager.addressTypeList.Add(0);
            }

            // "Crosby 7" with the service flag is a load cell and "BlueDial 01" without it is not.
            // "850019 02" is one even though its flag is false.
            Assert.Equal(new[] { true, false, true }, manager.deviceNameList.Select(d => d.IsLoadCell));
        }
    }
}
