/*
 * Stores a named reference reading: a private copy of the given Measurement, the X coordinate that
 * NormUtils.GetIntegralXing finds for its amplitudes, and optional per-channel amplitude factors,
 * phase compression factors and phase slides.
 */
using System;
using System.Drawing;

namespace GarmeLix
{
    public class NormMeasurement
    {
        string name;

        Measurement measurement;

        // Intégrale x frequencie
        double integXfreq;

        //Normalisatioon factors
        double [] amplitudeFactors;
        double [] phaseCompressionFactors;
        double [] phaseSlides;



        public NormMeasurement(string name, Measurement measurement, double [] amplitudeFactors) {
            this.name = name;
            this.measurement = new Measurement(measurement);
            NormUtils.GetIntegralXing(measurement.GetAmps(), out PointF p);
            this.integXfreq = p.X;
            // The factors are copied, so later changes to the caller's array do not reach this
            // object; the two-argument constructor leaves them null.
            this.amplitudeFactors = new double[amplitudeFactors.Length];
            Array.Copy(amplitudeFactors, this.amplitudeFactors, amplitudeFactors.Length);
        }

        public NormMeasurement(string name, Measurement measurement)
        {
            this.name = name;
            this.measurement = new Measurement(measurement);
            NormUtils.GetIntegralXing(measurement.GetAmps(), out PointF p);
            this.integXfreq = p.X;
      
        }

        public double IntegXfreq { get => integXfreq; }
        internal Measurement Measurement { get => measurement; }
        /// <summary>
        /// These setters store the given array itself, without copying, unlike the constructor.
        /// </summary>
        public double[] AmplitudeFactors { get => amplitudeFactors; set => amplitudeFactors = value; }
        public string Name { get => name; set => name = value; }
        public double[] PhaseCompressionFactors { get => phaseCompressionFactors; set => phaseCompressionFactors = value; }
        public double[] PhaseSlides { get => phaseSlides; set => phaseSlides = value; }
    }
}
