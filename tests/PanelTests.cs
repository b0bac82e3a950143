using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Dalleno.Adapters;
using Dalleno.Adapters.S9aReport.WindowsForms;
using Dalleno.Formatters.S9aReport.Json;
using Dalleno.Helpers.S9a;
using Dalleno.Helpers.WindowsForms;
using Dalleno.S9aReport;
using Xunit;

namespace ZalriRia.Tests
{
    /// <summary>
    /// The panels the report editor shows for the root, a group and the header/footer template,
    /// resolved as S9aReportRootControl resolves them, edited through their controls.
    /// </summary>
    public class PanelTests
    {
        /// <summary>
        /// Both set-ups are idempotent, so each test class can call them: the adapters and PDF
        /// set-up run once, and the test data folder and localization are ready before any panel is
        /// built.
        /// </summary>
        public PanelTests() { ProgramSetup.Init(); TestData.Init(); }

        /// <summary>
        /// A second test with its own ID and name, so the opened file's first group holds two
        /// tests, MainTest at index 0 and this one at index 1.
        /// </summary>
        static readonly string SecondTest = TestData.MainTest.Replace("ID = 1", "ID = 2").Replace("I> two shots", "I> second");

        static S9aReportRoot Root(List<string> labels = null, List<string> values = null)
        {
            return new S9aReportRoot(TestData.Opened(TestData.MainTest, SecondTest), rootReportMetaDataLabels: labels, rootReportMetaData: values);
        }

        static IEnumerable<Control> All(Control control)
        {
            // Depth first, each control before its descendants, so text boxes come in layout order
            // and the tests can pick them by index.
            return control.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(All(child)));
        }

        static T Named<T>(Control panel, string key) where T : Control
        {
            // Labels and check boxes show the prettified key, not the key itself; First throws
            // when nothing matches.
            return All(panel).OfType<T>().First(control => control.Text == S9aPrettify.Prettify(key));
        }

        static void Click(Control panel, string key, int index = 0)
        {
            // Panels repeat button texts; the template panel has ADDROW and REMOVEROW once for the
            // header (index 0) and once for the footer (index 1).
            All(panel).OfType<Button>().Where(button => button.Text == S9aPrettify.Prettify(key)).ElementAt(index).PerformClick();
        }

        /// <summary>The text boxes of the input table in a cell of the layout that holds the given control.</summary>
        static List<TextBox> Cells(Control beside, int column, int row)
        {
            // Column and row are positions in the TableLayoutPanel that holds the given control;
            // the cell holds the input table whose text boxes are returned.
            return ((TableLayoutPanel)beside.Parent).GetControlFromPosition(column, row).Controls.OfType<TextBox>().ToList();
        }

        /// <summary>Runs the action, answering each file dialog it opens with the path.</summary>
        static void ChoosingFile(string path, Action action)
        {
            // Mono's file dialog opens in its last folder, else the desktop, and stops on a message
            // that cannot be answered from here when that folder is missing.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            // The dialog is modal and blocks the action, but a WinForms timer ticks through the
            // dialog's own message loop, so it can answer from the UI thread.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, args) =>
            {
                foreach (var form in Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToList())
                {
                    // The file name field is the first editable (DropDown) combo box; the accept
                    // button then confirms the typed path.
                    All(form).OfType<ComboBox>().First(box => box.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                    ((Button)form.AcceptButton).PerformClick();
                }
            };
            timer.Start();
            // The timer stops even when the action throws, as when a chosen file is refused, so it
            // cannot answer a later test's dialogs.
            try { action(); }
            finally { timer.Stop(); timer.Dispose(); }
        }

        [Fact]
        public void RootPanelEditsReachTheReport()
        {
            var root = Root();
            // The key picks which of the root's panels to build: "rootPanel" here, "rootTemplate"
            // for the header/footer template.
            var panel = AdapterResolver.Resolve<Panel>(root, new[] { "rootPanel" });
            Assert.IsType<S9aReportRootPanel>(panel);
            // Building the root can mark it dirty (the meta theory shows when), so this reset
            // makes the last assertion prove the edits set it.
            root.IsDirty = false;

            var boxes = All(panel).OfType<TextBox>().ToList();
            boxes.Single(box => box.Text == "Dalleno Sweden AB").Text = "Acme relay tests";
            // Without the header box there are eight: four label boxes, then four value boxes;
            // meta[1] is the second label and meta[7] the fourth value.
            var meta = boxes.Where(box => box.Text != "Acme relay tests").ToList();
            meta[1].Text = "Feeder";
            meta[7].Text = "Anna";
            // The check box text goes on with the file's creation time after this prefix, so only
            // its start can be matched.
            All(panel).OfType<CheckBox>().Single(box => box.Text.StartsWith(S9aPrettify.Prettify("Test file created: "))).Checked = false;
            // This box sets MergeMetaInfoWithHeader, as the assertions below show.
            Named<CheckBox>(panel, "cbxShowAllSectionHeadings").Checked = true;

            Assert.Equal("Acme relay tests", root.HeaderText);
            Assert.Equal(new[] { "Substation", "Feeder", "", "" }, root.ReportMetaDataLabels);
            Assert.Equal(new[] { "North", "E04", "", "Anna" }, root.ReportMetaData);
            Assert.False(root.IncludeCreated);
            Assert.True(root.MergeMetaInfoWithHeader);
            Assert.True(root.IsDirty);
        }

        [Theory]
        [InlineData("include_timestamps", "IncludeTimeStamp")]
        [InlineData("cbxShowAllGraphs", "IncludeGraph")]
        [InlineData("cbxShowAllSettings", "IncludeSettings")]
        public void ApplyToAllTestsStartsCheckedOnlyWhenEveryTestHasItAndSetsEveryTest(string key, string property)
        {
            var root = Root();
            var tests = root.GroupList[0].TestList;
            var info = typeof(S9aReportTest).GetProperty(property);
            // The panel reads the tests' state when it is built, so the flags are set before
            // resolving it.
            foreach (var test in tests) info.SetValue(test, true);
            Assert.True(Named<CheckBox>(AdapterResolver.Resolve<Panel>(root, new[] { "rootPanel" }), key).Checked);

            // With one test off, a newly built panel starts the box unchecked; the first panel
            // would still show the old state.
            info.SetValue(tests[1], false);
            var box = Named<CheckBox>(AdapterResolver.Resolve<Panel>(root, new[] { "rootPanel" }), key);
            Assert.False(box.Checked);
            box.Checked = true;
            Assert.All(tests, test => Assert.True((bool)info.GetValue(test)));
            box.Checked = false;
            Assert.All(tests, test => Assert.False((bool)info.GetValue(test)));
        }

        [Theory]
        // Four stored entries are shown as they are; any other count is replaced by the HEAD's
        // IDLABELn/IDTEXTn (padded to four), and the report is marked dirty.
        [InlineData(new[] { "A", "B", "C", "D" }, new[] { "1", "2", "3", "4" }, new[] { "A", "B", "C", "D", "1", "2", "3", "4" }, false)]
        [InlineData(new string[0], new string[0], new[] { "Substation", "Bay", "", "", "North", "E04", "", "" }, true)]
        [InlineData(new[] { "A" }, new[] { "A", "B", "C", "D" }, new[] { "Substation", "Bay", "", "", "A", "B", "C", "D" }, true)]
        public void MetaLabelsAndValuesComeFromTheReportElseFromTheHead(string[] labels, string[] values, string[] shown, bool dirty)
        {
            // Root stores copies, so the InlineData arrays stay as the expected values.
            var root = Root(labels.ToList(), values.ToList());
            var panel = AdapterResolver.Resolve<Panel>(root, new[] { "rootPanel" });

            var boxes = All(panel).OfType<TextBox>().Where(box => box.Text != root.HeaderText).ToList();
            Assert.Equal(shown, boxes.Select(box => box.Text));
            // Labels and values are checked on their own: in the last case the single label is
            // replaced while the four values are kept.
            Assert.Equal(dirty, root.IsDirty);
            // boxes[3] is the fourth label box, so the edit must reach ReportMetaDataLabels[3].
            boxes[3].Text = "Edited";
            Assert.Equal("Edited", root.ReportMetaDataLabels[3]);
        }

        [Fact]
        public void GroupPanelEditsReachTheGroup()
        {
            var root = Root();
            var group = root.GroupList[0];
            var panel = AdapterResolver.Resolve<Panel>(group);
            Assert.IsType<S9aReportGroupPanel>(panel);

            // The group's name box is the only LabeledValueControl in the panel.
            All(panel).OfType<LabeledValueControl>().Single().Controls.OfType<TextBox>().Single().Text = "Feeder E04";
            Named<CheckBox>(panel, "New_page_on_group").Checked = true;
            Click(panel, "ADDROW");
            // Skip(1) passes over the name box; the rest are the group data cells, four of them
            // after ADDROW.
            var cells = All(panel).OfType<TextBox>().Skip(1).ToList();
            var seen = new List<string>();
            // Subscribed after ADDROW so only the cell edit is recorded; the joined data shows
            // GroupData is already updated when PropertyChanged fires.
            group.PropertyChanged += (sender, args) => seen.Add(string.Join("|", group.GroupData));
            cells[2].Text = "Relay 7SJ";

            Assert.Equal("Feeder E04", group.Name);
            Assert.True(group.PageBreak);
            Assert.Equal(new[] { "", "", "Relay 7SJ", "" }, group.GroupData);
            Assert.Equal("||Relay 7SJ|", seen.Last());
            Assert.True(group.IsDirty);
            // An edit in a group also marks its report dirty.
            Assert.True(root.IsDirty);
        }

        /// <summary>
        /// Four or eight empty cells lose their last four; a non-empty cell among the last four,
        /// five empty cells or no cells leave the data as it is.
        /// </summary>
        [Theory]
        [InlineData(new[] { "", "", "", "" }, new string[0])]
        [InlineData(new[] { "a", "", "", "", "", "", "", "" }, new[] { "a", "", "", "" })]
        [InlineData(new[] { "", "", "", "", "", "", "x", "" }, null)]
        [InlineData(new[] { "", "", "", "", "" }, null)]
        [InlineData(new string[0], null)]
        public void GroupRowsAreRemovedFourAtATimeOnlyWhenTheLastFourCellsAreEmpty(string[] data, string[] after)
        {
            var group = new S9aReportGroup("G", groupData: data.ToList());
            var panel = AdapterResolver.Resolve<Panel>(group);

            Click(panel, "REMOVEROW");

            Assert.Equal(after ?? data, group.GroupData);
            // The panel has one text box besides the cells, the group name.
            Assert.Equal(group.GroupData.Count, All(panel).OfType<TextBox>().Count() - 1);
            Click(panel, "ADDROW");
            Assert.Equal((after ?? data).Length + 4, All(panel).OfType<TextBox>().Count() - 1);
        }

        [Fact]
        public void TestPanelEditsTheTestAndShowsItsDataReadOnly()
        {
            // The first test of the first group is MainTest, "I> two shots".
            var test = Root().GroupList[0].TestList[0];
            var panel = AdapterResolver.Resolve<Panel>(test);

            var boxes = All(panel).OfType<TextBox>().ToList();
            Assert.Equal(new[] { "I> two shots", "Setting 1 A" }, boxes.Select(box => box.Text));
            boxes[0].Text = "Renamed";
            Named<CheckBox>(panel, "Include_Settings").Checked = true;

            Assert.Equal("Renamed", test.Name);
            Assert.True(test.IncludeSettings);
            Assert.Contains(All(panel).OfType<Label>(), label => label.Text == "MAIN");
        }

        [Fact]
        public void TemplatePanelEditsReachTheReport()
        {
            var root = Root();
            var panel = AdapterResolver.Resolve<Panel>(root, new[] { "rootTemplate" });
            Assert.IsType<S9aReportTemplatePanel>(panel);
            var logo = All(panel).OfType<PictureBox>().Single();
            var image = Path.Combine(TestData.ConfigFolder, "logo.png");
            // A 40 by 20 PNG, so the assertion on the logo's size shows this file was loaded.
            using (var bitmap = new Bitmap(40, 20)) bitmap.Save(image, ImageFormat.Png);

            All(panel).OfType<TextBox>().Single(box => box.Text == "Dalleno Sweden AB").Text = "Acme";
            Named<CheckBox>(panel, "showHeader").Checked = false;
            Named<CheckBox>(panel, "ShowHeaderOnAllPages").Checked = false;
            Named<CheckBox>(panel, "showFooter").Checked = false;
            Named<CheckBox>(panel, "ShowFooterOnAllPages").Checked = false;
            // ADDROW at index 0 adds one empty entry to both HeaderText1 and HeaderText2.
            Click(panel, "ADDROW");
            // Column 1, row 3 holds the HeaderText2 boxes; the header lists start empty here, so
            // [0] is the row just added.
            Cells(logo, 1, 3)[0].Text = "Order 42";
            // OnClick is protected and PictureBox has no PerformClick, so it is invoked by
            // reflection.
            Action clickLogo = () => logo.GetType().GetMethod("OnClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(logo, new object[] { EventArgs.Empty });
            // A file that is not an image is refused and leaves the report's logo as it was.
            var notAnImage = Path.Combine(TestData.ConfigFolder, "not-an-image.png");
            File.WriteAllText(notAnImage, "text");
            // The exception reaches the test through ChoosingFile's finally, which still stops the
            // timer.
            Assert.ThrowsAny<Exception>(() => ChoosingFile(notAnImage, clickLogo));
            Assert.Equal("", root.LogoLocation);
            ChoosingFile(image, clickLogo);
            // "⇄" swaps logo and text: the logo moves to column 0 and ReverseHeaderLogo is set.
            All(panel).OfType<Button>().Single(button => button.Text == "⇄").PerformClick();

            Assert.Equal("Acme", root.HeaderText);
            Assert.False(root.ShowHeader || root.ShowHeaderOnAllPages || root.ShowFooter || root.ShowFooterOnAllPages);
            Assert.Equal(new[] { "" }, root.HeaderText1);
            Assert.Equal(new[] { "Order 42" }, root.HeaderText2);
            Assert.Equal(image, root.LogoLocation);
            Assert.Equal(new Size(40, 20), logo.Image.Size);
            Assert.True(root.ReverseHeaderLogo);
            Assert.Equal(0, ((TableLayoutPanel)logo.Parent).GetColumn(logo));
        }

        [Fact]
        public void TemplateIsSavedSavedAsAndOpened()
        {
            // Opening a file makes the template folder (S9aReportJsonFormatter.Deserialize).
            Directory.CreateDirectory(Path.Combine(TestData.ConfigFolder, "ZalriRia"));
            var root = Root();
            root.HeaderText = "Saved";
            root.ReverseHeaderLogo = true;
            // FooterText2 already holds "Approved by:" and "Date: " and FooterText1 "Tested by:"
            // and "Date: "; each gets one entry so they stay the same length.
            root.FooterText2.Add("Stamp");
            root.FooterText1.Add("");
            var panel = AdapterResolver.Resolve<Panel>(root, new[] { "rootTemplate" });
            var other = Path.Combine(TestData.ConfigFolder, "other.s9t");

            Click(panel, "Save_Template");
            ChoosingFile(other, () => Click(panel, "Save_Template_As"));
            var opened = (S9aReportRoot)new S9aReportJsonFormatter { Context = new System.Runtime.Serialization.StreamingContext(System.Runtime.Serialization.StreamingContextStates.All, root.Bulk) }.Deserialize();
            // The template Save_Template wrote is deleted once read, so later tests do not open
            // it.
            File.Delete(Path.Combine(TestData.ConfigFolder, "ZalriRia", "template.s9t"));
            Assert.Equal("Saved", opened.HeaderText);
            Assert.Equal(new[] { "Approved by:", "Date: ", "Stamp" }, opened.FooterText2);

            // Swapping back here turns ReverseHeaderLogo off, so the opened template must restore
            // it.
            All(panel).OfType<Button>().Single(button => button.Text == "⇄").PerformClick();
            root.HeaderText = "Changed";
            // Index 1 adds a footer row the opened template must replace.
            Click(panel, "ADDROW", 1);
            ChoosingFile(other, () => Click(panel, "Open_Template"));

            Assert.Equal("Saved", root.HeaderText);
            Assert.True(root.ReverseHeaderLogo);
            var logo = All(panel).OfType<PictureBox>().Single();
            Assert.Equal(0, ((TableLayoutPanel)logo.Parent).GetColumn(logo));
            var footer = Named<CheckBox>(panel, "showFooter");
            Assert.Equal(new[] { "Tested by:", "Date: ", "" }, Cells(footer, 0, 1).Select(box => box.Text));
            // After opening, the footer boxes edit the root's new lists.
            Cells(footer, 1, 1)[2].Text = "Seal";
            Assert.Equal("Seal", root.FooterText2[2]);
        }

        [Theory]
        [InlineData(0, "", "", true)]
        [InlineData(0, "x", "", false)]
        [InlineData(0, "", "x", false)]
        [InlineData(1, "", "", true)]
        [InlineData(1, "", "x", false)]
        public void TemplateRowsAreRemovedInPairsOnlyWhenBothLastEntriesAreEmpty(int which, string left, string right, bool removed)
        {
            var root = Root();
            // which 0 takes the header lists and 1 the footer lists, matching the REMOVEROW and
            // ADDROW index.
            var lists = which == 0 ? new[] { root.HeaderText1, root.HeaderText2 } : new[] { root.FooterText1, root.FooterText2 };
            lists[0].Add(left);
            lists[1].Add(right);
            // Copies, since the lists are changed in place by the panel.
            var before = lists.Select(list => list.ToList()).ToList();
            var panel = AdapterResolver.Resolve<Panel>(root, new[] { "rootTemplate" });

            Click(panel, "REMOVEROW", which);

            Assert.Equal(removed ? before[0].Take(before[0].Count - 1) : before[0], lists[0]);
            Assert.Equal(removed ? before[1].Take(before[1].Count - 1) : before[1], lists[1]);
            Click(panel, "ADDROW", which);
            Assert.Equal(lists[0].Count, lists[1].Count);
            // ADDROW adds one empty entry to each list, so the last pair is "" and "".
            Assert.Equal("", lists[0].Last() + lists[1].Last());
        }
    }
}
