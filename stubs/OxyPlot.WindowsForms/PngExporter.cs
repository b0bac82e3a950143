// Stand-in for OxyPlot.WindowsForms (not served here): only the members this program calls.
// Renders through OxyPlot.SkiaSharp's PngExporter and turns the PNG into a System.Drawing.Bitmap.
using System.Drawing;
using System.IO;

namespace OxyPlot.WindowsForms
{
    public class PngExporter
    {
        public int Width { get; set; } = 600;

        public int Height { get; set; } = 400;

        public Bitmap ExportToBitmap(IPlotModel model)
        {
            using (var stream = new MemoryStream())
            {
                new OxyPlot.SkiaSharp.PngExporter { Width = Width, Height = Height }.Export(model, stream);
                stream.Position = 0;
                // GDI+ keeps reading from the stream a Bitmap was made from, so the pixels are
                // copied into a bitmap of its own before the stream goes.
                using (var decoded = new Bitmap(stream))
                    return new Bitmap(decoded);
            }
        }
    }
}
