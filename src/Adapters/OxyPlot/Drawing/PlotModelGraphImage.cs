/*
 * Renders a PlotModel to a bitmap through the WindowsForms PngExporter and returns it as an Image.
 */
using OxyPlot;
using OxyPlot.WindowsForms;
using System.Drawing;

namespace Dalleno.Adapters.OxyPlot.Drawing
{
    public static class PlotModelGraphImage
    {
        public static Image Create(PlotModel plotModel)
        {
            return new PngExporter().ExportToBitmap(plotModel);
        }
    }
}
