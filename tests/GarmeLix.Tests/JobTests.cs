using GarmeLix;

namespace GarmeLix.Tests
{
    public class JobTests
    {
        [Fact]
        public void Start_LoadsTheShippedReferenceSet()
        {
            using var shipped = new ShippedDatabase();

            Assert.True(shipped.Engine.LoadMaterial(-1));
            Assert.Equal(1, shipped.Engine.LoadedMaterialId);
        }

        [Fact]
        public async Task Measure_ReadingBetweenTwoSamplesGivesAThicknessBetweenThem()
        {
            using var shipped = new ShippedDatabase();
            shipped.Engine.LoadMaterial(-1);
            var reading = ShippedDatabase.Reading(ShippedDatabase.Mix(shipped.ReferenceXY(10, 1), shipped.ReferenceXY(25, 1), 0.3));

            var thickness = await shipped.Engine.CalculateFoilThickness(new MeasurementFactory(reading, new List<NormMeasurement>()).MeasNormed);

            Assert.InRange(thickness, 10.5, 24.5);
        }
    }
}
