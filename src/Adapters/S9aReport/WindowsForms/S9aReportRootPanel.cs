/*
 * Builds the Windows Forms panel that edits report-wide options of an S9aReportRoot. The
 * constructor lays out the file name, an editable header, the creation date, a grid of metadata
 * text boxes and checkboxes that apply one setting to every test in every group. Initial checkbox
 * states are read from the root or its tests. CheckedChanged and TextChanged handlers write edits
 * straight back into that same root, so the panel and the root share state for the panel's
 * lifetime. AddMetaInfoTableControls seeds the metadata grid either from the root's stored lists
 * or from HEAD items, and marks the root dirty when it rewrites those lists.
 */
using Dalleno.Bulk;
using Dalleno.Helpers.CSharp;
using Dalleno.Helpers.S9a;
using Dalleno.Helpers.WindowsForms;
using Dalleno.S9aReport;
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Dalleno.Adapters.S9aReport.WindowsForms
{
    [System.ComponentModel.DesignerCategory("Code")]
    public class S9aReportRootPanel : SlimLayoutPanel
    {
        /// <summary>
        /// Controls are added to this single-column panel in the order they appear on screen:
        /// metadata section, spacer, checkbox panel holding the metadata grid, spacer, allSecPanel,
        /// the "apply to all" label, then the three per-test checkboxes.
        /// </summary>
        public S9aReportRootPanel(S9aReportRoot root)
        {

            this.ColumnCount(1).SizeAuto();

            // The HEAD section supplies the CREATED value and the dynamically named items that
            // seed the metadata grid.
            var head = root.Bulk["HEAD"];
            SlimLayoutSpacingPanel metaFieldsSecPanel = new SlimLayoutSpacingPanel().SizeAuto().ColumnCount(3);
            SlimLayoutSpacingPanel repMetaInfoSecPanel = new SlimLayoutSpacingPanel().SizeAuto().ColumnCount(1);
            SlimLayoutSpacingPanel allSecPanel = new SlimLayoutSpacingPanel().SizeAuto().ColumnCount(3);
            SlimLayoutSpacingPanel repSecPanel = new SlimLayoutSpacingPanel().SizeAuto().ColumnCount(1);

            var txtReportHeader = new TextBox();
            txtReportHeader.Text = root.HeaderText;
            txtReportHeader.CenterVert(false);
            txtReportHeader.CenterHoriz(false);
            txtReportHeader.Height *=2;
            txtReportHeader.Width *= 2;
            txtReportHeader.FontSize(16);
            Binder.Bind<string>(root, "HeaderText", txtReportHeader, "Text");

            var lblFilePath = new Label() { Text = (root.FilePath) }.FontSizeMult(1.5f).SizeAuto();
            lblFilePath.Margin = new Padding(0, 0, 0, 10);
            metaFieldsSecPanel.Controls.Add(lblFilePath, 0, 0);
            // The header text box, built and bound above, takes the free row under the file name.
            metaFieldsSecPanel.Controls.Add(txtReportHeader, 0, 1);

            // CREATED is parsed with the invariant culture and shown as the short date, a space
            // and the short time in the current culture; if parsing throws, the raw CREATED text
            // is shown unchanged.
            string date;
            try {
                date = DateTime.Parse(head["CREATED"].Value, CultureInfo.InvariantCulture).ToShortDateString() + " " + DateTime.Parse(head["CREATED"].Value, CultureInfo.InvariantCulture).ToShortTimeString();
            } catch(Exception) {
                date = head["CREATED"].Value;
            }
            var cbxIncludeCreated = new CheckBox()
            {
                Text = S9aPrettify.Prettify("Test file created: ") + date.ToString(),
                Checked = root.IncludeCreated
            }.SizeAuto();
            metaFieldsSecPanel.Controls.Add(new Label()
            {
                Text = S9aPrettify.Prettify("Test Equipment: ") + "Lanledex 900"
            }.SizeAuto(), 0,2);
            metaFieldsSecPanel.Controls.Add(cbxIncludeCreated, 0, 3);

            // The box starts checked and is cleared when any test has IncludeTimeStamp false; the
            // break exits only the inner loop, but later groups cannot re-check it, so the result
            // is the same.
            var cbxIncludeTestTimestamps = new CheckBox()
            {
                Text = S9aPrettify.Prettify("include_timestamps"),
                Checked = true
            }.SizeAuto();
            foreach (var group in root.GroupList)
            {
                foreach (var test in group.TestList)
                {
                    if (!test.IncludeTimeStamp)
                    {
                        cbxIncludeTestTimestamps.Checked = false;
                        break;
                    }
                }
            }
            Label lblsep2 = new Label();
            lblsep2.Height = 45;
            Controls.Add(metaFieldsSecPanel);
            Controls.Add(lblsep2);
            var cbxPanel = new SlimLayoutSpacingPanel().SizeAuto().ColumnCount(4);
            Controls.Add(cbxPanel);

            // Keeps HEAD items whose whole name is the dynamic label pattern followed by the
            // dynamic number pattern; the next line does the same with the text pattern. Both are
            // lazy queries, re-run on each Count or ElementAt call in AddMetaInfoTableControls.
            var items = head.Where(item => new Regex("^" + BulkItem.RegexStringDynamicLabel + BulkItem.RegexStringDynamicNumber + "$").IsMatch(item.Name));
            var values = head.Where(item => new Regex("^" + BulkItem.RegexStringDynamicText + BulkItem.RegexStringDynamicNumber + "$").IsMatch(item.Name));

            AddMetaInfoTableControls(items, values, root, cbxPanel);

            Label lblsep = new Label();
            lblsep.Height = 45;
            Controls.Add(lblsep);

            Controls.Add(allSecPanel);

            var cbxShowAllGraphs = new CheckBox()
            {
                Text = S9aPrettify.Prettify("cbxShowAllGraphs"),
                Checked = true
            }.SizeAuto();

            var cbxShowAllSettings = new CheckBox()
            {
                Text = S9aPrettify.Prettify("cbxShowAllSettings"),
                Checked = true
            }.SizeAuto();

            // Unlike the graph and settings boxes, which are derived from the tests, this one
            // mirrors the root's MergeMetaInfoWithHeader flag.
            var cbxShowAllSectionHeadings = new CheckBox()
            {
                Text = S9aPrettify.Prettify("cbxShowAllSectionHeadings"),
                Checked = root.MergeMetaInfoWithHeader
            }.SizeAuto();

            // A box stays checked only if every test in every group has its flag set; a single
            // false clears it, and nothing later sets it back.
            foreach (var group in root.GroupList)
            {
                foreach (var test in group.TestList)
                {
                    
                    if (!test.IncludeGraph)
                    {
                        cbxShowAllGraphs.Checked = false;
                    }

                    if (!test.IncludeSettings)
                    {
                        cbxShowAllSettings.Checked = false;
                    }
                }
            }

            // Row 2 of the checkbox panel lies below the two text-box rows that
            // AddMetaInfoTableControls fills.
            cbxPanel.Controls.Add(cbxShowAllSectionHeadings, 0, 2);

            var lblApplyToAll = new Label()
            {
                Text = S9aPrettify.Prettify("Apply_to_all_tests")
            }.SizeAuto();

            Controls.Add(lblApplyToAll);

            lblApplyToAll.FontSize(12f);
            lblApplyToAll.Margin = new Padding(0, 0, 0, 5);

            Controls.Add(cbxIncludeTestTimestamps);
            Controls.Add(cbxShowAllGraphs);
            Controls.Add(cbxShowAllSettings);

            // Each handler overwrites the flag on every test with the box's state, so checking a
            // box that one test had cleared turns the flag on for all tests.
            cbxIncludeTestTimestamps.CheckedChanged += (sender, args) => {
                foreach (var group in root.GroupList)
                {
                    foreach (var test in group.TestList)
                    {
                        test.IncludeTimeStamp = cbxIncludeTestTimestamps.Checked;
                    }
                }
            };

            cbxShowAllSectionHeadings.CheckedChanged += (sender, args) => {
                root.MergeMetaInfoWithHeader = cbxShowAllSectionHeadings.Checked;
            };

            cbxShowAllGraphs.CheckedChanged += (sender, args) =>
            {
                foreach (var group in root.GroupList)
                {
                    foreach (var test in group.TestList)
                    {
                        test.IncludeGraph = cbxShowAllGraphs.Checked;
                    }
                }
            };

            cbxShowAllSettings.CheckedChanged += (sender, args) => {
                foreach (var group in root.GroupList)
                {
                    foreach (var test in group.TestList)
                    {
                        test.IncludeSettings = cbxShowAllSettings.Checked;
                    }
                }
            };

            cbxIncludeCreated.CheckedChanged += (sender, args) => {
                // The sender here is cbxIncludeCreated, the only control this handler is attached
                // to.
                root.IncludeCreated = ((CheckBox)sender).Checked;
            };
        }

        /// <summary>
        /// Fills the panel with a 4×2 grid of text boxes: row 0 edits root.ReportMetaDataLabels,
        /// row 1 edits root.ReportMetaData. Each stored list is used as-is only when it holds
        /// exactly four entries; otherwise it is rebuilt in order from items or values, padded with
        /// empty strings.
        /// </summary>
        private void AddMetaInfoTableControls(System.Collections.Generic.IEnumerable<BulkItem> items, System.Collections.Generic.IEnumerable<BulkItem> values, S9aReportRoot root, SlimLayoutSpacingPanel panel)
        {
            int numOfElementsPerRow = 4;
            int numOfRows = 2;
            int numOfTextBoxesTotal = numOfElementsPerRow * numOfRows;

            var txtLabels = new System.Collections.Generic.List<TextBox>();
            var txtValues = new System.Collections.Generic.List<TextBox>();
            int row = 0;
            for (int i = 0; i < numOfTextBoxesTotal; i++)
            {
                var textBox = new TextBox();
                textBox.Width = 100;
                // Row is 0 for i = 0 to 3 and 1 for i = 4 to 7, advanced at the bottom of the
                // loop.
                if (row == 0)
                {

                    // Stored labels are used only when exactly four exist. Any other count is
                    // replaced by the values from the HEAD items, or an empty string if there are
                    // fewer items, and marks the root dirty.
                    if (root.ReportMetaDataLabels.Any() && root.ReportMetaDataLabels.Count == numOfElementsPerRow)
                    {
                        textBox.Text = root.ReportMetaDataLabels[i];
                    }
                    else
                    {
                        textBox.Text = (items.Count() > i ? items.ElementAt(i).Value : "");
                        // Clearing at the first index drops the stored list once, so the four Adds
                        // leave exactly four entries; e.g. two stored labels and three matching
                        // HEAD items give the three item values plus "".
                        if (i == 0) root.ReportMetaDataLabels.Clear();
                        root.ReportMetaDataLabels.Add(textBox.Text);
                        root.IsDirty = true;
                    }
                    txtLabels.Add(textBox);

                    // The handler copies every label box into the list by position, not just the
                    // changed one; the list always has four entries by now, so indexes 0 to 3 are
                    // valid. It is attached after Text is set, so seeding does not fire it.
                    textBox.TextChanged += (sender, args) => {
                        for (int l = 0; l < txtLabels.Count(); l++)
                        {
                            root.ReportMetaDataLabels[l] = txtLabels[l].Text;
                            root.IsDirty = true;
                        }
                    };
                }
                else {
                    // Same rule as the label row with the index shifted by four: i = 5 reads
                    // ReportMetaData[1] or the second matching value item.
                    if (root.ReportMetaData.Any() && root.ReportMetaData.Count == numOfElementsPerRow)
                    {
                        textBox.Text = root.ReportMetaData[i - numOfElementsPerRow];
                    }
                    else
                    {
                        textBox.Text = (values.Count() > i - numOfElementsPerRow ? values.ElementAt(i - numOfElementsPerRow).Value : "");
                        // Clearing at i = 4, the first value box, mirrors the label row so the
                        // list ends with exactly four entries.
                        if (i == numOfElementsPerRow) root.ReportMetaData.Clear();
                        root.ReportMetaData.Add(textBox.Text);
                        root.IsDirty = true;
                    }
                    txtValues.Add(textBox);

                    textBox.TextChanged += (sender, args) => {
                        for (int l = 0; l < txtValues.Count(); l++)
                        {
                            root.ReportMetaData[l] = txtValues[l].Text;
                            root.IsDirty = true;
                        }
                    };
                }

                // Column is i minus four times the row, e.g. i = 6 lands in row 1, column 2;
                // reaching column 3 advances the row, so i = 4 starts row 1.
                panel.Controls.Add(textBox, i - (numOfElementsPerRow * row), row);
                if (i - (numOfElementsPerRow * row) == numOfElementsPerRow - 1)
                {
                    row ++;
                }
            }
        }
    }
}
