using GarmeLix;
using Privofen_Database_Lib;
using Privofen_Database_Lib.Model.Foil;
using Privofen_Device_Lib.Models;

namespace GarmeLix.Tests
{
    /// <summary>
    /// A copy of the shipped foil.db in a temporary folder, opened as MainWindow opens it.
    /// </summary>
    internal sealed class ShippedDatabase : IDisposable
    {
        internal string Folder { get; } = Directory.CreateTempSubdirectory("garmelix").FullName;
        internal FoilDBHelper Db { get; }
        internal FoilEngine Engine { get; }

        internal ShippedDatabase()
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Renlerex", "foil.db"), Path.Combine(Folder, "foil.db"));
            Db = new FoilDBHelper(Folder);
            Engine = new FoilEngine(Db);
        }

        /// <summary>
        /// The stored X;Y pairs of a reference sample's batch, as doubles.
        /// </summary>
        internal double[] ReferenceXY(double thickness, int coating)
        {
            var probe = Db.GetFoilProbesByMaterial(1).Single(p => p.Thickness == thickness);
            return ParseUtils.GetDoubleArray(Db.GetFoilBatchesByProbe(probe.Id).Single(b => b.Coating == coating).XYAvg);
        }

        /// <summary>
        /// Adds an alloy whose samples each have one coating-0 batch with the given XYAvg.
        /// </summary>
        internal long AddAlloy(string name, params (double Thickness, string XYAvg)[] samples)
        {
            Db.AddFoilMaterial(new FoilMaterialModel { Name = name }, out var id);
            foreach (var (thickness, xyAvg) in samples)
            {
                Db.AddFoilProbe(new FoilProbeModel { MaterialId = id, Thickness = thickness }, out var probe);
                Db.AddFoilBatch(new FoilBatchModel { ProbeId = probe, Coating = 0, XYAvg = xyAvg }, out _);
            }
            return id;
        }

        /// <summary>
        /// A probe reading as the device sends it: integer X,Y pairs.
        /// </summary>
        internal static Measurement Reading(double[] xy) =>
            new Measurement(new MeasurementDModel
            {
                XY = xy.Select(v => (int)Math.Round(v)).ToArray(),
                CoilValues = [0, 0],
                TempSensors = [2000, 2000, 2000]
            });

        /// <summary>
        /// weight parts of a and (1 - weight) parts of b.
        /// </summary>
        internal static double[] Mix(double[] a, double[] b, double weight) =>
            a.Select((v, i) => weight * v + (1 - weight) * b[i]).ToArray();

        public void Dispose() => Directory.Delete(Folder, true);
    }
}
