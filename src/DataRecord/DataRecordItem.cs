/*
 * Describes one row of the semicolon-separated log written by DataRecorder. The Name attributes
 * set CsvHelper's header text, and unattributed properties use their own names. Temperature and
 * thickness are kept as text rounded to two decimals in the current culture.
 */
using CsvHelper.Configuration.Attributes;

namespace GarmeLix.DataRecord
{
    public class DataRecordItem
    {
        public DateTime Timestamp { get; set; }

        [Name("Global description A")]
        public string? GlobalDescriptionA { get; set; }

        [Name("Global description B")]
        public string? GlobalDescriptionB { get; set; }


        [Name("IndividualDescription")]
        public string? IndividualDescription { get; set; }

        public string Temperature { get; private set; }
        [Name("Thickness (µm)")]
        public string Thickness { get; private set; }

        public DataRecordItem(DateTime timestamp, string? globalDescriptionA, string? globalDescriptionB, 
            string? individualDescription, double temperature, double thickness)
        {
            Timestamp = timestamp;
            GlobalDescriptionA = globalDescriptionA;
            GlobalDescriptionB = globalDescriptionB;
            IndividualDescription = individualDescription;
            // The "0.00" format rounds, so 21.456 becomes "21.46". The decimal separator follows
            // the current culture, the same culture DataRecorder uses to parse these strings back
            // when averaging.
            Temperature = $"{temperature:0.00}";
            Thickness = $"{thickness:0.00}";
        }

        public void SetThickness(double thickness)
        {
            Thickness = $"{thickness:0.00}";
        }

        public void SetTemperature(double temperature)
        {
            Temperature = $"{temperature:0.00}";
        }
    }
}
