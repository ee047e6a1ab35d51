using GarmeLix;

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

            Assert.Equal(10, thickness, 6);
        }

        [Fact]
        public void Filter_SpreadCountsOnlyTheFilledSlots()
        {
            var filter = new MovingAverageFilter(20, 2);
            foreach (var value in new[] { 2.00, 2.02, 1.98, 2.00 })
                filter.Add(value);

            Assert.Equal(Math.Sqrt(0.0002), filter.GetStdDev(), 9);
        }
    }
}
