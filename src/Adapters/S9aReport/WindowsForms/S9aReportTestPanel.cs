using Dalleno.Bulk;
using Dalleno.Helpers.CSharp;
using Dalleno.Helpers.S9a;
using Dalleno.Helpers.WindowsForms;
using System.Collections.Generic;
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

            var graphHints = GraphInstruments.Contains((string)test.Bulk["INSTRUMENT"]) ? GraphHints(test.Bulk) : null;
            if (graphHints != null)
            {
                var graph = AdapterResolver.Resolve<Control>(test, new[] { "Graph", "Edit" }.Concat(graphHints).ToList());
                graph.Size = new System.Drawing.Size(600, 400);
                this.Controls.Add(graph);
            }
        }

        /// <summary>
        /// The hints the report's graphs are made with (S9aReportTestDocumentObject): for MAIN and
        /// PR_F the generators whose values differ between the records and the quantity that
        /// differs, and no graph when none does; for RAMP the ramped quantity and "U" when a
        /// voltage ramps; for IMPE every mode and fault type, so that one graph shows them all.
        /// </summary>
        private static IList<string> GraphHints(BulkItem test)
        {
            switch ((string)test["INSTRUMENT"])
            {
                case "MAIN":
                case "PR_F":
                    var records = test["RESULT"].All("RECORD");
                    if (!records.All(record => record.Exists("GENERATORS")))
                        return null;
                    var varied = (from quantity in new[] { "AMPLITUDE", "PHASE", "FREQUENCY" }
                                  from generators in records.SelectMany(record => record["GENERATORS"]).GroupBy(generator => generator["NAME"].Value)
                                  where generators.Select(generator => generator[quantity].Value).Distinct().Count() > 1
                                  select new { Quantity = quantity, Name = generators.Key }).ToList();
                    return varied.Any() ? varied.Select(v => v.Name).Concat(varied.Select(v => v.Quantity)).Distinct().ToList() : null;
                case "RAMP":
                    var ramps = test["SETTINGS"]["STATE", 0]["GENERATORS"].SelectMany(generator => generator.Where(item => item.Name.EndsWith("_RAMP")).Select(item => new { Quantity = item.Name.Replace("_RAMP", ""), Name = generator["NAME"].Value })).ToList();
                    return ramps.Select(ramp => ramp.Quantity).Concat(ramps.Where(ramp => ramp.Name.Contains("U")).Select(ramp => "U")).Distinct().ToList();
                case "IMPE":
                    return S9aMeta.ImpedanceModeList.Concat(S9aMeta.ImpedanceFaultTypeList).ToList();
                default:
                    return new string[0];
            }
        }
    }
}
