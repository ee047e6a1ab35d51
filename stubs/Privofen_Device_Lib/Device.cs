// Stand-in for the probe library (a device, not rebuilt): it replays a recorded session from the
// JSON file named by the environment variable PROBE_RECORDING, so that GarmeLix runs without a
// probe.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Serialization;
using Privofen_Device_Lib.Models;

namespace Privofen_Device_Lib
{
    /// <summary>
    /// Answers each queued action in turn on a worker, after a short pause. Every event is raised on
    /// the SynchronizationContext the device was created on.
    /// </summary>
    public class Device
    {
        public enum Action
        {
            READ_FIRMWARE,
            READ_SERIAL_NUMBER,
            READ_NORM_MEASUREMENTS,
            SET_REFERENCE,
            READ_TEMPERATURE,
            READ_MEASUREMENT
        }

        /// <summary>
        /// The recorded session: statuses and measurements are replayed in turn, cycling.
        /// </summary>
        private class Recording
        {
            public uint FirmwareVersion { get; set; }
            public uint SerialNumber { get; set; }
            public NormMeasurementDModel[] NormMeasurements { get; set; } = [];
            public StatusDModel[] Statuses { get; set; } = [];
            public MeasurementDModel[] Measurements { get; set; } = [];
        }

        private const int AnswerDelayMs = 100;

        public event EventHandler<List<ScannedDevice>> OnDeviceScan;
        public event EventHandler<uint> OnFirmwareVersion;
        public event EventHandler<uint> OnSerialNumber;
        public event EventHandler<NormMeasurementDModel[]> OnNormMeasurementsRead;
        public event EventHandler<StatusDModel> OnStatus;
        public event EventHandler<MeasurementDModel> OnMeasurement;
        public event EventHandler<Action> OnComplete;
        public event EventHandler<string> OnError;
        public event System.Action<object> OnDisconnected;

        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private BlockingCollection<Action> actions;
        private CancellationTokenSource stop;
        private Recording recording;
        private int nextStatus;
        private int nextMeasurement;

        public bool IsConnected { get; private set; }

        private static string RecordingPath => Environment.GetEnvironmentVariable("PROBE_RECORDING");

        /// <summary>
        /// Reports the recording as one USB device when its file exists, else no device.
        /// </summary>
        public void ScanDevices()
        {
            Task.Run(async () =>
            {
                await Task.Delay(AnswerDelayMs);
                var found = new List<ScannedDevice>();
                if (!string.IsNullOrEmpty(RecordingPath) && File.Exists(RecordingPath))
                    found.Add(new ScannedDevice { Name = Path.GetFileNameWithoutExtension(RecordingPath), Type = "USB", Address = RecordingPath });
                Raise(() => OnDeviceScan?.Invoke(this, found));
            });
        }

        /// <summary>
        /// Reads the device's recording and starts answering actions; false when it can't be read.
        /// </summary>
        public async Task<bool> Connect(ScannedDevice scannedDevice)
        {
            try
            {
                var json = await File.ReadAllTextAsync(scannedDevice.Address);
                recording = JsonSerializer.Deserialize<Recording>(json, new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } });
            }
            catch (Exception)
            {
                return false;
            }
            if (recording == null)
                return false;

            nextStatus = 0;
            nextMeasurement = 0;
            actions = new BlockingCollection<Action>();
            stop = new CancellationTokenSource();
            IsConnected = true;
            var token = stop.Token;
            var queue = actions;
            _ = Task.Run(() => Answer(queue, token));
            return true;
        }

        public void AddAction(Action action)
        {
            if (IsConnected)
                actions.Add(action);
        }

        public void Disconnect()
        {
            if (!IsConnected)
                return;
            IsConnected = false;
            stop.Cancel();
            Raise(() => OnDisconnected?.Invoke(this));
        }

        private async Task Answer(BlockingCollection<Action> queue, CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    var action = queue.Take(token);
                    await Task.Delay(AnswerDelayMs, token);
                    switch (action)
                    {
                        case Action.READ_FIRMWARE:
                            Raise(() => OnFirmwareVersion?.Invoke(this, recording.FirmwareVersion));
                            break;
                        case Action.READ_SERIAL_NUMBER:
                            Raise(() => OnSerialNumber?.Invoke(this, recording.SerialNumber));
                            break;
                        case Action.READ_NORM_MEASUREMENTS:
                            Raise(() => OnNormMeasurementsRead?.Invoke(this, recording.NormMeasurements));
                            break;
                        case Action.READ_TEMPERATURE:
                            var status = recording.Statuses[nextStatus++ % recording.Statuses.Length];
                            Raise(() => OnStatus?.Invoke(this, status));
                            break;
                        case Action.READ_MEASUREMENT:
                            var measurement = recording.Measurements[nextMeasurement++ % recording.Measurements.Length];
                            Raise(() => OnMeasurement?.Invoke(this, measurement));
                            break;
                        case Action.SET_REFERENCE:
                            Raise(() => OnComplete?.Invoke(this, action));
                            break;
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                IsConnected = false;
                Raise(() => OnError?.Invoke(this, e.Message));
            }
        }

        private void Raise(System.Action raise)
        {
            if (context == null)
                raise();
            else
                context.Post(_ => raise(), null);
        }
    }
}
