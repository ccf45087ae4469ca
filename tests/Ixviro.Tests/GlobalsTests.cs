/*
 * Checks which settings controls are visible for each device model and type, and whether the
 * settings section as a whole shows. Also checks that a plant whose machines point back to it can
 * be deep-copied and serialized to JSON and back.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Ixviro.Common;
using Ixviro.Models;
using Newtonsoft.Json;
using Windows_BLE;
using Xunit;

namespace Ixviro.Tests
{
    public class GlobalsTests
    {
        /// <summary>
        /// Each setting name is paired with its visibility predicate. Names are joined in table
        /// order, so the expected strings below follow this order. A new entry must be slotted in
        /// where the expected strings place it.
        /// </summary>
        private static readonly (string Name, Func<BLEDevice, bool> IsVisible)[] Settings =
        {
            ("DataRate", Globals.IsDataRateListVisible), ("WorkingMode", Globals.IsWorkingModeListVisible),
            ("DataRequest", Globals.IsDataRequestListVisible), ("EncoderType", Globals.IsEncoderTypeListVisible),
            ("ResolutionList", Globals.IsResolutionListVisible), ("ResolutionText", Globals.IsResolutionTextVisible),
            ("ThermoType", Globals.IsThermoTypeListVisible), ("Calibration", Globals.IsCalibrationVisible),
            ("BlendicatorCalibration", Globals.IsBlendicatorCalibrationVisible), ("CosAngle", Globals.IsCosAngleTextVisible),
            ("W10Calibration", Globals.IsW10CalibrationVisible), ("W10Capacity", Globals.IsW10CapacityVisible),
            ("Unit", Globals.IsUnitTextVisible), ("SensorType", Globals.IsSensorTypeVisible),
            ("W12Calibration", Globals.IsW12CalibrationVisible), ("Sensitivity", Globals.IsSensitivityTextVisible),
            ("Capacity", Globals.IsCapacityTextVisible), ("Laser", Globals.IsLaserVisible),
            ("DigiPasAxis", Globals.IsDigiPasAxisVisible), ("SamplingRate", Globals.IsSamplingRateListVisible),
            ("DataLength", Globals.IsDataLengthListVisible), ("VibeSense2Calibration", Globals.IsVibeSense2CalibrationVisible),
        };

        /// <summary>
        /// "WiMER1" shows DataRate but "WiMER11" shows nothing. So "WiMER11" is not handled as
        /// "WiMER1", and a model can have no settings at all.
        /// </summary>
        [Theory]
        [InlineData("WiMER1", 1, "DataRate")]
        [InlineData("WiMER11", 1, "")]
        [InlineData("WiMER2", 1, "DataRate WorkingMode DataRequest")]
        [InlineData("GLM50C", 4, "Laser")]
        [InlineData("VibeSense2", 7, "SamplingRate DataLength VibeSense2Calibration")]
        public void DeviceSettingsShownFollowTheDeviceModel(string model, int type, string expected)
        {
            var device = new BLEDevice { deviceModel = model, deviceType = type };

            Assert.Equal(expected, string.Join(" ", Settings.Where(s => s.IsVisible(device)).Select(s => s.Name)));
            // isSettingsVisible must be true exactly when at least one predicate in the table is
            // true. For "WiMER11" the joined string is empty, so it must be false.
            Assert.Equal(expected != "", device.isSettingsVisible);
        }

        [Fact]
        public void PlantCopyForEditingSurvivesTheMachineBackReference()
        {
            var plant = new Plant { Id = 3, Name = "North", Machines = new ObservableCollection<Machine>() };
            // Machine.Plant points back to the plant, so plant, machine and plant form a cycle.
            // Both the copy and the serializer below must get through it and finish.
            plant.Machines.Add(new Machine { Id = 7, Name = "Press", Plant = plant });

            var copy = plant.DeepCopy();
            var readBack = JsonConvert.DeserializeObject<Plant>(JsonSerializeClass.JsonSerialize(plant));

            // The copied machine is a new instance, not the original shared between the two
            // plants.
            Assert.NotSame(plant.Machines[0], copy.Machines[0]);
            Assert.Equal("Press", copy.Machines.Single().Name);
            // Reading the JSON back restores the plant name and the machine id across the back
            // reference.
            Assert.Equal("North", readBack.Name);
            Assert.Equal(7, readBack.Machines.Single().Id);
        }
    }
}
