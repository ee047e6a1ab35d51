// Stand-in for the calibration database library's models (outside code that can't be had here):
// only the properties that GarmeLix reads and sets.
namespace Privofen_Database_Lib.Model.Foil
{
    /// <summary>
    /// An alloy. The first one, by id, is the uncoated reference set.
    /// </summary>
    public class FoilMaterialModel
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// A thickness sample of an alloy; Timestamp is in Unix seconds.
    /// </summary>
    public class FoilProbeModel
    {
        public long Id { get; set; }
        public long MaterialId { get; set; }
        public double Thickness { get; set; }
        public long Timestamp { get; set; }
    }

    /// <summary>
    /// One coating of a sample. XYAvg holds the averaged X;Y pairs, one per frequency, and is
    /// empty until it has been computed from the batch's measurements.
    /// </summary>
    public class FoilBatchModel
    {
        public long Id { get; set; }
        public long ProbeId { get; set; }
        public int Coating { get; set; }
        public string XYAvg { get; set; } = "";
    }

    /// <summary>
    /// One calibration shot of a batch; the XY and temperature fields are CSV strings.
    /// </summary>
    public class FoilMeasurementModel
    {
        public long Id { get; set; }
        public long BatchId { get; set; }
        public long DeviceId { get; set; }
        public long TimeStamp { get; set; }
        public string XYRaw { get; set; } = "";
        public string XYNormed { get; set; } = "";
        public string Temps { get; set; } = "";
        public int BatteryLvl { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
