// Stand-in for the probe library (a device): a probe found by a scan.
namespace Privofen_Device_Lib
{
    public class ScannedDevice
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Address { get; set; }
    }
}
