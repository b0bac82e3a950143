using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Dalleno.Adapters;
using Dalleno.Helpers.MigraDoc;
using Dalleno.Helpers.S9a;
using Dalleno.S9aReport;
using Xunit;

namespace ZalriRia.Tests
{
    /// <summary>
    /// "Save Report As PDF": the report of an opened file goes the form's way
    /// (AdapterResolver.Resolve&lt;Stream&gt;(root, ["Pdf", "Export"])) and is read back.
    /// </summary>
    public class PdfReportTests
    {
        public PdfReportTests() { ProgramSetup.Init(); }

        static readonly Dictionary<string, string> Tests = new Dictionary<string, string>
        {
            { "MAIN", TestData.MainTest }, { "PR_F", InstrumentData.PrefaultTest }, { "RAMP", InstrumentData.RampTest },
            { "SEQR", InstrumentData.SequencerTest }, { "CT_M", InstrumentData.CtTest }, { "IMPE", InstrumentData.ImpedanceTest },
        };

        static S9aReportRoot Root(params string[] tests)
        {
            var root = new S9aReportRoot(TestData.Opened(tests));
            // Settings are off by default, and each theory case checks a settings line.
            foreach (var test in root.GroupList.SelectMany(group => group.TestList)) test.IncludeSettings = true;
            return root;
        }

        // Dates are shown in the current culture's short forms.
        static string Shown(int day, int hour, int minute)
        {
            var date = new DateTime(2024, 3, day, hour, minute, 0);
            return date.ToShortDateString() + " " + date.ToShortTimeString();
        }

        static PdfReadBack Save(S9aReportRoot root)
        {
            // The stream is read to the end and disposed before the read-back is returned.
            using (var stream = AdapterResolver.Resolve<Stream>(root, new[] { "Pdf", "Export" }))
                return new PdfReadBack(stream);
        }

        [Theory]
        [InlineData("MAIN", "I> two shots", "501.2 ms", "2 4.000 A", 1)]
        [InlineData("PR_F", "I> prefault and fault", "4.000 A 431.7 ms BI1 Trip 498 Unit time", "3 Off delay 2.000 A 100 ms BI1", 1)]
        [InlineData("RAMP", "I> by ramp", "1.203 A 4030.5 ms BI1 Trip", "2 Speed 0.100 A/s", 0)]
        [InlineData("SEQR", "Two states", "2 Fault 1.500 A 1210 ms BI1", "2 Fault 1.500 A 2000 ms BI1", 0)]
        [InlineData("CT_M", "CT core 1", "147 V 0.0986 A", "Standard used: IEC 61869", 1)]
        [InlineData("IMPE", "Distance zone 1", "2 2.588 Ω 9.659 Ω 10.000 Ω 75.0 °", "FREQUENCY 50.000 Hz", 1)]
        public void SavedPdfShowsTheTestOfEachInstrument(string instrument, string name, string resultLine, string settingsLine, int graphs)
        {
            var pdf = Save(Root(Tests[instrument]));

            Assert.Contains("Test report/All tests/" + name, pdf.Bookmarks);
            var lines = pdf.Lines.ToList();
            // The first two lines are the header (company, test equipment); next come the title,
            // the meta labels, the meta values and the group name.
            Assert.Equal(new[] { "Test report", "Substation Bay", "North E04", "All tests" }, lines.Skip(2).Take(4));
            Assert.Contains(name, lines);
            Assert.Contains("Result", lines);
            Assert.Contains(resultLine, lines);
            Assert.Contains("Settings", lines);
            Assert.Contains(settingsLine, lines);
            Assert.Equal(new[] { "Liberation Sans", "Liberation Sans,Bold" }, pdf.Fonts);
            // Exactly one distinct image is 400x100; every other image counts as a graph.
            Assert.Equal(new[] { "400x100" }, pdf.Images.Where(image => image == "400x100"));
            Assert.Equal(graphs, pdf.Images.Count - 1);
        }

        [Theory]
        [InlineData("IncludeSettings", "Settings", 0)]
        [InlineData("IncludeResult", "Result", 1)]
        [InlineData("IncludeGraph", "Reference", 1)]
        [InlineData("IncludeReference", "Reference", 0)]
        [InlineData("IncludeTimeStamp", null, 0)]
        [InlineData("Include", "I> prefault and fault", 1)]
        public void TestFlagsLeaveTheirPartsOut(string flag, string line, int imagesLeftOut)
        {
            // No line given means the test's timestamp line is checked.
            line = line ?? Shown(14, 9, 2);
            var root = Root(InstrumentData.PrefaultTest);
            var test = root.GroupList[0].TestList[0];
            var before = Save(root);
            // Both saves come from the same root, so only the cleared flag differs between them.
            typeof(S9aReportTest).GetProperty(flag).SetValue(test, false);
            var after = Save(root);

            Assert.Contains(line, before.Lines);
            Assert.DoesNotContain(line, after.Lines);
            Assert.Equal(before.Images.Count - imagesLeftOut, after.Images.Count);
        }

        [Fact]
        public void PageBreaksStartGroupsAndTestsOnANewPage()
        {
            var root = Root(InstrumentData.RampTest, InstrumentData.SequencerTest, InstrumentData.CtTest);
            var first = root.GroupList[0];
            var ct = first.TestList[2];
            first.TestList.Remove(ct);
            // Only the group whose second argument is false is left out: neither it nor its test
            // is bookmarked.
            root.GroupList.Add(new S9aReportGroup("Cores", true, true, new[] { ct }));
            root.GroupList.Add(new S9aReportGroup("Left out", false, true, new[] { new S9aReportTest(ct.Bulk) }));
            first.PageBreak = true;
            // A page break on the first group adds no empty page, but the second test's break
            // moves "Two states" to page 1.
            first.TestList[1].PageBreak = true;

            var pdf = Save(root);
            int PageOf(string line) => pdf.Pages.FindIndex(page => page.Contains(line));

            Assert.Equal(new[] { 0, 0, 1, 2 }, new[] { "All tests", "I> by ramp", "Two states", "Cores" }.Select(PageOf));
            Assert.Equal(new[] { "Test report", "Test report/All tests", "Test report/All tests/I> by ramp",
                "Test report/All tests/Two states", "Test report/Cores", "Test report/Cores/CT core 1" }, pdf.Bookmarks);
        }

        [Theory]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public void HeaderAndFooterGoOnEveryPageOrOnce(bool headerOnAllPages, bool footerOnAllPages)
        {
            var root = Root(InstrumentData.RampTest, InstrumentData.SequencerTest);
            // The page break gives two pages of content.
            root.GroupList[0].TestList[1].PageBreak = true;
            root.ShowHeaderOnAllPages = headerOnAllPages;
            root.ShowFooterOnAllPages = footerOnAllPages;
            root.HeaderText1.Add("Order");
            root.HeaderText2.Add("4711");

            var pages = Save(root).Pages;

            // A footer shown once takes a page of its own, hence three pages.
            Assert.Equal(footerOnAllPages ? 2 : 3, pages.Count);
            Assert.Equal(new[] { "Dalleno Sweden AB", "Test equipment: Lanledex 900 Test file created: " + Shown(14, 8, 12), "Order 4711" }, pages[0].Take(3));
            // The footer shown once has a page of its own, a new section that starts with the
            // first-page header.
            Assert.Equal(headerOnAllPages ? new[] { true, true } : new[] { true, false, true }, pages.Select(page => page.Contains("Dalleno Sweden AB")));
            // Each page number reads "n ( total )", counting that extra footer page.
            Assert.Equal(new[] { 1, 2 }.Select(number => number + " ( " + pages.Count + " )"),
                pages.Take(2).Select(page => page.Single(line => line.EndsWith(" )"))));
            Assert.Equal(pages.Select((page, index) => footerOnAllPages || index == pages.Count - 1),
                pages.Select(page => page.Contains("Tested by: Approved by:")));
        }

        [Fact]
        public void HeaderTakesALogoFileAndLeavesOutWhatIsSwitchedOff()
        {
            var logo = Path.Combine(TestData.ConfigFolder, "logo.png");
            using (var bitmap = new Bitmap(40, 20)) bitmap.Save(logo, System.Drawing.Imaging.ImageFormat.Png);
            var root = Root(InstrumentData.SequencerTest);
            root.LogoLocation = logo;
            // Leaves the creation time out of the test equipment line.
            root.IncludeCreated = false;

            var pdf = Save(root);
            root.ShowHeader = false;
            root.ShowFooter = false;
            var bare = Save(root);

            Assert.Equal(new[] { "40x20" }, pdf.Images);
            Assert.Equal(new[] { "Dalleno Sweden AB", "Test equipment: Lanledex 900", "Test report" }, pdf.Lines.Take(3));
            Assert.Contains("Tested by: Approved by:", pdf.Lines);
            Assert.Empty(bare.Images);
            Assert.Equal(new[] { "Test report", "Substation Bay" }, bare.Lines.Take(2));
            Assert.DoesNotContain("Tested by: Approved by:", bare.Lines);
            // The page number is still shown with header and footer switched off.
            Assert.Contains("1 ( 1 )", bare.Lines);
        }

        [Theory]
        [InlineData(false, false, new[] { "Substation Bay", "North E04" })]
        [InlineData(true, false, new[] { "Plant Feeder", "South F1" })]
        [InlineData(true, true, new[] { "Plant Feeder", "South F1" })]
        public void MetaTableComesFromTheReportLabelsElseFromTheHead(bool reportLabels, bool inHeader, string[] table)
        {
            var root = Root(InstrumentData.RampTest, InstrumentData.SequencerTest);
            root.GroupList[0].TestList[1].PageBreak = true;
            root.MergeMetaInfoWithHeader = inHeader;
            if (reportLabels)
            {
                root.ReportMetaDataLabels.AddRange(new[] { "Plant", "Feeder" });
                root.ReportMetaData.AddRange(new[] { "South", "F1" });
            }

            var pages = Save(root).Pages;

            Assert.Equal(table, pages[0].SkipWhile(line => line != table[0]).Take(2));
            // In the header the table sits two lines above the title; otherwise it is the line
            // after it.
            Assert.Equal(inHeader ? -2 : 1, pages[0].IndexOf(table[0]) - pages[0].IndexOf("Test report"));
            // Only a table in the header repeats on the second page.
            Assert.Equal(inHeader, pages[1].Contains(table[0]));
            Assert.DoesNotContain(reportLabels ? "Substation Bay" : "Plant Feeder", pages.SelectMany(page => page));
        }

        [Fact]
        public void ParagraphSettersFormatTheTextTheyAreChainedWith()
        {
            // A paragraph that starts with plain text, as AddText leaves it.
            var paragraph = new MigraDocCore.DocumentObjectModel.Paragraph();
            paragraph.AddText("Trip: ");
            // The setters format only the text chained after them; "Trip: " stays plain, so one
            // FormattedText is expected.
            paragraph.Bold().Italic().Text("4 A");

            var formatted = Assert.Single(paragraph.Elements.OfType<MigraDocCore.DocumentObjectModel.FormattedText>());
            Assert.True(formatted.Bold && formatted.Italic);
            Assert.Equal("4 A", ((MigraDocCore.DocumentObjectModel.Text)formatted.Elements[0]).Content);
        }

        [Theory]
        [InlineData("Fault", new[] { "Prefault", "Fault", "Off delay" })]
        [InlineData("Prefault", new[] { "Prefault", "Off delay", "Fault" })]
        public void PrefaultSettingsPutTheOffDelayRowAfterItsState(string stateWithOffDelay, string[] names)
        {
            var test = stateWithOffDelay == "Fault" ? InstrumentData.PrefaultTest
                : InstrumentData.PrefaultTest.Replace("        OFF_DELAY = 100\n", "").Replace("        MAX_DURATION = 1000\n", "        MAX_DURATION = 1000\n        OFF_DELAY = 100\n");

            var rows = S9aCompactor.CreatePR_FSettingsTable(TestData.Opened(test)["TEST"]["SETTINGS"].All("STATE"));

            Assert.Equal(names, rows.Select(row => (string)row["NAME"]));
            // The off-delay row shows its delay in the MAX_DURATION column.
            Assert.Equal("100", (string)rows.Single(row => (string)row["NAME"] == "Off delay")["MAX_DURATION"]);
        }
    }
}
