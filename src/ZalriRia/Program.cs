/*
 * Starts the desktop application. It configures Windows Forms, registers the adapter factories,
 * and loads the localizer, which it hands to the prettifier and the report controls. It then
 * prepares report styles, fonts and image loading. Finally it opens the main report form with an
 * optional path taken from the command line. Registration and set-up run before the Resolve call
 * and before the form is created, because both look up the registered factories.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Dalleno.Adapters;
using Dalleno.Adapters.Bulk.IO;
using Dalleno.Adapters.Bulk.MigraDoc;
using Dalleno.Adapters.Bulk.WindowsForms;
using Dalleno.Adapters.Drawing.IO;
using Dalleno.Adapters.Drawing.MigraDoc;
using Dalleno.Adapters.Drawing.WindowsForms;
using Dalleno.Adapters.OxyPlot.Drawing;
using Dalleno.Adapters.OxyPlot.IO;
using Dalleno.Adapters.OxyPlot.WindowsForms;
using Dalleno.Adapters.S9aReport.IO;
using Dalleno.Adapters.S9aReport.MigraDoc;
using Dalleno.Adapters.S9aReport.OxyPlot;
using Dalleno.Adapters.S9aReport.OxyPlotWindowsForms;
using Dalleno.Adapters.S9aReport.WindowsForms;
using Dalleno.Helpers.MigraDoc;
using Dalleno.Helpers.S9a;
using Dalleno.Helpers.WindowsForms;
using Dalleno.ZalriRia.Dependencies.Dalleno.Helpers;
using Dalleno.ZalriRia.Dependencies.Dalleno.Helpers.MigraDoc;
using Dalleno.ZalriRia.Dependencies.Dalleno.Helpers.WindowsForms;
using Dalleno.ZalriRia.Properties;
using PdfSharpCore.Fonts;
using Dalleno.Adapters.MigraDoc.IO;
using Dalleno.Adapters.IO.MigraDoc;

namespace Dalleno.ZalriRia
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            // This must run before the first window is created; Windows Forms throws otherwise.
            Application.SetCompatibleTextRenderingDefault(false);
            // Exceptions thrown on the UI thread are routed through Application.ThreadException
            // instead of going straight to the app domain's unhandled-exception path.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

            // This must come before the Resolve call below and before the form, which both look up
            // these factories.
            RegisterAdapters();

            // The language comes from the saved settings; both folder arguments are the
            // executable's directory.
            var localizer =
                new Localization.LngLocalizer(AppDomain.CurrentDomain.BaseDirectory,
                    AppDomain.CurrentDomain.BaseDirectory)
                {
                    Language = Settings.Default.Language
                };
            // Both the prettifier and the report controls get the same localizer before any report
            // text is produced.
            S9aPrettify.Localize(localizer);
            S9aReportRootControl.Localize(localizer);

            SetUpReports();

            // The first command-line argument, or null when the program starts without arguments.
            var path = args.FirstOrDefault();

            var applicationTitle = localizer.GetText("APPLICATION_TITLE", "ZalriRia");
            var icon = Resources.zalriria_udk_icon;
            // The help control is built by whichever factory was registered for the logo
            // resource's type and Control.
            var helpControl = AdapterResolver.Resolve<Control>(Resources.ZalriRiaLogo);
            
            
            FileAssociations.EnsureAssociationsSet();

            // Blocks until the main form closes.
            Application.Run(new S9aReportRootForm(path, localizer, applicationTitle, icon, helpControl));
        }

        /// <summary>
        /// Each call adds the factories of one source/target family to AdapterResolver; Main runs
        /// this before any Resolve call.
        /// </summary>
        internal static void RegisterAdapters()
        {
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
        }

        /// <summary>
        /// The report's styles, the fonts and the image reader that the PDF needs.
        /// </summary>
        internal static void SetUpReports()
        {
            GlobalStyles.SizeHeadingsExponential(highestMult: 36.0);
            GlobalStyles.BoldHeadings();

            // The resolver must be set before PdfSharpCore looks up any font for the PDF.
            GlobalFontSettings.FontResolver = EZFontResolver.Get;
            EZFontResolver.Get.AddSystemFont();
            // Report images are read through ImageSharp.
            MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes.ImageSource.ImageSourceImpl =
                new PdfSharpCore.Utils.ImageSharpImageSource<SixLabors.ImageSharp.PixelFormats.Rgba32>();
        }
    }
}
