/*
 * Normalises a measurement against a set of norm measurements, frequency by frequency over the
 * freq table. Amplitudes are scaled by AmplitudeFactors interpolated between the two norms whose
 * IntegXfreq brackets the point where the left and right trapezoid integrals of the measurement's
 * amplitudes meet. Phases pass through PhaseCompressionFactors and PhaseSlides, which
 * ComputePhaseFactors writes onto the norm objects, so ComputePhaseFactors must run before
 * ApplyNorm. Each step first orders the norms with a selection sort on a copy of the input list.
 */
using System.Drawing;

namespace GarmeLix
{
    public class NormUtils
    {
        public static double[] freq = new double[]
        {
            3,4,5,6,7,9,10,       
            12, 15, 20, 30, 40, 50, 60, 70.039, 80, 90, 100, 125, 150, 200, 250, 300, 352.941, 400, 500, 600, 720
        };

        public enum NormMaterial
        {
            UNKNOWN = -1,
            Cu = 0,
            P3 = 10,
            Zn = 20,
            Sn = 1,
            Ni = 40,
            P4 = 2,
            Fe = 3
        }


        /// <summary>
        /// Finds the x where the integral from the left equals the integral from the right, which
        /// splits the area under ys into two halves. integN[0] holds the total area. For xs {0,1,2}
        /// and ys {1,1,1}, integP is {0,1,2} and integN is {2,1,0}. When the total area is zero,
        /// neither branch runs and crossingPoint stays at (0,0).
        /// </summary>
        public static void GetIntegralXing(double[] xs, double[] ys, out double[] integP, out double[] integN, out PointF crossingPoint)
        {
            integP = new double[xs.Length];
            integN = new double[xs.Length];

            crossingPoint = new PointF();
            integP[0] = 0;
            integN[integN.Length - 1] = 0;

            for (int n = 1; n < xs.Length; n++)
            {
                var m = xs.Length - (n + 1);
                // One pass fills both arrays. n walks left to right for integP while m =
                // Length-(n+1) walks right to left for integN, so each step reads only a neighbour
                // that is already computed.
                integP[n] = integP[n - 1] + (xs[n] - xs[n - 1]) * (ys[n - 1] + ys[n]) / 2.0;
                integN[m] = integN[m + 1] + (xs[m + 1] - xs[m]) * (ys[m] + ys[m + 1]) / 2.0;
            }

            for (int n = 1; n < xs.Length; n++)
            {
                // The sign of the total area sets the direction of the crossing. With a positive
                // total, integP starts below integN and the first index where it rises above marks
                // the crossing. With a negative total, the comparison is reversed.
                if (integP[0] < integN[0])
                {
                    if (integP[n] > integN[n])
                    {
                        double MP, BP, MN, BN, XP, YP;
                        // The crossing lies between xs[n-1] and xs[n]. The segment of each
                        // integral over that interval goes to MathUtils, and their intersection
                        // becomes the result. In the example above, n is 2.
                        MathUtils.GetLinearFunction(xs[n - 1], integP[n - 1], xs[n], integP[n], out MP, out BP);
                        MathUtils.GetLinearFunction(xs[n - 1], integN[n - 1], xs[n], integN[n], out MN, out BN);
                        MathUtils.GetLinearCrossingPoint(MP, BP, MN, BN, out XP, out YP);
                        crossingPoint = new PointF((float)XP, (float)YP);
                        return;
                    }
                }
                else if (integP[0] > integN[0])
                {
                    if (integP[n] < integN[n])
                    {
                        double MP, BP, MN, BN, XP, YP;
                        MathUtils.GetLinearFunction(xs[n - 1], integP[n - 1], xs[n], integP[n], out MP, out BP);
                        MathUtils.GetLinearFunction(xs[n - 1], integN[n - 1], xs[n], integN[n], out MN, out BN);
                        MathUtils.GetLinearCrossingPoint(MP, BP, MN, BN, out XP, out YP);
                        crossingPoint = new PointF((float)XP, (float)YP);
                        return;
                    }
                }

            }
        }

        /// <summary>
        /// Runs the same split-area search with freq as the x axis, so amps needs at least
        /// freq.Length values and any extra values are ignored. It does not check the sign of the
        /// total area and only looks for integP rising above integN.
        /// </summary>
        public static void GetIntegralXing(double[] amps, out double[] integP, out double[] integN, out PointF crossingPoint)
        {
            integP = new double[freq.Length];
            integN = new double[freq.Length];

            crossingPoint = new PointF();
            integP[0] = 0;
            integN[integN.Length - 1] = 0;

            for (int n = 1; n < freq.Length; n++)
            {
                var m = freq.Length - (n + 1);
                integP[n] = integP[n - 1] + (freq[n] - freq[n - 1]) * (amps[n - 1] + amps[n]) / 2;
                integN[m] = integN[m + 1] + (freq[m + 1] - freq[m]) * (amps[m] + amps[m + 1]) / 2;
            }

            for (int n = 0; n < freq.Length; n++)
            {
                if (integP[n] > integN[n])
                {
                    double MP, BP, MN, BN, XP, YP;
                    MathUtils.GetLinearFunction(freq[n - 1], integP[n - 1], freq[n], integP[n], out MP, out BP);
                    MathUtils.GetLinearFunction(freq[n - 1], integN[n - 1], freq[n], integN[n], out MN, out BN);
                    MathUtils.GetLinearCrossingPoint(MP, BP, MN, BN, out XP, out YP);
                    crossingPoint = new PointF((float)XP, (float)YP);
                    return;
                }
            }
        }

        public static void GetIntegralXing(double[] xs, double[] ys, out PointF crossingPoint) => GetIntegralXing(xs, ys, out _, out _, out crossingPoint);
        public static PointF GetIntegralXing(double[] xs, double[] ys) { GetIntegralXing(xs, ys, out _, out _, out PointF crossingPoint); return crossingPoint; }
        public static void GetIntegralXing(double[] amps, out PointF crossingPoint) => GetIntegralXing(amps, out _, out _, out crossingPoint);
        public static PointF GetIntegralXing(double[] amps) { GetIntegralXing(amps, out _, out _, out PointF crossingPoint); return crossingPoint; }

        /// <summary>
        /// Sorts the norms and the reference phase arrays separately by their value at index 11,
        /// then pairs them by rank. The results are stored on the NormMeasurement objects
        /// themselves, so the caller's instances change even though the lists are copied.
        /// refPhasesList needs at least as many entries as there are norms. The loop stops one
        /// short, so the highest norm gets no new arrays.
        /// </summary>
        public static void ComputePhaseFactors(List<NormMeasurement> normMeasurements, List<double[]> refPhasesList)
        {
            List<NormMeasurement> nl = new();
            nl.AddRange(normMeasurements);
            List<NormMeasurement> norms = new List<NormMeasurement>();
            // Selection sort: each pass appends the smallest remaining phase at index 11 and
            // removes it, giving ascending order. Remove drops only the first match, so a
            // duplicate is picked up on a later pass.
            while (nl.Count > 0)
            {
                NormMeasurement n0 = nl[0];
                foreach (NormMeasurement n in nl)
                {
                    if (n == null)
                        continue;
                    if (n.Measurement.GetPhase(11) < n0.Measurement.GetPhase(11))
                        n0 = n;
                }
                if (n0 != null)
                    norms.Add(n0);
                nl.Remove(n0);
            }

            List<double[]> refphases = new List<double[]>();
            refphases.AddRange(refPhasesList);
            List<double[]> refs = new List<double[]>();
            while (refphases.Count > 0)
            {
                double[] d = refphases[0];
                foreach (double[] r in refphases)
                {
                    if (r == null)
                        continue;
                    if (r[11] < d[11])
                        d = r;
                }
                if (d != null)
                    refs.Add(d);
                refphases.Remove(d);
            }

            for (int n = 0; n < norms.Count - 1; n++)
            {
                norms[n].PhaseCompressionFactors = new double[freq.Length];
                norms[n].PhaseSlides = new double[freq.Length];
                for (int i = 0; i < freq.Length; i++)
                {
                    // The factor is the reference phase step over the measured phase step between
                    // neighbouring norms, both wrapped by AngleDiff. For example, a reference step
                    // of 0.2 rad against a measured step of 0.1 rad gives 2.
                    norms[n].PhaseCompressionFactors[i] = PolarUtils.AngleDiff(refs[n + 1][i], refs[n][i]) / PolarUtils.AngleDiff(norms[n + 1].Measurement.GetPhase(i), norms[n].Measurement.GetPhase(i));
                    norms[n].PhaseSlides[i] = refs[n][i] - norms[n].Measurement.GetPhase(i);
                }
            }
        }
        /// <summary>
        /// Sorts the norms by IntegXfreq and finds the split-area frequency of the measurement's
        /// amplitudes. It then scales each amplitude by AmplitudeFactors interpolated linearly
        /// between the norms around that frequency.
        /// </summary>
        private static double[] ApplyNormAmps(Measurement measurement, List<NormMeasurement> normMeasurements)
        {
            List<NormMeasurement> nl = new List<NormMeasurement>();
            nl.AddRange(normMeasurements);
            List<NormMeasurement> norms = new List<NormMeasurement>();
            while (nl.Count > 0)
            {
                NormMeasurement n0 = nl[0];
                foreach (NormMeasurement n in nl)
                {
                    if (n == null)
                        continue;
                    if (n.IntegXfreq < n0.IntegXfreq)
                        n0 = n;
                }
                if (n0 != null)
                    norms.Add(n0);
                nl.Remove(n0);
            }

            PointF xing_freq;
            GetIntegralXing(measurement.GetAmps(), out xing_freq);
            double integ = xing_freq.X;
            NormMeasurement n1 = null, n2 = null;
            // After the loop, n1 is the last norm below integ and n2 is the first norm at or above
            // it. With IntegXfreq values 100, 200 and 300 and integ 150, n1 is the 100 norm and n2
            // the 200 norm. When integ is at or below the lowest norm, n1 and n2 are the two
            // lowest norms and the factor is zero or negative.
            foreach (NormMeasurement n in norms)
            {
                if (integ <= n.IntegXfreq)
                {
                    if (n1 == null)
                    {
                        n1 = n;
                        continue;
                    }
                    n2 = n;
                    break;
                }
                n1 = n;
            }

            if (n1 == null)
                return measurement.GetAmps();

            // When integ is above every norm, n1 and n2 are the two top norms and factor is
            // extrapolated beyond 1. For example, IntegXfreq values of 100 and 200 with integ 250
            // give a factor of 1.5. A single norm is both n1 and n2.
            if (n2 == null)
            {
                n1 = norms[Math.Max(norms.Count - 2, 0)];
                n2 = norms[norms.Count - 1];
            }

            // When the two IntegXfreq values are equal, factor stays 0 and n1's factors are used
            // alone.
            double factor = 0;
            if (n1.IntegXfreq != n2.IntegXfreq)
                factor = (integ - n1.IntegXfreq) / (n2.IntegXfreq - n1.IntegXfreq);

            double[] r = measurement.GetAmps();
            for (int i = 0; i < r.Length; i++)
                r[i] *= n1.AmplitudeFactors[i] + factor * (n2.AmplitudeFactors[i] - n1.AmplitudeFactors[i]);
            return r;
        }
        /// <summary>
        /// Sorts with the same key as ComputePhaseFactors, so the ranks match. It picks the norm
        /// just below the measurement's phase at index 11 as n1. With two or more norms, n1 is
        /// never the highest norm, which is the only one ComputePhaseFactors leaves without arrays.
        /// </summary>
        private static double[] ApplyNormPhases(Measurement measurement, List<NormMeasurement> normMeasurements)
        {
            List<NormMeasurement> nl = new List<NormMeasurement>();
            nl.AddRange(normMeasurements);
            List<NormMeasurement> norms = new List<NormMeasurement>();
            while (nl.Count > 0)
            {
                NormMeasurement n0 = nl[0];
                foreach (NormMeasurement n in nl)
                {
                    if (n == null)
                        continue;
                    if (n.Measurement.GetPhase(11) < n0.Measurement.GetPhase(11))
                        n0 = n;
                }
                if (n0 != null)
                    norms.Add(n0);
                nl.Remove(n0);
            }

            NormMeasurement n1 = null, n2 = null;
            foreach (NormMeasurement n in norms)
            {
                if (measurement.GetPhase(11) <= n.Measurement.GetPhase(11))
                {
                    if (n1 == null)
                    {
                        n1 = n;
                        continue;
                    }
                    n2 = n;
                    break;
                }
                n1 = n;
            }


            if (n1 == null)
                return measurement.GetPhases(false);

            if (n2 == null)
            {
                n2 = norms[norms.Count - 1];
                n1 = norms[norms.Count - 2];
            }


            double[] r = measurement.GetPhases(false);
            for (int i = 0; i < r.Length; i++)
            {
                // The phase's wrapped distance from n1's measured phase is multiplied by the
                // compression factor, re-anchored on n1's phase, then shifted by the slide. For
                // phase 0.5, n1 phase 0.3, factor 2 and slide 0.1, the result is 0.2*2 + 0.3 + 0.1
                // = 0.8.
                r[i] = (PolarUtils.AngleDiff(r[i], n1.Measurement.GetPhase(i)) * n1.PhaseCompressionFactors[i]) + n1.Measurement.GetPhase(i);
                r[i] += n1.PhaseSlides[i];
            }
            return r;

        }
        /// <summary>
        /// With no norms, the same instance is returned. Otherwise a corrected copy is built. Both
        /// corrections read the original measurement, so their order does not matter.
        /// </summary>
        public static Measurement ApplyNorm(Measurement measurement, List<NormMeasurement> normMeasurements)
        {
            if (normMeasurements == null || normMeasurements.Count == 0)
                return measurement;

            Measurement r = new Measurement(measurement);
            r.SetAmps(ApplyNormAmps(measurement, normMeasurements));
            r.SetPhases(ApplyNormPhases(measurement, normMeasurements));
            return r;
        }
    }
}
