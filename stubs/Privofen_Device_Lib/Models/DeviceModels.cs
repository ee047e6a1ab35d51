// Stand-in for the probe library's models (outside code that can't be had here): only the members
// that GarmeLix reads.
namespace Privofen_Device_Lib.Models
{
    /// <summary>
    /// What the probe senses under it, with its raw battery level.
    /// </summary>
    public class StatusDModel
    {
        public enum Status
        {
            None,
            CloseToMetal,
            Metal
        }

        public Status MeastrackerStatus { get; set; }
        public ushort BatteryLvl { get; set; }
    }

    /// <summary>
    /// One reading: XY holds the interleaved X,Y pairs of the 28 frequencies.
    /// </summary>
    public class MeasurementDModel
    {
        public int[] XY { get; set; } = [];
        public ushort[] CoilValues { get; set; } = [];
        public ushort[] TempSensors { get; set; } = [];
        public ushort Predicted { get; set; }
        public ushort Battery { get; set; }
    }

    /// <summary>
    /// The reading of one norm plate; Name is a NormUtils.NormMaterial name.
    /// </summary>
    public class NormMeasurementDModel
    {
        public string Name { get; set; }
        public MeasurementDModel Measurement { get; set; }
    }
}
