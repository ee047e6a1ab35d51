/*
 * Runs end-to-end checks of the measuring engine and the CSV recorder: loading the reference set,
 * norm-plate scaling of a reading, thickness between samples, loading of new alloys, averaging of
 * stored calibration shots, and line writing, averaging and file rollover in DataRecorder. The
 * engine tests each create their own ShippedDatabase in a using block and load the reference set
 * with LoadMaterial(-1) before adding alloys or measuring. Their readings and alloys are built by
 * mixing the database's reference curves, so the expected thickness range is known in advance.
 * Peaked builds synthetic readings for the norm-plate test. The recording tests write to fresh
 * temporary folders.
 */
using GarmeLix;
using GarmeLix.DataRecord;
using Privofen_Database_Lib.Model.Foil;

namespace GarmeLix.Tests
{
    public class JobTests
    {
        [Fact]
        public void Start_LoadsTheShippedReferenceSet()
        {
            using var shipped = new ShippedDatabase();

            // The test requires -1 to succeed and to leave the alloy with id 1 loaded, so -1
            // stands for the shipped reference set here.
            Assert.True(shipped.Engine.LoadMaterial(-1));
            Assert.Equal(1, shipped.Engine.LoadedMaterialId);
        }

        [Fact]
        public void Connect_NormPlatesScaleAReadingByTheFactorsOfThePlatesAroundIt()
        {
            // Four plates whose amplitudes peak at rising frequencies; each plate's reference table
            // is (p + 2) times its reading, so MainWindow's reference / reading factors are p + 2.
            var plates = new List<NormMeasurement>();
            var refPhases = new List<double[]>();
            var names = new[] { "Cu", "Sn", "P4", "Fe" };
            // Plate p peaks at index 8 + 4p (8, 12, 16, 20) with phase 0.3p; its factors are
            // refAmps divided by its own amplitudes, so every factor of plate p is p + 2, e.g. 3
            // at every frequency for Sn.
            for (var p = 0; p < names.Length; p++)
            {
                var plate = Peaked(8 + 4 * p, 0.3 * p);
                var refAmps = Enumerable.Range(0, 28).Select(j => (p + 2) * plate.GetAmp(j)).ToArray();
                plates.Add(new NormMeasurement(names[p], plate)
                {
                    AmplitudeFactors = refAmps.Select((r, j) => r / plate.GetAmp(j)).ToArray()
                });
                // The reference phases are each plate's phases shifted by 0.1; ComputePhaseFactors
                // is given them in the same order as the plates.
                refPhases.Add(plate.GetPhases().Select(v => v + 0.1).ToArray());
            }
            NormUtils.ComputePhaseFactors(plates, refPhases);
            var reading = Peaked(14, 0.5);

            var normed = new MeasurementFactory(reading, plates).MeasNormed;

            // The reading's crossing lies between the Sn (factor 3) and P4 (factor 4) plates.
            var share = (reading.GetIntegralXing().X - plates[1].IntegXfreq) / (plates[2].IntegXfreq - plates[1].IntegXfreq);
            // The range keeps the reading strictly inside the Sn–P4 interval, so the check below
            // tests interpolation and not an end case; with share 0.25 the expected ratio is 3.25
            // at all 28 frequencies.
            Assert.InRange(share, 0.01, 0.99);
            for (var j = 0; j < 28; j++)
                Assert.Equal(3 + share, normed.GetAmp(j) / reading.GetAmp(j), 6);

            // Above every plate, the factors of the two plates with the highest crossings are
            // extrapolated.
            var high = Peaked(26, 0.5);
            // Ordering by IntegXfreq, not list order, picks the two plates with the highest
            // crossings; if the crossings rise with the peaks, these are P4 and Fe with factors 4
            // and 5.
            var top = plates.OrderBy(p => p.IntegXfreq).TakeLast(2).ToArray();
            var past = (high.GetIntegralXing().X - top[0].IntegXfreq) / (top[1].IntegXfreq - top[0].IntegXfreq);
            // A value above 1 puts the reading past the top plate; e.g. past = 1.5 with factors 4
            // and 5 gives 4 + 1.5 × (5 − 4) = 5.5.
            Assert.InRange(past, 1.01, 100);
            // Only frequency 0 is compared, since all factors of a plate are the same constant.
            Assert.Equal(top[0].AmplitudeFactors[0] + past * (top[1].AmplitudeFactors[0] - top[0].AmplitudeFactors[0]), new MeasurementFactory(high, plates).MeasNormed.GetAmp(0) / high.GetAmp(0), 6);
            // With no plates, ApplyNorm must return the same instance it was given, not a copy.
            Assert.Same(reading, NormUtils.ApplyNorm(reading, new List<NormMeasurement>()));
        }

        [Fact]
        public async Task Measure_ReadingBetweenTwoSamplesGivesAThicknessBetweenThem()
        {
            using var shipped = new ShippedDatabase();
            shipped.Engine.LoadMaterial(-1);
            // Built between the 10 and 25 reference curves with the second ReferenceXY argument 1,
            // as for the coated curves elsewhere.
            var reading = ShippedDatabase.Reading(ShippedDatabase.Mix(shipped.ReferenceXY(10, 1), shipped.ReferenceXY(25, 1), 0.3));

            var thickness = await shipped.Engine.CalculateFoilThickness(new MeasurementFactory(reading, new List<NormMeasurement>()).MeasNormed);

            // The bounds sit 0.5 inside the two samples, so a result snapped to either sample
            // fails.
            Assert.InRange(thickness, 10.5, 24.5);
        }

        [Fact]
        public void Alloys_AnAlloyWithoutSamplesOrMeasurementsDoesNotLoad()
        {
            using var shipped = new ShippedDatabase();
            shipped.Engine.LoadMaterial(-1);
            // An alloy with no samples at all.
            shipped.Db.AddFoilMaterial(new FoilMaterialModel { Name = "New alloy" }, out var id);
            // An alloy with one sample at 20, whose batch has an empty average and no
            // measurements.
            var uncalibrated = shipped.AddAlloy("Uncalibrated", (20, ""));

            // Both must fail even though the reference set is already loaded.
            Assert.False(shipped.Engine.LoadMaterial(id));
            Assert.False(shipped.Engine.LoadMaterial(uncalibrated));

            // The batch without a measurement keeps its empty average.
            Assert.Equal("", shipped.Db.GetFoilBatchesByProbe(shipped.Db.GetFoilProbesByMaterial(uncalibrated)[0].Id)[0].XYAvg);
        }

        [Fact]
        public async Task Alloys_ACoatedAlloyIsCompletedFromTheReferenceSetAndMeasures()
        {
            using var shipped = new ShippedDatabase();
            shipped.Engine.LoadMaterial(-1);
            // thin lies between the 10 and 25 reference curves and thick between 25 and 50; they
            // become the alloy's 16 and 37.5 samples.
            var thin = ShippedDatabase.Mix(shipped.ReferenceXY(10, 1), shipped.ReferenceXY(25, 1), 0.6);
            var thick = ShippedDatabase.Mix(shipped.ReferenceXY(25, 1), shipped.ReferenceXY(50, 1), 0.5);
            var alloy = shipped.AddAlloy("Coated", (16, ParseUtils.GetCSV(thin)), (37.5, ParseUtils.GetCSV(thick)));

            Assert.True(shipped.Engine.LoadMaterial(alloy));

            // The coatings that the alloy lacks are all added by the time LoadMaterial returns.
            var thickness = await shipped.Engine.CalculateFoilThickness(new Measurement(ShippedDatabase.Mix(thin, thick, 0.5)));
            // The reading halfway between the two samples must fall inside their range, with 1 of
            // slack at each end (16 + 1, 37.5 − 1).
            Assert.InRange(thickness, 17, 36.5);
        }

        [Fact]
        public void SampleCalibration_StoredShotsAreAveragedWithoutTheFarOne()
        {
            using var shipped = new ShippedDatabase();
            shipped.Engine.LoadMaterial(-1);
            var alloy = shipped.AddAlloy("Calibrated", (20, ""));
            var batch = shipped.Db.GetFoilBatchesByProbe(shipped.Db.GetFoilProbesByMaterial(alloy)[0].Id)[0];
            // Four shots lie within 2% of this curve and their factors average exactly 1.0; the
            // fifth is three times it.
            var shot = shipped.ReferenceXY(25, 0);
            // With the 3.0 shot included, the mean factor would be 1.4; the check below passes
            // only if that shot is left out.
            foreach (var factor in new[] { 0.98, 0.99, 1.01, 1.02, 3.0 })
                shipped.Db.AddFoilMeasurement(new FoilMeasurementModel { BatchId = batch.Id, XYNormed = ParseUtils.GetCSV(shot.Select(v => v * factor).ToArray()) }, out _);

            // The average is read back only after LoadMaterial, which the test expects to have
            // computed and stored it.
            Assert.True(shipped.Engine.LoadMaterial(alloy));

            var stored = ParseUtils.GetDoubleArray(shipped.Db.GetFoilBatchesByProbe(batch.ProbeId)[0].XYAvg);
            for (var i = 0; i < shot.Length; i++)
                Assert.Equal(shot[i], stored[i], 6);
        }

        [Fact]
        public async Task Recording_StartWritesTheHeaderAndEachShotALine()
        {
            var path = Path.Combine(Directory.CreateTempSubdirectory("garmelix").FullName, "log.csv");
            var recorder = new DataRecorder();

            // With 1, each shot gets its own line.
            recorder.Start(path, 1);
            await recorder.WriteRecord(new DataRecordItem(new DateTime(2026, 12, 1), "A", "B", "first", 21.5, 12.345));
            await recorder.WriteRecord(new DataRecordItem(new DateTime(2026, 12, 1), "A", "B", "second", 21.5, 13));

            var lines = File.ReadAllLines(path);
            Assert.Equal("Timestamp;Global description A;Global description B;IndividualDescription;Temperature;Thickness (µm)", lines[0]);
            Assert.Equal(3, lines.Length);
            // The expected text uses the same "0.00" format in the current culture, so the test
            // does not depend on the decimal separator.
            Assert.EndsWith($";A;B;first;{21.5:0.00};{12.345:0.00}", lines[1]);
            Assert.EndsWith($";second;{21.5:0.00};{13:0.00}", lines[2]);
        }

        [Fact]
        public async Task Recording_AveragesEveryNbItemsAvgShotsIntoOneLine()
        {
            var path = Path.Combine(Directory.CreateTempSubdirectory("garmelix").FullName, "log.csv");
            var recorder = new DataRecorder();

            // Temperatures 30, 31 and 32 with thicknesses 10, 11 and 12 must give a single line
            // with their means, 31 and 11, after the header.
            recorder.Start(path, 3);
            foreach (var thickness in new[] { 10.0, 11.0, 12.0 })
                await recorder.WriteRecord(new DataRecordItem(DateTime.Now, "A", "B", "shot", 20 + thickness, thickness));

            var lines = File.ReadAllLines(path);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith($";shot;{31.0:0.00};{11.0:0.00}", lines[1]);
        }

        [Fact]
        public async Task Recording_PastTheLineLimitTheNextLinesGoToANumberedFileAndTheFirstIsKept()
        {
            // The upper-case extension checks that the numbered file keeps it: log.CSV continues
            // in log_1.CSV.
            var path = Path.Combine(Directory.CreateTempSubdirectory("garmelix").FullName, "log.CSV");
            var recorder = new DataRecorder();

            recorder.Start(path, 1);
            // Writing 100,000 lines takes minutes: start at the last line before the limit.
            typeof(DataRecorder).GetField("nbLines", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.SetValue(recorder, 99999);
            await recorder.WriteRecord(new DataRecordItem(DateTime.Now, "A", "B", "last", 20, 10));
            // This write crosses the limit; log_1.CSV must hold a header and this one line.
            await recorder.WriteRecord(new DataRecordItem(DateTime.Now, "A", "B", "next", 20, 11));

            // Rolling over must leave the first file's data line in place.
            Assert.EndsWith($";last;{20.0:0.00};{10.0:0.00}", File.ReadAllLines(path)[1]);
            var next = File.ReadAllLines(Path.Combine(Path.GetDirectoryName(path)!, "log_1.CSV"));
            Assert.Equal(2, next.Length);
            Assert.EndsWith($";next;{20.0:0.00};{11.0:0.00}", next[1]);
        }

        /// <summary>
        /// A reading whose amplitude peaks at frequency index peak, with one phase throughout.
        /// </summary>
        private static Measurement Peaked(int peak, double phase)
        {
            var xy = new double[56];
            for (var k = 0; k < 28; k++)
                PolarUtils.PolarToRect(1000 + 8000 * Math.Exp(-(k - peak) * (k - peak) / 18.0), phase, out xy[2 * k], out xy[2 * k + 1]);
            return new Measurement(xy);
        }
    }
}
