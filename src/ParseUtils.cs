/*
 * Converts numbers, points and lists of arrays to and from semicolon-separated text. The writers
 * format with ToString under the current culture. Most readers turn commas into points and parse
 * with the invariant culture, so a value written with a decimal comma still reads back.
 */
using GarmeLix.Utils;
using System.Drawing;
using System.Globalization;

namespace GarmeLix
{
    public class ParseUtils
    {

        /// <summary>
        /// For example, {1.5, 2} becomes "1.5;2" under a culture that uses a decimal point. Null
        /// gives an empty string.
        /// </summary>
        public static string GetCSV(double[] arr)
        {
            string r = "";
            if (arr == null)
                return r;
            for (int i = 0; i < arr.Length; i++)
            {
                r += arr[i].ToString();
                if (i < arr.Length - 1)
                    r += ";";
            }
            return r;
        }

        public static DataPoint[] CsvToPointArray(string csv)
        {
            string[] strs = csv.Split(';');
            // Values are read in pairs, and integer division drops an odd trailing value, so
            // "1;2;3" yields the single point (1,2).
            DataPoint[] r = new DataPoint[strs.Length / 2];
            for (int i = 0; i < r.Length; i++)
            {
                r[i] = new DataPoint(double.Parse(strs[i * 2].Replace(',', '.'), CultureInfo.InvariantCulture.NumberFormat),
                                     double.Parse(strs[i * 2 + 1].Replace(',', '.'), CultureInfo.InvariantCulture.NumberFormat));
            }
            return r;
        }
        public static double[] GetDoubleArray(string csv)
        {
            // An empty string splits into one empty field, which double.Parse rejects.
            string[] strs = csv.Split(';');
            double[] r = new double[strs.Length];
            for (int i = 0; i < r.Length; i++)
                r[i] = double.Parse(strs[i].Replace(',', '.'), CultureInfo.InvariantCulture.NumberFormat);
            return r;
        }
        public static string GetCSV(PointF point) => $"{point.X};{point.Y}";
        public static string GetCSV(DataPoint point) => $"{point.X};{point.Y}";


        public static string GetCSV(List<PointF> points)
        {
            string r = "";
            if (points == null)
                return r;

            for (int i = 0; i < points.Count; i++)
            {
                r += points[i].X.ToString() + ";" + points[i].Y.ToString();
                if (i < points.Count - 1)
                    r += ";";
            }
            return r;
        }
        public static string GetCSV(DataPoint[] points)
        {
            string r = "";
            if (points == null)
                return r;

            for (int i = 0; i < points.Length; i++)
            {
                r += points[i].X.ToString() + ";" + points[i].Y.ToString();
                if (i < points.Length - 1)
                    r += ";";
            }
            // Only this point writer converts decimal commas itself.
            return r.Replace(',', '.');
        }
        /// <summary>
        /// Arrays are flattened with no boundary marker: {1,2} and {3,4} become "1;2;3;4".
        /// GetDoubleArrayList therefore needs the array size to rebuild them.
        /// </summary>
        public static string GetCSV(List<double[]> list)
        {
            string r = "";
            if (list == null)
                return r;

            foreach (double[] d in list)
            {
                for (int i = 0; i < d.Length; i++)
                {
                    r += (d[i]).ToString() + ";";
                }
            }

            // Every value is followed by a separator. The last one is trimmed unless nothing was
            // written.
            return r.Length > 0 ? r.Remove(r.Length - 1) : r;
        }
        /// <summary>
        /// The value count must be a multiple of arraySize, or the last chunk reads past the end.
        /// Like the other readers, commas are turned into points.
        /// </summary>
        public static List<double[]> GetDoubleArrayList(string csv, int arraySize)
        {
            List<double[]> r = new List<double[]>();

            string[] strs = csv.Split(';');

            // With arraySize 2, "1;2;3;4" gives {1,2} and {3,4}.
            for (int i = 0; i < strs.Length; i += arraySize)
            {
                double[] d = new double[arraySize];
                for (int j = 0; j < arraySize; j++)
                {
                    d[j] = double.Parse(strs[i + j].Replace(',', '.'), CultureInfo.InvariantCulture.NumberFormat);
                }
                r.Add(d);
            }

            return r;
        }
        public static List<PointF> GetPointList(string csv)
        {
            List<PointF> r = new List<PointF>();
            string[] strs = csv.Split(';');
            double[] d = new double[strs.Length];
            for (int i = 0; i < d.Length; i += 2)
            {
                // Parses with the current culture and no comma replacement, unlike the other
                // readers. d only supplies the loop bound.
                r.Add(new PointF(float.Parse(strs[i]), float.Parse(strs[i + 1])));
            }
            return r;
        }

        /// <summary>
        /// Lazily yields consecutive ranges of up to nSize items. For example, 65 items with size
        /// 30 give chunks of 30, 30 and 5.
        /// </summary>
        public static IEnumerable<List<T>> SplitList<T>(List<T> locations, int nSize = 30)
        {
            for (int i = 0; i < locations.Count; i += nSize)
            {
                yield return locations.GetRange(i, Math.Min(nSize, locations.Count - i));
            }
        }

        public static DataPoint CsvToPoint(string csv)
        {
            string[] strs = csv.Split(';');
            // Any count of fields other than exactly two yields (0,0) rather than an error.
            if (strs.Length != 2)
                return new DataPoint(0, 0);
            return new DataPoint(double.Parse(strs[0].Replace(",", "."), CultureInfo.InvariantCulture.NumberFormat),
                                 double.Parse(strs[1].Replace(",", "."), CultureInfo.InvariantCulture.NumberFormat));
        }

    }
}
