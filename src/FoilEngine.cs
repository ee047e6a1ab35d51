/*
 * Loads the calibration probes of foil materials from the database and turns them into grids of
 * polar points, one per channel, then uses those grids to estimate a thickness from a measurement.
 * LoadMaterial must run once with -1 first: that call builds the reference grid from the first
 * material and the per-channel normalizers. Later calls load another material, normalize it with
 * those normalizers and fill its missing coating points through AddDummyInterpolatedBatches.
 * CalculateFoilThickness normalizes a measurement and places it in the loaded grid with
 * InterpolateWithCoating on channels 2 to 27. It turns each channel's result into a thickness and
 * averages the estimates after dropping outliers. FoilProbe holds one thickness and, per channel,
 * a list of points in batch order; that list index is the coating index of the grid.
 */
using Privofen_Database_Lib;
using Privofen_Database_Lib.Model.Foil;
using GarmeLix.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static GarmeLix.AlgosUtils;
using static GarmeLix.MathUtils;
using static GarmeLix.ParseUtils;
using static GarmeLix.PolarUtils;

namespace GarmeLix
{
    /// <summary>
    /// Keeps the reference grid, the loaded grid and the normalizers between calls, so LoadMaterial
    /// has to succeed before CalculateFoilThickness returns anything but 0.
    /// </summary>
    public class FoilEngine
    {
        private FoilDBHelper foilDB;
        public long LoadedMaterialId { get; set; }

        /// <summary>
        /// Grid built from the first material: one FoilProbe per thickness.
        /// AddDummyInterpolatedBatches reads it as the template for the coating points.
        /// </summary>
        private List<FoilProbe> referenceFoilProbes;
        /// <summary>
        /// Grid of the material last loaded with success; CalculateFoilThickness searches this one.
        /// </summary>
        private List<FoilProbe> loadedFoilProbes;
        private List<double[]> userCorrections;

        /// <summary>
        /// One normalizer per channel, fitted only on the reference points. Every later material
        /// and measurement is scaled with it, so both grids and measurements share one scale.
        /// </summary>
        private Normalizer2D[] normalizers;

        internal FoilEngine(FoilDBHelper foilDB)
        {
            this.foilDB = foilDB;
        }

        /// <summary>
        /// Returns true only when the whole material has loaded; any exception thrown inside,
        /// including those from the database helper, is caught and turns into false.
        /// </summary>
        internal bool LoadMaterial(long materialId = -1)
        {
            try
            {
                // -1 loads the reference set; any other material has its missing coatings added
                // from the reference curves.
                if (materialId == -1)
                {
                    // The first material stored in the database is taken as the reference set, and
                    // the same call decides below whether filling is needed.
                    materialId = foilDB.GetFirstFoilMaterial().Id;
                    
                    referenceFoilProbes = new List<FoilProbe>();

                    List<FoilProbeModel> foilProbes = foilDB.GetFoilProbesByMaterial(materialId);

                    if (foilProbes == null || foilProbes.Count == 0)
                        return false;

                    foreach (FoilProbeModel foilProbe in foilProbes)
                    {
                        List<DataPoint[]> polarPoints = new List<DataPoint[]>();

                        List<FoilBatchModel> foilBatches = foilDB.GetFoilBatchesByProbe(foilProbe.Id);

                        foreach (FoilBatchModel foilBatch in foilBatches)
                        {
                            // An empty XYAvg means the batch average has not been stored yet. Once
                            // it has been computed it is written back, so later loads reuse the
                            // stored CSV without reading the measurements again.
                            if (foilBatch.XYAvg.Count() == 0)
                            {
                                // Holds one X and one Y value per channel, so each XYNormed array
                                // needs at least channelsNumber * 2 values, or the index fails and
                                // the load returns false.
                                double[] xynAvg = new double[Measurement.channelsNumber * 2];
                                int batchValidCounter = 0;

                                
                                List<FoilMeasurementModel> foilMeasurementModels = CleanFailMeasurements(foilDB.GetFoilMeasurementsByBatch(foilBatch.Id));

                                foreach (FoilMeasurementModel foilMeasurement in foilMeasurementModels)
                                {
                                    double[] xyn = GetDoubleArray(foilMeasurement.XYNormed);

                                    // Sums every value position over the batch. For example, two
                                    // measurements holding 2 and 4 at one position average to 3
                                    // there.
                                    for (int i = 0; i < xynAvg.Length; i++)
                                    {
                                        xynAvg[i] += xyn[i];
                                    }

                                    batchValidCounter++;
                                }

                                // A batch with no measurement left has no average to store.
                                if (batchValidCounter == 0)
                                    throw new Exception("No measurement in batch");

                                for (int i = 0; i < xynAvg.Length; i++)
                                {
                                    xynAvg[i] = xynAvg[i] / batchValidCounter;
                                }

                                foilBatch.XYAvg = GetCSV(xynAvg);

                                // The database is updated at this point, so averages stay stored
                                // even if a later step of the same load fails.
                                foilDB.UpdateFoilBatch(foilBatch);
                            }

                            // Each batch yields one array of polar points, indexed by channel;
                            // FoilProbe later transposes these so that the batch order becomes the
                            // coating index.
                            polarPoints.Add(RectToPolar(CsvToPointArray(foilBatch.XYAvg), true));
                        }

                        // No check for an empty batch list here, unlike the second pass below; a
                        // probe without batches gets empty channel lists.
                        referenceFoilProbes.Add(new FoilProbe(foilProbe.Thickness, polarPoints));
                    }

                    // Each channel's normalizer is fitted on the points of all reference probes
                    // together, and only after it exists are those same probes normalized with it.
                    normalizers = new Normalizer2D[Measurement.channelsNumber];

                    for (int i = 0; i < normalizers.Length; i++)
                    {
                        List<DataPoint> amps = new List<DataPoint>();

                        foreach (FoilProbe foilProbe in referenceFoilProbes)
                        {
                            amps.AddRange(foilProbe.GetAmpPhases(i));
                        }

                        normalizers[i] = new Normalizer2D(amps);

                        foreach (FoilProbe foilProbe in referenceFoilProbes)
                        {
                            normalizers[i].Normalize(foilProbe.GetAmpPhases(i));
                        }
                    }
                }

                // The probes are built aside and replace the loaded ones only once the whole
                // material has loaded, so a failed load leaves the previous material in use.
                List<FoilProbe> materialFoilProbes = new List<FoilProbe>();

                // A reference load reads the same material again here, so loadedFoilProbes and
                // referenceFoilProbes hold separately built curves.
                List<FoilProbeModel> foilProbesForParse = foilDB.GetFoilProbesByMaterial(materialId);

                // An empty material leaves the previously loaded grid and LoadedMaterialId
                // untouched.
                if (foilProbesForParse == null || foilProbesForParse.Count == 0)
                    return false;

                foreach (FoilProbeModel foilProbe in foilProbesForParse)
                {
                    List<DataPoint[]> polarPoints = new List<DataPoint[]>();

                    List<FoilBatchModel> foilBatches = foilDB.GetFoilBatchesByProbe(foilProbe.Id);

                    foreach (FoilBatchModel foilBatch in foilBatches)
                    {
                        if (foilBatch.XYAvg.Count() == 0)
                        {
                            // Same averaging and write-back as in the reference pass, this time
                            // for the requested material.
                            double[] xynAvg = new double[Measurement.channelsNumber * 2];
                            int batchValidCounter = 0;

                            List<FoilMeasurementModel> foilMeasurementModels = CleanFailMeasurements(foilDB.GetFoilMeasurementsByBatch(foilBatch.Id));

                            foreach (FoilMeasurementModel foilMeasurement in foilMeasurementModels)
                            {
                                double[] xyn = GetDoubleArray(foilMeasurement.XYNormed);

                                for (int i = 0; i < xynAvg.Length; i++)
                                {
                                    xynAvg[i] += xyn[i];
                                }

                                batchValidCounter++;
                            }

                            if (batchValidCounter == 0)
                                throw new Exception("No measurement in batch");

                            for (int i = 0; i < xynAvg.Length; i++)
                            {
                                xynAvg[i] = xynAvg[i] / batchValidCounter;
                            }

                            foilBatch.XYAvg = GetCSV(xynAvg);

                            foilDB.UpdateFoilBatch(foilBatch);
                        }

                        polarPoints.Add(RectToPolar(CsvToPointArray(foilBatch.XYAvg), true));
                    }

                    // A probe with no batches would have empty channel lists, which the grid
                    // search cannot use; throwing here makes the load return false.
                    if (polarPoints.Count == 0)
                        throw new Exception("No batch in probe");

                    materialFoilProbes.Add(new FoilProbe(foilProbe.Thickness, polarPoints));
                }

                // normalizers is only set by the -1 branch, so loading any other material before
                // the reference ends in the catch and returns false.
                for (int i = 0; i < normalizers.Length; i++)
                {
                    foreach (FoilProbe foilProbe in materialFoilProbes)
                    {
                        normalizers[i].Normalize(foilProbe.GetAmpPhases(i));
                    }
                }

                // A coated material is expected to hold one batch per probe; the remaining coating
                // points are synthesised from the reference curves so both grids have the same
                // shape. They are all added before the material is used.
                if (materialId != foilDB.GetFirstFoilMaterial().Id)
                {
                    // Waits for the filling to finish, so the grid has its full shape before it is
                    // published; an exception raised inside reaches the catch and the load returns
                    // false.
                    Task.Run(() => AddDummyInterpolatedBatches(materialFoilProbes)).Wait();
                }

                // These three fields change together, only after every step above has succeeded;
                // the user correction list starts empty for each new material.
                LoadedMaterialId = materialId;
                loadedFoilProbes = materialFoilProbes;
                userCorrections = new List<double[]>();

                return true;
            }
            catch (Exception)
            {
                // Every failure, including a missing reference load, is reported only as false.
                return false;
            }
        }

        /// <summary>
        /// Extends each probe of a material that has one point per channel. That first point is
        /// placed between two neighbouring reference thickness curves. Each further reference
        /// coating point is then added by interpolating between those two curves with the same pair
        /// of distances. The lists returned by GetAmpPhases belong to the probe, so points are
        /// added to the probes passed in.
        /// </summary>
        public async Task AddDummyInterpolatedBatches(List<FoilProbe> foilProbes)
        {
            foreach (FoilProbe probe in foilProbes)
            {
                for (int i = 0; i < Measurement.channelsNumber; i++)
                {
                    // An empty channel ends the whole method, so this probe and all later ones
                    // keep the points they already had.
                    if (probe.GetAmpPhases(i).Count == 0)
                    {
                        return;
                    }

                    // Only the first point of each channel is used to find the place in the
                    // reference grid.
                    double[] coatingInterpolation = await InterpolateWithCoating(probe.GetAmpPhases(i)[0], referenceFoilProbes, i);

                    // If the point cannot be placed, the method stops here as well, leaving the
                    // remaining channels and probes unfilled.
                    if(coatingInterpolation is null)
                    {
                        return;
                    }

                    // Index 3 is the upper reference probe of the pair found; its predecessor is
                    // the lower one, so it is always at least 1 here.
                    int mindex = (int)coatingInterpolation[3];

                    // Starts at 1 because coating index 0 is the material's own measured point;
                    // the count comes from the upper reference probe of the pair.
                    for (int j = 1; j < referenceFoilProbes[mindex].GetAmpPhases(i).Count; j++)
                    {
                        // X and Y are interpolated separately, each from the same two distances
                        // and the same flag, which is true only when the search returned modRatio
                        // 1.
                        probe.GetAmpPhases(i).Add(
                            new DataPoint(
                                InterpolateDistanceValue(
                                    coatingInterpolation[1],
                                    referenceFoilProbes[mindex - 1].GetAmpPhases(i)[j].X,
                                    coatingInterpolation[2],
                                    referenceFoilProbes[mindex].GetAmpPhases(i)[j].X,
                                    coatingInterpolation[0] == 1),
                            InterpolateDistanceValue(
                            coatingInterpolation[1],
                            referenceFoilProbes[mindex - 1].GetAmpPhases(i)[j].Y,
                            coatingInterpolation[2],
                            referenceFoilProbes[mindex].GetAmpPhases(i)[j].Y,
                            coatingInterpolation[0] == 1)));
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 when fewer than two probes are loaded or any channel cannot be placed in the
        /// grid. It returns NaN when the measurement fails the applicability test or any exception
        /// occurs. Otherwise it returns the filtered mean of the channel estimates.
        /// </summary>
        internal async Task<double> CalculateFoilThickness(Measurement measurement)
        {
            if (loadedFoilProbes == null || loadedFoilProbes.Count < 2)
                return 0;

            try
            {
                System.Drawing.PointF ampFixFreq = measurement.GetIntegralXing();
                System.Drawing.PointF ampFixPhi = measurement.GetAmpFixPhi();

                // Only the Y value of the integral crossing point decides; see
                // IsFoilThicknessApplicable.
                if(!IsFoilThicknessApplicable(ampFixFreq, ampFixPhi))
                    return double.NaN;

                // The measurement is scaled with the reference normalizers so that it is
                // comparable with the normalized grid points.
                DataPoint[] polarPoints = measurement.GetPolarPoints();
                for(int i = 0;  i < normalizers.Length; i++)
                {
                    polarPoints[i] = normalizers[i].Normalize(polarPoints[i]);
                }

                // Range(2, 26) gives channel indices 2 to 27, so channelsNumber must be above 27
                // or GetAmpPhases throws and the result is NaN.
                int[] frequencies = Enumerable.Range(2, 26).ToArray();
                List<double> thicknessFreqs = new List<double>();

                foreach (int frequency in frequencies)
                {
                    double[] coatingInterpolation = await InterpolateWithCoating(polarPoints[frequency], loadedFoilProbes, frequency);

                    // One channel that falls outside the grid makes the whole result 0, not just a
                    // shorter list of estimates.
                    if (coatingInterpolation is null)
                        return 0;

                    int mindex = (int)coatingInterpolation[3];

                    // The thickness is interpolated between the two neighbouring probe thicknesses
                    // using the point's distances to their curve segments.
                    thicknessFreqs.Add(InterpolateDistanceValue(coatingInterpolation[1], 
                        loadedFoilProbes[mindex - 1].Thickness, 
                        coatingInterpolation[2],
                        loadedFoilProbes[mindex].Thickness,
                        coatingInterpolation[0] == 1));
                }

                // Values further than 1.5 standard deviations from the mean are dropped. For
                // example, with a mean of 50 and a deviation of 2, only estimates from 47 to 53
                // are kept. If all estimates are equal the deviation is 0 and all of them are kept.
                const double TOLERANCE = 1.5;
                double average = thicknessFreqs.Average();
                double standardDeviation = MathUtils.GetStandardDeviation(thicknessFreqs.ToArray(), average);

                // The mean is taken only over the estimates kept by the tolerance test.
                return thicknessFreqs.Where(t => Math.Abs(t - average) <= TOLERANCE * standardDeviation).Average();
            }
            catch (Exception)
            {
                return double.NaN;
            }
        }

        /// <summary>
        /// Locates polarPoint in the grid for channel freq: rows are probes (thickness), columns
        /// are coating indices. It returns {modRatio, distance to the lower probe's segment,
        /// distance to the upper probe's segment, upper probe index}, or null when no valid cell is
        /// found. modRatio is 1 for a point inside or beside a cell, and -1 or 0 for some positions
        /// past the first or last probe.
        /// </summary>
        private static async Task<double[]> InterpolateWithCoating(DataPoint polarPoint, List<FoilProbe> foilProbes, int freq)
        {
            int nextIndex = -1;
            int modRatio = 1;
            int nextCoatingIndex = -1;

            // The three result variables are captured by the lambda and read after the await,
            // which guarantees that the search has finished.
            await Task.Run(() =>
            {
                double smallestDistance = -1;
                int lIndex = -1;
                int lCoatingIndex = -1;


                // Checks every cell formed by probes i and i + 1 and coatings j and j + 1; the
                // first cell that contains the point wins.
                for (int i = 0; i < foilProbes.Count -1; i++)
                {
                    int j = 0;

                    for (; j < foilProbes[i].GetAmpPhases(freq).Count - 1; j++)
                    {
                        if (IsPointInQuadrilateral(polarPoint,
                            foilProbes[i].GetAmpPhases(freq)[j],
                            foilProbes[i].GetAmpPhases(freq)[j + 1],
                            foilProbes[i + 1].GetAmpPhases(freq)[j + 1],
                            foilProbes[i + 1].GetAmpPhases(freq)[j]))
                        {
                            nextCoatingIndex = j + 1;
                            nextIndex = i + 1;
                            break;
                        }
                        else if (i == 0 || j == 0)
                        {
                            // While scanning, only border nodes are kept as nearest candidates:
                            // the first probe's points and the first point of each probe. Each
                            // probe's last point is added after the inner loop, and the last
                            // probe's points come after the outer loop.
                            double dist = GetDistanceBetweenPoints(polarPoint, foilProbes[i].GetAmpPhases(freq)[j]);
                            if (dist < smallestDistance || smallestDistance == -1)
                            {
                                smallestDistance = dist;
                                lIndex = i;
                                lCoatingIndex = j;
                            }
                        }
                    }
                    if (nextIndex != -1)
                        break;
                    // Reaching this point means no cell of this row contained the point, so the
                    // last coating node of probe i is also tested as a nearest border node.
                    List<DataPoint> foilProbeAmpPhases = foilProbes[i].GetAmpPhases(freq);
                    double dist1 = GetDistanceBetweenPoints(polarPoint, foilProbeAmpPhases[foilProbeAmpPhases.Count - 1]);
                    if (dist1 < smallestDistance || smallestDistance == -1)
                    {
                        smallestDistance = dist1;
                        lIndex = i;
                        lCoatingIndex = foilProbes[i].GetAmpPhases(freq).Count - 1;
                    }
                }

                // No cell contained the point, so the nearest border node decides the cell
                // instead. The four corners are checked first, then the first and last coating
                // edges, and then the first and last probe edges.
                if (nextIndex == -1)
                {
                    for (int i = 0; i < foilProbes[foilProbes.Count - 1].GetAmpPhases(freq).Count;i++)
                    {
                        double dist1 = GetDistanceBetweenPoints(polarPoint, foilProbes[foilProbes.Count - 1].GetAmpPhases(freq)[i]);
                        if (dist1 < smallestDistance || smallestDistance == -1)
                        {
                            smallestDistance = dist1;
                            lIndex = foilProbes.Count - 1;
                            lCoatingIndex = i;
                        }
                    }

                    // Nearest to the first probe's first node: the cell at (1, 1) is used. A point
                    // that lies outside the two edges given gets modRatio -1.
                    if (lIndex == 0 && lCoatingIndex == 0)
                    {
                        nextCoatingIndex = 1;
                        nextIndex = 1;

                        if (!IsPointBetweenLines(polarPoint, foilProbes[lIndex].GetAmpPhases(freq)[lCoatingIndex], foilProbes[lIndex].GetAmpPhases(freq)[1], foilProbes[1].GetAmpPhases(freq)[lCoatingIndex], foilProbes[1].GetAmpPhases(freq)[1]))
                        {
                            modRatio = -1;
                        }
                    }
                    else if (lIndex == 0 && lCoatingIndex == foilProbes[0].GetAmpPhases(freq).Count - 1)
                    {
                        nextCoatingIndex = lCoatingIndex;
                        nextIndex = 1;

                        if (!IsPointBetweenLines(polarPoint, foilProbes[lIndex].GetAmpPhases(freq)[lCoatingIndex], foilProbes[lIndex].GetAmpPhases(freq)[lCoatingIndex - 1], foilProbes[1].GetAmpPhases(freq)[lCoatingIndex], foilProbes[1].GetAmpPhases(freq)[lCoatingIndex - 1]))
                        {
                            modRatio = -1;
                        }
                    }
                    else if (lIndex == foilProbes.Count - 1 && lCoatingIndex == 0)
                    {
                        nextCoatingIndex = 1;
                        nextIndex = lIndex;

                        if (!IsPointBetweenLines(polarPoint, foilProbes[lIndex].GetAmpPhases(freq)[lCoatingIndex], foilProbes[lIndex].GetAmpPhases(freq)[1], foilProbes[lIndex - 1].GetAmpPhases(freq)[lCoatingIndex], foilProbes[lIndex - 1].GetAmpPhases(freq)[1]))
                        {
                            modRatio = 0;
                        }
                    }
                    else if (lIndex == foilProbes.Count - 1 && lCoatingIndex == foilProbes[0].GetAmpPhases(freq).Count - 1)
                    {
                        nextCoatingIndex = lCoatingIndex;
                        nextIndex = lIndex;

                        if (!IsPointBetweenLines(polarPoint, foilProbes[lIndex].GetAmpPhases(freq)[lCoatingIndex], foilProbes[lIndex].GetAmpPhases(freq)[lCoatingIndex - 1], foilProbes[lIndex - 1].GetAmpPhases(freq)[lCoatingIndex], foilProbes[lIndex - 1].GetAmpPhases(freq)[lCoatingIndex - 1]))
                        {
                            modRatio = 0;
                        }
                    }

                    // Not at a corner: on the first or last coating edge the row is chosen by
                    // testing whether the point lies between the edges of this probe and the next.
                    // modRatio stays 1 in this case.
                    if (nextIndex == -1)
                    {
                        if (lCoatingIndex == 0)
                        {
                            nextCoatingIndex = 1;

                            if (IsPointBetweenLines(polarPoint, foilProbes[lIndex].GetAmpPhases(freq)[lCoatingIndex], foilProbes[lIndex].GetAmpPhases(freq)[lCoatingIndex + 1], foilProbes[lIndex + 1].GetAmpPhases(freq)[lCoatingIndex], foilProbes[lIndex + 1].GetAmpPhases(freq)[lCoatingIndex + 1]))
                            {
                                nextIndex = lIndex + 1;
                            }
                            else
                            {
                                nextIndex = lIndex;
                            }
                        }
                        else if (lCoatingIndex == foilProbes[lIndex].GetAmpPhases(freq).Count - 1)
                        {
                            nextCoatingIndex = lCoatingIndex;

                            if (IsPointBetweenLines(polarPoint, foilProbes[lIndex].GetAmpPhases(freq)[lCoatingIndex], foilProbes[lIndex].GetAmpPhases(freq)[lCoatingIndex - 1], foilProbes[lIndex + 1].GetAmpPhases(freq)[lCoatingIndex], foilProbes[lIndex + 1].GetAmpPhases(freq)[lCoatingIndex - 1]))
                            {
                                nextIndex = lIndex + 1;
                            }
                            else
                            {
                                nextIndex = lIndex;
                            }
                        }
                    }

                    // Still unplaced means the nearest node is mid-edge on the first or last
                    // probe. The row is fixed, and the coating column is lCoatingIndex or the one
                    // after it.
                    if (nextIndex == -1)
                    {
                        if (lIndex == 0)
                        {
                            nextIndex = 1;
                            modRatio = -1;

                            if (IsPointBetweenLines(polarPoint, foilProbes[lIndex].GetAmpPhases(freq)[lCoatingIndex], foilProbes[lIndex].GetAmpPhases(freq)[lCoatingIndex - 1], foilProbes[lIndex + 1].GetAmpPhases(freq)[lCoatingIndex], foilProbes[lIndex + 1].GetAmpPhases(freq)[lCoatingIndex - 1]))
                            {
                                nextCoatingIndex = lCoatingIndex;
                            }
                            else
                            {
                                nextCoatingIndex = lCoatingIndex + 1;
                            }
                        }
                        else if (lIndex == foilProbes.Count - 1)
                        {
                            nextIndex = lIndex;
                            modRatio = 0;

                            if (IsPointBetweenLines(polarPoint, foilProbes[lIndex].GetAmpPhases(freq)[lCoatingIndex], foilProbes[lIndex].GetAmpPhases(freq)[lCoatingIndex - 1], foilProbes[lIndex - 1].GetAmpPhases(freq)[lCoatingIndex], foilProbes[lIndex - 1].GetAmpPhases(freq)[lCoatingIndex - 1]))
                            {
                                nextCoatingIndex = lCoatingIndex;
                            }
                            else
                            {
                                nextCoatingIndex = lCoatingIndex + 1;
                            }
                        }
                    }
                }
            });

            // Rejects results outside the grid, including the unset -1. The coating bound uses the
            // first probe's point count, so every probe is expected to have the same number of
            // points for this channel.
            if (nextIndex <= 0 || nextCoatingIndex <= 0 || nextIndex >= foilProbes.Count || nextCoatingIndex >= foilProbes[0].GetAmpPhases(freq).Count)
                return null;

                // Distance from the point to the lower probe's segment between the chosen coating
                // indices.
                double distance1 = GetDistancePointToSegment(
                    polarPoint.X,
                    polarPoint.Y,
                    foilProbes[nextIndex - 1].GetAmpPhases(freq)[nextCoatingIndex - 1].X,
                    foilProbes[nextIndex - 1].GetAmpPhases(freq)[nextCoatingIndex - 1].Y,
                    foilProbes[nextIndex - 1].GetAmpPhases(freq)[nextCoatingIndex].X,
                    foilProbes[nextIndex - 1].GetAmpPhases(freq)[nextCoatingIndex].Y
                    );

                double distance2 = GetDistancePointToSegment(
                    polarPoint.X,
                    polarPoint.Y,
                    foilProbes[nextIndex].GetAmpPhases(freq)[nextCoatingIndex - 1].X,
                    foilProbes[nextIndex].GetAmpPhases(freq)[nextCoatingIndex - 1].Y,
                    foilProbes[nextIndex].GetAmpPhases(freq)[nextCoatingIndex].X,
                    foilProbes[nextIndex].GetAmpPhases(freq)[nextCoatingIndex].Y
                    );

                // nextCoatingIndex is not returned; callers reuse only the probe index together
                // with the coating index they iterate themselves.
                return new double[] { modRatio, distance1, distance2, nextIndex };
        }

        /// <summary>
        /// Returns true only when the Y value of the first point is above 100000; the second point
        /// is not read.
        /// </summary>
        private bool IsFoilThicknessApplicable(System.Drawing.PointF ampFixFreq, System.Drawing.PointF ampFixPhi)
        {
            if (ampFixFreq.Y > 100000)
                return true;
            return false;
        }
    }

    /// <summary>
    /// One calibration thickness with its points for every channel.
    /// </summary>
    public class FoilProbe
    {
        public double Thickness { get; private set; }
        /// <summary>
        /// Indexed by channel; each list's index is the coating index, and lists are returned live
        /// to callers.
        /// </summary>
        private readonly List<DataPoint>[] AmpPhases;

        /// <summary>
        /// Transposes the input: entry j of ampPhases is batch j, indexed by channel, so each of
        /// its arrays needs at least channelsNumber points.
        /// </summary>
        internal FoilProbe(double thickness, List<DataPoint[]> ampPhases)
        {
            Thickness = thickness;

            AmpPhases = new List<DataPoint>[Measurement.channelsNumber];

            for (int i = 0; i < AmpPhases.Length; i++)
            {
                AmpPhases[i] = new List<DataPoint>();

                for(int j = 0; j < ampPhases.Count; j++)
                {
                    AmpPhases[i].Add(ampPhases[j][i]);
                }
            }
        }

        /// <summary>
        /// Stores the given array itself without copying, so later changes to those lists are
        /// visible through this probe.
        /// </summary>
        public FoilProbe(double thickness, List<DataPoint>[] ampPhases)
        {
            Thickness = thickness;
            AmpPhases = ampPhases;
        }

        /// <summary>
        /// Returns the stored list, not a copy, so adding to it changes the probe.
        /// </summary>
        public List<DataPoint> GetAmpPhases(int freq)
        {
            return AmpPhases[freq];
        }
    }
}
