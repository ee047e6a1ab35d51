/*
 * Holds fixed calibration formulas for coil readings, a temperature sensor, settling-temperature
 * prediction and temperature-compensated thickness. All coefficients are literals, and nothing is
 * stored between calls.
 */
namespace GarmeLix
{
    class TempUtils
    {
        public static double CalibrateCoil1(double coil1Value) => (-0.000004 * coil1Value * coil1Value) + (0.1352 * coil1Value) + 898.11;
        public static double CalibrateCoil2(double coil2Value) => (-0.000004 * coil2Value * coil2Value) + (0.1361 * coil2Value) + 898.49;
        
        public static double ConvertTempDigitsToCelsius(double tempDigits)
        {
            // Scales the 12-bit count so that 4095 maps to 3300, then applies a cubic in that
            // scaled value.
            var adc_value = 3300 * tempDigits / (Math.Pow(2, 12) - 1);
            return -1.0642e-9 * adc_value * adc_value * adc_value - 5.759725e-6 * adc_value * adc_value - 0.1789883 * adc_value + 204.857;
        }

        /// <summary>
        /// Divides the change measured so far by 1 − a·e^(−k·deltaTime). As deltaTime grows, the
        /// divisor tends to 1 and the prediction tends to the change itself. Rising and non-rising
        /// changes use different constants; the sensor variant below works the same way.
        /// </summary>
        public static double PredictTargetTempUsingCoil2(double deltaTempCoil2, double deltaTime)
        {
            if(deltaTempCoil2 > 0)
                return deltaTempCoil2 / (1 - (1.025041 * Math.Exp(-0.090835 * deltaTime)));
            else 
                return deltaTempCoil2 / (1 - (1.032842 * Math.Exp(-0.09363 * deltaTime)));
        }

        public static double PredictTargetTempUsingTempSensor(double deltaTempSensor, double deltaTime)
        {
            if (deltaTempSensor > 0)
                return deltaTempSensor / (1 - (0.97509 * Math.Exp(-0.085827 * deltaTime)));
            else
                return deltaTempSensor / (1 - (0.984268 * Math.Exp(-0.093071 * deltaTime)));
        }


        /// <summary>
        /// Only two serial numbers have coefficients; any other serial number returns thickness
        /// unchanged. Each coefficient of the quadratic in tempSensor1 is itself a quadratic in
        /// thickness, and the result then passes through a fixed cubic.
        /// </summary>
        public static double GetCompensatedThickness(long serialNumber, double thickness, double tempSensor1)
        {
            double[] line1 = new double[3];
            double[] line2 = new double[3];
            double[] line3 = new double[3];
            if (serialNumber == 2013058)
            {
                line1 = new double[3] { 6.906189e-9, -3.071765e-6, 2.859488e-5 };
                line2 = new double[3] { -1.070651e-5, 7.876788e-3, -6.98741e-2 };
                line3 = new double[3] { 4.107959e-3, -4.078202962, 4.3110491396e+1 };
            }
            else if (serialNumber == 2013016)
            {
                line1 = new double[3] { -3.929807e-9, -2.134672e-6, 2.900594e-5 };
                line2 = new double[3] { 1.527126e-5, 5.690744e-3, -7.207333e-2 };
                line3 = new double[3] { -1.14669e-2, -2.8186127, 4.52045005e+1 };
            }
            else
                return thickness;

            double m1 = (thickness * thickness * line1[0]) + (thickness * line1[1]) + line1[2];
            double m2 = (thickness * thickness * line2[0]) + (thickness * line2[1]) + line2[2];
            double m3 = (thickness * thickness * line3[0]) + (thickness * line3[1]) + line3[2];

            double x = (tempSensor1 * tempSensor1 * m1) + (tempSensor1 * m2) + m3;

            x = x + 0.000004 * x*x*x - 0.0016 * x*x + 0.0431 * x - 0.5624;

            return x;
        }
    }
}
