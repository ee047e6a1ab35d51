/*
 * Keeps the last depth values in a window that shifts left on each Add, with nbEmpty counting the
 * unfilled slots at its front, and reports their mean, population standard deviation and count.
 * When resetThreshold is positive, a value farther than that from the current mean empties the
 * window first, so the average restarts from the new value.
 */
using GarmeLix.Utils;
using System;
using System.Linq;

namespace GarmeLix
{

    class MovingAverageFilter {
        int depth;
        double[] averagetable;
        int nbEmpty;

        double resetThreshold;
        public MovingAverageFilter(int depth, double resetThreshold)
        {
            this.depth=depth;
            averagetable = new double[depth];
            nbEmpty = depth;
            MiscUtils.Populate<double>(averagetable, 0.0);
            this.resetThreshold = resetThreshold;
        }

        /// <summary>
        /// A threshold of 0 disables the reset on a jump.
        /// </summary>
        public MovingAverageFilter(int depth) : this(depth, 0)
        {
        }

        public void Reset()
        {
            averagetable = new double[depth];
            nbEmpty = depth;
            MiscUtils.Populate<double>(averagetable, 0.0);
        }
        public void Add(double value) {


            // On an empty filter Get returns 0/0 = NaN, and a comparison with NaN is false, so the
            // first value never triggers a reset. Example: depth 4, threshold 10, mean 5; Add(20)
            // gives |20 − 5| = 15 > 10, so the window is cleared and Get then returns 20.
            if((resetThreshold>0.0) && (Math.Abs(value-Get())> resetThreshold))
            {
                Reset();
            }
            
            for (int k=0;k<depth-1;k++)
            {
                averagetable[k] = averagetable[k+1];
            }

            // Depth must be at least 1 for this slot to exist.
            averagetable[depth-1] = value;

            if (nbEmpty > 0)
                nbEmpty--;
        }

        public double Get()
        {
            double sum = 0.0;
            for (int k = nbEmpty; k < depth; k++)
                sum += averagetable[k];

            // With nothing added yet this divides zero by zero and returns NaN.
            return sum /(depth- nbEmpty);
        }
        public double GetStdDev()
        {
         
            // Only the filled slots, from nbEmpty to depth, count in both sums.
            double mean = averagetable.Skip(nbEmpty).Sum() / (depth - nbEmpty);
            double sumSquares = averagetable.Skip(nbEmpty).Sum(v => (v - mean) * (v - mean));
            if((depth - nbEmpty)>0)
                return Math.Sqrt(sumSquares/(depth - nbEmpty));

            return 0;
        }

         
        public int GetCount()
        {
            return (depth- nbEmpty);
        }

    }

}
