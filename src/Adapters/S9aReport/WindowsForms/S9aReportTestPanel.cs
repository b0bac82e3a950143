using Dalleno.Helpers.CSharp;
using Dalleno.Helpers.S9a;
using Dalleno.Helpers.WindowsForms;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Dalleno.Adapters.S9aReport.WindowsForms
{
    /// <summary>
    /// Inspects and edits one test: its name and comments, its include flags and page break, its
    /// data, and its graph where the instrument has one.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    public class S9aReportTestPanel : global::Dalleno.Helpers.WindowsForms.SlimLayoutPanel
    {
        private static readonly string[] GraphInstruments = { "MAIN", "PR_F", "RAMP", "CT_M", "IMPE" };

        public S9aReportTestPanel(Dalleno.S9aReport.S9aReportTest test)
        {
            this.ColumnCount(1);
            this.Controls.Add(new LabeledValueControl(new RefRead<string>("Name"), "Value", test, "Name", true, false).SizeAuto(120).FontSizeMult(2));
            this.Controls.Add(new LabeledValueControl(new RefRead<string>("Comments"), "Value", test, "Comments", true, false).SizeAuto(120));

            foreach (var flag in new[] { "IncludeSettings", "IncludeResult", "IncludeGraph", "IncludeTimeStamp", "IncludeReference", "PageBreak" })
            {
                var flagBox = new CheckBox().SizeAuto();
                flagBox.Text = S9aPrettify.Prettify(Regex.Replace(flag, "(?<=.)([A-Z])", "_$1"));
                Binder.Bind<bool>(test, flag, flagBox, "Checked", true);
                this.Controls.Add(flagBox);
            }

            this.Controls.Add(AdapterResolver.Resolve<Control>(test.Bulk).SizeAuto(0));

            if (GraphInstruments.Contains((string)test.Bulk["INSTRUMENT"]))
            {
                var graph = AdapterResolver.Resolve<Control>(test, new[] { "Graph", "Edit" });
                graph.Size = new System.Drawing.Size(600, 400);
                this.Controls.Add(graph);
            }
        }
    }
}
