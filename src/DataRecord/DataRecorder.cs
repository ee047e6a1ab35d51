/*
 * Writes averaged measurement rows to semicolon-separated CSV files and starts a new numbered file
 * after a fixed count of rows. Start must run first: it sets the paths, resets the counters and
 * buffer, and writes a header-only file. Each WriteRecord call buffers a record until nbItemsAvg
 * have arrived. It then appends one row carrying the last record's timestamp and descriptions with
 * the buffer's mean temperature and thickness. Stop only clears IsStarted.
 */
using CsvHelper;
using CsvHelper.Configuration;
using System.Globalization;

namespace GarmeLix.DataRecord
{
    internal class DataRecorder
    {
        // Attributes

        private const int NB_LINES_MAX = 100000;

        private string path;
        private string originalPath;
        /// <summary>
        /// Counts rows appended to the current file, not incoming records.
        /// </summary>
        private int nbLines;
        /// <summary>
        /// Suffix for the next rollover file; it starts at 1, so the first extra file ends in "_1".
        /// </summary>
        private int nbFiles;
        private List<DataRecordItem> items;
        private int nbItemsAvg;

        internal bool IsStarted { get; private set; }

        // Constructors

        internal DataRecorder()
        {
            this.IsStarted = false;
        }

        // Methods

        internal void Start(string path, int nbItemsAvg)
        {
            this.originalPath = path;
            this.path = path;
            this.nbItemsAvg = nbItemsAvg;
            items = new List<DataRecordItem>();

            nbLines = 0;
            nbFiles = 1;

            // StreamWriter(path) overwrites any existing file, so each Start begins a fresh log
            // holding only the header row.
            CsvConfiguration config = new CsvConfiguration(CultureInfo.CurrentCulture) { Delimiter = ";" };
            using (StreamWriter writer = new StreamWriter(path))
            using (CsvWriter csv = new CsvWriter(writer, config))
            {
                csv.WriteHeader<DataRecordItem>();
                csv.NextRecord();
            }

            this.IsStarted = true;
        }

        internal void Stop()
        {
            this.IsStarted = false;
        }

        internal async Task WriteRecord(DataRecordItem record)
        {
            items.Add(record);
            // With nbItemsAvg 5, the first four calls only buffer; the fifth writes. A value of 1
            // or less writes every record on its own.
            if (items.Count < nbItemsAvg)
                return;

            DataRecordItem item;
            if (items.Count > 0)
            {
                double thicknessAvg = 0;
                double temperatureAvg = 0;
                foreach (var i in items)
                {
                    // Each value is divided by the count before summing. Thicknesses "10.00" and
                    // "12.00" give 5 + 6 = 11.
                    thicknessAvg += double.Parse(i.Thickness) / items.Count;
                    temperatureAvg += double.Parse(i.Temperature) / items.Count;
                }
                // The averages overwrite the caller's latest record, which then becomes the
                // written row.
                record.SetTemperature(temperatureAvg);
                record.SetThickness(thicknessAvg);
                item = record;
                // Emptying the buffer makes each written row average a separate, non-overlapping
                // group of records.
                items.Clear();
            }
            else
                item = record;


            // HasHeaderRecord is false, so appended rows never repeat the header.
            CsvConfiguration config = new CsvConfiguration(CultureInfo.CurrentCulture) { HasHeaderRecord = false, Delimiter = ";" };
            // The file is reopened in append mode on every write and closed afterwards, so nothing
            // stays open between calls.
            using (var stream = File.Open(this.path, FileMode.Append))
            using (var writer = new StreamWriter(stream))
            using (var csv = new CsvWriter(writer, config))
            {
                await csv.WriteRecordsAsync(new List<DataRecordItem>() { item });
                
            }

            nbLines++;
            if (nbLines >= NB_LINES_MAX)
            {
                // For "log.csv", lines after the first 100,000 go to "log_1.csv", then to
                // "log_2.csv". The number goes before the extension, whatever its case, or at the
                // end of a name without one.
                this.path = Path.Combine(Path.GetDirectoryName(this.originalPath), Path.GetFileNameWithoutExtension(this.originalPath) + "_" + nbFiles + Path.GetExtension(this.originalPath));
                nbLines = 0;
                nbFiles++;
                // The new file gets its own header, and later appends go to it through the updated
                // path.
                CsvConfiguration config2 = new CsvConfiguration(CultureInfo.CurrentCulture) { Delimiter = ";" };
                using (StreamWriter writer = new StreamWriter(path))
                using (CsvWriter csv = new CsvWriter(writer, config2))
                {
                    csv.WriteHeader<DataRecordItem>();
                    csv.NextRecord();
                }

                return;
            }
            
            
        }
    }
}
