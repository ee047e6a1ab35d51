/*
 * Takes a point sequence whose start and end are paired as opposite sides, and finds the
 * coordinate where the area of the gap between those sides splits in half. It also drops
 * measurements whose normalized curves stray far from the group mean. GetXorYInternalXing trims
 * overlapping ends and splits the kept points at the chord from the lowest-x to the highest-x
 * point. It then merges both sides into one gap profile ordered by x and hands that to
 * GetIntegralXing. GetIntegralXing accumulates trapezoid areas from both ends and returns where
 * they meet.
 */
using System.Drawing;
using Privofen_Database_Lib.Model.Foil;

namespace GarmeLix;
    internal class AlgosUtils
    {
        /// <summary>
        /// The result's X is the x value where the gap area halves, and Y is that half area. When
        /// no crossing is found, the result is (0,0).
        /// </summary>
        internal static PointF GetXorYInternalXing(double[] xs, double[] ys)
        {
            // Both counts always stay equal, so the kept range is [leftCulledCount, Length -
            // leftCulledCount).
            int leftCulledCount = 0;
            int rightCulledCount = 0;

            // k records which way the first x lies from the last x, and the loop then checks the
            // next four start/end pairs for a flip.
            var k = xs[0] - xs[^1];
            for (var i = 1; i < 5; i++)
            {
                // A negative k culls where a point from the start passes its partner from the end
                // upwards, a positive k where it passes it downwards.
                if ((k < 0 && xs[i] > xs[^(1 + i)]) || (k > 0 && xs[i] < xs[^(1 + i)]))
                {
                    leftCulledCount = i;
                    rightCulledCount = i;
                    break;
                }
            }
            // The y test starts from the pairs left after the x cull, and its partner index is
            // shifted by that cull. A flip here replaces the count with its own i.
            k = ys[leftCulledCount] - ys[xs.Length - (1 + leftCulledCount)];
            for (var i = leftCulledCount + 1; i < 5; i++)
            {
                if ((k < 0 && ys[i] > ys[xs.Length - (1 + leftCulledCount + i)]) || (k > 0 && ys[i] < ys[xs.Length - (1 + leftCulledCount + i)]))
                {
                    leftCulledCount = i;
                    rightCulledCount = i;
                    break;
                }
            }

            // The extreme-x points of the kept range become the chord ends, and ties keep the
            // first index.
            var minXIndex = leftCulledCount;
            var min = xs[leftCulledCount];
            for (var i = leftCulledCount + 1; i < xs.Length - rightCulledCount; i++)
            {
                if (xs[i] < min)
                {
                    min = xs[i];
                    minXIndex = i;
                }
            }
            var maxXIndex = leftCulledCount;
            var max = xs[leftCulledCount];
            for (var i = leftCulledCount + 1; i < xs.Length - rightCulledCount; i++)
            {
                if (xs[i] > max)
                {
                    max = xs[i];
                    maxXIndex = i;
                }
            }

            // Points right of the min-to-max chord go to leftIndexes and the rest to rightIndexes.
            // Inserting before the first larger x keeps each list sorted by x, and equal x values
            // stay in input order.
            var rightIndexes = new List<int>();
            var leftIndexes = new List<int>();
            for (var i = leftCulledCount; i < xs.Length - rightCulledCount; i++)
            {
                if (i != minXIndex && i != maxXIndex)
                {
                    if (MathUtils.IsPointRightToVector(xs[minXIndex], ys[minXIndex], xs[maxXIndex], ys[maxXIndex], xs[i], ys[i]))
                    {
                        var added = false;
                        for (var j = 0; j < leftIndexes.Count; j++)
                        {
                            if (xs[i] < xs[leftIndexes[j]])
                            {
                                leftIndexes.Insert(j, i);
                                added = true;
                                break;
                            }
                        }
                        if (!added)
                        {
                            leftIndexes.Add(i);
                        }
                    }
                    else
                    {
                        var added = false;
                        for (var j = 0; j < rightIndexes.Count; j++)
                        {
                            if (xs[i] < xs[rightIndexes[j]])
                            {
                                rightIndexes.Insert(j, i);
                                added = true;
                                break;
                            }
                        }
                        if (!added)
                        {
                            rightIndexes.Add(i);
                        }
                    }
                }
            }
            var positiveXs = new double[rightIndexes.Count];
            var positiveYs = new double[rightIndexes.Count];
            for (var i = 0; i < positiveXs.Length; i++)
            {
                positiveXs[i] = xs[rightIndexes[i]];
                positiveYs[i] = ys[rightIndexes[i]];
            }

            var negativeXs = new double[leftIndexes.Count];
            var negativeYs = new double[leftIndexes.Count];
            for (var i = 0; i < negativeXs.Length; i++)
            {
                negativeXs[i] = xs[leftIndexes[i]];
                negativeYs[i] = ys[leftIndexes[i]];
            }

            var newXs = new double[positiveXs.Length + negativeXs.Length + 2];
            var newYs = new double[positiveXs.Length + negativeXs.Length + 2];
            newXs[0] = xs[minXIndex];
            newYs[0] = ys[minXIndex];

            var positiveIndex = 0;
            var negativeIndex = 0;
            // Merges the two sorted sides by x, turning each point into the y gap to the other
            // side. That gap is read by interpolating between the other side's neighbours, with
            // the chord ends standing in past either end. Example with positive xs {1,3} and
            // negative xs {2}: x=1 uses the line from the min point to negative 2, x=2 uses
            // positive 1 to 3, and x=3 uses negative 2 to the max point.
            for (var i = 1; i < newXs.Length - 1; i++)
            {
                if (negativeIndex == negativeXs.Length || (positiveIndex < positiveXs.Length && positiveXs[positiveIndex] < negativeXs[negativeIndex]))
                {
                    var xP1 = negativeIndex == 0? xs[minXIndex] : negativeXs[negativeIndex - 1];
                    var yP1 = negativeIndex == 0 ? ys[minXIndex] : negativeYs[negativeIndex - 1];
                    var xP2 = negativeIndex == negativeXs.Length ? xs[maxXIndex] : negativeXs[negativeIndex];
                    var yP2 = negativeIndex == negativeXs.Length ? ys[maxXIndex] : negativeYs[negativeIndex];
                    newXs[i] = positiveXs[positiveIndex];
                    newYs[i] = positiveYs[positiveIndex] - MathUtils.GetLinearInterpolation(positiveXs[positiveIndex], xP1, yP1, xP2, yP2);
                    positiveIndex++;
                }
                else
                {
                    var xP1 = positiveIndex == 0? xs[minXIndex] : positiveXs[positiveIndex - 1];
                    var yP1 = positiveIndex == 0 ? ys[minXIndex] : positiveYs[positiveIndex - 1];
                    var xP2 = positiveIndex == positiveXs.Length ? xs[maxXIndex] : positiveXs[positiveIndex];
                    var yP2 = positiveIndex == positiveXs.Length ? ys[maxXIndex] : positiveYs[positiveIndex];
                    newXs[i] = negativeXs[negativeIndex];
                    // Negating here keeps both branches as positive-side y minus negative-side y.
                    newYs[i] = -negativeYs[negativeIndex] + MathUtils.GetLinearInterpolation(negativeXs[negativeIndex], xP1, yP1, xP2, yP2);
                    negativeIndex++;
                }
            }
            newXs[^1] = xs[maxXIndex];
            newYs[^1] = ys[maxXIndex];

            GetIntegralXing(newXs, newYs, out var crossPoint);
            return crossPoint;

        }
        /// <summary>
        /// Runs the halving once on the x values and once with the axes swapped, keeping only the X
        /// of each result.
        /// </summary>
        internal static PointF GetXYInternalXing(double[] xs, double[] ys)
        {
            var p1 = GetXorYInternalXing(xs, ys);
            var p2 = GetXorYInternalXing(ys, xs);
            return new PointF(p1.X, p2.X);
        }

        /// <summary>
        /// integP[i] is the trapezoid area from the first sample to i, and integN[i] is the area
        /// from i to the last. Their sum always equals the total, so they meet where each holds
        /// half of it.
        /// </summary>
        public static void GetIntegralXing(double[] xs, double[] ys, out double[] integP, out double[] integN, out PointF crossingPoint)
        {
            integP = new double[xs.Length];
            integN = new double[xs.Length];
            crossingPoint = new PointF();
            integP[0] = 0;
            integN[^1] = 0;
            for (var i = 1; i < xs.Length; i++)
            {
                var iN = xs.Length - (i + 1);
                integP[i] = integP[i - 1] + ((xs[i] - xs[i - 1]) * (ys[i - 1] + ys[i]) / 2);
                integN[iN] = integN[iN + 1] + ((xs[iN + 1] - xs[iN]) * (ys[iN] + ys[iN + 1]) / 2);
            }

            // Finds the first interval where the two running sums swap order and intersects their
            // straight pieces. Example: xs {0,1,2} and ys {1,1,1} give integP {0,1,2} and integN
            // {2,1,0}. Equality at i=1 is not a swap, i=2 is, and the lines y=x and y=2-x cross at
            // (1,1). A zero total leaves crossingPoint at (0,0).
            for (var i = 1; i < xs.Length; i++)
            {
                if ((integP[0] < integN[0] && integP[i] > integN[i]) ||
                    (integP[0] > integN[0] && integP[i] < integN[i]))
                {
                    MathUtils.GetLinearFunction(xs[i - 1], integP[i - 1], xs[i], integP[i], out var m1, out var b1);
                    MathUtils.GetLinearFunction(xs[i - 1], integN[i - 1], xs[i], integN[i], out var m2, out var b2);
                    MathUtils.GetLinearCrossingPoint(m1, b1, m2, b2, out var x, out var y);
                    crossingPoint = new PointF((float)x, (float)y);
                    break;
                }
            }
        }
        /// <summary>
        /// ys needs at least as many entries as NormUtils.freq.
        /// </summary>
        internal static void GetIntegralXing(double[] ys, out PointF crossingPoint)
        {
            GetIntegralXing(NormUtils.freq, ys, out var _, out var _, out crossingPoint);
        }
        internal static PointF GetIntegralXing(double[] ys)
        {
            GetIntegralXing(NormUtils.freq, ys, out var _, out var _, out var crossingPoint);
            return crossingPoint;
        }
        internal static void GetIntegralXing(double[] xs, double[] ys, out PointF crossingPoint)
        {
            GetIntegralXing(xs, ys, out var _, out var _, out crossingPoint);
        }
        /// <summary>
        /// Keeps measurements whose mean squared error from the averaged normalized curve is at
        /// most twice the root mean square of all the errors.
        /// </summary>
        internal static List<FoilMeasurementModel> CleanFailMeasurements(List<FoilMeasurementModel> measurements)
        {
            if (measurements.Count < 3)
            {
                return measurements;
            }
            // Each XYNormed must parse to at least Measurement.channelsNumber * 2 values, and any
            // further values are ignored.
            var avgXY = new double[Measurement.channelsNumber * 2];
            foreach(var measurement in measurements)
            {
                var xy = ParseUtils.GetDoubleArray(measurement.XYNormed);
                for (var i = 0; i < avgXY.Length; i++)
                {
                    avgXY[i] += xy[i];
                }
            }
            for (var i = 0; i < avgXY.Length; i++)
            {
                avgXY[i] /= measurements.Count;
            }
            var mses = new double[measurements.Count];
            for (var i = 0;i < mses.Length; i++)
            {
                mses[i] = MathUtils.GetMeanSquaredError(avgXY, ParseUtils.GetDoubleArray(measurements[i].XYNormed));
            }
            // Passing 0 as the mean yields the root mean square. No error can exceed sqrt(n) times
            // that, so four or fewer measurements are all kept. With five, errors {0,0,0,0,10}
            // give a threshold of about 8.94 and drop the last.
            var stdDevMSE = MathUtils.GetStandardDeviation(mses, 0);
            var cleanMeasurements = new List<FoilMeasurementModel>();
            for(var i = 0; i < mses.Length; i++)
            {
                if (mses[i] <= 2 * stdDevMSE)
                {
                    cleanMeasurements.Add(measurements[i]);
                }
            }
            // When any measurement was dropped, the caller's list is emptied, and only the
            // returned list holds the kept ones.
            if (cleanMeasurements.Count<measurements.Count)
            {
                measurements.Clear();
            }
            return cleanMeasurements;
        }

    }
