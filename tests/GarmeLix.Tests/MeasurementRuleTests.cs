/*
 * Pins single rules of the thickness engine and its helpers. It covers exact and interpolated
 * thickness from the shipped reference set, NaN for a weak reading and zero for a one-sample
 * alloy, MovingAverageFilter's spread and reset, CSV round trips under comma and point cultures,
 * and two geometry helpers. The engine tests build a ShippedDatabase and load the reference set
 * with LoadMaterial(-1) before measuring. The CSV tests switch CurrentCulture and restore it in
 * finally, so later tests on the thread see the original culture.
 */
using System.Drawing;
using System.Globalization;
using GarmeLix;
using GarmeLix.Utils;

namespace GarmeLix.Tests
{
    public class MeasurementRuleTests
    {
        [Fact]
        public async Task Thickness_ReadingOnASampleCurveGivesThatSample()
        {
            using var shipped = new ShippedDatabase();
            shipped.Engine.LoadMaterial(-1);

            var thickness = await shipped.Engine.CalculateFoilThickness(new Measurement(shipped.ReferenceXY(10, 0)));

            // A reading equal to the 10 sample's curve must map back to exactly that sample, to
            // six decimals.
            Assert.Equal(10, thickness, 6);
        }

        [Fact]
        public async Task Thickness_ReadingJustPastTheUncoatedEdgeNearTheThickestSampleIsInterpolated()
        {
            using var shipped = new ShippedDatabase();
            shipped.Engine.LoadMaterial(-1);
            var uncoated = ShippedDatabase.Mix(shipped.ReferenceXY(25, 0), shipped.ReferenceXY(50, 0), 0.1);
            var coated = ShippedDatabase.Mix(shipped.ReferenceXY(25, 1), shipped.ReferenceXY(50, 1), 0.1);

            // The reading is pushed 0.6 of the coated–uncoated difference further from the coated
            // curve, past the uncoated side, yet it must still be interpolated between 25 and 50.
            var thickness = await shipped.Engine.CalculateFoilThickness(new Measurement(uncoated.Select((v, i) => v + 0.6 * (v - coated[i])).ToArray()));

            Assert.InRange(thickness, 25, 50);
        }

        [Fact]
        public async Task Thickness_ReadingWithALowIntegralCrossingIsNotFoil()
        {
            using var shipped = new ShippedDatabase();
            shipped.Engine.LoadMaterial(-1);
            var weak = new Measurement(shipped.ReferenceXY(25, 1).Select(v => v / 100).ToArray());

            // The crossing's Y must stay positive but low, so the test exercises the low-crossing
            // rule and not an empty reading.
            Assert.InRange(weak.GetIntegralXing().Y, 1, 100000);
            Assert.True(double.IsNaN(await shipped.Engine.CalculateFoilThickness(weak)));
        }

        [Fact]
        public async Task Thickness_FewerThanTwoSamplesGiveZero()
        {
            using var shipped = new ShippedDatabase();
            shipped.Engine.LoadMaterial(-1);
            var xy = shipped.ReferenceXY(25, 0);
            // The only sample is measured with the very reading passed in below, yet the result
            // must be 0, not 25.
            var alloy = shipped.AddAlloy("One sample", (25, ParseUtils.GetCSV(xy)));
            shipped.Engine.LoadMaterial(alloy);

            Assert.Equal(0, await shipped.Engine.CalculateFoilThickness(new Measurement(xy)));
        }

        [Fact]
        public void Filter_SpreadCountsOnlyTheFilledSlots()
        {
            var filter = new MovingAverageFilter(20, 2);
            foreach (var value in new[] { 2.00, 2.02, 1.98, 2.00 })
                filter.Add(value);

            // Four of 20 slots are filled, with mean 2.00; the squared deviations 0, 0.0004,
            // 0.0004 and 0 sum to 0.0008, and 0.0008 / 4 = 0.0002; dividing by 20 slots would give
            // 0.00004.
            Assert.Equal(Math.Sqrt(0.0002), filter.GetStdDev(), 9);
        }

        [Fact]
        public void Filter_AJumpAboveTheThresholdDropsTheHistory()
        {
            var filter = new MovingAverageFilter(5, 2);
            foreach (var value in new[] { 10.0, 10.5, 9.5, 15.0 })
                filter.Add(value);

            // 15 lies at least 4.5 from every earlier value, above the second constructor argument
            // 2, so the filter must restart with 15 alone.
            Assert.Equal(1, filter.GetCount());
            Assert.Equal(15, filter.Get());
        }

        [Fact]
        public void Csv_ValuesWrittenWithADecimalCommaReadBackUnchanged()
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var values = new[] { 1234.5678, -0.25, 3e-7, -98765.4321 };

                // XYNormed is written as plain values, XYAvg as X;Y points.
                Assert.StartsWith("1234,5678;", ParseUtils.GetCSV(values));
                Assert.Equal(values, ParseUtils.GetDoubleArray(ParseUtils.GetCSV(values)));
                var points = ParseUtils.CsvToPointArray(ParseUtils.GetCSV(new[] { new DataPoint(values[0], values[1]), new DataPoint(values[2], values[3]) }));
                Assert.Equal(values, points.SelectMany(p => new[] { p.X, p.Y }));
                Assert.Equal(values, ParseUtils.GetDoubleArrayList(ParseUtils.GetCSV(new List<double[]> { values }), 4)[0]);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Csv_AReadingWrittenWithADecimalPointReadsBackUnchanged()
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var reading = new Measurement(Enumerable.Range(0, 56).Select(i => 1.5 + i).ToArray());
                var back = new Measurement();

                // FromCSV is expected to return 0 for this 56-value line.
                Assert.Equal(0, back.FromCSV(reading.ToCSV()));
                Assert.Equal(reading.GetXYs(), back.GetXYs());
                Assert.Equal(reading.GetPhases(), back.GetPhases());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Geometry_CrossedEndsAreCulledAndProjectionsKeepTheirQuadrant()
        {
            // The first x lies past the last and the second before the one next to the last, so
            // the two ends cross and count as if they were not there.
            double[] xs = [10, 2, 3, 4, 5, 6, 7, 8, 9, 11, 12, 9.5];
            double[] ys = Enumerable.Range(0, 12).Select(i => i * 1.0).ToArray();

            // Dropping the first and last points by hand must give the same crossing as letting
            // the function cull them.
            Assert.Equal(AlgosUtils.GetXYInternalXing(xs[1..^1], ys[1..^1]), AlgosUtils.GetXYInternalXing(xs, ys));
            // (−4, −2) lies outside the ellipse with semi-axes √8 and √2 at the origin; (−2, −1)
            // is on it, since 4/8 + 1/2 = 1, and keeps both coordinates negative.
            Assert.Equal(new PointF(-2, -1), MathUtils.GetProjectionPointOnEllipse(new PointF(-4, -2), new PointF(0, 0), Math.Sqrt(8), Math.Sqrt(2)));
        }
    }
}
