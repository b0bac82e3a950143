/*
 * Registers a "Graph" converter from an OxyPlot PlotModel to a System.Drawing Image, rendered by
 * PlotModelGraphImage.
 */
using OxyPlot;
using System.Drawing;

namespace Dalleno.Adapters.OxyPlot.Drawing
{
    public static class OxyPlotDrawingAdapter
    {
        public static void Register()
        {
            AdapterResolver.Register<PlotModel, Image>((PlotModel plotModel) =>
            {
                return PlotModelGraphImage.Create(plotModel);
            },
            new[] { "Graph" });
        }
    }
}
