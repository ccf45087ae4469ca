/*
 * Declares the shared enumerations. Members number from 0 in declaration order unless given a
 * value, so reordering them changes the integer behind each name wherever those integers are
 * stored or compared.
 */
namespace Ixviro.Common
{
    public enum PeakHoldMode { Real, None, Max, Min, TIR }
    public enum ReadingModeEnum { Pressure, Temperature }
    public enum ReadingIndexEnum { Zero, One }
    public enum GaugeMode { Digital }
    public enum AspectRatio { OneByOne, TwoByOne, ThreeByOne }
    public enum PanelMode { Aligned, Freeform }
    public enum RecordingMode { Continuous, Single }
    public enum TabInNew { Main, DataSaving, EditMeasurements, RecordingPlot, StaticPlot }
    public enum MeasurementMode { New, Edit }
    public enum MeasurementModeSetFrom { View, New }
    public enum GaugeTypeEnum { Dashboard }
    public enum SensorTypeEnum { A4_20mA }
    public enum BPDataLogStatus { Idle, Recording }
    public enum BPDataLogRecordType { Pressure, PressureAndTemperature }
    public enum BPDataLogRecordMode { FIFO, FillUntilFull }
    /// <summary>
    /// The only member is fixed at 1, so the default value 0 has no name in this enum.
    /// </summary>
    public enum VibeSense2CalibrationFactorEnum { SHAKER = 1 }
    public enum GaugeWorkingModeEnum { Connection, Advertising }
    public enum ExportOptionEnum { SendKeysSimulated, Broadcast }
    public enum CellSeparatorEnum { Enter, Tab }
    /// <summary>
    /// These members match those of CellSeparatorEnum, but the two are distinct types and need a
    /// cast to convert between them.
    /// </summary>
    public enum LineEndSeparatorEnum { Enter, Tab }
    public enum ReadingUnitEnum { FromDevice, Metric, Imperial }
    public enum PressureUnitEnum { psi, Pa, kPa, MPa, bar }
    public enum PressureReadingEnum { Pressure, Load }
    public enum LoadUnitEnum { lbs, N, kN }
    public enum LoadCellUnitEnum { T, kN, kg, lbs }
    public enum TemperatureUnitEnum { Celsius, Fahrenheit }
    public enum AngleUnitEnum { deg, in_ft, mm_m, Percent }
    public enum LaserUnitEnum { m, cm, ft, inch }
    public enum AngleSensorEnum { Gyroscope, Accelerometer }
    public enum RotationAngleEnum { AngleZ, AngleX }
    public enum RotationDirectionEnum { Clock, CounterClock }
}

namespace Ixviro.Models
{
    public enum SaveShownFrom { ButtonSave, Measurement, DataLog, NewRecording }
    public enum GaugeSourceEnum { USBDongle, Remote }
}
