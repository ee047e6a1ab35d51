/*
 * Runs the main window of a foil-thickness gauge: it finds, selects and connects a probe device,
 * keeps its read loop going, turns each reading into a filtered thickness, and edits the
 * calibration data kept in a local database. Device events drive the loop. Each status answer
 * queues one follow-up action, and so does each measurement that gets past normalisation. A raw
 * measurement is normalised against the norm tables built in Device_OnNormMeasurementsRead.
 * FoilEngine then converts it to a thickness using the material it has loaded. Boolean flags
 * shared between the button handlers and the device handlers select the probe-calibration,
 * zero-offset and one-shot recording modes. Opening a material or probe, deleting one, or leaving
 * the editor clears those calibration flags.
 */
using Privofen_Device_Lib;
using Privofen_Device_Lib.Models;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using GarmeLix.DataRecord;
using GarmeLix.Utils;
using GarmeLix.ViewModels;
using Privofen_Database_Lib;
using Privofen_Database_Lib.Model.Foil;

namespace GarmeLix
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Source of every status, measurement and norm-table event; each handler answers by
        /// queueing the next action through AddAction.
        /// </summary>
        private readonly Device device;
        /// <summary>
        /// Converts normalised measurements to thickness using the loaded material; it is replaced
        /// when a database is imported, so it is not readonly.
        /// </summary>
        private FoilEngine foilEngine;
        private readonly DataRecorder dataRecorder;

        /// <summary>
        /// Short window whose mean, plus refOffset, is the shown and recorded thickness; it is
        /// reset whenever a reading yields no thickness or the device disconnects.
        /// </summary>
        private readonly MovingAverageFilter filter;
        /// <summary>
        /// Longer window whose mean gives the averaged thickness, the plotted point and the zero
        /// offset, and whose standard deviation is shown as spread.
        /// </summary>
        private readonly MovingAverageFilter filterAvg;
        /// <summary>
        /// Smooths the sensor temperature, in Celsius, shown beside each reading.
        /// </summary>
        private readonly MovingAverageFilter temperatureFilter;

        private DateTime startTimeRecord;
        private long serialNumber;

        private readonly MainViewModel displayer = new MainViewModel();

        private FoilDBHelper foilDB;

        /// <summary>
        /// Probe-calibration state: WaitingAir expects the probe lifted off the target, WaitingMeas
        /// expects it placed on the target, and at most one is true after any handler finishes.
        /// </summary>
        private bool isCalibrationWaitingAir;
        private bool isCalibrationWaitingMeas;
        /// <summary>
        /// These count consecutive status answers in the air state and in the on-target state; a
        /// status of the other kind resets them.
        /// </summary>
        private int calibrationAirCounter;
        private int calibrationTargetCounter;
        /// <summary>
        /// Holds the normalised readings of the calibration in progress; five readings complete it,
        /// and null means no calibration was started.
        /// </summary>
        private List<Measurement> calibrationMeasurements;
        
        /// <summary>
        /// Reference amplitude and phase tables, one pair per norm material, indexed by that
        /// material's NormUtils.NormMaterial value and by frequency position.
        /// </summary>
        private readonly List<double[]> refAmpsList = new List<double[]>();
        private readonly List<double[]> refPhasesList = new List<double[]>();
        /// <summary>
        /// One slot per reference table, filled by Device_OnNormMeasurementsRead; slots stay null
        /// for norm materials the device did not report.
        /// </summary>
        private List<NormMeasurement> normMeasurements = new List<NormMeasurement>();
        
        /// <summary>
        /// Added to both filtered thickness means; taken as the negated averaged reading at the
        /// zero step, so that reading becomes zero.
        /// </summary>
        private double refOffset;
        private bool isRefOffsetWaiting;
        /// <summary>
        /// Set by the single-shot button and cleared by the measurement that writes the record.
        /// </summary>
        private bool recordingWriteNext;

        private enum SystemCalibrationSteps
        {
            SET_AIR,
            SET_TARGET,
            SUCCESS,
            ERROR
        }
        /// <summary>
        /// Advanced by SystemCalibrationActionButton_Click, and to SUCCESS when the offset is
        /// taken; its int value goes to the view model.
        /// </summary>
        private SystemCalibrationSteps systemCalibrationStep = SystemCalibrationSteps.SET_AIR;

        /// <summary>
        /// The explicit numbers matter because SetConnectionStep receives the step as an int.
        /// </summary>
        private enum ConnectionSteps
        {
            ERROR = -1,
            DISCONNECTED = 0,
            SCANNING = 1,
            SCANNED = 2,
            SELECTED = 3,
            CONNECTING = 4,
            CONNECTED = 5
        }
        private ConnectionSteps connectionStep = ConnectionSteps.SCANNING;

         /// <summary>
         /// If the database cannot be opened, the constructor shows the error, closes the window
         /// and returns before dataRecorder is created and before scanning starts.
         /// </summary>
         public MainWindow()
        {
            InitializeComponent();

            //title and controller
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            // With assembly version 1.2.x.x, the title "X" becomes "X - v1.2"; build and revision
            // are left out.
            Title = string.Format("{0} - v{1}.{2}", Title, version.Major, version.Minor);
            DataContext = displayer;
            displayer.SoftwareVersion = string.Format("v{0}.{1}", version.Major, version.Minor);

            //set filter
            filter = new MovingAverageFilter(5, 2);
            filterAvg = new MovingAverageFilter(20, 2);
            temperatureFilter = new MovingAverageFilter(20);
            
            //init device and subscribe events
            device = new Device();
            // Handlers are attached before any scan or connect call, so no early device event is
            // missed.
            device.OnMeasurement += Device_OnMeasurement;
            device.OnFirmwareVersion += Device_OnFirmwareVersion;
            device.OnSerialNumber += Device_OnSerialNumber;
            device.OnComplete += Device_OnComplete;
            device.OnStatus += Device_OnStatus;
            device.OnNormMeasurementsRead += Device_OnNormMeasurementsRead;
            device.OnError += Device_OnError;
            device.OnDisconnected += Device_OnDisconnected;
            device.OnDeviceScan += Device_OnDeviceScan;

            //create reference phase arrays
            //amplutide
            refAmpsList.Add(new double[]{3063.360173,5532.573225,8090.233794,10652.95053,13105.11799,17438.26617,19322.0864,22476.18856,25957.6741,29361.55606,31412.24079,31102.66466,30452.59707,29823.19059,29123.10712,28256.16733,27181.23748,25932.84451,22400.90413,18904.89401,13333.82894,9641.876804,7190.106888,5424.815596,4310.738968,2787.055347,1900.743717,1268.564871});
            // Each table holds one value per frequency position j; Device_OnNormMeasurementsRead
            // reads them with j below NormUtils.freq.Length. Phases are given in degrees here and
            // converted below.
            refPhasesList.Add(new double[] {-122.3790995, -105.9812214, -93.26203899, -82.86971025, -74.0831215, -59.75819909, -53.7526497, -43.36032096, -30.64113854, -14.24326041, 8.868250755, 25.26612888, 37.98531131, 48.37764005, 57.1642288, 64.77551818, 71.48915121, 77.4947006, 90.21388303, 100.6062118, 117.0040899, 129.7232723, 140.1156011, 149.226977, 156.5134792, 169.2326616, 179.6249903, 190.0173191});

            refAmpsList.Add(new double[]{293.3753105,794.9008152,1471.183148,2296.759452,3209.494175,5110.705086,6051.936524,7812.628956,10089.16185,12890.76688,15733.1419,16542.01208,16629.95034,16515.54221,16292.55285,15951.35005,15491.75352,14923.85242,13216.67966,11438.90183,8401.521515,6254.002748,4767.815194,3668.147599,2961.294154,1978.461674,1399.877962,991.028471});
            refPhasesList.Add(new double[] {-138.6297993, -119.3007477, -106.1424065, -95.81947157, -87.17552968, -73.16563391, -67.32570037, -57.21384066, -44.92823921, -29.21697286, -7.41872125, 8.312478126, 21.22850377, 32.38548221, 42.14063309, 50.68521445, 58.22208821, 64.91704966, 78.92650892, 90.19114189, 107.7330002, 121.2377456, 132.2299072, 141.8584917, 149.5119202, 162.9788971, 173.8182116, 184.8439288});

            refAmpsList.Add(new double[]{ 5135.786351, 6516.565948, 7383.676725, 7928.014271, 8227.825692, 8410.357945, 8404.467537, 8344.789705, 8416.296276, 9040.1868, 10543.74271, 11101.63536, 10949.80527, 10532.98867, 10053.97676, 9584.958742, 9128.643799, 8684.43798, 7605.992849, 6616.901707, 4979.190583, 3787.726586, 2931.603171, 2277.345549, 1847.177845, 1237.126789, 867.7827216, 601.4616311 });
            refPhasesList.Add(new double[] { 103.317401, 120.7122707, 134.9315964, 147.3355825, 158.60692, 179.1380448, -171.2896213, -153.2187917, -128.9354401, -97.08677708, -58.79544189, -36.6134931, -20.0580542, -5.809790037, 6.966673276, 18.40934588, 28.64898673, 37.7564142, 56.46526056, 70.9590467, 92.47651147, 108.4087727, 121.204611, 132.3241837, 141.1122005, 156.907538, 169.7575736, -177.0547651});

            refAmpsList.Add(new double[]{ 25946.2082, 33648.40505, 39431.32334, 43763.45295, 46903.96214, 50548.50977, 51492.24587, 52175.86152, 51630.91924, 49218.67651, 44337.56263, 40765.0723, 37695.51752, 34684.94899, 31652.76918, 28715.45697, 25923.28733, 23339.16112, 17900.99526, 13835.67074, 8600.055238, 5653.956871, 3899.1881, 2740.81828, 2059.907177, 1201.202531, 748.5963259, 452.8003191 });
            refPhasesList.Add(new double[] { 102.6209005, 119.0187786, 131.737961, 142.1302897, 150.9168785, 165.2418009, 171.2473503, 181.639679, 194.3588615, 210.7567396, 233.8682508, 250.2661289, 262.9853113, 273.37764, 282.1642288, 289.7755182, 296.4891512, 302.4947006, 315.213883, 325.6062118, 342.0040899, 354.7232723, 365.1156011, 374.226977, 381.5134792, 394.2326616, 404.6249903, 415.0173191 });

            // Converts every phase table to radians, for example -122.3790995 degrees to about
            // -2.136, and then passes it through PolarUtils.WrapToPi. The fourth table runs past
            // 180 degrees.
            for (var i = 0; i < refPhasesList.Count; i++)
            {
                for (var j = 0; j < refPhasesList[i].Length; j++)
                    refPhasesList[i][j] = PolarUtils.DegreeToRadian(refPhasesList[i][j]);
                refPhasesList[i] = PolarUtils.WrapToPi(refPhasesList[i]);
            }
            
            //try to init database
            try
            {
                foilDB = new FoilDBHelper("Renlerex");
                foilEngine = new FoilEngine(foilDB);

                // LoadMaterial(-1) must succeed here; otherwise the thrown message reaches the
                // catch below and the window closes.
                if (!foilEngine.LoadMaterial(-1))
                    throw new Exception("Can't load database.");
                // The list, probe counts and plot all mark the material the engine actually
                // loaded.
                displayer.SetMaterials(foilDB.GetFoilMaterials(), foilDB.GetFoilProbesCounts(), foilEngine.LoadedMaterialId);
                RefreshCalibrationPlot(foilEngine.LoadedMaterialId, true);
            }
            catch (Exception e)
            {

                // The popup is modal, so Close runs only after the user dismisses the error.
                new PopupWindow("Error", e.Message).ShowDialog();
                Close();
                return;
            }

            //init recorder
            dataRecorder = new DataRecorder();

            //start scanning
            connectionStep = ConnectionSteps.SCANNING;
            displayer.SetConnectionStep((int)connectionStep);
             // The first scan result is accepted only while the step is still SCANNING (see
             // Device_OnDeviceScan).
             device.ScanDevices();
        }

        /// <summary>
        /// Scan results are ignored unless a scan is pending, so a late result cannot overwrite a
        /// selection or a live connection.
        /// </summary>
        private void Device_OnDeviceScan(object sender, List<ScannedDevice> scannedDevices)
        {
            if (connectionStep == ConnectionSteps.SCANNING)
            {
                connectionStep = ConnectionSteps.SCANNED;
                displayer.SetScannedDevices(scannedDevices, "");
                displayer.SetConnectionStep((int)connectionStep);
            }
        }

        private void Device_OnComplete(object sender, Device.Action action)
        {
        }

        /// <summary>
        /// Clears the serial number, the view and all three filters, so the next connection starts
        /// averaging from nothing; refOffset and the norm tables are left as they are.
        /// </summary>
        private void Device_OnDisconnected(object sender)
        {
            serialNumber = 0;
            displayer.Reset();
            filter.Reset();
            filterAvg.Reset();
            temperatureFilter.Reset();
            connectionStep = ConnectionSteps.DISCONNECTED;
            displayer.SetConnectionStep((int)connectionStep);
        }

        /// <summary>
        /// The error text passed in is not shown; the popup always carries the same fixed message.
        /// </summary>
        private void Device_OnError(object sender, string error)
        {
            new PopupWindow("Error", "Privofen disconnected").ShowDialog();
        }

        /// <summary>
        /// Maps the raw battery reading to a percentage: below 1699 gives 0 and above 2249 gives
        /// 100. Between those, an exponential is offset and scaled, and the short cast drops the
        /// fraction.
        /// </summary>
        private double CalculateBatteryPercentage(ushort battery)
        {
            // if voltage from CC1 < 1699
            if (battery < 1699)
            {
                return 0.0;
            }

            // if voltage from CC1 > 2249
            if (battery > 2249)
            {
                return 100.0;
            }

            // Traced: at 1699 v is about 15.4, which gives a value just under zero that truncates
            // to 0. At 2249 v is about 2540, giving about 99.07, which truncates to 99.
            var v = 0.000002175106 * Math.Exp(0.009283327 * battery);
            return (short)(100.0 * (v - 15.53697615) / 2547.767692);
        }

        /// <summary>
        /// Each status answer queues exactly one next action, so the device keeps polling. A metal
        /// status asks for a measurement unless a calibration is waiting for the probe to settle on
        /// the target.
        /// </summary>
        private void Device_OnStatus(object sender, StatusDModel status)
        {
            if (status.MeastrackerStatus == StatusDModel.Status.Metal||
                status.MeastrackerStatus == StatusDModel.Status.CloseToMetal)
            {
                // The probe must report metal five times in a row before a calibration reading is
                // taken. Statuses one to four queue a temperature read, and the fifth resets the
                // counter and queues a measurement.
                if (isCalibrationWaitingMeas)
                {
                    calibrationTargetCounter++;
                    if (calibrationTargetCounter >= 5)
                    {
                        calibrationTargetCounter = 0;
                        device.AddAction(Device.Action.READ_MEASUREMENT);
                    }
                    else
                    {
                        device.AddAction(Device.Action.READ_TEMPERATURE);
                    }
                        
                }
                else
                {
                    device.AddAction(Device.Action.READ_MEASUREMENT);
                }

                // Any metal status breaks a run of air statuses.
                calibrationAirCounter = 0;
            }
            else
            {
                // A calibration step waits for more than five consecutive None statuses, so six in
                // a row, before it switches to waiting for the target. Any other non-metal status
                // resets the run.
                if (isCalibrationWaitingAir && status.MeastrackerStatus == StatusDModel.Status.None)
                {
                    calibrationAirCounter++;
                    if (calibrationAirCounter > 5)
                    {
                        displayer.SetCalibrationWaitingMeas();
                        isCalibrationWaitingAir = false;
                        isCalibrationWaitingMeas = true;
                        calibrationAirCounter = 0;
                    }
                }
                else
                {
                    calibrationAirCounter = 0;
                }

                calibrationTargetCounter = 0;
                
                // Away from metal there is no thickness, so all three shown values are blanked.
                displayer.SetThickness(double.NaN, double.NaN, double.NaN);
                device.AddAction(Device.Action.READ_TEMPERATURE);
            }
                

            displayer.BatteryLevel = $"{CalculateBatteryPercentage(status.BatteryLvl):0} %";
        }

        /// <summary>
        /// Normalises each measurement, computes its thickness, and advances the calibration or
        /// zero step. It then updates the filters and the display and queues the next read. An
        /// early return for a missing thickness skips filtering, offset capture and recording.
        /// </summary>
        private async void Device_OnMeasurement(object sender, MeasurementDModel measurementModel)
        {
            if (normMeasurements != null)
            {
                var meas = new Measurement(measurementModel);
                // The factory applies the current normMeasurements to the raw measurement;
                // MeasNormed is the result used everywhere below.
                var measurementFactory = new MeasurementFactory(meas, normMeasurements);

                //put battery level
                displayer.BatteryLevel = $"{CalculateBatteryPercentage(measurementModel.Battery):0} %";

                // The thickness is awaited, so later code in this handler runs only after it is
                // computed.
                var thickness = await foilEngine.CalculateFoilThickness(measurementFactory.MeasNormed);
                // No thickness: the display and both thickness filters are cleared, so stale
                // values are not averaged into the next valid reading. A temperature read keeps
                // the loop going.
                if (double.IsNaN(thickness))
                {
                    displayer.SetThickness(double.NaN, double.NaN, double.NaN);
                    displayer.MeasurementMessage = "";
                    filter.Reset();
                    filterAvg.Reset();
                    device.AddAction(Device.Action.READ_TEMPERATURE);
                    return;
                }
                
                // A calibration reading is consumed once; the flag drops here, so only a new
                // air-then-target cycle can add the next one.
                if (isCalibrationWaitingMeas)
                {
                    isCalibrationWaitingMeas = false;

                    calibrationMeasurements.Add(measurementFactory.MeasNormed);

                    // The fifth reading completes the calibration: the readings are averaged per
                    // channel, X and Y separately, then stored and reloaded.
                    if (calibrationMeasurements.Count == 5)
                    {
                        isCalibrationWaitingAir = false;

                        //compute avg
                        var mAvg = new Measurement();
                        foreach (var m in calibrationMeasurements)
                            for (var i = 0; i < Measurement.channelsNumber; i++)
                                mAvg.SetXY(i, mAvg.GetX(i) + m.GetX(i), mAvg.GetY(i) + m.GetY(i));
                        for (var i = 0; i < Measurement.channelsNumber; i++)
                            mAvg.SetXY(i, mAvg.GetX(i) / calibrationMeasurements.Count, mAvg.GetY(i) / calibrationMeasurements.Count);

                        //write into db
                        foilDB.DeleteFoilBatchByProbe(displayer.ProbeEdited.Id);
                        // The delete just before this makes each probe keep a single batch; the
                        // batch holds the averaged point in rectangular form, and its new id links
                        // the five stored readings.
                        foilDB.AddFoilBatch(new FoilBatchModel()
                        {
                            ProbeId = displayer.ProbeEdited.Id,
                            XYAvg = ParseUtils.GetCSV(PolarUtils.PolarToRect(mAvg.GetPolarPoints())),
                            Coating = 0
                        }, out long batchId);
                        // Every reading is stored with the device serial number and the current
                        // Unix time; raw XY and position are left empty or zero.
                        foreach (var m in calibrationMeasurements)
                        {
                            foilDB.AddFoilMeasurement(new FoilMeasurementModel()
                            {
                                Id = 0,
                                BatchId = batchId,
                                DeviceId = serialNumber,
                                TimeStamp = DateTimeOffset.Now.ToUnixTimeSeconds(),
                                XYRaw = "",
                                XYNormed = ParseUtils.GetCSV(m.GetXYs()),
                                Temps = ParseUtils.GetCSV(m.GetTempAll().ToArray()),
                                BatteryLvl = m.Battery,
                                Latitude = 0,
                                Longitude = 0,
                            }, out _);
                        }

                        //reload
                        foilEngine.LoadMaterial(foilEngine.LoadedMaterialId);
                        // The engine is reloaded first (the line above), so the new calibration
                        // takes effect on the next reading; the editor then shows the probe with
                        // its five readings.
                        displayer.SetMaterialEdited(displayer.MaterialEdited, foilDB.GetFoilProbesByMaterial(displayer.MaterialEdited.Id), displayer.ProbeEdited.Id);
                        displayer.SetProbeEdited(displayer.ProbeEdited, 5);

                        //clear graph
                        displayer.ClearNewCalValues();

                        //reload graph
                        RefreshCalibrationPlot(displayer.MaterialEdited.Id, false);
                    }
                    else
                    {
                        // Fewer than five readings: the handler goes back to waiting for air, so
                        // the user lifts the probe before the next reading.
                        isCalibrationWaitingAir = true;

                        var calValues = new List<DataPoint>();
                        var calValuesAvg = new List<DataPoint>();

                        //compute avg
                        var xyAvg = new double[Measurement.channelsNumber * 2];
                        // Each reading plots at its mean phase against the probe's nominal
                        // thickness. The average point uses the phases of the XY-averaged reading.
                        // For example, two readings with mean phases 0.2 and 0.4 give two points
                        // at x 0.2 and 0.4.
                        foreach (var m in calibrationMeasurements)
                        {
                            var xyNormed = m.GetXYs();
                            for (var i = 0; i < xyAvg.Length; i++)
                                xyAvg[i] += xyNormed[i];
                            calValues.Add(new DataPoint(MathUtils.GetAverage(m.GetPhases(true)), displayer.ProbeEdited.Thickness));
                        }

                        for (var i = 0; i < xyAvg.Length; i++)
                            xyAvg[i] /= calibrationMeasurements.Count;
                        var mAvg = new Measurement(xyAvg);
                        calValuesAvg.Add(new DataPoint(MathUtils.GetAverage(mAvg.GetPhases(true)), displayer.ProbeEdited.Thickness));

                        //set calibration
                        displayer.SetNewCalValues(calValues, calValuesAvg);
                    }

                    //update displayer
                    displayer.AddCalibrationProgress(false);
                    // Calibration readings always queue a temperature read, so the next
                    // measurement waits for the status gate in Device_OnStatus.
                    device.AddAction(Device.Action.READ_TEMPERATURE);
                }
                else if (isCalibrationWaitingAir)
                {
                    // While waiting for air, measurements are not chained back to back; polling
                    // goes through temperature reads until the status logic asks again.
                    device.AddAction(Device.Action.READ_TEMPERATURE);
                }
                else
                {
                    // Normal mode chains measurement after measurement.
                    device.AddAction(Device.Action.READ_MEASUREMENT);
                }
                
                filter.Add(thickness);
                filterAvg.Add(thickness);

                // refOffset is applied here, before this reading can set a new one, so a freshly
                // captured offset takes effect from the next reading.
                var thicknessFiltered = filter.Get() + refOffset;
                var thicknessAvgFiltered = filterAvg.Get() + refOffset;
                var thicknessAvgDev = filterAvg.GetStdDev();

                // The averaged sensor value in digits is converted to Celsius before smoothing.
                temperatureFilter.Add(TempUtils.ConvertTempDigitsToCelsius(meas.GetTempSensorsAvg()));
                var temperature = temperatureFilter.Get();
                displayer.SetTemperature(temperature);

                // Thickness is shown only once filter.GetCount() exceeds 3, so the first readings
                // after a reset update the filters but not the display.
                if (filter.GetCount() > 3)
                {
                    // A normalised amplitude below 300 on channel 0 with one above 2000 on channel
                    // 11 shows the reference-plate message. It then returns, which skips the plot
                    // point, offset capture and recording for this reading.
                    if (measurementFactory.MeasNormed.GetAmp(0) < 300 && measurementFactory.MeasNormed.GetAmp(11) > 2000)
                    {
                        displayer.SetThickness(double.NaN, double.NaN, double.NaN);
                        displayer.MeasurementMessage = "Use reference plate!";
                        return;
                    }
                    else
                    {
                        displayer.MeasurementMessage = "";
                        // A standard deviation above 10 is shown as 0.
                        displayer.SetThickness(thicknessFiltered, thicknessAvgFiltered, thicknessAvgDev > 10 ? 0 : thicknessAvgDev);
                    }
                    
                }

                // Plots the current phase-versus-thickness point only in normal mode and only for
                // non-negative thickness.
                if (!isCalibrationWaitingMeas && !isCalibrationWaitingAir && thickness >= 0)
                    displayer.SetCurrentValue(new DataPoint(measurementFactory.MeasNormed.GetPhases(true).Average(), thicknessAvgFiltered));

                // Captures the zero offset from the averaged thickness. For example, an average of
                // 12.5 sets refOffset to -12.5, so a later average of 20 shows 7.5.
                if (isRefOffsetWaiting)
                {
                    refOffset = -filterAvg.Get();
                    isRefOffsetWaiting = false;
                    systemCalibrationStep = SystemCalibrationSteps.SUCCESS;
                    displayer.SetSystemCalibrationStep((int)systemCalibrationStep);
                }

                // One-shot recording clears the flag, then writes the first valid filtered reading
                // after the button press, so a reading that arrives during the write is not
                // recorded too. Readings that are NaN or off-plate return earlier, so they never
                // get recorded.
                if (recordingWriteNext)
                {
                    recordingWriteNext = false;
                    await dataRecorder.WriteRecord(new DataRecordItem(DateTime.Now, displayer.RecordingGlobalDescriptionA, displayer.RecordingGlobalDescriptionB, displayer.RecordingIndividualDescription, temperature, thicknessFiltered)).ConfigureAwait(false);
                    displayer.RecordingProgressVisibility = Visibility.Hidden;
                    displayer.RecordingSingleShotEnabled = true;
                }
            }
        }

        /// <summary>
        /// The firmware answer is what marks the connection as CONNECTED; a successful Connect
        /// alone leaves the step at CONNECTING.
        /// </summary>
        private void Device_OnFirmwareVersion(object sender, uint firmwareVersion)
        {
            displayer.SetFirmwareVersion(firmwareVersion);
            displayer.ConnectionStatus = "Connected";
            connectionStep = ConnectionSteps.CONNECTED;
            displayer.SetConnectionStep((int)connectionStep);
        }

        /// <summary>
        /// Kept so calibration readings can be stored with the device they came from; a disconnect
        /// sets it back to 0.
        /// </summary>
        private void Device_OnSerialNumber(object sender, uint serialNumber)
        {
            this.serialNumber = serialNumber;
            displayer.SetSerialNumber(serialNumber);
        }

        /// <summary>
        /// Rebuilds the norm tables from the device's reference readings: each reported name picks
        /// a slot, and each frequency gets the factor reference amplitude divided by measured
        /// amplitude.
        /// </summary>
        private void Device_OnNormMeasurementsRead(object sender, NormMeasurementDModel[] normMeasurements)
        {
            // Every rebuild starts from empty slots, so norm data left from a previous device
            // cannot carry over.
            this.normMeasurements = new List<NormMeasurement>();
            for (var i = 0; i < refAmpsList.Count; i++)
                this.normMeasurements.Add(null);

            for(var i = 0; i < normMeasurements.Length; i++)
            {
                if (normMeasurements[i] != null)
                {

                    var amplitudeFactors = new double[NormUtils.freq.Length];
                    // The name is parsed as a NormUtils.NormMaterial value, and that value is used
                    // as the slot index; Enum.Parse throws on a name it does not know.
                    var normMaterial = (int)Enum.Parse(typeof(NormUtils.NormMaterial), normMeasurements[i].Name);
                    if (normMaterial <= this.normMeasurements.Count)
                    {
                        var refMeasurement = new Measurement(normMeasurements[i].Measurement);

                        //compute amp factors
                        for (var j = 0; j < NormUtils.freq.Length; j++)
                            amplitudeFactors[j] = refAmpsList[normMaterial][j]/refMeasurement.GetAmp(j);
                        // Example factor: a reference amplitude of 3063.36 against a measured
                        // 1531.68 gives 2.0 for that frequency.
                        this.normMeasurements[normMaterial] = new NormMeasurement(normMeasurements[i].Name, refMeasurement)
                        {
                            //assign amp and phase factors
                            AmplitudeFactors = amplitudeFactors
                        };
                    }
                }
            }
            // Phase factors are computed against the radian reference phases only when the device
            // reported at least one entry.
            if (normMeasurements.Length!=0)
            {
                NormUtils.ComputePhaseFactors(this.normMeasurements, refPhasesList);
            }
        }

        /// <summary>
        /// Left-panel tabs used here: 0 connection, 1 system calibration, 2 database, 3 recording,
        /// 4 share.
        /// </summary>
        private void MenuConnectButton_Click(object sender, RoutedEventArgs e)
        {
            displayer.SetLeftTabSelection(0);
        }

        private void FreezeButton_Click(object sender, RoutedEventArgs e)
        {
            displayer.FreezeCurrent();
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            displayer.ClearFrozen();
        }

        private void MenuRecordButton_Click(object sender, RoutedEventArgs e)
        {
            displayer.SetLeftTabSelection(3);
        }

        /// <summary>
        /// Any running recording is stopped first. A cancelled dialog then leaves the recorder
        /// stopped and the previous file name displayed.
        /// </summary>
        private void RecordingFileBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            if(dataRecorder.IsStarted)
                dataRecorder.Stop();

            var saveFileDialog = new SaveFileDialog
            {
                Filter = "CSV (*.csv)|*.csv"
            };
            var result = saveFileDialog.ShowDialog() == true;

            if (!result)
            {
                return;
            }

            displayer.RecordingFilename = saveFileDialog.FileName;

            displayer.RecordingSingleShotEnabled = true;

            // Recording starts right away on the chosen file; records are written only by the
            // single-shot button.
            dataRecorder.Start(saveFileDialog.FileName, 1);
        }

        /// <summary>
        /// Disables the button and shows progress until the next valid measurement writes the
        /// record and turns both back.
        /// </summary>
        private void RecordingSingleShotButton_Click(object sender, RoutedEventArgs e)
        {
            displayer.RecordingProgressVisibility = Visibility.Visible;
            displayer.RecordingSingleShotEnabled = false;

            recordingWriteNext = true;
        }

        /// <summary>
        /// Stops recording, clears the file name and returns to the database tab; single shot stays
        /// off until a new file is chosen.
        /// </summary>
        private void RecordingFinishButtonButton_Click(object sender, RoutedEventArgs e)
        {
            if (dataRecorder.IsStarted)
                dataRecorder.Stop();
            displayer.RecordingFilename = "";
            displayer.RecordingProgressVisibility = Visibility.Hidden;
            displayer.RecordingSingleShotEnabled = false;

            displayer.SetLeftTabSelection(2);
        }

        /// <summary>
        /// Hands the address to cmd's start command, which opens it with the system's default
        /// handler.
        /// </summary>
        private void Lorvono_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "cmd",
                Arguments = "/c start https://lorvono.de"
            });
        }

        /// <summary>
        /// Opens the system-calibration tab at its first step; any offset set earlier stays until a
        /// new one is captured.
        /// </summary>
        private void Set0Button_Click(object sender, RoutedEventArgs e)
        {
            displayer.SetLeftTabSelection(1);
            systemCalibrationStep = SystemCalibrationSteps.SET_AIR;
            displayer.SetSystemCalibrationStep((int)systemCalibrationStep);
        }

        /// <summary>
        /// Any calibration in progress is cancelled before switching materials, so its readings
        /// cannot land on another probe.
        /// </summary>
        private void MaterialButton_Click(object sender, RoutedEventArgs e)
        {
            if (isCalibrationWaitingAir || isCalibrationWaitingMeas)
            {
                isCalibrationWaitingAir = false;
                isCalibrationWaitingMeas = false;
                calibrationMeasurements = null;
            }
            // The button's Tag carries the material id as a long.
            var id = (long)((Button)sender).Tag;
            displayer.SetMaterials(foilDB.GetFoilMaterials(), foilDB.GetFoilProbesCounts(), id);
            // Clicking a different material loads it for measuring. If loading fails, the engine
            // has no material (-1) and the material opens in the editor instead. The plot then
            // shows only the probe averages.
            if (foilEngine.LoadedMaterialId != id)
            {
                displayer.SetMaterialEdited(null, null, -1);

                if (!foilEngine.LoadMaterial(id))
                {
                    foilEngine.LoadedMaterialId = -1;
                    displayer.SetMaterialEdited(foilDB.GetFoilMaterial(id), foilDB.GetFoilProbesByMaterial(id), -1);
                    displayer.SetProbeEdited(null,0);
                }

                RefreshCalibrationPlot(id, true);
            }
            else
            {
                // Clicking the material already loaded opens it for editing with all calibration
                // points. It also unloads it from the engine, except for id 1, which never opens
                // here.
                if (id != 1)
                {
                    foilEngine.LoadedMaterialId = -1;
                    displayer.SetMaterialEdited(foilDB.GetFoilMaterial(id), foilDB.GetFoilProbesByMaterial(id), -1);
                    displayer.SetProbeEdited(null,0);
                    RefreshCalibrationPlot(id, false);
                }
            }
        }

        /// <summary>
        /// Builds the calibration plot for one material: every stored uncoated measurement becomes
        /// a mean-phase point at its probe's thickness, plus one average point per probe.
        /// Individual points are skipped when avgOnly is true.
        /// </summary>
        private void RefreshCalibrationPlot(long materialId, bool avgOnly)
        {
            var cal = new List<DataPoint>();
            var calAvg = new List<DataPoint>();
            var probes = foilDB.GetFoilProbesByMaterial(materialId);
            foreach (var p in probes)
            {
                // phaseSum adds up the mean phases, so the average point is plotted at the mean
                // phase over all stored measurements of the probe.
                var phaseSum = 0.0;
                var measurements = foilDB.GetFoilMeasurementsByProbeAndCoating(p.Id, 0);
                foreach (var m in measurements)
                {
                    var phaseAvg = 0.0;
                    // Stored normalised XY values are converted to polar form, and Y of each polar
                    // point is read as its phase.
                    var xys = PolarUtils.RectToPolar(ParseUtils.CsvToPointArray(m.XYNormed), true);
                    foreach (var xy in xys)
                        phaseAvg += xy.Y;
                    phaseAvg /= xys.Length;
                    if(!avgOnly)
                        cal.Add(new DataPoint(phaseAvg, p.Thickness));
                    phaseSum += phaseAvg;
                }

                // A probe without stored measurements gets no average point, which also avoids
                // dividing by zero.
                if (measurements.Count > 0)
                    calAvg.Add(new DataPoint(phaseSum / measurements.Count, p.Thickness));
            }

            displayer.SetCalValues(cal, calAvg);
        }

        /// <summary>
        /// Id -1 marks an unsaved material; MaterialNameButton_Click inserts it on first
        /// confirmation.
        /// </summary>
        private void MaterialAddButton_Click(object sender, RoutedEventArgs e)
        {
            if (isCalibrationWaitingAir || isCalibrationWaitingMeas)
            {
                isCalibrationWaitingAir = false;
                isCalibrationWaitingMeas = false;
                calibrationMeasurements = null;
            }
            displayer.SetMaterialEdited(new FoilMaterialModel(){ Id = -1 }, null, -1);
        }

        /// <summary>
        /// For a new material (id -1), inserting it gives its database id. For an existing one, the
        /// first click only enables name editing and returns, and the second saves. After an insert
        /// or a save, the material list and editor are refreshed.
        /// </summary>
        private void MaterialNameButton_Click(object sender, RoutedEventArgs e)
        {
            if (displayer.MaterialEdited.Id == -1)
            {
                foilDB.AddFoilMaterial(displayer.MaterialEdited, out var id);
                displayer.MaterialEdited.Id = id;
                displayer.ClearCalValues();
            }
            else
            {
                if (displayer.IsMaterialEditing.Item1)
                {
                    displayer.SetMaterialEditing(false);
                    foilDB.UpdateFoilMaterial(displayer.MaterialEdited);
                }
                else
                {
                    displayer.SetMaterialEditing(true);
                    return;
                }
            }

            displayer.SetMaterials(foilDB.GetFoilMaterials(), foilDB.GetFoilProbesCounts(), displayer.MaterialEdited.Id);
            displayer.SetMaterialEdited(displayer.MaterialEdited, foilDB.GetFoilProbesByMaterial(displayer.MaterialEdited.Id), -1);
        }

        /// <summary>
        /// Creates a probe for the edited material at the entered thickness and opens it for
        /// calibration. A negative thickness creates nothing, but any calibration in progress is
        /// still cancelled.
        /// </summary>
        private void ProbeThicknessButton_Click(object sender, RoutedEventArgs e)
        {
            if (isCalibrationWaitingAir || isCalibrationWaitingMeas)
            {
                isCalibrationWaitingAir = false;
                isCalibrationWaitingMeas = false;
                calibrationMeasurements = null;
            }
            if (displayer.NewProbeThickness < 0)
                return;
            var probe = new FoilProbeModel()
            {
                MaterialId = displayer.MaterialEdited.Id,
                Thickness = displayer.NewProbeThickness,
                Timestamp = DateTimeOffset.Now.ToUnixTimeSeconds()
            };

            // The id comes back from the insert and is written into the model so SetProbeEdited
            // and the batch count use it.
            foilDB.AddFoilProbe(probe, out var id);
            probe.Id = id;

            displayer.SetMaterials(foilDB.GetFoilMaterials(), foilDB.GetFoilProbesCounts(), displayer.MaterialEdited.Id);
            displayer.SetMaterialEdited(displayer.MaterialEdited, foilDB.GetFoilProbesByMaterial(displayer.MaterialEdited.Id), id);
            displayer.SetProbeEdited(probe, foilDB.GetFoilBatchCountByProbe(probe.Id));
        }

        /// <summary>
        /// Opens the probe whose id is in the button's Tag, along with its stored batch count.
        /// </summary>
        private void ProbeButton_Click(object sender, RoutedEventArgs e)
        {
            if (isCalibrationWaitingAir || isCalibrationWaitingMeas)
            {
                isCalibrationWaitingAir = false;
                isCalibrationWaitingMeas = false;
                calibrationMeasurements = null;
            }
            var id = (long)((Button)sender).Tag;

            displayer.SetMaterialEdited(displayer.MaterialEdited, foilDB.GetFoilProbesByMaterial(displayer.MaterialEdited.Id), id);
            displayer.SetProbeEdited(foilDB.GetFoilProbe(id), foilDB.GetFoilBatchCountByProbe(id));
        }

        private void ProbeDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (isCalibrationWaitingAir || isCalibrationWaitingMeas)
            {
                isCalibrationWaitingAir = false;
                isCalibrationWaitingMeas = false;
                calibrationMeasurements = null;
            }
            foilDB.DeleteFoilProbe(displayer.ProbeEdited.Id);
            // The loaded material is reloaded so the engine no longer uses the deleted probe.
            foilEngine.LoadMaterial(foilEngine.LoadedMaterialId);

            displayer.SetMaterials(foilDB.GetFoilMaterials(), foilDB.GetFoilProbesCounts(), displayer.MaterialEdited.Id);
            displayer.SetMaterialEdited(displayer.MaterialEdited, foilDB.GetFoilProbesByMaterial(displayer.MaterialEdited.Id), -1);
            displayer.SetProbeEdited(null, 0);
            displayer.ClearNewCalValues();
            RefreshCalibrationPlot(displayer.MaterialEdited.Id, false);
        }

        /// <summary>
        /// Starts a probe calibration in the air state with an empty list; readings then alternate
        /// air and target until five are stored.
        /// </summary>
        private void CalibrationStartButton_Click(object sender, RoutedEventArgs e)
        {
            isCalibrationWaitingAir = true;
            isCalibrationWaitingMeas = false;
            calibrationMeasurements = new List<Measurement>();
            displayer.AddCalibrationProgress(true);
        }

        /// <summary>
        /// Leaving the editor cancels calibration and tries to load the edited material. A material
        /// that LoadMaterial rejects is deleted from the database, and the engine is left with
        /// none.
        /// </summary>
        private void EditCloseButton_Click(object sender, RoutedEventArgs e)
        {
            isCalibrationWaitingAir = false;
            isCalibrationWaitingMeas = false;
            calibrationMeasurements = new List<Measurement>();
            if (!foilEngine.LoadMaterial(displayer.MaterialEdited.Id))
            {
                foilDB.DeleteFoilMaterial(displayer.MaterialEdited.Id);
                displayer.SetMaterials(foilDB.GetFoilMaterials(), foilDB.GetFoilProbesCounts(), displayer.MaterialEdited.Id);
                displayer.SetMaterialEdited(null, null,-1);
                displayer.SetProbeEdited(null,0);
                foilEngine.LoadedMaterialId = -1;
            }
            displayer.SetMaterialEdited(null, null,-1);
        }

        /// <summary>
        /// Typing a comma becomes a dot. Assigning Text raises TextChanged again, and that pass
        /// finds no comma and stops. The caret is then moved to the end, because replacing the text
        /// moves it.
        /// </summary>
        private void ThicknessTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = (TextBox)sender;
            textBox.Text = textBox.Text.Replace(",", ".");
            textBox.CaretIndex = textBox.Text.Length;
        }

        /// <summary>
        /// After confirmation the material is deleted and the engine is left with no material (-1).
        /// </summary>
        private void MaterialDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("This action is definitive!", "Delete material?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                foilDB.DeleteFoilMaterial(displayer.MaterialEdited.Id);
                displayer.SetMaterials(foilDB.GetFoilMaterials(), foilDB.GetFoilProbesCounts(), displayer.MaterialEdited.Id);
                displayer.SetMaterialEdited(null, null,-1);
                displayer.SetProbeEdited(null,0);
                foilEngine.LoadedMaterialId = -1;
            }
        }

        /// <summary>
        /// The first press sends SET_REFERENCE while connected and moves to the target step. The
        /// second press only arms offset capture, which the next valid measurement completes. Any
        /// later press returns to the database tab and resets the steps.
        /// </summary>
        private void SystemCalibrationActionButton_Click(object sender, RoutedEventArgs e)
        {
            if (systemCalibrationStep == SystemCalibrationSteps.SET_AIR)
            {
                //set reference
                if(device.IsConnected)
                    device.AddAction(Device.Action.SET_REFERENCE);

                systemCalibrationStep = SystemCalibrationSteps.SET_TARGET;
                displayer.SetSystemCalibrationStep((int)systemCalibrationStep);
            }
            else if (systemCalibrationStep == SystemCalibrationSteps.SET_TARGET)
            {
                isRefOffsetWaiting = true;
            }
            else
            {
                displayer.SetLeftTabSelection(2);
                systemCalibrationStep = SystemCalibrationSteps.SET_AIR;
                displayer.SetSystemCalibrationStep((int)systemCalibrationStep);
            }
            
        }

        /// <summary>
        /// Leaves the tab and resets the step; an offset already captured is kept.
        /// </summary>
        private void SystemCalibrationAbortButton_Click(object sender, RoutedEventArgs e)
        {
            displayer.SetLeftTabSelection(2);
            systemCalibrationStep = SystemCalibrationSteps.SET_AIR;
            displayer.SetSystemCalibrationStep((int)systemCalibrationStep);
        }

        /// <summary>
        /// Replaces the working database with a chosen file after keeping a copy as foil_backup.db.
        /// It then rebuilds the helper and engine and loads as at startup. Any failure shows the
        /// error and closes the window.
        /// </summary>
        private void ShareImportButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new OpenFileDialog
                {
                    Filter = "Database (*.db)|*.db"
                };
                var result = dialog.ShowDialog() == true;
                if (!result)
                    return;

                // Relative paths resolve against the process's current directory; the backup
                // overwrites any earlier one.
                File.Copy(@"Renlerex/foil.db", "Renlerex/foil_backup.db", true);

                foilDB = null;
                File.Copy(dialog.FileName, @"Renlerex/foil.db", true);

                foilDB = new FoilDBHelper("Renlerex");
                foilEngine = new FoilEngine(foilDB);

                if (!foilEngine.LoadMaterial(-1))
                    throw new Exception("Can't load database.");
                displayer.SetMaterials(foilDB.GetFoilMaterials(), foilDB.GetFoilProbesCounts(), foilEngine.LoadedMaterialId);
                RefreshCalibrationPlot(foilEngine.LoadedMaterialId, true);
            }
            catch (Exception exp)
            {
                new PopupWindow("Error", exp.Message).ShowDialog();
                Close();
            }
        }

        /// <summary>
        /// Copies the working database file to the chosen location; any failure shows the error and
        /// closes the window.
        /// </summary>
        private void ShareExportButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new SaveFileDialog
                {
                    Filter = "Database (*.db)|*.db"
                };
                var result = dialog.ShowDialog() == true;
                if (!result)
                    return;

                // The save dialog has already asked before replacing an existing file, so the
                // copy overwrites it.
                File.Copy(@"Renlerex/foil.db", dialog.FileName, true);
            }
            catch (Exception exp)
            {
                new PopupWindow("Error", exp.Message).ShowDialog();
                Close();
            }
        }

        /// <summary>
        /// The main connection button acts on the current step. From DISCONNECTED, SCANNED or ERROR
        /// it rescans. From SELECTED it connects in the background. From CONNECTED it opens the
        /// database tab.
        /// </summary>
        private void ConnectionMainButton_Click(object sender, RoutedEventArgs e)
        {
            switch (connectionStep)
            {
                case ConnectionSteps.DISCONNECTED:
                case ConnectionSteps.SCANNED:
                case ConnectionSteps.ERROR:
                    connectionStep = ConnectionSteps.SCANNING;
                    device.ScanDevices();
                    break;

                case ConnectionSteps.SELECTED:
                    // Selected is stored as text, so it is compared with true.ToString(), which is
                    // "True".
                    var selectedDevice = displayer.ScannedDevices.Find(d => d.Selected == true.ToString()).Element;
                    if (selectedDevice != null)
                    {
                        connectionStep = ConnectionSteps.CONNECTING;
                        // Connect runs off the UI thread. On success it queues firmware, serial
                        // number, norm tables, reference and a first temperature read; the
                        // firmware answer later sets CONNECTED. On failure the step becomes ERROR.
                        Task.Run(async () =>
                        {
                            var result = await device.Connect(selectedDevice);
                            if (result)
                            {
                                device.AddAction(Device.Action.READ_FIRMWARE);
                                device.AddAction(Device.Action.READ_SERIAL_NUMBER);
                                device.AddAction(Device.Action.READ_NORM_MEASUREMENTS);
                                device.AddAction(Device.Action.SET_REFERENCE);
                                device.AddAction(Device.Action.READ_TEMPERATURE);
                            }
                            else
                            {
                                connectionStep = ConnectionSteps.ERROR;
                                displayer.SetConnectionStep((int)connectionStep);
                            }
                        });
                    }else
                        connectionStep = ConnectionSteps.DISCONNECTED;
                    break;

                case ConnectionSteps.CONNECTED:
                    displayer.SetLeftTabSelection(2);
                    break;
            }
            displayer.SetConnectionStep((int)connectionStep);
        }

        /// <summary>
        /// Marks the clicked device as selected and picks the USB or wireless title and image from
        /// its Type.
        /// </summary>
        private void ConnectionDeviceButton_Click(object sender, RoutedEventArgs e)
        {
            var selectedId = (string)((Button)sender).Tag;
            displayer.SetScannedDevices(null, selectedId);
            if (displayer.ScannedDevices.Find(d => d.Selected == true.ToString()).Element.Type == "USB")
            {
                displayer.ConnectionTitle = "USB device";
                displayer.ConnectionImage = "pack://application:,,,/Resources/connection_USB.png";
            }
            else
            {
                displayer.ConnectionTitle = "Wireless device";
                displayer.ConnectionImage = "pack://application:,,,/Resources/connection_BT.png";
            }
            connectionStep = ConnectionSteps.SELECTED;
            displayer.SetConnectionStep((int)connectionStep);
        }

        /// <summary>
        /// While connected this only asks the device to disconnect, and the disconnect handler
        /// resets the state. Otherwise the scan list is cleared and the step drops to DISCONNECTED.
        /// </summary>
        private void ConnectionAbortButton_Click(object sender, RoutedEventArgs e)
        {
            if (connectionStep == ConnectionSteps.CONNECTED)
            {
                device.Disconnect();
            }
            else
            {
                displayer.SetScannedDevices(new List<ScannedDevice>(), "");
                connectionStep = ConnectionSteps.DISCONNECTED;
                displayer.SetConnectionStep((int)connectionStep);
            }
        }

        private void MenuShareButton_Click(object sender, RoutedEventArgs e)
        {
            displayer.SetLeftTabSelection(4);
        }

        private void MenuDatabaseButton_Click(object sender, RoutedEventArgs e)
        {
            displayer.SetLeftTabSelection(2);
        }
    }
}
