/*
 * Registers with AdapterResolver two factories that turn an S9aReportTest into an OxyPlot
 * PlotModel or into a list of axes. Also defines PlotData, a named, growing list of points.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dalleno.Adapters.S9aReport.OxyPlot
{
    public class PlotData
    {
        public List<global::OxyPlot.DataPoint> Points;
        public string Name;

        public PlotData(string name)
        {
            Points = new List<global::OxyPlot.DataPoint>();
            Name = name;
        }

        public void AddPoint(global::OxyPlot.DataPoint point)
        {
            Points.Add(point);
        }

        /// <summary>
        /// Points.Last() throws on an empty list, so AddPoint must have been called at least once.
        /// </summary>
        public global::OxyPlot.DataPoint GetLastPoint()
        {
            return Points.Last();
        }
    }

    public static class S9aReportOxyPlotAdapter
    {
        public static void Register()
        {
            AdapterResolver.Register<Dalleno.S9aReport.S9aReportTest, global::OxyPlot.PlotModel>(( test  , hintList ) => new S9aReportTestPlotModel(test, hintList ), null);
            AdapterResolver.Register<Dalleno.S9aReport.S9aReportTest, IList<global::OxyPlot.Axes.Axis>>(( test , hintList ) => new S9aReportTestAxisList(test, hintList ), null);
        }
    }
}
