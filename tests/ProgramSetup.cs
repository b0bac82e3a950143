using Dalleno.Adapters.Bulk.IO;
using Dalleno.Adapters.Bulk.MigraDoc;
using Dalleno.Adapters.Bulk.WindowsForms;
using Dalleno.Adapters.Drawing.IO;
using Dalleno.Adapters.Drawing.MigraDoc;
using Dalleno.Adapters.Drawing.WindowsForms;
using Dalleno.Adapters.IO.MigraDoc;
using Dalleno.Adapters.MigraDoc.IO;
using Dalleno.Adapters.OxyPlot.Drawing;
using Dalleno.Adapters.OxyPlot.IO;
using Dalleno.Adapters.OxyPlot.WindowsForms;
using Dalleno.Adapters.S9aReport.IO;
using Dalleno.Adapters.S9aReport.MigraDoc;
using Dalleno.Adapters.S9aReport.OxyPlot;
using Dalleno.Adapters.S9aReport.OxyPlotWindowsForms;
using Dalleno.Adapters.S9aReport.WindowsForms;
using Dalleno.Helpers.MigraDoc;
using Dalleno.ZalriRia.Dependencies.Dalleno.Helpers.MigraDoc;
using PdfSharpCore.Fonts;

namespace ZalriRia.Tests
{
    /// <summary>
    /// The start-up Program.Main does before a file opens (adapters, PDF styles, fonts and the
    /// image reader), done once per test run; besides TestData's folder and localization.
    /// </summary>
    public static class ProgramSetup
    {
        static ProgramSetup()
        {
            TestData.Init();

            DrawingWindowsFormsAdapter.Register();
            DrawingMigraDocAdapter.Register();
            DrawingIOAdapter.Register();

            BulkIOAdapter.Register();
            BulkWindowsFormsAdapter.Register();
            BulkMigraDocAdapter.Register();

            S9aReportStreamAdapter.Register();
            S9aReportWindowsFormsAdapter.Register();
            S9aReportOxyPlotAdapter.Register();
            S9aReportOxyPlotWindowsFormsAdapter.Register();

            S9aReportMigraDocAdapter.Register();

            OxyPlotStreamAdapter.Register();
            OxyPlotDrawingAdapter.Register();
            OxyPlotWindowsFormsAdapter.Register();

            MigraDocStreamAdapter.Register();
            StreamMigraDocAdapter.Register();

            GlobalStyles.SizeHeadingsExponential(highestMult: 36.0);
            GlobalStyles.BoldHeadings();

            GlobalFontSettings.FontResolver = EZFontResolver.Get;
            EZFontResolver.Get.AddSystemFont();
            MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes.ImageSource.ImageSourceImpl =
                new PdfSharpCore.Utils.ImageSharpImageSource<SixLabors.ImageSharp.PixelFormats.Rgba32>();
        }

        public static void Init() { }
    }
}
