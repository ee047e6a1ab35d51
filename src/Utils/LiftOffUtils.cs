using GarmeLix.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace GarmeLix.Utils
{
    internal class LiftOffUtils
    {
        /// <summary>
        /// Per-channel rows of three coefficients, passed in order as the second-degree curve to
        /// GetLineToPoly2Roots. The row count is tied to Measurement.channelsNumber, so both tables
        /// must change with it.
        /// </summary>
        private static double[][] polyIACS = new double[Measurement.channelsNumber][] { new double[] { -1.08183683338881E-07, 0.000500507222528431, -2.66091029156673 }, new double[] { -1.26689914945827E-08, 0.000135778679680024, -2.21748843530403 }, new double[] { -3.68213366953126E-09, 7.17439606823957E-05, -1.97074048545804 }, new double[] { -1.61469573999177E-09, 4.95164996332434E-05, -1.79368390206726 }, new double[] { -8.84790070854596E-10, 3.85546180506614E-05, -1.64933269860386 }, new double[] { -3.91833653595817E-10, 2.8466325544118E-05, -1.42316685771609 }, new double[] { -2.96355169251943E-10, 2.59143615837132E-05, -1.33121478331766 }, new double[] { -2.01641236887146E-10, 2.30407757185214E-05, -1.1755605183489 }, new double[] { -1.58376674567705E-10, 2.17733038062622E-05, -0.99596286893414 }, new double[] { -1.69797357759346E-10, 2.33602640169384E-05, -0.791202125680077 }, new double[] { -2.93562240531921E-10, 3.23372783158225E-05, -0.575579041298793 }, new double[] { -4.90893431491527E-10, 4.4194762672117E-05, -0.464698632999784 }, new double[] { -6.80068168474048E-10, 5.37641577474666E-05, -0.351062681536425 }, new double[] { -8.15935442763743E-10, 5.94260098092093E-05, -0.210500183839897 }, new double[] { -9.07287000277584E-10, 6.22911436966123E-05, -0.0556014889106845 }, new double[] { -9.79912183668254E-10, 6.39504114073796E-05, 0.0970339352267732 }, new double[] { -1.05373776350716E-09, 6.54185793502911E-05, 0.239148849538836 }, new double[] { -1.14402063507698E-09, 6.73497497886452E-05, 0.366549886207241 }, new double[] { -1.50257878691039E-09, 7.56804500222337E-05, 0.624551997404357 }, new double[] { -2.08742588290594E-09, 8.85106326560313E-05, 0.820030704932809 }, new double[] { -4.30922786401603E-09, 0.000127673723746575, 1.09761835097711 }, new double[] { -8.52086389866215E-09, 0.000180778011618399, 1.30489634679229 }, new double[] { -1.56954438572862E-08, 0.000246475602517657, 1.47610846666834 }, new double[] { -2.8341174608588E-08, 0.000333770303085816, 1.61952597074502 }, new double[] { -4.52157874021639E-08, 0.000423125727138279, 1.73934427958182 }, new double[] { -1.10883447234324E-07, 0.000666139923957339, 1.94873462743178 }, new double[] { -2.33295455071195E-07, 0.000975312901769316, 2.1151109045337 }, new double[] { 4.90459086929515E-05, -0.10865478761207, 56.3618788319088 } };
        /// <summary>
        /// Per-channel rows whose first entry serves as the slope of the line through the average
        /// point, with phase a linear function of amplitude.
        /// </summary>
        private static double[][] polyLiftOff = new double[Measurement.channelsNumber][] { new double[] { -7.70199693242698E-05, -2.16868926785161 }, new double[] { -2.68982849026477E-05, -1.89528140792183 }, new double[] { -1.33632719061116E-05, -1.68432078094871 }, new double[] { -8.35271173550594E-06, -1.5092046140806 }, new double[] { -5.99282228527562E-06, -1.35888455688246 }, new double[] { -4.11396967835662E-06, -1.10969473247695 }, new double[] { -3.81700308155698E-06, -1.00179921193528 }, new double[] { -3.46914598050724E-06, -0.814190558637747 }, new double[] { -3.38300567367925E-06, -0.581726827815512 }, new double[] { -3.67424695417302E-06, -0.277295240381551 }, new double[] { -5.40949467230499E-06, 0.175663877275436 }, new double[] { -7.92161277094803E-06, 0.524610494796266 }, new double[] { -1.01053859680551E-05, 0.801072984560918 }, new double[] { -1.16043558317126E-05, 1.02099910072702 }, new double[] { -1.26151276266295E-05, 1.19956075760497 }, new double[] { -1.33274472113209E-05, 1.34714664473732 }, new double[] { -1.38649141464306E-05, 1.47105554968163 }, new double[] { -1.4340793025036E-05, 1.5772704059489 }, new double[] { -1.5557649772331E-05, 1.79076423414456 }, new double[] { -1.73169941333303E-05, 1.96285596850587 }, new double[] { -2.3669260557309E-05, 2.25062435474801 }, new double[] { -3.46998811653612E-05, 2.4968987954109 }, new double[] { -5.1006767951269E-05, 2.71247235351721 }, new double[] { -7.62669733717645E-05, 2.9176917774822 }, new double[] { -0.000108306529015496, 3.09560740855712 }, new double[] { -0.000204091574557707, 3.41686090563004 }, new double[] { 0.0203256763423855, -31.7052901344922 }, new double[] { -0.000641002469548878, -2.25885438796893 } };

        /// <summary>
        /// Returns a new list of compensated measurements, or the input list itself if any step
        /// throws. An empty list gives an empty result, and a null list comes back as null.
        /// </summary>
        public static List<Measurement> CompensateLiftOff(List<Measurement> measurements)
        {
			try
			{
				// Per-channel sums of X and Y, later divided by the count to give the mean point
				// from which every offset is derived.
				double[] highAvgX = new double[Measurement.channelsNumber];
				double[] highAvgY = new double[Measurement.channelsNumber];
				foreach (Measurement measurement in measurements)
				{
					for (int i = 0; i < Measurement.channelsNumber; i++)
					{
						highAvgX[i] += measurement.GetX(i);
						highAvgY[i] += measurement.GetY(i);
					}
				}
				for (int i = 0; i < highAvgX.Length; i++)
				{
					highAvgX[i] /= measurements.Count;
					highAvgY[i] /= measurements.Count;
				}
				// The means are stored in a Measurement so that its amplitude and phase accessors
				// work on the average.
				Measurement averageMeasurement = new Measurement();
				for (int i = 0; i < highAvgX.Length; i++) averageMeasurement.SetXY(i, highAvgX[i], highAvgY[i]);
				// Offsets start at zero, so the values of a skipped channel pass through
				// unchanged.
				double[] liftOffCompensationX = new double[Measurement.channelsNumber];
				double[] liftOffCompensationY = new double[Measurement.channelsNumber];
				for (int i = 0; i < Measurement.channelsNumber; i++)
				{
					// Phase intercept of the lift-off line through the average point
					double avgZeroPhase = averageMeasurement.GetPhase(i) - polyLiftOff[i][0] * averageMeasurement.GetAmp(i);
					// Intersects the line phase = slope·amp + intercept with the channel's curve
					// and returns two amplitudes. For example, slope -0.00001, average amp 1000
					// and phase 0.5 give an intercept of 0.5 + 0.01 = 0.51.
					double[] ampAtPhases = MathUtils.GetLineToPoly2Roots(polyLiftOff[i][0], avgZeroPhase, polyIACS[i][0], polyIACS[i][1], polyIACS[i][2]);
					// A NaN first root means there is no usable intersection, so the channel is
					// skipped. Otherwise the root nearer the average amplitude wins, and ties go
					// to the first root. With an average of 100 and roots 90 and 300, 10 is not
					// greater than 200, so 90 is chosen.
					if (double.IsNaN(ampAtPhases[0])) continue;
					// We need to pick the correct amp as there are 2 that match
                    double correctAmp = Math.Abs(ampAtPhases[0] - averageMeasurement.GetAmp(i)) > Math.Abs(ampAtPhases[1] - averageMeasurement.GetAmp(i)) ? ampAtPhases[1] : ampAtPhases[0];
					// Get the phase at that amp
					double phaseAtPhase = polyLiftOff[i][0]* correctAmp + avgZeroPhase;
					// Convert In DPhi to XY
					PolarUtils.PolarToRect(correctAmp, phaseAtPhase, out liftOffCompensationX[i], out liftOffCompensationY[i]);
					// Distance vector from the average measurement to the intersection point
                    liftOffCompensationX[i] -= averageMeasurement.GetX(i);
					// The offset is the intersection point minus the average, so adding it moves
					// the average exactly onto the curve.
					liftOffCompensationY[i] -= averageMeasurement.GetY(i);
                }
				// Every measurement gets the same per-channel offset, which keeps their spread
				// around the average.
				List<Measurement> sendMeasurements = new List<Measurement>();
				foreach (Measurement measurement in measurements)
				{
					Measurement m = new Measurement(measurement);
					for (int i = 0; i < Measurement.channelsNumber; i++)
					{
						m.SetXY(i, measurement.GetX(i) + liftOffCompensationX[i], measurement.GetY(i) + liftOffCompensationY[i]);
					}
					sendMeasurements.Add(m);
				}
				return sendMeasurements;
			}
			catch (Exception)
			{
				// Any exception discards the partial work and returns the uncompensated input.
				return measurements;
			}

        }
		/// <summary>
		/// With a single measurement the average is the measurement itself, so it is moved onto the
		/// curve. On failure the original measurement is returned.
		/// </summary>
		public static Measurement CompensateLiftOff(Measurement measurement)
		{
			return CompensateLiftOff(new List<Measurement>() { measurement })[0];
		}
    }
}
