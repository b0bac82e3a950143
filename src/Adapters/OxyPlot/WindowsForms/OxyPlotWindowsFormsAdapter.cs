/*
 * Registers a "Graph" converter from an OxyPlot PlotModel to a WindowsForms Control. Its factory
 * takes the caller's hint list and hands it to each new PlotModelGraphControl.
 */
using global::OxyPlot;
using global::OxyPlot.WindowsForms;
using Dalleno.Adapters.OxyPlot.WindowsForms;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Dalleno.Adapters.OxyPlot.WindowsForms
{
    public static class OxyPlotWindowsFormsAdapter
    {
        public static void Register()
        {
            AdapterResolver.Register<PlotModel, Control>((PlotModel plotModel, IList<string> hintList) =>
            {
                return new PlotModelGraphControl(plotModel, hintList);
            }, 
            new[] { "Graph" });
        }
    }
}
