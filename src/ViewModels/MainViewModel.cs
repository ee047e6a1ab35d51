/*
 * Holds the main window's display state as bindable properties and turns device, database and
 * calibration events into texts, icon paths, visibilities and chart points. The [ObservableObject]
 * attribute makes the class raise change notifications. Each [ObservableProperty] field gets a
 * generated property that the view binds to. Callers push data in through the Set methods:
 * SetThickness feeds a 100-point rolling line chart and rescales its Y axis, while SetCalValues,
 * SetNewCalValues and SetCurrentValue fill four scatter series of phase against thickness.
 * FreezeCurrent, ClearFrozen and SetThickness also change calibration points, because both regions
 * share the same collections.
 */
#nullable disable
using CommunityToolkit.Mvvm.ComponentModel;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using Privofen_Database_Lib.Model.Foil;
using Privofen_Device_Lib;
using GarmeLix.Utils;
using Microsoft.Win32;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace GarmeLix.ViewModels
{
    [ObservableObject]
    public partial class MainViewModel
    {
        /// <summary>
        /// Stores the tab selection. Use it only for binding.
        /// </summary>
        public enum LeftTabSelections
        {
            /// <summary>
            /// The member order matches the integer cases 0 to 4 handled by SetLeftTabSelection, so
            /// casting a member to int gives the value that method expects.
            /// </summary>
            Connection,
            Calibration,
            Database,
            Record,
            Share
        }

        /// <summary>
        /// The member order matches the integer cases 0 to 2 in SetMainTabSelection: 0 is the plot
        /// tab, 1 the database edit tab and 2 the info tab.
        /// </summary>
        private enum MainTabSelections
        {
            Plot,
            Database,
            Info
        }

        #region General

        /// <summary>
        /// Each private field marked [ObservableProperty] gets a generated public property with a
        /// PascalCase name, such as SoftwareVersion. The class sets the generated properties rather
        /// than the fields, so that bindings are notified.
        /// </summary>
        [ObservableProperty]
        private string softwareVersion;

        [ObservableProperty]
        private string connectionStatus;

        [ObservableProperty]
        private string firmwareVersion;

        [ObservableProperty]
        private string serialNumber;

        /// <summary>
        /// The thickness texts hold either a formatted value with a "µm" suffix or "-" when there
        /// is no reading; SetThickness and Reset are the only writers in this class.
        /// </summary>
        [ObservableProperty]
        private string thickness;

        [ObservableProperty]
        private string thicknessAvg;

        [ObservableProperty]
        private string thicknessStdDev;

        [ObservableProperty]
        private string temperature;

        [ObservableProperty]
        private string batteryLevel;

        [ObservableProperty]
        private string correction;

        /// <summary>
        /// Each entry wraps a material together with its name, a "Points = n" text and a
        /// "True"/"False" selection string, as built by SetMaterials.
        /// </summary>
        [ObservableProperty]
        private List<ListElementDisplayer<FoilMaterialModel>> materials;

        [ObservableProperty]
        private List<ListElementDisplayer<FoilProbeModel>> probes;

        /// <summary>
        /// Holds the raw index passed to SetLeftTabSelection, including out-of-range values, which
        /// that method still stores.
        /// </summary>
        [ObservableProperty]
        private int leftTabSelection;

        [ObservableProperty]
        private int mainTabSelection;

        [ObservableProperty]
        private bool probeDatabaseEnabled;

        [ObservableProperty]
        private Visibility probeEditVisibility;

        [ObservableProperty]
        private Visibility calibrationVisibility;

        [ObservableProperty]
        private FoilMaterialModel materialEdited;

        [ObservableProperty]
        private string materialNameButtonText;

        [ObservableProperty]
        private FoilProbeModel probeEdited;

        [ObservableProperty]
        private string calibrationStartButtonText;

        [ObservableProperty]
        private int calibrationProgress;

        [ObservableProperty]
        private string calibrationIcon;

        /// <summary>
        /// Pairs the editing flag with its string form, "True" or "False". Both setters in this
        /// class fill the pair from the same bool.
        /// </summary>
        [ObservableProperty]
        private Tuple<bool, string> isMaterialEditing;

        [ObservableProperty]
        private double newProbeThickness;

        /// <summary>
        /// Shown while a valid thickness reading is displayed and hidden when there is none.
        /// SetThickness toggles it and Reset hides it.
        /// </summary>
        [ObservableProperty]
        private Visibility set0EllipseVisibility;

        [ObservableProperty]
        private string measurementMessage;

        /// <summary>
        /// These menu flags are the strings "True" and "False" rather than bools.
        /// SetLeftTabSelection sets exactly one of them to "True" for indices 0 to 4.
        /// </summary>
        [ObservableProperty]
        private string menuConnectionSelected;

        [ObservableProperty]
        private string menuCalibrationSelected;

        [ObservableProperty]
        private string menuDatabaseSelected;

        [ObservableProperty]
        private string menuRecordSelected;

        [ObservableProperty]
        private string menuShareSelected;

        /// <summary>
        /// The tab images hold pack URIs that SetLeftTabSelection and SetMainTabSelection switch
        /// between "name.png" and "name_disabled.png" by string replacement, so the base file names
        /// must stay as the constructor sets them.
        /// </summary>
        [ObservableProperty]
        private string tabItemConnectionImage;

        [ObservableProperty]
        private string tabItemCalibrationImage;

        [ObservableProperty]
        private string tabItemDatabaseImage;

        [ObservableProperty]
        private string tabItemRecordImage;

        [ObservableProperty]
        private string tabItemShareImage;

        [ObservableProperty]
        private string tabItemPlotImage;

        [ObservableProperty]
        private string tabItemDatabaseEditImage;

        [ObservableProperty]
        private string tabItemInfoImage;

        /// <summary>
        /// Rebuilt as a new list on every SetScannedDevices call, so the binding sees a new
        /// reference and refreshes.
        /// </summary>
        [ObservableProperty]
        private List<ListElementDisplayer<ScannedDevice>> scannedDevices;

        [ObservableProperty]
        private string connectionTitle;

        [ObservableProperty]
        private string connectionImage;

        [ObservableProperty]
        private Visibility connectionImageVisibility;

        [ObservableProperty]
        private Visibility connectionProgressBarVisibility;

        [ObservableProperty]
        private string connectionStep;

        [ObservableProperty]
        private string connectionHint;

        [ObservableProperty]
        private string connectionMainButtonText;

        [ObservableProperty]
        private bool connectionMainButtonIsEnabled;

        [ObservableProperty]
        private string connectionAbortButtonText;

        [ObservableProperty]
        private Visibility connectionAbortVisibility;

        [ObservableProperty]
        private string systemCalibrationTitle;

        [ObservableProperty]
        private string systemCalibrationImage;

        [ObservableProperty]
        private string systemCalibrationStep;

        [ObservableProperty]
        private string systemCalibrationHint;

        [ObservableProperty]
        private string systemCalibrationAction;

        [ObservableProperty]
        private Visibility systemCalibrationAbortVisibility;

        [ObservableProperty]
        private string recordingFilename;

        [ObservableProperty]
        private string recordingGlobalDescriptionA;

        [ObservableProperty]
        private string recordingGlobalDescriptionB;

        [ObservableProperty]
        private string recordingIndividualDescription;

        [ObservableProperty]
        private Visibility recordingProgressVisibility;

        [ObservableProperty]
        private bool recordingSingleShotEnabled;

        /// <summary>
        /// Rolling window of the last LiveValuesCount averaged readings, shown as the "Average"
        /// line. It is always full because the constructor pre-fills it, and SetThickness shifts it
        /// without changing its size.
        /// </summary>
        private readonly ObservableCollection<ObservableValue> _observableValues;
        /// <summary>
        /// Copy of the rolling window taken by FreezeCurrent and shown as the "Frozen" line.
        /// SetThickness also uses it when computing the Y axis range.
        /// </summary>
        private readonly ObservableCollection<ObservableValue> _savedValues;

        public ObservableCollection<ISeries>? Series { get; set; }
        public Axis[] XAxes { get; set; }
        public Axis[] YAxes { get; set; }

        /// <summary>
        /// The number of readings the live window shows.
        /// </summary>
        private const int LiveValuesCount = 100;

        /// <summary>
        /// Creates the chart collections, series and axes, starts with the first tab of each tab
        /// control enabled, and resets the reading.
        /// </summary>
        public MainViewModel()
        {
            // Pre-filling with 100 zeros gives SetThickness a fixed-size window, so its shift loop
            // and the [^1] index always have elements. Until 100 readings have been pushed, the
            // leading zeros stay in the window and hold the axis minimum at 0.
            _observableValues = new ObservableCollection<ObservableValue>(Enumerable.Range(0, LiveValuesCount).Select(_ => new ObservableValue(0)));
            _savedValues = new ObservableCollection<ObservableValue>();
            _calValues = new ObservableCollection<ObservablePoint>();
            _calAvgValues = new ObservableCollection<ObservablePoint>();
            _calNewValues = new ObservableCollection<ObservablePoint>();
            _calNewAvgValues = new ObservableCollection<ObservablePoint>();

            // The series hold references to the backing collections, so later edits to those
            // collections update the chart without replacing Series.
            Series = new ObservableCollection<ISeries>
            {
                new LineSeries<ObservableValue> { Name = "Average", Values = _observableValues },
                new LineSeries<ObservableValue> { Name = "Frozen", Values = _savedValues }
            };
            // SetThickness changes YAxes[0] in place on every reading, so this array needs at
            // least one axis.
            XAxes = new[] { new Axis() };
            YAxes = new[] { new Axis { Name = "Thickness (µm)" } };

            // The four scatter series map, in order, to the stored points, the stored averages,
            // the frozen point and the current point.
            CalSeries = new ObservableCollection<ISeries>
            {
                new ScatterSeries<ObservablePoint> { Name = "Stored", Values = _calValues },
                new ScatterSeries<ObservablePoint> { Name = "Stored average", Values = _calAvgValues },
                new ScatterSeries<ObservablePoint> { Name = "Frozen", Values = _calNewValues },
                new ScatterSeries<ObservablePoint> { Name = "Current", Values = _calNewAvgValues }
            };
            CalXAxes = new[] { new Axis { Name = "Phase (rad)" } };
            CalYAxes = new[] { new Axis { Name = "Thickness (µm)" } };
            // The second pair of axes has the same titles as CalXAxes and CalYAxes but uses
            // separate Axis instances, so limits set on one pair do not change the other.
            CalBigXAxes = new[] { new Axis { Name = "Phase (rad)" } };
            CalBigYAxes = new[] { new Axis { Name = "Thickness (µm)" } };

            // The image paths must be set before the selector calls below, because those calls
            // only rewrite the existing strings with Replace. On a null path they would throw.
            TabItemConnectionImage = "pack://application:,,,/Resources/connection.png";
            TabItemCalibrationImage = "pack://application:,,,/Resources/calibration.png";
            TabItemDatabaseImage = "pack://application:,,,/Resources/database.png";
            TabItemRecordImage = "pack://application:,,,/Resources/recording.png";
            TabItemShareImage = "pack://application:,,,/Resources/share.png";
            TabItemPlotImage = "pack://application:,,,/Resources/chart.png";
            TabItemDatabaseEditImage = "pack://application:,,,/Resources/edit.png";
            TabItemInfoImage = "pack://application:,,,/Resources/info.png";
            // Selecting index 0 on both tab controls leaves the connection and plot images enabled
            // and switches every other tab image to its "_disabled" variant.
            SetLeftTabSelection(0);
            SetMainTabSelection(0);

            // Starts outside editing mode, which sets the button text to "Edit" and
            // IsMaterialEditing to (false, "False").
            SetMaterialEditing(false);
            RecordingProgressVisibility = Visibility.Hidden;
            // Reset runs last so that status, readings and the set-0 indicator start in the
            // disconnected state.
            Reset();
        }

        /// <summary>
        /// Reset the interface to default values.
        /// </summary>
        public void Reset()
        {
            // Only the connection status, the device info, the readings and the set-0 indicator
            // are reset. Tabs, lists, charts and calibration state keep their values.
            ConnectionStatus = "Disconnected";
            SerialNumber = "-";
            Thickness = "-";
            ThicknessAvg = "-";
            ThicknessStdDev = "-";
            Temperature = "-";
            FirmwareVersion = "-";
            Correction = "-";
            BatteryLevel = "-";
            Set0EllipseVisibility = Visibility.Hidden;
        }

        /// <summary>
        /// Marks one left menu entry as selected and swaps the tab icons so that only the chosen
        /// one uses the enabled image.
        /// </summary>
        public void SetLeftTabSelection(int selection)
        {
            // All five flags are cleared first, so after the switch exactly one is "True" for
            // indices 0 to 4. Any other index leaves all five "False" and the images unchanged.
            MenuConnectionSelected = "False";
            MenuCalibrationSelected = "False";
            MenuDatabaseSelected = "False";
            MenuRecordSelected = "False";
            MenuShareSelected = "False";
            switch (selection)
            {
                case 0:
                    // Replace on an already-disabled path does nothing: "connection_disabled.png"
                    // does not contain "connection.png". This makes each call idempotent, and the
                    // selected tab is restored by removing "_disabled".
                    TabItemConnectionImage = TabItemConnectionImage.Replace("_disabled.png", ".png");
                    TabItemCalibrationImage = TabItemCalibrationImage.Replace("calibration.png", "calibration_disabled.png");
                    TabItemDatabaseImage = TabItemDatabaseImage.Replace("database.png", "database_disabled.png");
                    TabItemRecordImage = TabItemRecordImage.Replace("recording.png", "recording_disabled.png");
                    TabItemShareImage = TabItemShareImage.Replace("share.png", "share_disabled.png");
                    MenuConnectionSelected = "True";
                    break;
                case 1:
                    TabItemCalibrationImage = TabItemCalibrationImage.Replace("_disabled.png", ".png");
                    TabItemConnectionImage = TabItemConnectionImage.Replace("connection.png", "connection_disabled.png");
                    TabItemDatabaseImage = TabItemDatabaseImage.Replace("database.png", "database_disabled.png");
                    TabItemRecordImage = TabItemRecordImage.Replace("recording.png", "recording_disabled.png");
                    TabItemShareImage = TabItemShareImage.Replace("share.png", "share_disabled.png");
                    MenuCalibrationSelected = "True";
                    break;
                case 2:
                    TabItemDatabaseImage = TabItemDatabaseImage.Replace("_disabled.png", ".png");
                    TabItemConnectionImage = TabItemConnectionImage.Replace("connection.png", "connection_disabled.png");
                    TabItemCalibrationImage = TabItemCalibrationImage.Replace("calibration.png", "calibration_disabled.png");
                    TabItemRecordImage = TabItemRecordImage.Replace("recording.png", "recording_disabled.png");
                    TabItemShareImage = TabItemShareImage.Replace("share.png", "share_disabled.png");
                    MenuDatabaseSelected = "True";
                    break;
                case 3:
                    TabItemRecordImage = TabItemRecordImage.Replace("_disabled.png", ".png");
                    TabItemConnectionImage = TabItemConnectionImage.Replace("connection.png", "connection_disabled.png");
                    TabItemCalibrationImage = TabItemCalibrationImage.Replace("calibration.png", "calibration_disabled.png");
                    TabItemDatabaseImage = TabItemDatabaseImage.Replace("database.png", "database_disabled.png");
                    TabItemShareImage = TabItemShareImage.Replace("share.png", "share_disabled.png");
                    MenuRecordSelected = "True";
                    break;
                case 4:
                    TabItemShareImage = TabItemShareImage.Replace("_disabled.png", ".png");
                    TabItemConnectionImage = TabItemConnectionImage.Replace("connection.png", "connection_disabled.png");
                    TabItemCalibrationImage = TabItemCalibrationImage.Replace("calibration.png", "calibration_disabled.png");
                    TabItemDatabaseImage = TabItemDatabaseImage.Replace("database.png", "database_disabled.png");
                    TabItemRecordImage = TabItemRecordImage.Replace("recording.png", "recording_disabled.png");
                    MenuShareSelected = "True";
                    break;
                default:
                    break;
            }
            // The index is stored even when it fell into the default case.
            LeftTabSelection = selection;
        }

        /// <summary>
        /// Same replace scheme as SetLeftTabSelection for the plot, database edit and info tab
        /// images. Unlike that method, it keeps no separate selected flags.
        /// </summary>
        public void SetMainTabSelection(int selection)
        {
            switch (selection)
            {
                case 0:
                    // Example: after selecting tab 1 the plot path ends in "chart_disabled.png",
                    // and selecting 0 again turns it back into "chart.png".
                    TabItemPlotImage = TabItemPlotImage.Replace("_disabled.png", ".png");
                    TabItemDatabaseEditImage = TabItemDatabaseEditImage.Replace("edit.png", "edit_disabled.png");
                    TabItemInfoImage = TabItemInfoImage.Replace("info.png", "info_disabled.png");
                    break;
                case 1:
                    TabItemPlotImage = TabItemPlotImage.Replace("chart.png", "chart_disabled.png");
                    TabItemDatabaseEditImage = TabItemDatabaseEditImage.Replace("_disabled.png", ".png");
                    TabItemInfoImage = TabItemInfoImage.Replace("info.png", "info_disabled.png");
                    break;
                case 2:
                    TabItemPlotImage = TabItemPlotImage.Replace("chart.png", "chart_disabled.png");
                    TabItemDatabaseEditImage = TabItemDatabaseEditImage.Replace("edit.png", "edit_disabled.png");
                    TabItemInfoImage = TabItemInfoImage.Replace("_disabled.png", ".png");
                    break;
                default:
                    break;
            }
            MainTabSelection = selection;
        }

        /// <summary>
        /// Rebuilds the device list and marks as selected the entry whose address equals the
        /// selected parameter. The default empty string selects nothing unless a device has an
        /// empty address.
        /// </summary>
        public void SetScannedDevices(List<ScannedDevice> newScannedDevices, string selected = "")
        {
            var newDevices = new List<ListElementDisplayer<ScannedDevice>>();
            // A non-null list replaces the devices. Passing null keeps the current devices and
            // only recomputes which one is marked selected.
            if (newScannedDevices != null)
            {
                foreach (var device in newScannedDevices)
                {
                    // The fourth argument is the selection flag as the string "True" or "False",
                    // matching how the menu flags are stored.
                    newDevices.Add(new ListElementDisplayer<ScannedDevice>(
                        device,
                        device.Name,
                        device.Type,
                        device.Address.Equals(selected).ToString()));
                }
            }
            else
            {
                // Re-wraps each existing entry with its own element and texts so the list
                // reference changes and the selection mark is refreshed.
                foreach (var device in ScannedDevices)
                {
                    newDevices.Add(new ListElementDisplayer<ScannedDevice>(
                        device.Element,
                        device.LeftText,
                        device.RightText,
                        device.Element.Address.Equals(selected).ToString()));
                }
            }
            ScannedDevices = newDevices;
        }

        /// <summary>
        /// Updates the reading texts, pushes the average into the rolling chart window and rescales
        /// the Y axis. Calling it with no arguments, or with NaN thickness, records "no reading".
        /// </summary>
        public void SetThickness(double thickness = double.NaN, double thicknessAvg = double.NaN, double thicknessStdDev = double.NaN)
        {
            // A missing reading shows "-" in all three texts, hides the set-0 indicator and plots
            // 0 for this slot. It also clears the calibration chart's current point.
            if (double.IsNaN(thickness))
            {
                if (Set0EllipseVisibility != Visibility.Hidden)
                {
                    // The checks before assigning skip redundant writes when the visibility
                    // already has the target value.
                    Set0EllipseVisibility = Visibility.Hidden;
                }
                thickness = 0;
                thicknessAvg = 0;
                thicknessStdDev = 0;
                Thickness = "-";
                ThicknessAvg = "-";
                ThicknessStdDev = "-";
                _calNewAvgValues.Clear();
            }
            else
            {
                // Negative thickness and average are clamped to 0 before display and plotting. The
                // standard deviation is not clamped.
                if (thickness < 0)
                {
                    thickness = 0;
                }
                if (thicknessAvg < 0)
                {
                    thicknessAvg = 0;
                }
                Thickness = $"{thickness:0.00} µm";
                // Averages below 10 get three decimals and larger ones two. For example, 9.87654
                // shows as "9.877 µm" and 12.346 as "12.35 µm".
                ThicknessAvg = thicknessAvg < 10 ? $"{thicknessAvg:0.000} µm" : $"{thicknessAvg:0.00} µm";
                ThicknessStdDev = $"{thicknessStdDev:0.00} µm";
                if (Set0EllipseVisibility != Visibility.Visible)
                {
                    Set0EllipseVisibility = Visibility.Visible;
                }
            }

            // Shifts every value one slot left, dropping the oldest. The loop stops at Count - 1
            // so that i + 1 stays in range.
            for (var i = 0; i < _observableValues.Count - 1; i++)
            {
                _observableValues[i].Value = _observableValues[i + 1].Value;
            }
            // The newest average goes into the last slot, so the line scrolls right to left with a
            // fixed length of 100.
            _observableValues[^1].Value = thicknessAvg;
            // Value is nullable in ObservableValue, hence the null-forgiving Value access. Every
            // entry here was created with a number.
            var min = _observableValues.Min(v => v.Value)!.Value;
            var max = _observableValues.Max(v => v.Value)!.Value;
            // The frozen line is included in the range so both lines stay inside the visible area.
            if (_savedValues.Count > 0)
            {
                min = Math.Min(min, _savedValues.Min(v => v.Value)!.Value);
                max = Math.Max(max, _savedValues.Max(v => v.Value)!.Value);
            }

            // The axis gets a 2 µm margin on each side. For example, readings between 20 and 24
            // give limits 18 to 26.
            YAxes[0].MinLimit = min - 2;
            YAxes[0].MaxLimit = max + 2;
            // When the span is under 10 µm, as in the 8 µm example above, the axis is forced to
            // its minimum step. Wider spans return to automatic steps.
            if ((YAxes[0].MaxLimit - YAxes[0].MinLimit) < 10d)
            {
                YAxes[0].ForceStepToMin = true;
            }
            else
            {
                YAxes[0].ForceStepToMin = false;
            }
        }

        public void SetFirmwareVersion(UInt32 firmwareVersion)
        {
            // The number is shown as given after a "v" prefix: 12 becomes "v12".
            FirmwareVersion = $"v{firmwareVersion}";
        }

        public void SetSerialNumber(UInt32 serialNumber)
        {
            SerialNumber = $"{serialNumber}";
        }

        public void SetTemperature(double temperature)
        {
            // Two decimals, no unit; 21.456 becomes "21.46".
            Temperature = $"{temperature:0.00}";
        }

        /// <summary>
        /// Builds the material list with a per-material point count and a selection flag, and
        /// enables or disables the probe database.
        /// </summary>
        public void SetMaterials(List<FoilMaterialModel> materials, Dictionary<long, long> matProbeCounts, long selectedMatId = -1)
        {
            var foilMatModelList = new List<ListElementDisplayer<FoilMaterialModel>>();
            foreach (var mat in materials)
            {
                // Materials missing from matProbeCounts show "Points = 0". A material with three
                // probes shows "Points = 3".
                foilMatModelList.Add(new ListElementDisplayer<FoilMaterialModel>(
                    mat,
                    mat.Name,
                    "Points = " + (matProbeCounts.ContainsKey(mat.Id) ? matProbeCounts[mat.Id] : 0),
                    (selectedMatId == mat.Id).ToString()));
            }

            Materials = foilMatModelList;
            // A selected id of exactly 1 disables the probe database and sets the main tab index
            // to 0. Every other id, including the default -1, enables it.
            if (selectedMatId == 1)
            {
                ProbeDatabaseEnabled = false;
                MainTabSelection = 0;
            }
            else
            {
                ProbeDatabaseEnabled = true;
            }
        }

        /// <summary>
        /// Switches the material name button between "Save changes" and "Edit". IsMaterialEditing
        /// carries the same flag as a bool and as a string.
        /// </summary>
        public void SetMaterialEditing(bool isMaterialEditing)
        {
            if (isMaterialEditing)
            {
                MaterialNameButtonText = "Save changes";
                IsMaterialEditing = new Tuple<bool, string>(isMaterialEditing, isMaterialEditing.ToString());
            }
            else
            {
                MaterialNameButtonText = "Edit";
                IsMaterialEditing = new Tuple<bool, string>(isMaterialEditing, isMaterialEditing.ToString());
            }
        }

        /// <summary>
        /// Opens a material in the database edit tab. A null material only returns the main tab
        /// index to 0 and leaves everything else unchanged.
        /// </summary>
        public void SetMaterialEdited(FoilMaterialModel materialEdited, List<FoilProbeModel> foilProbes = null, long selectedProbeId = -1)
        {
            if (materialEdited == null)
            {
                MainTabSelection = 0;
                return;
            }
            MainTabSelection = 1;
            ProbeDatabaseEnabled = true;
            MaterialEdited = materialEdited;
            // An id of -1 marks a material that has not been saved yet: the button offers "Save
            // new alloy", editing mode starts, and probe editing stays hidden until it is saved.
            if (materialEdited.Id == -1)
            {
                MaterialNameButtonText = "Save new alloy";
                IsMaterialEditing = new Tuple<bool, string>(true, "True");
                ProbeEditVisibility = Visibility.Hidden;
            }
            else
            {
                ProbeEditVisibility = Visibility.Visible;
            }
            // The thickness input for a new probe is reset to 0 each time a material is opened.
            NewProbeThickness = 0;
            // Without a probe list, Probes keeps whatever list was shown before.
            if (foilProbes != null)
            {
                var foilProbeModelList = new List<ListElementDisplayer<FoilProbeModel>>();
                foreach (var probe in foilProbes)
                {
                    // Each probe shows its thickness with "µm" and its Unix-seconds timestamp as a
                    // UTC short date in the current culture's format.
                    foilProbeModelList.Add(new ListElementDisplayer<FoilProbeModel>(
                        probe,
                        probe.Thickness.ToString() + " µm",
                        DateTimeOffset.FromUnixTimeSeconds(probe.Timestamp).UtcDateTime.ToShortDateString(),
                        (selectedProbeId == probe.Id).ToString()));
                }
                Probes = foilProbeModelList;
            }
            // The probe calibration panel is closed whenever a material is opened, until
            // SetProbeEdited shows it again.
            CalibrationVisibility = Visibility.Hidden;
        }

        /// <summary>
        /// Shows the calibration panel for one probe. batchCount decides whether it starts as not
        /// calibrated or as complete.
        /// </summary>
        public void SetProbeEdited(FoilProbeModel probeEdited, long batchCount)
        {
            // A null probe hides the panel but keeps the previous ProbeEdited value.
            if (probeEdited == null)
            {
                CalibrationVisibility = Visibility.Hidden;
                return;
            }
            ProbeEdited = probeEdited;
            CalibrationVisibility = Visibility.Visible;
            // No batches means progress -1 with the error icon and "Start". Any other count shows
            // the finished state: progress 5 with the success icon and "Restart".
            if (batchCount == 0)
            {
                CalibrationStartButtonText = "Start";
                CalibrationIcon = "pack://application:,,,/Resources/error.png";
                CalibrationProgress = -1;
            }
            else
            {
                CalibrationStartButtonText = "Restart";
                CalibrationIcon = "pack://application:,,,/Resources/success.png";
                CalibrationProgress = 5;
            }
        }

        /// <summary>
        /// Advances calibration progress by one step, capped at 5, and updates the button text and
        /// icon.
        /// </summary>
        public void AddCalibrationProgress(bool reset = false)
        {
            // A reset sets -1 so that the increment below lands on 0. The non-reset path sounds a
            // 400 Hz tone for 200 ms before counting.
            if (reset)
            {
                CalibrationProgress = -1;
            }
            else
            {
                Console.Beep(400, 200);
            }
            // From -1, six non-reset calls reach 5 (0, 1, 2, 3, 4, 5). Calls made at 5 stay at 5
            // because of the cap.
            CalibrationProgress++;
            if (CalibrationProgress > 5)
            {
                CalibrationProgress = 5;
            }
            // At 5 the success icon is shown and the method returns. Any lower value, including 0
            // after a reset, shows the air calibration icon.
            if (CalibrationProgress == 5)
            {
                CalibrationStartButtonText = "Restart";
                CalibrationIcon = "pack://application:,,,/Resources/success.png";
                return;
            }
            CalibrationStartButtonText = "Restart";
            CalibrationIcon = "pack://application:,,,/Resources/calibrating_air_2.png";
        }

        /// <summary>
        /// Sounds a 500 Hz tone for 200 ms and shows the target icon, with a different pitch from
        /// the 400 Hz progress tone.
        /// </summary>
        public void SetCalibrationWaitingMeas()
        {
            Console.Beep(500, 200);
            CalibrationIcon = "pack://application:,,,/Resources/calibrating_target_2.png";
        }

        /// <summary>
        /// Copies the live window into the frozen line and, if a current calibration point exists,
        /// freezes that point as well.
        /// </summary>
        public void FreezeCurrent()
        {
            _savedValues.Clear();

            foreach (var observableValue in _observableValues)
            {
                // New ObservableValue objects are created so that later shifts in SetThickness do
                // not move the frozen line.
                _savedValues.Add(new ObservableValue(observableValue.Value));
            }

            // Without a current point, the frozen calibration point is left as it was.
            if (_calNewAvgValues.Count > 0)
            {
                // More than one frozen point, which SetNewCalValues can produce, is cleared
                // without freezing the current point. A second call then freezes it.
                if (_calNewValues.Count > 1)
                {
                    _calNewValues.Clear();
                    return;
                }
                if (_calNewValues.Count == 0)
                {
                    // Otherwise exactly one frozen point is kept: it is added when empty and
                    // replaced in place when one exists.
                    _calNewValues.Add(new ObservablePoint(_calNewAvgValues[0].X, _calNewAvgValues[0].Y));
                }
                else
                {
                    _calNewValues[0] = new ObservablePoint(_calNewAvgValues[0].X, _calNewAvgValues[0].Y);
                }
            }
        }

        /// <summary>
        /// Clears both frozen displays, the live-chart line and the calibration point. The live
        /// window and the stored calibration data stay.
        /// </summary>
        public void ClearFrozen()
        {
            _savedValues.Clear();
            _calNewValues.Clear();
        }

        /// <summary>
        /// Fills the system calibration panel for step 0 (minimum signal), 1 (maximum signal) or 2
        /// (done). Any other value shows the error state with "RESTART".
        /// </summary>
        public void SetSystemCalibrationStep(int step)
        {
            switch (step)
            {
                case 0:
                    SystemCalibrationTitle = "Minimum signal calibration";
                    SystemCalibrationImage = "pack://application:,,,/Resources/reference_plate_up.png";
                    SystemCalibrationStep = "Step 1/2";
                    SystemCalibrationHint = "Hold the PRIVOFEN[MI-LAB 2] in the air and push the SET MINIMUM button.";
                    SystemCalibrationAction = "SET MINIMUM";
                    SystemCalibrationAbortVisibility = Visibility.Visible;
                    break;
                case 1:
                    SystemCalibrationTitle = "Maximum signal calibration";
                    SystemCalibrationImage = "pack://application:,,,/Resources/reference_plate_down.png";
                    SystemCalibrationStep = "Step 2/2";
                    SystemCalibrationHint = "Hold the PRIVOFEN[MI-LAB 2] on the reference plate (without foil) and push the SET MAXIMUM button.";
                    SystemCalibrationAction = "SET MAXIMUM";
                    SystemCalibrationAbortVisibility = Visibility.Visible;
                    break;
                case 2:
                    SystemCalibrationTitle = "Success!";
                    SystemCalibrationImage = "pack://application:,,,/Resources/success.png";
                    SystemCalibrationStep = "";
                    SystemCalibrationHint = "System calibration done.";
                    SystemCalibrationAction = "START MEASURING";
                    SystemCalibrationAbortVisibility = Visibility.Hidden;
                    break;
                default:
                    SystemCalibrationTitle = "Error!";
                    SystemCalibrationImage = "pack://application:,,,/Resources/error.png";
                    // In the error state the message goes into the step text and the hint is
                    // empty, the reverse of the normal steps.
                    SystemCalibrationStep = "Oops, something went wrong.\nPlease try again.";
                    SystemCalibrationHint = "";
                    SystemCalibrationAction = "RESTART";
                    SystemCalibrationAbortVisibility = Visibility.Hidden;
                    break;
            }
        }

        /// <summary>
        /// Sets the connection panel for a state code from -1 to 5, as labelled on each case.
        /// Unknown codes leave the panel unchanged.
        /// </summary>
        public void SetConnectionStep(int step)
        {
            switch (step)
            {
                case -1: // error
                    ConnectionTitle = "Connection error!";
                    ConnectionImage = "pack://application:,,,/Resources/error.png";
                    ConnectionImageVisibility = Visibility.Visible;
                    ConnectionProgressBarVisibility = Visibility.Collapsed;
                    ConnectionStep = "Please try again";
                    ConnectionHint = "";
                    ConnectionMainButtonText = "SCAN";
                    ConnectionMainButtonIsEnabled = true;
                    ConnectionAbortVisibility = Visibility.Hidden;
                    break;
                case 0: // connection lost
                    ConnectionTitle = "Disconnected";
                    ConnectionImage = "pack://application:,,,/Resources/error.png";
                    ConnectionImageVisibility = Visibility.Visible;
                    ConnectionProgressBarVisibility = Visibility.Collapsed;
                    ConnectionStep = "No device found";
                    ConnectionHint = "";
                    ConnectionMainButtonText = "SCAN";
                    ConnectionMainButtonIsEnabled = true;
                    ConnectionAbortVisibility = Visibility.Hidden;
                    break;
                // Scanning and connecting do not set ConnectionImage, because the image is
                // collapsed in favour of the progress bar.
                case 1: // scanning
                    ConnectionTitle = "Scanning for devices";
                    ConnectionImageVisibility = Visibility.Collapsed;
                    ConnectionProgressBarVisibility = Visibility.Visible;
                    ConnectionStep = "Please wait";
                    ConnectionHint = "";
                    ConnectionMainButtonText = "SCAN";
                    ConnectionMainButtonIsEnabled = false;
                    ConnectionAbortButtonText = "ABORT";
                    ConnectionAbortVisibility = Visibility.Visible;
                    break;
                case 2: // selection
                    ConnectionTitle = "Choose a device from the above list";
                    ConnectionImage = "";
                    ConnectionImageVisibility = Visibility.Visible;
                    ConnectionProgressBarVisibility = Visibility.Collapsed;
                    ConnectionStep = "";
                    ConnectionHint = "";
                    ConnectionMainButtonText = "SCAN";
                    ConnectionMainButtonIsEnabled = true;
                    ConnectionAbortButtonText = "ABORT";
                    ConnectionAbortVisibility = Visibility.Visible;
                    break;
                // The selected state sets neither the title nor the image, so both keep the values
                // from the earlier state, normally the selection step.
                case 3: // selected
                    ConnectionProgressBarVisibility = Visibility.Collapsed;
                    ConnectionStep = "";
                    ConnectionHint = "";
                    ConnectionMainButtonText = "CONNECT TO DEVICE";
                    ConnectionMainButtonIsEnabled = true;
                    ConnectionAbortButtonText = "ABORT";
                    ConnectionAbortVisibility = Visibility.Visible;
                    break;
                // States -1, 0 and 4 hide the abort button without setting its text, so it keeps
                // its last caption.
                case 4: // connecting
                    ConnectionTitle = "Connecting to device";
                    ConnectionImageVisibility = Visibility.Collapsed;
                    ConnectionProgressBarVisibility = Visibility.Visible;
                    ConnectionStep = "Please wait";
                    ConnectionHint = "";
                    ConnectionMainButtonText = "CONNECT TO DEVICE";
                    ConnectionMainButtonIsEnabled = false;
                    ConnectionAbortVisibility = Visibility.Hidden;
                    break;
                case 5: // connected
                    ConnectionTitle = "Connected";
                    ConnectionImage = "pack://application:,,,/Resources/success.png";
                    ConnectionImageVisibility = Visibility.Visible;
                    ConnectionProgressBarVisibility = Visibility.Collapsed;
                    ConnectionStep = "";
                    ConnectionHint = "";
                    ConnectionMainButtonText = "START MEASURING";
                    ConnectionMainButtonIsEnabled = true;
                    ConnectionAbortButtonText = "DISCONNECT";
                    ConnectionAbortVisibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }

        #endregion General

        #region Calibration

        /// <summary>
        /// Stored calibration points and their averages, shown as "Stored" and "Stored average".
        /// SetCalValues replaces them and ClearCalValues empties them.
        /// </summary>
        private readonly ObservableCollection<ObservablePoint> _calAvgValues;
        private readonly ObservableCollection<ObservablePoint> _calValues;

        /// <summary>
        /// The frozen and current points of the calibration chart. SetCurrentValue, FreezeCurrent
        /// and SetThickness keep the current series at no more than one point in normal use.
        /// </summary>
        private readonly ObservableCollection<ObservablePoint> _calNewValues;
        private readonly ObservableCollection<ObservablePoint> _calNewAvgValues;

        public ObservableCollection<ISeries>? CalSeries { get; set; }
        public Axis[] CalXAxes { get; set; }
        public Axis[] CalYAxes { get; set; }
        public Axis[] CalBigXAxes { get; set; }
        public Axis[] CalBigYAxes { get; set; }

        /// <summary>
        /// Replaces both stored series with copies of the given points. Each DataPoint's X and Y
        /// become the phase and the thickness.
        /// </summary>
        public void SetCalValues(List<DataPoint> calValues, List<DataPoint> avgCalValues)
        {
            _calValues.Clear();
            _calAvgValues.Clear();
            foreach (var calValue in calValues)
            {
                _calValues.Add(new ObservablePoint(calValue.X, calValue.Y));
            }
            foreach (var avgCalValue in avgCalValues)
            {
                _calAvgValues.Add(new ObservablePoint(avgCalValue.X, avgCalValue.Y));
            }
        }

        /// <summary>
        /// Replaces the frozen and current series. Unlike SetCurrentValue and FreezeCurrent, this
        /// can leave several points in either one.
        /// </summary>
        public void SetNewCalValues(List<DataPoint> newValues, List<DataPoint> avgNewValues)
        {
            _calNewValues.Clear();
            _calNewAvgValues.Clear();
            foreach (var calValue in newValues)
            {
                _calNewValues.Add(new ObservablePoint(calValue.X, calValue.Y));
            }
            foreach (var avgCalValue in avgNewValues)
            {
                _calNewAvgValues.Add(new ObservablePoint(avgCalValue.X, avgCalValue.Y));
            }
        }

        /// <summary>
        /// Keeps the current series at no more than one point. With more than one, it only clears
        /// and returns, so the next call adds the new point.
        /// </summary>
        public void SetCurrentValue(DataPoint currentValue) 
        {
            if (_calNewAvgValues.Count > 1) {
                _calNewAvgValues.Clear();
                return;
            }
            if (_calNewAvgValues.Count == 0)
            {
                // An empty series gets the point added. A series with one point has it replaced at
                // index 0, which moves the marker without growing the series.
                _calNewAvgValues.Add(new ObservablePoint(currentValue.X, currentValue.Y));
            }
            else
            {
                _calNewAvgValues[0] = new ObservablePoint(currentValue.X, currentValue.Y);
            }
        }

        /// <summary>
        /// Empties the frozen and current calibration points while keeping the stored series.
        /// </summary>
        public void ClearNewCalValues()
        {
            _calNewValues.Clear();
            _calNewAvgValues.Clear();
        }

        /// <summary>
        /// Empties all four calibration series. The live thickness chart is not affected.
        /// </summary>
        public void ClearCalValues()
        {
            _calValues.Clear();
            _calAvgValues.Clear();
            _calNewValues.Clear();
            _calNewAvgValues.Clear();
        }

        #endregion Calibration

        #region Record

        #endregion Record
    }
}
