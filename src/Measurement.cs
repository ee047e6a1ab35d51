/*
 * Holds one reading as parallel per-channel arrays: rectangular x and y sit beside polar amplitude
 * and phase at the same index, together with coil values, temperature sensor values, a coil
 * difference, a predicted temperature and a battery level. The constructors that take x,y data,
 * SetXY and SetXYs compute the polar arrays from x and y through PolarUtils. SetAmps, SetPhases
 * and UpdateXYFromPolars go the other way, while SetXs and SetYs change only the rectangular
 * arrays. The copy constructor and every array getter copy their data, so callers never hold the
 * internal arrays. ToCSV and FromCSV carry the whole state as semicolon-separated text, and the
 * other methods derive a centroid, a zone or fixed points, or rescale amplitudes.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.Globalization;
using Privofen_Device_Lib.Models;
using GarmeLix.Utils;

namespace GarmeLix
{
    public class Measurement
    {
        /// <summary>
        /// The number of frequencies of a reading, each one X/Y channel.
        /// </summary>
        public const int channelsNumber = 28;

        /// <summary>
        /// Index k of xs, ys, amps and phases always refers to the same channel, and all four
        /// arrays are created with the same length.
        /// </summary>
        double[] xs;
        double[] ys;
        double[] amps;
        double[] phases;
        /// <summary>
        /// Holds three entries unless the data comes from a device model or a copy, which take
        /// their own lengths.
        /// </summary>
        double[] tempSensors;
        double[] coils;
        /// <summary>
        /// First raw coil value minus the second, taken before any calibration, so it can be
        /// negative.
        /// </summary>
        int coilDiff;

        ushort tempPredicted;

        ushort battery;

        public Measurement()
        {
            // channelsNumber is the frequency count assumed by SetAmps, SetPhases and
            // GetPolarPoints, which only accept or read that many entries.
            xs = new double[channelsNumber];
            ys = new double[channelsNumber];
            amps = new double[channelsNumber];
            phases = new double[channelsNumber];
            coils = new double[2];
            tempSensors = new double[3];
            coilDiff = 0;
            battery = 0;
        }

        public Measurement(MeasurementDModel measurementDModel)
        {
            // XY interleaves x0, y0, x1, y1, …, so n channels come from 2n values; integer
            // division drops an odd trailing value (57 values give 28 channels).
            xs = new double[measurementDModel.XY.Length / 2];
            ys = new double[xs.Length];
            amps = new double[xs.Length];
            phases = new double[xs.Length];
            coils = new double[measurementDModel.CoilValues.Length];
            tempSensors = new double[measurementDModel.TempSensors.Length];

            if (measurementDModel != null)
            {
                for (int k = 0; k < xs.Length; k++)
                {
                    xs[k] = measurementDModel.XY[k * 2];
                    ys[k] = measurementDModel.XY[k * 2 + 1];

                    
                    // The polar pair is computed as soon as x and y are known, so both forms agree
                    // from the start.
                    PolarUtils.RectToPolar(xs[k], ys[k], out amps[k], out phases[k]);


                }
                Array.Copy(measurementDModel.CoilValues, this.coils, coils.Length);

                Array.Copy(measurementDModel.TempSensors, this.tempSensors, tempSensors.Length);

                this.coilDiff = measurementDModel.CoilValues[0] - measurementDModel.CoilValues[1];

                tempPredicted = measurementDModel.Predicted;
                battery = measurementDModel.Battery;
            }
        }

        /// <summary>
        /// Uses the same interleaved layout as the model constructor; coils, sensors, tempPredicted
        /// and battery stay at zero.
        /// </summary>
        public Measurement(double[] xys)
        {
            xs = new double[xys.Length / 2];
            ys = new double[xs.Length];
            amps = new double[xs.Length];
            phases = new double[xs.Length];
            coils = new double[2];
            tempSensors = new double[3];
            coilDiff = 0;
            battery = 0;

            for (int k=0; k < xs.Length; k++)
            {
                xs[k]=xys[k * 2];
                ys[k]=xys[k * 2+1];
                PolarUtils.RectToPolar(xs[k], ys[k], out amps[k], out phases[k]);


            }
        }

        /// <summary>
        /// Each xy[k] is one channel's pair, with x at [0] and y at [1].
        /// </summary>
        public Measurement(int[][] xy, ushort[] coilValues, ushort[] tempSensors, ushort predicted, ushort battery)
        {
            xs = new double[xy.Length];
            ys = new double[xy.Length];
            amps = new double[xy.Length];
            phases = new double[xy.Length];
            coils = new double[2];
            this.tempSensors = new double[3];

            for (int k = 0; k < xy.Length; k++)
            {
                xs[k] = xy[k][0];
                ys[k] = xy[k][1];

                PolarUtils.RectToPolar(xs[k],ys[k], out amps[k], out phases[k]);
            }
            // With any count other than two, construction stops here: channel data is filled but
            // coils, sensors, tempPredicted and battery stay zero.
            if (coilValues.Length != 2)
                return;

            // Coils hold calibrated values while coilDiff uses the raw ones; raw 500 and 480 give
            // coilDiff 20 whatever the calibration returns.
            coils[0] = TempUtils.CalibrateCoil1(coilValues[0]);
            coils[1] = TempUtils.CalibrateCoil2(coilValues[1]);
            coilDiff = coilValues[0] - coilValues[1];

            // A wrong sensor count stops here after the coils are set, so sensors, tempPredicted
            // and battery stay zero.
            if (tempSensors.Length != 3)
                return;
            Array.Copy(tempSensors, this.tempSensors, 3);

            this.tempPredicted = predicted;

            this.battery = battery;
        }

        /// <summary>
        /// Every array is sized from the source and copied element by element, so the new object
        /// shares no array with meas.
        /// </summary>
        public Measurement(Measurement meas) 
        {
            xs = new double[meas.xs.Length];
            ys = new double[xs.Length];
            amps = new double[xs.Length];
            phases = new double[xs.Length];
            coils = new double[meas.coils.Length];
            tempSensors = new double[meas.tempSensors.Length];

            if (meas != null)
            {
                Array.Copy(meas.xs, this.xs, xs.Length);
                Array.Copy(meas.ys, this.ys, ys.Length);
                Array.Copy(meas.amps, this.amps, amps.Length);
                Array.Copy(meas.phases, this.phases, phases.Length);
                Array.Copy(meas.coils, this.coils, coils.Length);
                Array.Copy(meas.tempSensors, this.tempSensors, tempSensors.Length);

                this.coilDiff = meas.coilDiff;
                this.tempPredicted = meas.tempPredicted;
                this.battery = meas.battery;
            }

        }

        /// <summary>
        /// The index must be below the channel count; only that channel's amplitude and phase are
        /// recomputed.
        /// </summary>
        public void SetXY(int index, int x, int y)
        {
            xs[index] = x;
            ys[index] = y;


            PolarUtils.RectToPolar(x, y, out amps[index], out phases[index]);
        }

        public void SetXY(int index, double x, double y)
        {
            xs[index] = x;
            ys[index] = y;

            PolarUtils.RectToPolar(x, y, out amps[index], out phases[index]);
        }

        /// <summary>
        /// Copies as many entries as the given arrays hold, which must not exceed the channel
        /// count; channels past that length keep their old values.
        /// </summary>
        public void SetXYs(double[] xs,double[] ys)
        {
            Array.Copy(xs, this.xs,xs.Length);
            Array.Copy(ys, this.ys,ys.Length);

            for(int k=0;k<xs.Length;k++)
                PolarUtils.RectToPolar(xs[k], ys[k], out amps[k], out phases[k]);
        }
        /// <summary>
        /// Reads 2 × channel-count values in x0, y0, x1, y1 order, so xys must be at least that
        /// long; extra values are ignored.
        /// </summary>
        public void SetXYs(double[] xys)
        {
          

            for (int k = 0; k < xs.Length; k++)
            {
                xs[k] = xys[k * 2];
                ys[k] = xys[k * 2 + 1];

                PolarUtils.RectToPolar(xs[k], ys[k], out amps[k], out phases[k]);

            }
        }

        public void SetXYs(int[] xs, int[] ys)
        {
            Array.Copy(xs, this.xs,xs.Length);
            Array.Copy(ys, this.ys, ys.Length);
            for (int k = 0; k < xs.Length; k++)
                PolarUtils.RectToPolar(xs[k], ys[k], out amps[k], out phases[k]);
        }

        public double[] GetXs()
        {
            double[] arr = new double[xs.Length];
            Array.Copy(xs, arr, xs.Length);
            return arr;
        }

        public double GetX(int index)
        {
            return xs[index];
        }

        public double GetY(int index)
        {
            return ys[index];
        }

        public double[] GetYs()
        {
            double[] arr = new double[ys.Length];
            Array.Copy(ys, arr, ys.Length);
            return arr;
        }

        /// <summary>
        /// Amps and phases are not recomputed here, and a later SetAmps, SetPhases or
        /// UpdateXYFromPolars rebuilds xs and ys from the polar arrays, overwriting these values.
        /// </summary>
        public void SetXs(double[] xs) 
        {
            Array.Copy(xs, this.xs, xs.Length);
        }

        public void SetYs(double[] ys)
        {
            Array.Copy(ys, this.ys, ys.Length);
        }

        /// <summary>
        /// Produces the interleaved layout that Measurement(double[]) and SetXYs(double[]) read
        /// back.
        /// </summary>
        public double[] GetXYs()
        {
            double[] arr = new double[xs.Length*2];
            for (int k = 0; k < xs.Length; k++) {
                arr[k * 2] = xs[k];
                arr[k * 2 + 1] = ys[k];
            
            }
            return arr;
        }



        public double[] GetAmps()
        {
            double[] arr = new double[amps.Length];
            Array.Copy(amps, arr, amps.Length);
            return arr;
        }

        public double GetAmp(int index) 
        { 
     return amps[index];
        }

        /// <summary>
        /// Unwrap only ever receives the copy, so the stored phases are never passed to it.
        /// </summary>
        public double[] GetPhases(bool unwrap=false)
        {
            double[] arr = new double[phases.Length];
            Array.Copy(phases, 0 ,arr, 0 ,phases.Length);
            if(unwrap)
                return PolarUtils.Unwrap(arr);

            return arr;
        }

        public double GetPhase(int index)
        {
            return phases[index];
        }

        /// <summary>
        /// A null array or one of the wrong length is ignored. Otherwise the new amplitudes are
        /// combined with the current phases, so SetAmps then SetPhases, in either order, leaves xs
        /// and ys built from both new arrays.
        /// </summary>
        public void SetAmps(double[] amps)
        {
            if (amps == null || amps.Length != channelsNumber)
                return;

            Array.Copy(amps, this.amps, amps.Length);
            for (int k = 0; k < amps.Length; k++)
                PolarUtils.PolarToRect(amps[k], phases[k], out xs[k], out ys[k]);

        }

        public void SetPhases(double[] phases)
        {
            if (phases == null || phases.Length != channelsNumber)
                return;

            Array.Copy(phases, this.phases, phases.Length);
            for (int k = 0; k < phases.Length; k++)
                PolarUtils.PolarToRect(amps[k], phases[k], out xs[k], out ys[k]);

        }


        public DataPoint[] GetPolarPoints()
        {
            DataPoint[] dataPoints = new DataPoint[channelsNumber];

            for(int k = 0; k < channelsNumber; k++)
                  dataPoints[k] = new DataPoint(xs[k],ys[k]);

            return PolarUtils.RectToPolar(dataPoints, true);
        }

        /// <summary>
        /// An out-of-range index returns 0.0 instead of throwing, as GetTempSensor does.
        /// </summary>
        public double GetCoil(int index)
        {
            if (index < 0 || index >= coils.Length)
            {
                return 0.0;
            }

            return coils[index]; 
        }

        public int GetCoilDiff()
        {
            return coilDiff;
        }

        public void SetCoilDiff(int coilDiff)
        {
            this.coilDiff = coilDiff;
        }

        public double[] GetTempSensors() 
        {
            double[] arr = new double[tempSensors.Length];
            Array.Copy(tempSensors, 0, arr, 0, tempSensors.Length);
            return arr;
        }

        /// <summary>
        /// Sensors of 20, 22 and 24 give 22; with no sensors the division is 0/0 and gives NaN.
        /// </summary>
        public double GetTempSensorsAvg()
        {
            double sum = 0.0;
            foreach(double tempSensor in tempSensors)
            {
                sum += tempSensor;
            }

            return sum/tempSensors.Length;
        }
        public double GetTempSensor(int index) 
        {
            if (index < 0 || index >= tempSensors.Length)
                return 0.0;
            return tempSensors[index]; 
        
        }

        /// <summary>
        /// An index at or past the end is ignored; SetCoilValue below follows the same rule.
        /// </summary>
        public void SetTempSensor(int index, double value)
        {
            if(index < tempSensors.Length)
                tempSensors[index] = value;
        }

        public void SetCoilValue(int index, double value)
        {
            if(index < coils.Length)
                coils[index] = value;
        }

        public ushort GetTempPredicted()
        {
            return tempPredicted;
        }

        public void SetTempPredicted(ushort predicted)
        {
            this.tempPredicted = predicted;
        }

        /// <summary>
        /// Order is coils, then sensors, then tempPredicted; with the default sizes this gives six
        /// values.
        /// </summary>
        public List<double> GetTempAll()
        {
            List<double> tempAll = new List<double>();
            tempAll.AddRange(coils);
            tempAll.AddRange(tempSensors);
            tempAll.Add(tempPredicted);

            return tempAll; 
        }

        public ushort Battery { get => battery; set => battery = value; }

        /// <summary>
        /// Each channel writes "k;x;y;amp;phase;", followed by sensors, coils, coilDiff,
        /// tempPredicted and battery, with no trailing ';'. With 28 channels, 3 sensors and 2 coils
        /// that is 148 fields. Numbers use the current culture, so a ',' decimal separator can
        /// appear; ';' keeps it from splitting fields.
        /// </summary>
        public string ToCSV()
        {
            string result = "";

            for (int k = 0; k < xs.Length; k++)
            {
                result += k.ToString() + ";";
                result += xs[k].ToString() + ";";
                result += ys[k].ToString() + ";";
                result += amps[k].ToString() + ";";
                result += phases[k].ToString() + ";";
            }

            foreach(double tempSensor in tempSensors)
                result += tempSensor.ToString() + ";";

            foreach(double coil in coils)
                result += coil.ToString() + ";";

            result += coilDiff.ToString()+";";
            result += tempPredicted.ToString() + ";";
            result += battery.ToString();
            return result;
        }

        /// <summary>
        /// No channel index is written, so each channel takes four fields (120 in all with the
        /// default sizes). ',' is replaced by '.', so decimals always use a dot.
        /// </summary>
        public string ToCSVDL()
        {
            string result = "";

            for (int k = 0; k < xs.Length; k++)
            {
                result += xs[k].ToString().Replace(',', '.') + ";";
                result += ys[k].ToString().Replace(',', '.') + ";";
                result += amps[k].ToString().Replace(',', '.') + ";";
                result += phases[k].ToString().Replace(',', '.') + ";";
            }

            foreach(double tempSensor in tempSensors)
                result += tempSensor.ToString().Replace(',', '.') + ";";

            foreach(double coil in coils)
                result += coil.ToString().Replace(',', '.') + ";";

            result += coilDiff.ToString().Replace(',', '.') + ";";
            result += tempPredicted.ToString().Replace(',', '.') + ";";
            result += battery.ToString().Replace(',', '.');
            return result;
        }

        /// <summary>
        /// Returns 1 on a wrong field count, 2 when a channel index does not match its position,
        /// and 0 on success. Values are stored as they are parsed, so a return of 2, or a
        /// FormatException from Parse, leaves earlier channels already overwritten.
        /// </summary>
        public int FromCSV(string csv)
        {
            string[] data = csv.Split(';');
            // The expected count follows the current array sizes, for example 28 × 5 + 3 + 2 + 3 =
            // 148.
            if(data.Length != xs.Length * 5 + tempSensors.Length + coils.Length + 3)
                return 1;

            int j = 0;
            for(int k = 0; k < xs.Length; k++)
            {
                // The index is compared as text, so "03" for channel 3 fails.
                if (!data[j].Equals(k.ToString()))
                    return 2;

                j++;
                // ',' is turned into '.' and read in the invariant culture, so values written by
                // ToCSV in any culture, or by ToCSVDL, read back unchanged.
                xs[k] = double.Parse(data[j].Replace(',', '.'), CultureInfo.InvariantCulture.NumberFormat);
                j++;
                ys[k] = double.Parse(data[j].Replace(',', '.'), CultureInfo.InvariantCulture.NumberFormat);
                j++;
                amps[k] = double.Parse(data[j].Replace(',', '.'), CultureInfo.InvariantCulture.NumberFormat);
                j++;
                phases[k] = double.Parse(data[j].Replace(',', '.'), CultureInfo.InvariantCulture.NumberFormat);
                j++;
            }

            // Sensors come before coils, matching the order ToCSV writes.
            for(int k = 0; k < tempSensors.Length; k++)
            {
                tempSensors[k] = double.Parse(data[j].Replace(',', '.'), CultureInfo.InvariantCulture.NumberFormat);
                j++;
            }

            for(int k = 0; k < coils.Length; k++)
            {
                coils[k] = double.Parse(data[j].Replace(',', '.'), CultureInfo.InvariantCulture.NumberFormat);
                j++;
            }

            // These integer fields are parsed in the current culture without separator
            // replacement.
            coilDiff = int.Parse(data[j]);
            j++;
            tempPredicted = ushort.Parse(data[j]);
            j++;
            battery = ushort.Parse(data[j]);

            return 0;

        }

       

        /// <summary>
        /// Returns 1, 2 or 0 from the X and Y of the amplitude crossing point and the largest
        /// amplitude.
        /// </summary>
        public int GetMeasurementZone()
        {
            PointF p;

            NormUtils.GetIntegralXing(amps, out p);

            //To low frequency for certification
            if (p.X < 150)
                return 1;

            double maxAmp = 0.0;

            for(int k = 0; k < amps.Length; k++)
            {
                if (amps[k] > maxAmp)
                    maxAmp = amps[k];
            }


            // An X from 150 to 160 can never give zone 2. For example, X = 170, Y = 1,500,000 and
            // a maximum amplitude of 12,000 give 2, while the same with 15,000 gives 0.
            if ((p.X > 160) && (p.Y < 1700000) && maxAmp < 14000.0)
                return 2;

            return 0;
        }

        /// <summary>
        /// Plain mean over all channels: (1, 2) and (3, 6) give (2, 4). With no channels both
        /// results are 0/0, which is NaN.
        /// </summary>
        public void GetCentroid(out double centroidX,out double centroidY) {

            centroidX = 0.0;
            centroidY = 0.0;
            for (int k = 0; k < xs.Length; k++)
            {
                centroidX += xs[k];
                centroidY += ys[k];
            }

            centroidX /= xs.Length;
            centroidY /= xs.Length;
        }

        public PointF GetCentroid()
        {
            GetCentroid(out double centroidX, out double centroidY);
            // The centroid is narrowed from double to float for PointF.
            return new PointF((float)centroidX, (float)centroidY);
        }

        /// <summary>
        /// Makes the same call that GetMeasurementZone uses and exposes both coordinates.
        /// </summary>
        public PointF GetIntegralXing()
        {
            NormUtils.GetIntegralXing(amps, out PointF result);  
            return result;
        }

        /// <summary>
        /// Unlike GetIntegralXing, this passes two series: the phases, unwrapped and converted to
        /// degrees, then the amplitudes.
        /// </summary>
        public PointF GetAmpFixPhi()
        {
           
            //Getting phi fixed point
            NormUtils.GetIntegralXing(PolarUtils.RadianToDegree(PolarUtils.UnwrapFrom20(phases)), amps, out PointF resultA);         
            return resultA;
        }

        public PointF GetXYFix()
        {
            return AlgosUtils.GetXYInternalXing(xs, ys);
        }
        /// <summary>
        /// Recomputes xs and ys from the polar arrays, replacing any values set through SetXs or
        /// SetYs.
        /// </summary>
        public void UpdateXYFromPolars()
        {
            for(int k=0;k<phases.Length;k++)
                PolarUtils.PolarToRect(amps[k],phases[k],out xs[k],out ys[k]);
        }



        /// <summary>
        /// The coefficient is ampNormValue / amps[ampNormFreq]: amps[3] = 200 with value 1000 gives
        /// 5, so an amplitude of 40 becomes 200. A zero amplitude at that index gives an infinite
        /// or NaN coefficient.
        /// </summary>
        public void NormAmpOnFixedFreq(int ampNormFreq, double ampNormValue)
        {
            // Amplitude
            double ampNormCoeff = ampNormValue / amps[ampNormFreq];
            for (int k = 0; k < amps.Length; k++)
                amps[k] *= ampNormCoeff;

            // Phases are unchanged, so rebuilding scales every x and y by the same coefficient.
            UpdateXYFromPolars();


        }

        /// <summary>
        /// Strict &gt; keeps the first index on ties, so amps 3, 9, 9, 4 pick index 1; afterwards
        /// the largest amplitude equals ampNormValue.
        /// </summary>
        public void NormAmpOnMaxAmpFreq(double ampNormValue)
        {
           
            int ampNormFreq = 0;
            for (int k = 0; k < amps.Length; k++)
            {
                if (amps[k] > amps[ampNormFreq])
                    ampNormFreq = k;
            }

            NormAmpOnFixedFreq(ampNormFreq, ampNormValue);
        }

      



    }
}
