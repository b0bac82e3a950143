/*
 * Registers a factory that builds an S9aReportTestGraphControl as the Windows Forms Control for an
 * S9aReportTest, tagged with the hints "Graph" and "Edit".
 */
using System.Windows.Forms;
using Dalleno.Helpers.CSharp;
using Dalleno.Helpers.S9a;
using Dalleno.Helpers.WindowsForms;
using OxyPlot.Axes;

namespace Dalleno.Adapters.S9aReport.OxyPlotWindowsForms
{
    public static class S9aReportOxyPlotWindowsFormsAdapter
    {
        public static void Register()
        {
            AdapterResolver.Register<Dalleno.S9aReport.S9aReportTest, Control>((test, hintList) => new S9aReportTestGraphControl(test, hintList), new[] { "Graph", "Edit" });
        }
    }
}
