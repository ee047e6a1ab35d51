using System.Drawing.Text;
using Privofen_Device_Lib.Models;
using System.Collections.Generic;

namespace GarmeLix
{
    /// <summary>
    /// Holds the raw reading and its normalised forms; each is a separate copy.
    /// </summary>
    class MeasurementFactory
    {
        public MeasurementFactory(Measurement rawMeas, List<NormMeasurement> normMeasurements)
        {
            //Make and assign local object
            MeasRaw = new Measurement(rawMeas);
            MeasNormed = NormUtils.ApplyNorm(rawMeas, normMeasurements);
        }


        public MeasurementFactory(MeasurementFactory measurementFactory)
        {
            //Make and assign local object
            MeasRaw = new Measurement(measurementFactory.MeasRaw);
            MeasNormed = new Measurement(measurementFactory.MeasNormed);
            // These two are never set by the other constructor, so copying such a factory passes
            // null into the copy constructor.
            MeasNormedAndLiftOffed = new Measurement(measurementFactory.MeasNormedAndLiftOffed);   
            MeasNormedAndLiftOffedPhaseOnly = new Measurement(measurementFactory.MeasNormedAndLiftOffedPhaseOnly);
        }

        // Raw X Y non normée.
        public Measurement MeasRaw { get; private set; }

        //Raw Measurement normed to NormMeasurement using frequency integrales
        public Measurement MeasNormed { get; private set; }

        //Measurement where earlier results subtracted to LiftOffMeasurement
        public Measurement MeasNormedAndLiftOffed { get; private set; }

        //Measurement where earlier results subtracted to LiftOffMeasurement
        // Using phase only for CenterP
        public Measurement MeasNormedAndLiftOffedPhaseOnly { get; private set; }


    }
}
