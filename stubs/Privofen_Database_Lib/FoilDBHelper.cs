// Stand-in for the calibration database library (outside code that can't be had here): a working
// replacement on SQLite with only the calls GarmeLix makes.
using Microsoft.Data.Sqlite;
using Privofen_Database_Lib.Model.Foil;

namespace Privofen_Database_Lib
{
    /// <summary>
    /// Keeps alloys, their thickness samples, the samples' batches and the batches' measurements in
    /// folder/foil.db. Every call opens and closes its own unpooled connection, so the file can be
    /// replaced between calls.
    /// </summary>
    public class FoilDBHelper
    {
        private const string MaterialColumns = "id, name";
        private const string ProbeColumns = "id, material_id, thickness, timestamp";
        private const string BatchColumns = "id, probe_id, coating, xy_avg";
        private const string MeasurementColumns = "m.id, m.batch_id, m.device_id, m.timestamp, m.xy_raw, m.xy_normed, m.temps, m.battery_lvl, m.latitude, m.longitude";

        private readonly string connectionString;

        public FoilDBHelper(string folder)
        {
            Directory.CreateDirectory(folder);
            connectionString = new SqliteConnectionStringBuilder
            {
                DataSource = Path.Combine(folder, "foil.db"),
                Pooling = false
            }.ToString();

            Execute(@"CREATE TABLE IF NOT EXISTS materials (id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT);
                      CREATE TABLE IF NOT EXISTS probes (id INTEGER PRIMARY KEY AUTOINCREMENT, material_id INTEGER NOT NULL, thickness REAL NOT NULL, timestamp INTEGER NOT NULL);
                      CREATE TABLE IF NOT EXISTS batches (id INTEGER PRIMARY KEY AUTOINCREMENT, probe_id INTEGER NOT NULL, coating INTEGER NOT NULL, xy_avg TEXT NOT NULL DEFAULT '');
                      CREATE TABLE IF NOT EXISTS measurements (id INTEGER PRIMARY KEY AUTOINCREMENT, batch_id INTEGER NOT NULL, device_id INTEGER NOT NULL, timestamp INTEGER NOT NULL,
                          xy_raw TEXT NOT NULL DEFAULT '', xy_normed TEXT NOT NULL DEFAULT '', temps TEXT NOT NULL DEFAULT '', battery_lvl INTEGER NOT NULL, latitude REAL NOT NULL, longitude REAL NOT NULL);");
        }

        public List<FoilMaterialModel> GetFoilMaterials() =>
            Query($"SELECT {MaterialColumns} FROM materials ORDER BY id", ReadMaterial);

        public FoilMaterialModel GetFirstFoilMaterial() =>
            Query($"SELECT {MaterialColumns} FROM materials ORDER BY id LIMIT 1", ReadMaterial).FirstOrDefault();

        public FoilMaterialModel GetFoilMaterial(long id) =>
            Query($"SELECT {MaterialColumns} FROM materials WHERE id = $id", ReadMaterial, ("$id", id)).FirstOrDefault();

        /// <summary>
        /// The number of thickness samples of each alloy that has any, by alloy id.
        /// </summary>
        public Dictionary<long, long> GetFoilProbesCounts() =>
            Query("SELECT material_id, COUNT(*) FROM probes GROUP BY material_id", r => (r.GetInt64(0), r.GetInt64(1)))
                .ToDictionary(c => c.Item1, c => c.Item2);

        public List<FoilProbeModel> GetFoilProbesByMaterial(long materialId) =>
            Query($"SELECT {ProbeColumns} FROM probes WHERE material_id = $id ORDER BY thickness, id", ReadProbe, ("$id", materialId));

        public FoilProbeModel GetFoilProbe(long id) =>
            Query($"SELECT {ProbeColumns} FROM probes WHERE id = $id", ReadProbe, ("$id", id)).FirstOrDefault();

        public List<FoilBatchModel> GetFoilBatchesByProbe(long probeId) =>
            Query($"SELECT {BatchColumns} FROM batches WHERE probe_id = $id ORDER BY coating, id", ReadBatch, ("$id", probeId));

        public long GetFoilBatchCountByProbe(long probeId) =>
            Query("SELECT COUNT(*) FROM batches WHERE probe_id = $id", r => r.GetInt64(0), ("$id", probeId))[0];

        public List<FoilMeasurementModel> GetFoilMeasurementsByBatch(long batchId) =>
            Query($"SELECT {MeasurementColumns} FROM measurements m WHERE m.batch_id = $id ORDER BY m.id", ReadMeasurement, ("$id", batchId));

        public List<FoilMeasurementModel> GetFoilMeasurementsByProbeAndCoating(long probeId, int coating) =>
            Query($"SELECT {MeasurementColumns} FROM measurements m JOIN batches b ON b.id = m.batch_id WHERE b.probe_id = $id AND b.coating = $coating ORDER BY m.id",
                ReadMeasurement, ("$id", probeId), ("$coating", coating));

        public void AddFoilMaterial(FoilMaterialModel material, out long id) =>
            id = Execute("INSERT INTO materials (name) VALUES ($name)", ("$name", material.Name));

        public void UpdateFoilMaterial(FoilMaterialModel material) =>
            Execute("UPDATE materials SET name = $name WHERE id = $id", ("$name", material.Name), ("$id", material.Id));

        /// <summary>
        /// Deletes the alloy with its samples, their batches and measurements.
        /// </summary>
        public void DeleteFoilMaterial(long id) =>
            Execute(@"DELETE FROM measurements WHERE batch_id IN (SELECT b.id FROM batches b JOIN probes p ON p.id = b.probe_id WHERE p.material_id = $id);
                      DELETE FROM batches WHERE probe_id IN (SELECT id FROM probes WHERE material_id = $id);
                      DELETE FROM probes WHERE material_id = $id;
                      DELETE FROM materials WHERE id = $id;", ("$id", id));

        public void AddFoilProbe(FoilProbeModel probe, out long id) =>
            id = Execute("INSERT INTO probes (material_id, thickness, timestamp) VALUES ($material, $thickness, $timestamp)",
                ("$material", probe.MaterialId), ("$thickness", probe.Thickness), ("$timestamp", probe.Timestamp));

        /// <summary>
        /// Deletes the sample with its batches and their measurements.
        /// </summary>
        public void DeleteFoilProbe(long id)
        {
            DeleteFoilBatchByProbe(id);
            Execute("DELETE FROM probes WHERE id = $id", ("$id", id));
        }

        public void AddFoilBatch(FoilBatchModel batch, out long id) =>
            id = Execute("INSERT INTO batches (probe_id, coating, xy_avg) VALUES ($probe, $coating, $xy)",
                ("$probe", batch.ProbeId), ("$coating", batch.Coating), ("$xy", batch.XYAvg ?? ""));

        public void UpdateFoilBatch(FoilBatchModel batch) =>
            Execute("UPDATE batches SET probe_id = $probe, coating = $coating, xy_avg = $xy WHERE id = $id",
                ("$probe", batch.ProbeId), ("$coating", batch.Coating), ("$xy", batch.XYAvg ?? ""), ("$id", batch.Id));

        /// <summary>
        /// Deletes every batch of the sample with their measurements.
        /// </summary>
        public void DeleteFoilBatchByProbe(long probeId) =>
            Execute(@"DELETE FROM measurements WHERE batch_id IN (SELECT id FROM batches WHERE probe_id = $id);
                      DELETE FROM batches WHERE probe_id = $id;", ("$id", probeId));

        public void AddFoilMeasurement(FoilMeasurementModel m, out long id) =>
            id = Execute(@"INSERT INTO measurements (batch_id, device_id, timestamp, xy_raw, xy_normed, temps, battery_lvl, latitude, longitude)
                           VALUES ($batch, $device, $timestamp, $raw, $normed, $temps, $battery, $latitude, $longitude)",
                ("$batch", m.BatchId), ("$device", m.DeviceId), ("$timestamp", m.TimeStamp), ("$raw", m.XYRaw ?? ""),
                ("$normed", m.XYNormed ?? ""), ("$temps", m.Temps ?? ""), ("$battery", m.BatteryLvl), ("$latitude", m.Latitude), ("$longitude", m.Longitude));

        private static FoilMaterialModel ReadMaterial(SqliteDataReader r) =>
            new FoilMaterialModel { Id = r.GetInt64(0), Name = r.IsDBNull(1) ? null : r.GetString(1) };

        private static FoilProbeModel ReadProbe(SqliteDataReader r) =>
            new FoilProbeModel { Id = r.GetInt64(0), MaterialId = r.GetInt64(1), Thickness = r.GetDouble(2), Timestamp = r.GetInt64(3) };

        private static FoilBatchModel ReadBatch(SqliteDataReader r) =>
            new FoilBatchModel { Id = r.GetInt64(0), ProbeId = r.GetInt64(1), Coating = r.GetInt32(2), XYAvg = r.GetString(3) };

        private static FoilMeasurementModel ReadMeasurement(SqliteDataReader r) =>
            new FoilMeasurementModel
            {
                Id = r.GetInt64(0), BatchId = r.GetInt64(1), DeviceId = r.GetInt64(2), TimeStamp = r.GetInt64(3),
                XYRaw = r.GetString(4), XYNormed = r.GetString(5), Temps = r.GetString(6),
                BatteryLvl = r.GetInt32(7), Latitude = r.GetDouble(8), Longitude = r.GetDouble(9)
            };

        private SqliteCommand Command(SqliteConnection connection, string sql, (string Name, object Value)[] parameters)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (var (name, value) in parameters)
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return command;
        }

        private List<T> Query<T>(string sql, Func<SqliteDataReader, T> read, params (string Name, object Value)[] parameters)
        {
            using var connection = new SqliteConnection(connectionString);
            connection.Open();
            using var command = Command(connection, sql, parameters);
            using var reader = command.ExecuteReader();
            var rows = new List<T>();
            while (reader.Read())
                rows.Add(read(reader));
            return rows;
        }

        /// <summary>
        /// Runs the statements in one transaction and gives the id of the last inserted row.
        /// </summary>
        private long Execute(string sql, params (string Name, object Value)[] parameters)
        {
            using var connection = new SqliteConnection(connectionString);
            connection.Open();
            using var transaction = connection.BeginTransaction();
            using var command = Command(connection, sql, parameters);
            command.Transaction = transaction;
            command.ExecuteNonQuery();
            command.CommandText = "SELECT last_insert_rowid()";
            command.Parameters.Clear();
            var id = (long)command.ExecuteScalar();
            transaction.Commit();
            return id;
        }
    }
}
