/*
 * Builds the MigraDoc content for one report test and appends it to a Section. The public
 * constructor is the only entry point; the static helpers either add content to the section they
 * receive or return a settings table for the constructor to add. The constructor writes a header
 * block. When results are included, it then adds a result table, optional timer, VAM and event
 * tables, and an instrument-specific graph chosen from the INSTRUMENT value. When settings are
 * included, it adds an instrument-specific settings table. Most tables and images come from
 * AdapterResolver, applied to BulkItem nodes of test.Bulk, with string keys selecting the
 * rendering. A handler turns a few known exception kinds into red text in the section instead of
 * letting them escape.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using Dalleno.Adapters.Bulk.MigraDoc;
using Dalleno.Bulk;
using Dalleno.Helpers.CSharp;
using Dalleno.Helpers.MigraDoc;
using Dalleno.Helpers.S9a;
using Dalleno.Helpers;
using Dalleno.S9aReport;
using Dalleno.ZalriRia.Dependencies.Dalleno.Helpers;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using PdfSharpCore;
using PdfSharpCore.Drawing;
using PdfSharpCore.Drawing.BarCodes;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using Image = MigraDocCore.DocumentObjectModel.Shapes.Image;
using Table = MigraDocCore.DocumentObjectModel.Tables.Table;
using Unit = MigraDocCore.DocumentObjectModel.Unit;
using ImageFormat = System.Drawing.Imaging.ImageFormat;

namespace Dalleno.Adapters.S9aReport.MigraDoc
{
    /// <summary>
    /// Document/Documentation adapters.
    /// </summary>
    public class S9aReportTestDocumentObject
    {
        /// <summary>
        /// Fills the result ct magnetization.
        /// </summary>
        /// <param name="layoutTable">The layout table.</param>
        /// <param name="test">The test.</param>
        /// <param name="hintList">The hint list.</param>
        /// <param name="section"></param>
        private static void FillResultCtMagnetization(Table layoutTable, S9aReportTest test, IList<string> hintList, Section section)
        {
            // Without IncludeGraph nothing is produced. All output of this helper goes straight
            // into section.
            if (test.IncludeGraph)
            {
                BulkItem item = test.Bulk;

                // Preview takes precedence over Export. With neither hint present the key is the
                // empty string.
                var hint = hintList.Contains("Preview") ? "Png" 
                    : hintList.Contains("Export") ? "Pdf" : "";
                // Export is also rendered as Png, so the key ends up either "Png" or empty. For
                // example, hintList {"Export"} yields "Pdf" and then "Png".
                if(hint == "Pdf")
                    hint = "Png";

                {
                    // A 15 cm column holds the graph and a 2 cm column holds the optional sample
                    // table next to it.
                    section.Add(new SlimLayoutSpacingTable());
                    var graphTable = new Table();
                    graphTable.AddColumn(Unit.FromCentimeter(15));
                    graphTable.AddColumn(Unit.FromCentimeter(2));
                    section.Add(graphTable);
                    var graphRow = new CenteringRow(false, false);
                    graphTable.Rows.Add(graphRow);
                    // The keys "Graph" plus the format hint select the image rendering for this
                    // test.
                    var graph = AdapterResolver.Resolve<Image>(test, new[] { "Graph", hint });
                    graphRow.Cells[0].Elements.Add(graph);
                    graphRow.Height = Unit.FromCentimeter(9);
                    // SAMPLES must both exist and have at least one child before a value table is
                    // built beside the graph.
                    if (item["RESULT"]["RECORD"].Exists("SAMPLES") && item["RESULT"]["RECORD"]["SAMPLES"].Any())
                    {
                        // The resolved object is cast to Table, so an adapter returning any other
                        // DocumentObject type makes this throw InvalidCastException.
                        Table valueTable = (Table) AdapterResolver.Resolve<DocumentObject>(item["RESULT"]["RECORD"]["SAMPLES"], new[] { "Table" });
                        // Tables with more than seven columns are stretched to 18 cm; the same
                        // rule is repeated for most tables in this class.
                        if (valueTable.Columns.Count > 7) valueTable.SetWidth(Unit.FromCentimeter(18));
                        graphRow.Cells[1].Elements.Add(valueTable);

                        // A new Document is created only to read MigraDoc's default page setup.
                        // The graph takes the usable width left after both margins and the value
                        // table's width. For example, a 21 cm page with 2.5 cm margins and a 4 cm
                        // table leaves 12 cm.
                        var document = new Document();
                        var setup = document.DefaultPageSetup;
                        graph.Width = setup.PageWidth - setup.LeftMargin - valueTable.WidthAuto() - setup.RightMargin;
                    }
                }
            }
        }

        /// <summary>
        /// Fills the result idmt.
        /// </summary>
        /// <param name="section">The section.</param>
        /// <param name="test">The test.</param>
        /// <param name="hintList">The hint list.</param>
        private static void FillResultIDMT(Section section, S9aReportTest test, IList<string> hintList)
        {
            // A graph is considered only when the first RECORD has GENERATORS and the test asks
            // for graphs.
            if (test.Bulk["RESULT"].Exists("RECORD", 0) && test.Bulk["RESULT"]["RECORD", 0].Exists("GENERATORS") && test.IncludeGraph)
            {
                BulkItem item = test.Bulk;
                var hint = hintList.Contains("Preview") ? "Png"
                    : hintList.Contains("Export") ? "Pdf" : "";
                if (hint == "Pdf")
                    hint = "Png";

                // The key list starts with "Graph" and the hint. Varying quantities and generator
                // names are appended later so the image adapter knows what to plot.
                List<string> imageKeys = new List<string> { "Graph", hint };
                
                // The positions of types and modes match: index 0 is AMPLITUDE, 1 is PHASE and 2
                // is FREQUENCY.
                List<string> types = new List<string> { "AMPLITUDE", "PHASE", "FREQUENCY" };
                bool[] modes = new bool[3];
                List<string> allTypes = new List<string>();
                string usedSetting = "";

                //check if whole i-curve is used
                foreach (BulkItem content in test.Bulk["RESULT"].ItemList)
                {
                    // Collects the generator names of this child. The spread of each name is then
                    // measured over every RESULT child, not only this one.
                    IEnumerable<string> typeModes = content["GENERATORS"].Select(g => g["NAME"].Value);
                    foreach (string mode in types)
                    {
                        foreach (string type in typeModes)
                        {
                            // For one generator name and one quantity, this takes the highest and
                            // lowest value strings over all children. The strings are compared as
                            // text, so "9" ranks above "10". For example, I1 AMPLITUDE values
                            // "1.0" and "2.0" give different min and max, which marks AMPLITUDE as
                            // varying.
                            string maxValue = test.Bulk["RESULT"].Select(r => r["GENERATORS"].Where(s => s["NAME"] == type).Max(g => g[mode].Value)).Max();
                            string minValue = test.Bulk["RESULT"].Select(r => r["GENERATORS"].Where(s => s["NAME"] == type).Min(g => g[mode].Value)).Min();
                            if (minValue != maxValue)
                            {
                                // usedSetting ends up holding the last varying quantity found.
                                // imageKeys receives the quantity once per varying name per child,
                                // so it can repeat.
                                modes[types.IndexOf(mode)] = true;
                                imageKeys.Add(mode);
                                usedSetting = mode;
                                if (!allTypes.Contains(type))
                                    allTypes.Add(type);
                            }
                        }
                    }
                }
                // When more than one of amplitude, phase and frequency varies, no graph is drawn.
                if (modes.Where(f => f).Count() > 1) return;

                // Return if both i and u used
                if(allTypes.Where(s => s.StartsWith("I")).Any() && allTypes.Where(s => s.StartsWith("U")).Any()) return;

                // filter out list of records with trippt faults
                var tripResultRecords = item["RESULT"].ItemList.Where(i => i.Name == "RECORD");

                bool doAddImage = false; 
                var types2 = allTypes.Where(c => c.StartsWith("3")).Any() ? allTypes.Where(c => c.StartsWith("3")).ToArray() : allTypes.Where(i => i.StartsWith("U") || i.StartsWith("I")).ToArray();

                foreach (var recordItem in tripResultRecords)
                {
                    // lastX of 0 stands for "no point seen yet in this record".
                    var tripResultTimes = new List<double>();
                    bool add = true;
                    var lastX = 0d;

                    foreach (var resultItem in recordItem["GENERATORS"].Where(g => types2.Contains(g["NAME"])))
                    {
                        // A generator counts only when the varied quantity is not "0", the record
                        // has a TIME, and its EVENT is not "Timeout".
                        if (resultItem[usedSetting].Value != "0" && recordItem.Exists("TIME") && (string)recordItem["EVENT"] != "Timeout" )
                        {
                            // X is the varied setting value and Y is the record's trip TIME. Tag
                            // carries the generator name.
                            var point = new global::OxyPlot.Series.ScatterPoint(resultItem[usedSetting], recordItem["TIME"]);
                            point.Tag = resultItem["NAME"].Value;

                            // A record qualifies only if all its counted generators share one X.
                            // For example, I1=2.0 and I2=2.0 keep add true, while I2=3.0 clears
                            // it.
                            if (lastX == 0)
                                lastX = point.X;

                            else if (lastX != point.X)
                                add = false;

                            tripResultTimes.Add(point.X);
                        }
                    }

                    // The non-short-circuit & evaluates both operands but gives the same result as
                    // &&. A single qualifying record is enough to draw the graph.
                    if (tripResultTimes.Any() & add) doAddImage = true;
                }

                if (doAddImage)
                {
                    section.Add(new SlimLayoutSpacingTable());
                    var graphTable = new Table();
                    graphTable.AddColumn(Unit.FromCentimeter(15));
                    graphTable.AddColumn(Unit.FromCentimeter(2));
                    section.Add(graphTable);
                    var graphRow = new CenteringRow(false, false);
                    graphTable.Rows.Add(graphRow);

                    // Varying names come after the quantities, giving keys such as
                    // {"Graph","Png","AMPLITUDE","I1"}.
                    imageKeys.AddRange(allTypes);
                    var graph = AdapterResolver.Resolve<Image>(test, imageKeys.ToArray());
                    graphRow.Cells[0].Elements.Add(graph);
                    graphRow.Height = Unit.FromCentimeter(9);

                    var document = new Document();
                    var setup = document.DefaultPageSetup;
                    // With no side table, the graph spans the whole usable width of a default
                    // page.
                    graph.Width = setup.PageWidth - setup.LeftMargin - setup.RightMargin;
                }
            }
        }

        /// <summary>
        /// Fills the result impedance.
        /// </summary>
        /// <param name="test">The test.</param>
        /// <param name="hintList">The hint list.</param>
        /// <param name="section">The section.</param>
        /// <param name="indentMargin">The indent margin.</param>
        private static void FillResultImpedance(S9aReportTest test, IList<string> hintList, Section section, double indentMargin)
        {
            BulkItem item = test.Bulk;
            // Same Preview/Export mapping as the other graph helpers, so the key is "Png" or
            // empty.
            var hint = hintList.Contains("Preview") ? "Png"
                : hintList.Contains("Export") ? "Pdf" : "";
            if (hint == "Pdf")
                hint = "Png";

            // Each impedance mode listed in S9aMeta gets its own heading block, but only if RESULT
            // has children under that mode's name.
            foreach (string impedanceMode in S9aMeta.ImpedanceModeList)
            {
                IList<BulkItem> modeSectionRecords = item["RESULT"].All(impedanceMode);
                if (modeSectionRecords.Any())
                {
                    section.Add(new SlimLayoutSpacingTable());
                    // The heading text is the prettified name of the first record of this mode.
                    section.Add(
                        new Paragraph().Text(
                            S9aPrettify.Name(modeSectionRecords.First(), null, null)
                                .Value
                        ).Style("Heading5")
                    );

                    // Records are grouped by FAULTTYPE with an exact string comparison. For a
                    // fault type without records, the spacing table built below is discarded and
                    // nothing is added.
                    foreach (string faultType in S9aMeta.ImpedanceFaultTypeList)
                    {
                        var spacingTable = new SlimLayoutSpacingTable();
                        SlimLayoutSpacingTable.Fill(spacingTable);
                        var faultTypeRecords = modeSectionRecords.Where(modeSection => (string) modeSection["FAULTTYPE"] == faultType).ToList();
                        if (faultTypeRecords.Any())
                        {
                            // KeepTogether keeps the fault type heading and its graph on one page.
                            spacingTable.KeepTogether = true;
                            var layoutTable = new SlimLayoutTable().ColumnCount(2);
                            // layoutTable sits inside the first row of spacingTable, so rows added
                            // to it later still render inside that block.
                            spacingTable.AddRow().Cells[0].Elements.Add(layoutTable);

                            var headingRow = new CenteringRow(false, false);
                            layoutTable.Rows.Add(headingRow);
                            // The heading is the prettified FAULTTYPE value of the first matching
                            // record.
                            headingRow.Cells[headingRow.Cells.Count].Elements.Add(
                                new Paragraph().Text(
                                    S9aPrettify.Value(faultTypeRecords.First()["FAULTTYPE"], null)
                                        .Value
                                ).Style("Heading6")
                            );
                            layoutTable.Rows.Add(new CenteringRow(false, false));

                            var resultTableRow = new CenteringRow(false, false);
                            layoutTable.Rows.Add(resultTableRow);

                            // S9aCompactor condenses the records of this mode and fault type into
                            // one item, which is rendered through the "Table" key.
                            Table resultValueTable = (Table)AdapterResolver.Resolve<DocumentObject>(S9aCompactor.CreateImpedanceResultTable(faultTypeRecords), new[] { "Table" });
                            if (resultValueTable.Columns.Count > 7) resultValueTable.SetWidth(Unit.FromCentimeter(18));
                            // indentMargin is assigned as a plain double here, which MigraDoc's
                            // Unit conversion reads as points rather than centimetres.
                            resultValueTable.Rows.LeftIndent = indentMargin;

                            // The spacing block, which receives the graph rows added afterwards,
                            // is placed before the value table, so the graph appears above it.
                            section.Add(spacingTable);
                            section.Add(resultValueTable);
                            // Graph
                            layoutTable.Rows.Add(new CenteringRow(false, false));
                            if (test.IncludeGraph)
                            {
                                var graphRow = new CenteringRow(false, false);
                                layoutTable.Rows.Add(graphRow);

                                // The mode and fault type are passed as keys, so each combination
                                // gets its own plot.
                                var graph = AdapterResolver.Resolve<Image>(test, new[] { "Graph", hint, impedanceMode, faultType });
                                graphRow.Cells[graphRow.Cells.Count].Elements.Add(graph);
                                graphRow.Height = Unit.FromCentimeter(9);

                                var document = new Document();
                                var setup = document.DefaultPageSetup;
                                graph.Width = setup.PageWidth - setup.LeftMargin - setup.RightMargin;
                            }
                        }
                    }
                }
            }            
        }

        /// <summary>
        /// Fills the result pre fault fault.
        /// </summary>
        /// <param name="section">The section.</param>
        /// <param name="test">The test.</param>
        /// <param name="hintList">The hint list.</param>
        /// <param name="indentMargin">The indent margin.</param>
        private static void FillResultPreFaultFault(Section section, S9aReportTest test, IList<string> hintList, double indentMargin)
        {
            var item = test.Bulk;
            
            // Requires graphs to be enabled and REFERENCEGRAPHDATA to be present with content.
            if (test.IncludeGraph && item["SETTINGS"].Exists("REFERENCEGRAPHDATA") && item["SETTINGS"]["REFERENCEGRAPHDATA"].Any())
            {
                        
                // At least one CURVE child under CURVES is required for both the reference table
                // and the graph.
                if ((from i in item["SETTINGS"]["REFERENCEGRAPHDATA"]["CURVES"].ItemList where i.Name == "CURVE" select i).Count() > 0)
                {
                    // The reference table depends on IncludeReference, but the graph logic after
                    // this block runs either way.
                    if (test.IncludeReference)
                    {
                        section.Add(new SlimLayoutSpacingTable());
                        section.Add(new Paragraph().Text(S9aPrettify.Prettify("Reference")).FontSize(10).Bold());
                        section.Add(new SlimLayoutSpacingTable());

                        BulkItem GENERATOR = (from i in item["RESULT"] where i.Name == "RECORD" select i).First()["GENERATORS"];
                        Int32 AMOUNT_OF_ROWS = (from i in item["RESULT"] where i.Name == "RECORD" select i).Count();
                        string[,] AMPLITUDE = new string[GENERATOR.Count(), AMOUNT_OF_ROWS];
                        string[,] FREQUENCY = new string[GENERATOR.Count(), AMOUNT_OF_ROWS];

                        int AmountOfFaultedRows = 0;
                        foreach (BulkItem tripResult in item["RESULT"].Where(r => r.Name == "RECORD"))
                        {
                            int i = 0;
                            foreach (BulkItem generator in tripResult["GENERATORS"])
                            {
                                AMPLITUDE[i, AmountOfFaultedRows] = (string)generator["AMPLITUDE"];
                                FREQUENCY[i, AmountOfFaultedRows] = (string)generator["FREQUENCY"];
                                i++;
                            }
                            AmountOfFaultedRows++;
                        }

                        for (int i = 0; i < GENERATOR.Count(); i++)
                        {
                            bool firstTime = true;
                            double amp = 0;
                            double freq = 0;
                            for (int j = 0; j < AMOUNT_OF_ROWS; j++)
                            {
                                if (firstTime == true)
                                {
                                    amp = double.Parse(AMPLITUDE[i, j], CultureInfo.InvariantCulture);
                                    freq = double.Parse(FREQUENCY[i, j], CultureInfo.InvariantCulture);
                                    firstTime = false;
                                }
                                else
                                {
                                    if (amp != double.Parse(AMPLITUDE[i, j], CultureInfo.InvariantCulture))
                                    {
                                        var generatorName = GENERATOR[i].Name;
                                    }
                                    else if (freq != double.Parse(FREQUENCY[i, j], CultureInfo.InvariantCulture))
                                    {
                                        var generatorName = GENERATOR[i].Name;
                                    }
                                }
                            }
                        }

                        var curves = item["SETTINGS"]["REFERENCEGRAPHDATA"]["CURVES"];
                        string REFERENCESTARTNAME = "";
                        // The start column heading follows MEASURED: "A" gives current, "V" gives
                        // voltage, and any other value gives frequency.
                        if (item["SETTINGS"]["REFERENCEGRAPHDATA"]["MEASURED"].Value == "A")
                        {
                            REFERENCESTARTNAME = S9aPrettify.Prettify("Start_Current");
                        }
                        else if (item["SETTINGS"]["REFERENCEGRAPHDATA"]["MEASURED"].Value == "V")
                        {
                            REFERENCESTARTNAME = S9aPrettify.Prettify("Start_Voltage");
                        }
                        else
                        {
                            REFERENCESTARTNAME = S9aPrettify.Prettify("Start_Frequency");
                        }
                        var headerList = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("I set", REFERENCESTARTNAME), new KeyValuePair<string, string>("TM", S9aPrettify.Prettify("TM")), new KeyValuePair<string, string>("DEFTIME", S9aPrettify.Prettify("DEFTIME")), new KeyValuePair<string, string>("MINTIME", S9aPrettify.Prettify("MINTIME")) };
                        // valueList uses the same keys plus curveType. Its second strings are the
                        // MEASURED value and prettified unit labels handed to the table object for
                        // each key.
                        var valueList = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("curveType", ""), new KeyValuePair<string, string>("I set", item["SETTINGS"]["REFERENCEGRAPHDATA"]["MEASURED"].Value), new KeyValuePair<string, string>("TM", ""), new KeyValuePair<string, string>("DEFTIME", " " + S9aPrettify.Prettify("UNIT_PULSE_TIME")), new KeyValuePair<string, string>("MINTIME", " " + S9aPrettify.Prettify("UNIT_TIME")) };
                        var referenceTable = new BulkItemListTableDocumentObject(curves, headerList, valueList);
                        // The int 140 is converted by MigraDoc's Unit as points.
                        referenceTable.Columns[0].Width = 140;
                        referenceTable.Rows.LeftIndent = indentMargin;
                        section.Add(referenceTable);
                        ((Paragraph)referenceTable.Rows[0].Cells[0].Elements[0]).Format.Alignment = ParagraphAlignment.Left;
                    }

                    var hint = hintList.Contains("Preview") ? "Png"
                        : hintList.Contains("Export") ? "Pdf" : "";
                    if (hint == "Pdf")
                        hint = "Png";

                    // This query is deferred and is evaluated again each time the loop below
                    // enumerates it.
                    var resultRecords = from i in item["RESULT"].ItemList where i.Name == "RECORD" select i;
                    var modes = new List<string> { "AMPLITUDE", "PHASE", "FREQUENCY" };
                    bool[] anyModes = new bool[3];
                    List<string> allTypes = new List<string>();
                    string usedSetting = "";

                    // The spread scan runs only when the first RECORD has GENERATORS; otherwise
                    // allTypes stays empty and the checks below return.
                    if (test.Bulk["RESULT"].Exists("RECORD", 0) && test.Bulk["RESULT"]["RECORD", 0].Exists("GENERATORS"))
                    {
                        foreach (BulkItem content in test.Bulk["RESULT"].ItemList)
                        {
                            IEnumerable<string> typeModes = content["GENERATORS"].Select(g => g["NAME"].Value);
                            foreach (string mode in modes)
                            {
                                foreach (string type in typeModes)
                                {
                                    string maxValue = test.Bulk["RESULT"].Select(r => r["GENERATORS"].Where(s => s["NAME"] == type).Max(g => g[mode].Value)).Max();
                                    string minValue = test.Bulk["RESULT"].Select(r => r["GENERATORS"].Where(s => s["NAME"] == type).Min(g => g[mode].Value)).Min();
                                    // Max and Min over strings return null when no child has a
                                    // value for that name and quantity. Such a pair is not counted
                                    // as varying.
                                    if (minValue != maxValue && minValue != null)
                                    {
                                        anyModes[modes.IndexOf(mode)] = true;
                                        usedSetting = mode;
                                        if (!allTypes.Contains(type))
                                            allTypes.Add(type);
                                    }
                                }
                            }
                        }
                    }
                    // No graph is drawn if more than one quantity varies or if phase varies, so
                    // only a single amplitude or frequency sweep is plotted.
                    if (anyModes.Where(f => f).Count() > 1) return;
                    if (anyModes[1]) return;
                    // Return if both i and u used
                    if (allTypes.Where(s => s.StartsWith("I")).Any() && allTypes.Where(s => s.StartsWith("U")).Any()) return;
                    // Return if neither i nor u used
                    if (!(allTypes.Where(s => s.StartsWith("I")).Any() || allTypes.Where(s => s.StartsWith("U")).Any())) return;
                    // Add graph

                    bool doAddImage = false;
                    var types2 = allTypes.Where(i => i.StartsWith("U") || i.StartsWith("I")).ToArray();
                    foreach (var recordItem in resultRecords)
                    {
                        var tripResultTimes = new List<double>();
                        bool add = true;
                        var lastX = 0d;

                        foreach (var resultItem in recordItem["GENERATORS"].Where(g => types2.Contains(g["NAME"])))
                        {
                            // Unlike FillResultIDMT, Timeout events are not skipped; only zero
                            // values and records without TIME are left out.
                            if (resultItem[usedSetting].Value != "0" && recordItem.Exists("TIME"))
                            {
                                var point = new global::OxyPlot.Series.ScatterPoint(resultItem[usedSetting], recordItem["TIME"]);
                                point.Tag = resultItem["NAME"].Value;

                                if (lastX == 0)
                                    lastX = point.X;

                                else if (lastX != point.X)
                                    add = false;

                                tripResultTimes.Add(point.X);
                            }
                        }

                        if (tripResultTimes.Any() & add) doAddImage = true;
                    }

                    if (doAddImage)
                    {
                        section.Add(new SlimLayoutSpacingTable());
                        var graphTable = new Table();
                        graphTable.AddColumn(Unit.FromCentimeter(15));
                        graphTable.AddColumn(Unit.FromCentimeter(2));
                        section.Add(graphTable);
                        var graphRow = new CenteringRow(false, false);
                        graphTable.Rows.Add(graphRow);

                        // Key order is Graph, hint, the varying names and then the quantity, for
                        // example {"Graph","Png","I1","I2","AMPLITUDE"}.
                        var imageKeyStrings = new List<string>();
                        imageKeyStrings.Add("Graph");
                        imageKeyStrings.Add(hint);
                        imageKeyStrings.AddRange(allTypes);
                        imageKeyStrings.Add(usedSetting);

                        var graph = AdapterResolver.Resolve<Image>(test, imageKeyStrings.ToArray());
                        graphRow.Cells[0].Elements.Add(graph);
                        graphRow.Height = Unit.FromCentimeter(9);

                        var document = new Document();
                        var setup = document.DefaultPageSetup;
                        graph.Width = setup.PageWidth - setup.LeftMargin - setup.RightMargin;
                    }
                }
            }
        }

        /// <summary>
        /// Fills the result ramp.
        /// </summary>
        /// <param name="layoutTable">The layout table.</param>
        /// <param name="test">The test.</param>
        /// <param name="hintList">The hint list.</param>
        private static void FillResultRamp(Table layoutTable, S9aReportTest test, IList<string> hintList
            )
        {
            // Runs only with graphs enabled and at least one RECORD in RESULT.
            if (test.IncludeGraph && test.Bulk["RESULT"].Exists("RECORD"))
            {
                BulkItem item = test.Bulk;

                var hint = hintList.Contains("Preview") ? "Png"
                    : hintList.Contains("Export") ? "Pdf" : "";
                if (hint == "Pdf")
                    hint = "Png";

                var modeList = new string[] { "U", "I" };
                var modes = new string[] { "AMPLITUDE", "PHASE", "FREQUENCY" };
                string modeUsed = "";
                string addedUsedMode = "";

                //check if whole modeList is used

                foreach (string mode in modeList)
                {
                    foreach (string addedMode in modes)
                    {
                        // The first pass only validates. The first ramped generator found fixes
                        // both the letter and the ramped quantity for the whole test.
                        foreach (BulkItem generatorSection in item["SETTINGS"]["STATE", 0]["GENERATORS"].All(null))
                        {
                            if (generatorSection.Exists(addedMode + "_RAMP"))
                            {
                                if (generatorSection["NAME"].Value.Contains(mode))
                                {
                                    if (modeUsed == "")
                                    {
                                        modeUsed = mode;
                                    }
                                    if (addedUsedMode == "")
                                    {
                                        addedUsedMode = addedMode;
                                    }
                                    // Any later ramped generator that lacks the fixed quantity's
                                    // ramp, or whose name does not start with the fixed letter,
                                    // ends the method with no graphs. For example, U1 and U2 with
                                    // AMPLITUDE_RAMP pass, but a later I1 with AMPLITUDE_RAMP
                                    // returns.
                                    if (!generatorSection.Exists(addedUsedMode + "_RAMP") || !generatorSection["NAME"].Value.StartsWith(modeUsed))
                                    {
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
                // The second pass draws one block per letter and quantity pair that has a ramped
                // generator.
                foreach (string mode in modeList)
                {
                    foreach (string addedMode in modes)
                    {
                        foreach (BulkItem generatorSection in item["SETTINGS"]["STATE", 0]["GENERATORS"].All(null))
                        {
                            if (generatorSection.Exists(addedMode + "_RAMP"))
                            {
                                if (generatorSection["NAME"].Value.Contains(mode))
                                {
                                    Dalleno.Helpers.MigraDoc.SlimLayoutSpacingTable.Fill(layoutTable);
                                    // Each block starts with the prettified generator name and
                                    // then a nested two-column table holding the graph.
                                    layoutTable.AddRow().Cells[0].Elements.Add(new Paragraph().Text(S9aPrettify.Value(generatorSection["NAME"], null).Value));
                                    var graphLayoutTable = new SlimLayoutTable().ColumnCount(2);
                                    layoutTable.AddRow().Cells[0].Elements.Add(graphLayoutTable);
                                    var graphRow = new CenteringRow(false, false);
                                    graphLayoutTable.Rows.Add(graphRow);
                                    // The keys carry the ramped quantity and the letter, for
                                    // example {"Graph","Png","AMPLITUDE","U"}.
                                    var graph = AdapterResolver.Resolve<Image>(test, new string [] { "Graph", hint, addedMode, mode });
                                    graphRow.Cells[graphRow.Cells.Count].Elements.Add(graph);
                                    graphRow.Height = Unit.FromCentimeter(9);

                                    var document = new Document();
                                    var setup = document.DefaultPageSetup;
                                    graph.Width = setup.PageWidth - setup.LeftMargin - setup.RightMargin;
                                    // break leaves only the generator loop, so each letter and
                                    // quantity pair draws at most one graph, for its first
                                    // matching generator.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the settings ct magnetization.
        /// </summary>
        /// <param name="test">The test.</param>
        /// <param name="hintList">The hint list.</param>
        /// <param name="indentMargin">The indent margin.</param>
        /// <returns></returns>
        private static Table FillSettingsCtMagnetization(
            S9aReportTest test, 
            IList<string> hintList,
            double indentMargin)
        {
            // The CT_M settings come from MACHINE_CONFIG/STD, resolved with no keys, and are
            // indented by indentMargin centimetres.
            var configTable = (Table)AdapterResolver.Resolve<DocumentObject>(test.Bulk["MACHINE_CONFIG"]["STD"], null);
            configTable.Rows.LeftIndent = Unit.FromCentimeter(indentMargin);
            return configTable;
        }

        /// <summary>
        /// Fills the settings impedance.
        /// </summary>
        /// <param name="test">The test.</param>
        /// <param name="indentMargin">The indent margin.</param>
        /// <returns></returns>
        private static Table FillSettingsImpedance(S9aReportTest test, double indentMargin)
        {
            BulkItem item = test.Bulk;
            // Returns null when the bulk has no SETTINGS.
            if (item.Exists("SETTINGS"))
            {
                Table table = (Table)AdapterResolver.Resolve<DocumentObject>(S9aCompactor.CreateImpedanceSettingsTable(item), new[] { "Table" });
                if (table.Columns.Count > 7) table.SetWidth(Unit.FromCentimeter(18));
                table.Rows.LeftIndent = Unit.FromCentimeter(indentMargin);

                return table;
            }
            return null;
        }

        /// <summary>
        /// Fills the settings seqr.
        /// </summary>
        /// <param name="test">The test.</param>
        /// <param name="indentMargin">The indent margin.</param>
        /// <returns></returns>
        private static Table FillSettingsSeqr(S9aReportTest test, double indentMargin)
        {
            BulkItem item = test.Bulk;

            // Needs GENERATORS in the first STATE, but all STATE children are passed to the
            // compactor.
            if (item["SETTINGS"]["STATE",0].Exists("GENERATORS"))
            {
                Table table = (Table)AdapterResolver.Resolve<DocumentObject>(S9aCompactor.CreateSEQRSettingsTable(item["SETTINGS"].All("STATE")), new[] { "Table" });
                if (table.Columns.Count > 7) table.SetWidth(Unit.FromCentimeter(18));
                table.Rows.LeftIndent = Unit.FromCentimeter(indentMargin);

                return table;
            }
            return null;
        }

        /// <summary>
        /// Fills the settings pre fault fault.
        /// </summary>
        /// <param name="test">The test.</param>
        /// <param name="indentMargin">The indent margin.</param>
        /// <returns></returns>
        private static Table FillSettingsPreFaultFault(S9aReportTest test, double indentMargin)
        {
            BulkItem item = test.Bulk;
            // Builds the table without checking for SETTINGS or STATE first.
            var configTable = (Table)AdapterResolver.Resolve<DocumentObject>(S9aCompactor.CreatePR_FSettingsTable(item["SETTINGS"].All("STATE")), new[] { "Table" });
            if (configTable.Columns.Count > 7) configTable.SetWidth(Unit.FromCentimeter(18));
            configTable.Rows.LeftIndent = Unit.FromCentimeter(indentMargin);
            return configTable;
        }

        /// <summary>
        /// Fills the settings ramp.
        /// </summary>
        /// <param name="test">The test.</param>
        /// <param name="indentMargin">The indent margin.</param>
        /// <returns></returns>
        private static Table FillSettingsRamp(S9aReportTest test, double indentMargin)
        {
            // Same shape as the PR_F settings table, but compacted with the ramp settings layout.
            var configTable = (Table)AdapterResolver.Resolve<DocumentObject>(S9aCompactor.CreateRampSettingsTable(test.Bulk["SETTINGS"].All("STATE")), new[] { "Table" });
            if (configTable.Columns.Count > 7) configTable.SetWidth(Unit.FromCentimeter(18));
            configTable.Rows.LeftIndent = Unit.FromCentimeter(indentMargin);
            return configTable;
        }

        /// <summary>
        /// Kept so the exception handler, which runs after the helpers, can write its error text
        /// into the same section.
        /// </summary>
        private Section _section;

        /// <summary>
        /// Documentations the object.
        /// </summary>
        /// <param name="test">The test.</param>
        /// <param name="hintList">The hint list.</param>
        /// <param name="section">The section.</param>
        public S9aReportTestDocumentObject(S9aReportTest test, IList<string> hintList, Section section)
        {
            // The page break goes in before any content of this test.
            if (test.PageBreak) section.AddPageBreak();
            // Where passed through Unit.FromCentimeter this is 0.04 cm; where assigned directly to
            // LeftIndent it becomes 0.04 points.
            var indentMargin = 0.04;

            // Assigned before the try block so the handler closure can reach the section if
            // anything below throws.
            _section = section;
            try
            {
                BulkItem item = test.Bulk;


                // An empty one-row spacing table separates this test from whatever precedes it in
                // the section.
                var headerTable = new SlimLayoutSpacingTable();
                headerTable.AddRow();
                section.Add(headerTable);

                FillHeader(section, test);

                // testTable is reassigned several times below. Each new spacing table is added to
                // the section at its point in the order, which spaces the blocks apart.
                Table testTable = new SlimLayoutSpacingTable();
                section.Add(testTable);

                if (test.IncludeResult)
                {
                    //Event table
                    List<BulkItem> eventTableItems = null;
                    try 
                    {
                        // Any exception from building the event table is swallowed, leaving
                        // eventTableItems null so no event table is shown.
                        eventTableItems = (List<BulkItem>) S9aCompactor.CreateEventTable(item);
                    }
                    catch (Exception ex)
                    { // Leave it at null; no need to show an event table if something goes wrong
                    }

                    // The results heading is the prettified name of the RESULT node, in 10 pt
                    // bold.
                    testTable.AddRow().Cells[0].Elements.Add(new Paragraph().Text(S9aPrettify.Name(item["RESULT"], null, null).Value).FontSize(10).Bold());

                    testTable.Columns[0].Width = Unit.FromCentimeter(15);
                    // Don't add "Timeout" result if an event exists
                    if (item["RESULT"].All("RECORD").Any())
                    {
                        // Every branch except the last requires a non-empty event table, so the
                        // result table is left out only when events exist and the prefix is PR_F,
                        // MAIN or SEQR. An INSTRUMENT shorter than four characters makes Substring
                        // throw ArgumentOutOfRangeException, which the handler rethrows.
                        if (item["INSTRUMENT"].Value.Substring(0, 4) == "PR_F" && eventTableItems != null && eventTableItems.Count > 0)
                            { }
                        else if (item["INSTRUMENT"].Value.Substring(0, 4) == "MAIN" && item["SETTINGS"]["MODE"].Value == "HOLD" && eventTableItems != null && eventTableItems.Count > 0)
                            { /* This is here in order not to disturb a timeout result when using hold mode */ }
                        else if (item["INSTRUMENT"].Value.Substring(0, 4) == "MAIN" && eventTableItems != null && eventTableItems.Count > 0)
                            { /* This is here in order not to disturb other results than timeout, though a trip event must be shown */ }
                        else if (item["INSTRUMENT"].Value.Substring(0, 4) == "PR_F" && eventTableItems != null && eventTableItems.Count > 0)
                            { /* This is here in order not to disturb other results than timeout, though a trip event must be shown */ }
                        else if (item["INSTRUMENT"].Value.Substring(0, 4) == "SEQR" && eventTableItems != null && eventTableItems.Count > 0)
                            { /* This is here in order not to disturb a Sequence fail when using hold mode */ }
                        else
                        {
                            // A fresh spacing table precedes the result table.
                            testTable = new SlimLayoutSpacingTable();
                            section.Add(testTable);

                            Table resultValueTable;

                            // With reference curve data present, the result table gets an extra
                            // column with a reference time per record.
                            if (test.IncludeGraph && item["SETTINGS"].Exists("REFERENCEGRAPHDATA") && item["SETTINGS"]["REFERENCEGRAPHDATA"].Any())
                            {
                                // check if counts of items in reference curve columns is above 0
                                if ((from i in item["SETTINGS"]["REFERENCEGRAPHDATA"]["CURVES"].ItemList where i.Name == "CURVE" select i).Count() > 0)
                                {
                                    var results = item["RESULT"].All("RECORD");
                                    // The headers are the distinct prettified names over all
                                    // records. Each row lists one record's values in that header
                                    // order, with "" where the record lacks a header. For example,
                                    // records {Time, I1} and {I1, Event} give headers [Time, I1,
                                    // Event], and the first row ends with "". SingleOrDefault
                                    // throws if one record has two items with the same prettified
                                    // name.
                                    var valueRows = results.Select(rowSection => results.SelectMany(HeaderRowSection => S9aPrettify.PresentationItems(HeaderRowSection).Select(presentationItem => S9aPrettify.Name(presentationItem,null,null).Value)).Distinct().ToList().Select(header => S9aPrettify.PresentationItems(rowSection).Where(presentationItem => S9aPrettify.Name(presentationItem, null, null).Value == header).Select(presentationItem => S9aPrettify.Value(presentationItem, null).Value).SingleOrDefault() ?? "")).ToList();

                                    // minValue starts at double.MaxValue and stays there if no
                                    // generator of the chosen names is found.
                                    double maxValue = 0;
                                    double minValue = double.MaxValue;
                                    string measured = item["SETTINGS"]["REFERENCEGRAPHDATA"]["MEASURED"].Value;

                                    string[] types;
                                    // The generator names scanned depend on MEASURED, with "V"
                                    // adding 3UO to the voltages. For any other unit, all seven
                                    // names are used.
                                    if (measured == "V")
                                        types = new string[] { "U1", "U2", "U3", "3UO" };

                                    else if (measured == "A")
                                        types = new string[] { "I1", "I2", "I3" };

                                    else
                                        types = new string[] { "U1", "U2", "U3", "I1", "I2", "I3", "3UO" };

                                    // Hz readings take FREQUENCY; every other unit takes
                                    // AMPLITUDE.
                                    var AMP_OR_FREQ = measured == "Hz" ? "FREQUENCY" : "AMPLITUDE";

                                    foreach (BulkItem resultItem in item["RESULT"].ItemList.Where(i => i.Name == "RECORD"))
                                    {
                                        foreach (BulkItem generator in resultItem["GENERATORS"].Where(g => types.Contains(g["NAME"])))
                                        {
                                            if (maxValue < generator[AMP_OR_FREQ])
                                                maxValue = generator[AMP_OR_FREQ];

                                            if (minValue > generator[AMP_OR_FREQ])
                                                minValue = generator[AMP_OR_FREQ];
                                        }
                                    }
                                    var curves = item["SETTINGS"]["REFERENCEGRAPHDATA"]["CURVES"].ItemList.Where(i => i.Name == "CURVE");

                                    var referenceCurveList = new List<ReferenceCurve>();
                                    // Enum.Parse throws for a TYPE that is not a
                                    // ReferenceCurveType name. The numbers are parsed with
                                    // invariant culture, so "." is the decimal separator.
                                    foreach (BulkItem curve in curves)
                                        referenceCurveList.Add(new ReferenceCurve()
                                        {
                                            type = (ReferenceCurveType)Enum.Parse(typeof(ReferenceCurveType), curve["TYPE"].Value),
                                            i_set = Double.Parse(curve["I_SET"].Value, CultureInfo.InvariantCulture),
                                            timeMultiplier = Double.Parse(curve["TM"].Value, CultureInfo.InvariantCulture),
                                            DefTime = Double.Parse(curve["DEFTIME"].Value, CultureInfo.InvariantCulture),
                                            I_max = maxValue * 1.3 // Maxvalue är maximala strömmen som tagits med i resultatet. Hela strömmen ska vara med i min beräkning
                                        });

                                    // Expert mode is on only for the exact value "ON".
                                    var EXPERTMODE = item["MACHINE_CONFIG"]["EXPERTMODE"].Value == "ON";

                                    var referenceTimes = new List<string>();
                                    foreach (IEnumerable<string> rowValues in valueRows)
                                    {
                                        var splitAfter = new List<string[]>();
                                        foreach (string cellValue in rowValues)
                                        {
                                            // Only cells whose text has exactly three lines are
                                            // treated as measured readings.
                                            if (cellValue.Split('\n').Count() == 3)
                                            {
                                                splitAfter.Add(cellValue.Split('\n'));
                                            }
                                        }
                                        var valuelist = new List<double>();
                                        foreach (var cellLines in splitAfter)
                                        {
                                            // For current or voltage the reading is on the first
                                            // line; otherwise it is on the last line.
                                            var valueLine = (measured == "A" || measured == "V") ? cellLines.First() : cellLines.Last();
                                            // Everything except digits and punctuation is dropped
                                            // before parsing, so "1.25 A" becomes "1.25". Text
                                            // with no digits makes Double.Parse throw.
                                            valuelist.Add(Double.Parse(new string(valueLine.Where(c => Char.IsDigit(c) || Char.IsPunctuation(c)).ToArray()), CultureInfo.InvariantCulture));
                                        }
                                        // One reference time string per row, in the same order as
                                        // the records passed to the table below.
                                        referenceTimes.Add(ReferenceCurveHelper.GetFastestPoint(valuelist, referenceCurveList, EXPERTMODE, minValue, maxValue));
                                    }
                                    // The table receives the records, a column heading for
                                    // reference times, and the computed values.
                                    resultValueTable = new BulkItemListTableDocumentObject(
                                                    item["RESULT"].All("RECORD"),
                                                    S9aPrettify.Prettify("Reference_time"),
                                                    referenceTimes
                                            );

                                }
                                else // else count is not above 0
                                {
                                    resultValueTable = new BulkItemListTableDocumentObject(item["RESULT"].All("RECORD"));
                                }
                                // KeepTogether false lets long result tables break across pages.
                                // Two-column tables are narrowed to 8 cm, and a table with no
                                // columns is not added.
                                resultValueTable.KeepTogether = false;
                                if (resultValueTable.Columns.Count > 7) resultValueTable.SetWidth(Unit.FromCentimeter(18));
                                if (resultValueTable.Columns.Count == 2) resultValueTable.SetWidth(Unit.FromCentimeter(8));
                                resultValueTable.Rows.LeftIndent = Unit.FromCentimeter(indentMargin);
                                if (resultValueTable.Columns.Count > 0) section.Add(resultValueTable);
                            }
                            else
                            {
                                resultValueTable = new BulkItemListTableDocumentObject(item["RESULT"].All("RECORD"));
                                resultValueTable.KeepTogether = false;
                                if (resultValueTable.Columns.Count > 7) resultValueTable.SetWidth(Unit.FromCentimeter(18));
                                if (resultValueTable.Columns.Count == 2) resultValueTable.SetWidth(Unit.FromCentimeter(8));
                                resultValueTable.Rows.LeftIndent = Unit.FromCentimeter(indentMargin);
                                if (resultValueTable.Columns.Count > 0) section.Add(resultValueTable);
                            }    
                            // Sizes the spacing table added before the result table.
                            testTable.WidthAuto();
                        }
                    }

                    //timer
                    if (item.Exists("TIMER") && item["TIMER"].Exists("TIME") && item["TIMER"]["TIME"].Value != "0")
                    {
                        // An empty paragraph and a spacing table set the timer table apart; a TIME
                        // of "0" shows no timer.
                        section.AddParagraph();
                        testTable = new SlimLayoutSpacingTable();
                        section.Add(testTable);
                        testTable.WidthAuto();
                        var timerTable = (Table) AdapterResolver.Resolve<DocumentObject>(item["TIMER"]["TIME"], null);
                        timerTable.Rows.LeftIndent = Unit.FromCentimeter(indentMargin);
                        section.Add(timerTable);
                    }


                    if (item.Exists("VAM"))
                    {
                        // The VAM block has its own name line followed by a table resolved from a
                        // one-element array holding the VAM node.
                        testTable = new SlimLayoutSpacingTable();
                        section.Add(testTable);
                        testTable.AddRow().Cells[0].Elements.Add(new Paragraph().Text(S9aPrettify.Name(item["VAM"], null, null).Value));
                        var vamTable = (Table) AdapterResolver.Resolve<DocumentObject>(new[] { item["VAM"] }, new[] { "Table" });
                        if (vamTable.Columns.Count > 7) vamTable.SetWidth(Unit.FromCentimeter(18), 2, Unit.FromCentimeter(1));
                        vamTable.Rows.LeftIndent = Unit.FromCentimeter(indentMargin);
                        section.Add(vamTable);
                    }

                    // Eventtable från början
                    if (eventTableItems != null && eventTableItems.Count > 0)
                    {
                        // Events appear after the result, timer and VAM tables.
                        var eventTable = new BulkItemListTableDocumentObject(eventTableItems);
                        if (eventTable.Columns.Count > 7) eventTable.SetWidth(Unit.FromCentimeter(18));
                        eventTable.Rows.LeftIndent = Unit.FromCentimeter(indentMargin);
                        section.Add(eventTable);
                    }


                    // This fresh spacing table reaches only the CT_M helper and is never added to
                    // the section.
                    testTable = new SlimLayoutSpacingTable();
                    // The result graph switch matches the full INSTRUMENT value, while the
                    // settings switch below matches only its first four characters. RAMP and SEQR
                    // add no result graph.
                    SwitchValue.On<string>((string)item["INSTRUMENT"], null)
                        .Case("MAIN", () => FillResultIDMT(section, test, hintList))
                        .Case("PR_F", () => FillResultPreFaultFault(section, test, hintList, indentMargin))
                        .Case("RAMP", () => { })
                        .Case("SEQR", () => { })
                        .Case("CT_M", () => FillResultCtMagnetization(testTable, test, hintList, section))
                        .Case("IMPE", () => FillResultImpedance(test, hintList, section, indentMargin));
                }

                if (test.IncludeSettings)
                {
                    // The settings heading is the prettified SETTINGS name, followed by the
                    // settings table for this instrument.
                    testTable = new SlimLayoutSpacingTable();
                    testTable.AddRow().Cells[0].Elements.Add(new Paragraph().Text(S9aPrettify.Name(item["SETTINGS"], null, null).Value).FontSize(10).Bold());
                    SlimLayoutSpacingTable.Fill(testTable);
                    testTable.Rows.LeftIndent = Unit.FromCentimeter(indentMargin);
                    section.Add(testTable);
                    testTable.WidthAuto();

                    // For example, any INSTRUMENT beginning with "MAIN" selects the MAIN settings
                    // table here.
                    SwitchValue.On<string>(((string)item["INSTRUMENT"]).Substring(0, 4), null)
                        .Case("MAIN", () => section.Add(FillSettingsMain(test, indentMargin)))
                        .Case("PR_F", () => section.Add(FillSettingsPreFaultFault(test, indentMargin)))
                        .Case("RAMP", () => section.Add(FillSettingsRamp(test, indentMargin)))
                        .Case("SEQR", () => section.Add(FillSettingsSeqr(test, indentMargin)))
                        .Case("CT_M", () => section.Add(FillSettingsCtMagnetization(test, hintList, indentMargin)))
                        .Case("IMPE", () => section.Add(FillSettingsImpedance(test, indentMargin)));                   


                }
                // The tag is set only when the whole test was built without an exception.
                section.Tag = "Not empty...";
            }
            catch (Exception exception)
            {
                // A handled exception leaves its red message in the section. Any other exception
                // is rethrown with throw;, which keeps its stack trace.
                if(!CreateExceptionHandler()(exception))
                    throw;
            }
            
        }

        private Func<Exception, bool> CreateExceptionHandler()
        {
            return e =>
                {
                    // Only three exception types get a header; every other type maps to null and
                    // is reported as unhandled.
                    var header = SwitchType<string>.On(e)
                        .Case<BulkInvalidException>(() => "INVALID DATA")
                        .Case<NotImplementedException>(() => "NOT IMPLEMENTED")
                        .Case<NotSupportedException>(() => "NOT SUPPORTED")
                        .Default(() => null);
                    // Only BulkInvalidException adds its message as a second red line.
                    var body = SwitchType<string>.On(e)
                        .Case<BulkInvalidException>(() => e.Message)
                        .Default(() => null);

                    if (header != null)
                    {
                        _section.Add(new Paragraph().Color(Colors.Red).Text(header));
                        if (body != null)
                            _section.Add(new Paragraph().Color(Colors.Red).Text(body));

                        // Returning true tells the constructor the error has been shown and must
                        // not propagate.
                        return true;
                    }
                    return false;
                };
        }

        private static Table FillSettingsMain(S9aReportTest test, double indentMargin)
        {
            BulkItem item = test.Bulk;
            if (item["SETTINGS"]["STATE", 0].Exists("GENERATORS"))
            {
                // The true argument is passed to the MAIN compactor together with the whole bulk;
                // the result is rendered through the "Table" key.
                var table = (Table) AdapterResolver.Resolve<DocumentObject>(S9aCompactor.CreateMAINSettingsTable(item, true),
                                                                           new[] {"Table"});
                if (table.Columns.Count > 7) table.SetWidth(Unit.FromCentimeter(18));
                // Both the table and its format have KeepTogether cleared so long settings tables
                // may split across pages.
                table.KeepTogether = false;
                table.Format.KeepTogether = false;
                table.Rows.LeftIndent = Unit.FromCentimeter(indentMargin);

                return table;
            }
            return null;
        }
        /// <summary>
        /// Fills the header.
        /// </summary>
        /// <param name="section">The section.</param>
        /// <param name="test">The test.</param>
        private static void FillHeader(Section section, S9aReportTest test)
        {
            BulkItem item = test.Bulk;
            // A 12 cm plus 6 cm grid: the name is on the left and the timestamp on the right of a
            // grey first row.
            var headerTable = new Table();
            headerTable.AddColumn(Unit.FromCentimeter(12));
            headerTable.AddColumn(Unit.FromCentimeter(6));
            var headerRow = headerTable.AddRow();
            headerRow.Shading.Color = Colors.LightGray;
            var headerParagraph = headerRow.Cells[0].AddParagraph(test.Name).FontSize(12);
            headerParagraph.Format.Font.Bold = true;
            // Outline level 3 puts the test name into the document outline beneath higher level
            // headings.
            headerParagraph.Format.OutlineLevel = OutlineLevel.Level3;
            if (test.IncludeTimeStamp)
            {
                try
                {
                    // CREATED is parsed with invariant culture but printed with the current
                    // culture's short date and time formats.
                    DateTime dateTime = DateTime.Parse(item["CREATED"], CultureInfo.InvariantCulture);
                    headerRow.Cells[1].AddParagraph(dateTime.ToShortDateString() + " " + dateTime.ToShortTimeString());
                }
                catch (Exception)
                {
                    // When CREATED cannot be parsed, its raw text is shown instead.
                    headerRow.Cells[1].AddParagraph(item["CREATED"]);
                }
            }
            headerRow = headerTable.AddRow();
            headerRow.Cells[0].AddParagraph(test.Comments);

            // MergeRight 1 makes the comments cell span both columns of the second row.
            headerRow.Cells[0].MergeRight = 1;
            // KeepTogether keeps the name and comments rows on the same page, inside a thin 0.02
            // cm border.
            headerTable.KeepTogether = true;
            headerTable.Borders.Width = Unit.FromCentimeter(0.02);
            section.Add(headerTable);
        }
    }
}
