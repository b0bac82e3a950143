using System.Linq;
using System.IO;
using OxyPlot;
using Dalleno.Adapters;

namespace Dalleno.Adapters.OxyPlot.IO
{
  public class PlotModelGraphSvgStream : MemoryStream
  {
    public PlotModelGraphSvgStream(PlotModel plotModel)
    {
      var exporter = new SvgExporter();
      using (var ms = new MemoryStream())
      {
        exporter.Export(plotModel, ms);
        byte[] data = ms.ToArray();
        // Bytes are copied into this stream so callers get a readable stream independent of the
        // exporter's buffer.
        Write(data, 0, data.Length);
      }
      // Rewinds so consumers such as CopyTo read from the first byte.
      Position = 0;
    }
  }

  public static class OxyPlotStreamAdapter
  {
    public static void Register()
    {
      // Each exporter is looked up by the hint pair "Graph" plus a format; the graph control asks
      // for "Png" and "Svg". "Png" is served by the image adapters, a plot to an Image ("Graph")
      // and an Image to a stream ("Png").
      AdapterResolver.Register<PlotModel, Stream>((plotModel) => new PlotModelGraphPdfStream(plotModel),
        new[] { "Graph", "Pdf" });
      AdapterResolver.Register<PlotModel, Stream>((plotModel) => new PlotModelGraphSvgStream(plotModel),
        new[] { "Graph", "Svg" });
    }
  }

  public class PlotModelGraphPdfStream : MemoryStream
  {
    public PlotModelGraphPdfStream(PlotModel plotModel)
    {
      var exporter = new PdfExporter();
      using (var ms = new MemoryStream())
      {
        exporter.Export(plotModel, ms);
        byte[] data = ms.ToArray();
        Write(data, 0, data.Length);
      }
      Position = 0;
    }
  }
}
