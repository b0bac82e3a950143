/*
 * Finds, over a range of currents, which curve in a list trips first and builds plot points from
 * it. GetFinalCurve samples 1000 currents, picks a winning curve index at each under rules that
 * depend on list order, records (current, time in ms) points and sets each winner's inUse flag.
 * GetFastestPoint calls GetFinalCurve first only for those inUse flags, then reads trip times at
 * the requested currents and formats one value with a prettified unit, or a prettified no-trip
 * text. The inUse flags on the shared curve objects carry state from the first method to the
 * second.
 */
namespace Dalleno.ZalriRia.Dependencies.Dalleno.Helpers
{
    using global::OxyPlot;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// None makes GetPoint return null, so a curve of that type never yields a point.
    /// </summary>
    public enum ReferenceCurveType
    {
        IEC_A_Inverse,
        IEC_B_Very_Inverse,
        IEC_C_Extremely_Inverse,
        IEC_D_IEEE_Moderately_Inverse,
        IEC_E_IEEE_Very_Inverse,
        IEC_F_IEEE_Extremely_Inverse,
        Definite_Time,
        Definite_Time_Under,
        Definite_Time_Over,
        None
    }

    public class ReferenceCurveHelper
    {
        /// <summary>
        /// values are currents in the same unit as i_set; minValue and maxValue set the sweep
        /// GetFinalCurve uses to mark curves in use.
        /// </summary>
        public static string GetFastestPoint(List<double> values, List<ReferenceCurve> curves, bool expertMode, double minValue, double maxValue)
        {
            double minTime = double.MaxValue;
            // The returned points are discarded; only the inUse flags set on the curves matter
            // here.
            GetFinalCurve(ref curves, expertMode, minValue, maxValue);
            foreach (double current in values)
            {
                // Expert mode keeps the smallest time over every curve and every current; it
                // compares the unrounded time but stores the rounded one.
                if (expertMode)
                {
                    foreach (var curve in curves)
                    {
                        var point = curve.GetPoint(current);
                        if (point != null && minTime > point.Time)
                        {
                            minTime = Math.Round(point.Time);
                        }
                    }
                }
                else
                {
                    // Here minTime is overwritten rather than minimised, so the result is the time
                    // of the last qualifying curve in loop order.
                    for (int i = 0; i < curves.Count(); i++)
                    {
                        // Any exception from a curve is swallowed and that curve is skipped for
                        // this current.
                        try
                        {
                            var point = curves[i].GetPoint(current);
                            if (point != null)
                            {
                                double time = point.Time;
                                // A curve qualifies when the sweep marked it in use and the
                                // current reaches its i_set, or, for an under curve whether in use
                                // or not, when the current is at or below i_set.
                                if ((curves[i].inUse && curves[i].i_set <= current && curves[i].type != ReferenceCurveType.Definite_Time_Under) ||
                                    (curves[i].type == ReferenceCurveType.Definite_Time_Under && curves[i].i_set >= current))
                                {
                                    minTime = Math.Round(time);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            // MaxValue survives only when no curve ever qualified.
            if (minTime == double.MaxValue)
                return global::Dalleno.Helpers.S9a.S9aPrettify.Prettify("No_trip");
            else
                return minTime.ToString() + " " + global::Dalleno.Helpers.S9a.S9aPrettify.Prettify("UNIT_TIME");
        }

        /// <summary>
        /// With an empty list no sample finds a winner, and the result is an empty list.
        /// </summary>
        public static List<DataPoint> GetFinalCurve(ref List<ReferenceCurve> Curves, bool expertMode, double minValue, double MaxValue)
        {
            int steps = 1000;

            for (int i = 0; i < Curves.Count(); i++)
            {
                // Flags are cleared so they show only curves that win during this sweep.
                Curves[i].inUse = false;
            }

            List<DataPoint> returnList = new List<DataPoint>();
            // The winning index carries over between samples: unless expertMode, non-under curves
            // below it are skipped, so the plot moves forward through the list. Under curves at
            // any index are still checked.
            int biggestInUse = 0;
            // Also kept across samples, so a candidate must beat the last winning time; 0 stands
            // for no time yet.
            double previousSmallest = 0;

            double intervalLength = MaxValue - minValue;
            for (int t = (1); t <= steps; t++)
            {
                bool foundNewSmallest = false;
                // Samples start one step above minValue and end at MaxValue; minValue 0 and
                // MaxValue 10 give 0.01, 0.02, … 10.
                double current = minValue + (intervalLength / steps) * t;

                for (int n = 0; n < Curves.Count(); n++)
                {
                    if ((n >= biggestInUse
                        || (Curves[n].type == ReferenceCurveType.Definite_Time_Under && !(n > biggestInUse))) || expertMode)
                    {
                        if (Curves[n].type == ReferenceCurveType.Definite_Time_Under && Curves[n].GetPoint(current) != null)
                        {
                            double newTime = Curves[n].GetPoint(current).Time;
                            // An under curve is taken only if it is first or the previous curve's
                            // i_set lies above this current, and its time does not exceed the last
                            // winner's.
                            if ((n == 0 || ((n > 0 && Curves[n - 1].i_set > current))) && ((previousSmallest >= newTime) || n == 0 || previousSmallest == 0))
                            {
                                // On an equal nonzero time, biggestInUse keeps the earlier winner
                                // and only the time is stored, if that winner has a point here.
                                if (previousSmallest == newTime && newTime != 0 && Curves[biggestInUse].GetPoint(current) != null)
                                {
                                    previousSmallest = newTime;
                                    foundNewSmallest = true;
                                }
                                else
                                {
                                    previousSmallest = newTime;
                                    biggestInUse = n;
                                    foundNewSmallest = true;
                                }
                            }
                        }
                        else if (Curves[n].GetPoint(current) != null)
                        {
                            double newTime = Curves[n].GetPoint(current).Time;
                            // Curve 0, when checked, is accepted whatever previousSmallest holds.
                            if (previousSmallest >= newTime || n == 0 || previousSmallest == 0)
                            {
                                // Inverse curves already return at least MinTime, so this mainly
                                // rejects a definite-time point whose DefTime in ms is below
                                // MinTime.
                                if (Curves[n].MinTime <= newTime)
                                {
                                    if (previousSmallest == newTime && newTime != 0 && Curves[biggestInUse].GetPoint(current) != null)
                                    {
                                        previousSmallest = newTime;
                                        foundNewSmallest = true;
                                    }
                                    else
                                    {
                                        previousSmallest = newTime;
                                        biggestInUse = n;
                                        foundNewSmallest = true;
                                    }
                                }
                            }
                        }
                    }
                }

                if (foundNewSmallest)
                {
                    // The first time a later definite-time stage wins, a point from the nearest
                    // earlier in-use curve that has one at the same current is added first. The
                    // plot then shows a vertical step rather than a slanted line.
                    if (Curves[biggestInUse].type == ReferenceCurveType.Definite_Time && biggestInUse > 0 && !Curves[biggestInUse].inUse)
                    {
                        // n starts at 0, so the new winner itself is checked first; it is not in
                        // use yet, so the search falls through to earlier in-use curves.
                        for (int n = 0; n <= biggestInUse; n++)
                        {
                            if (Curves[biggestInUse - n].inUse && Curves[biggestInUse - n].GetPoint(current) != null)
                            {
                                double time = Curves[biggestInUse - n].GetPoint(current).Time;
                                // Dividing by 1000 undoes GetPoint's scaling, so the x axis is in
                                // input current units.
                                double currentd = Curves[biggestInUse - n].GetPoint(current).Current / 1000.0;
                                returnList.Add(new DataPoint(currentd, time));
                                break;
                            }
                        }
                    }


                    // biggestInUse always has a point here: it is set only from a curve whose
                    // GetPoint was non-null, and the tie case checks the kept index first.
                    double calcTime = Curves[biggestInUse].GetPoint(current).Time;
                    double calcCurrent = Curves[biggestInUse].GetPoint(current).Current / 1000.0;
                    returnList.Add(new DataPoint(calcCurrent, calcTime));
                    // Marks the winner so the step check above and GetFastestPoint see it.
                    Curves[biggestInUse].inUse = true;
                }
            }
            return returnList;
        }
    }
}
