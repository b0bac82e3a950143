/*
 * Builds an editor for the header and footer settings of an S9aReportRoot and keeps it tied to
 * that root. The constructor lays out a top panel (show-header boxes, column switch, logo, header
 * text, two columns of header rows) and a bottom panel (footer boxes, two columns of footer rows,
 * template save and open buttons). It binds the checkboxes and header text to root properties and
 * wires the click handlers. Every handler writes to the same root object the constructor received,
 * and the row handlers also share the captured text-box lists and input tables, which the open
 * handler replaces.
 */
using Dalleno.Bulk;
using Dalleno.Helpers.CSharp;
using Dalleno.Helpers.S9a;
using Dalleno.Helpers.WindowsForms;
using Dalleno.S9aReport;
using Dalleno.ZalriRia.Dependencies.Dalleno.Helpers.WindowsForms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Dalleno.Formatters.S9aReport.Json;
using Dalleno.ZalriRia.Properties;
using System.IO;

namespace Dalleno.Adapters.S9aReport.WindowsForms
{
    /// <summary>
    /// Single-column panel whose content is built entirely in its constructor; it keeps no fields,
    /// so all state lives in the root and in locals captured by the handlers.
    /// </summary>
    public class S9aReportTemplatePanel : SlimLayoutPanel
    {
        public S9aReportTemplatePanel(S9aReportRoot root)
        {
            // The Controls.Add calls below add the sections in this order: top panel, spacer,
            // footerPanel, spacer, bottom panel.
            SlimLayoutPanel panel = this.ColumnCount(1).SizeAuto();

            var header = root.Bulk["HEAD"];

            // Top Control Panel -----------------------------------------------------------------------

            SlimLayoutSpacingPanel topControlPanel = new SlimLayoutSpacingPanel().SizeAuto().ColumnCount(3);
            // Both panels have three columns; the top panel uses rows 0, 1 and 3, and the bottom
            // panel uses rows 0 to 2.
            SlimLayoutSpacingPanel bottomControlPanel = new SlimLayoutSpacingPanel().SizeAuto().ColumnCount(3);

            CheckBox cbxshowheader = new CheckBox { Text = S9aPrettify.Prettify("showHeader") };
            CheckBox cbxshowfooter = new CheckBox { Text = S9aPrettify.Prettify("showFooter") };
            CheckBox cbxshowheaderonallpages = new CheckBox { Text = S9aPrettify.Prettify("ShowHeaderOnAllPages"), Width = 250 };
            CheckBox cbxshowfooteronallpages = new CheckBox { Text = S9aPrettify.Prettify("ShowFooterOnAllPages"), Width = 250 };

            SlimLayoutSpacingPanel EditFields1Panel = new SlimLayoutSpacingPanel().SizeAuto().ColumnCount(1);
            SlimLayoutSpacingPanel EditFields2Panel = new SlimLayoutSpacingPanel().SizeAuto().ColumnCount(1);

            Button btnaddrow1 = new Button { Text = S9aPrettify.Prettify("ADDROW") }.SizeAuto();
            Button btnremoverow1 = new Button { Text = S9aPrettify.Prettify("REMOVEROW") }.SizeAuto();
            Button btnaddrow2 = new Button { Text = S9aPrettify.Prettify("ADDROW") }.SizeAuto();
            Button btnremoverow2 = new Button { Text = S9aPrettify.Prettify("REMOVEROW") }.SizeAuto();

            // Its click swaps the logo and the header text box between columns 0 and 1 of the top
            // panel.
            Button btnswitchcolumns = new Button { Text = "⇄" }.FontSizeMult(2).SizeAuto();
            CheckBox reverseLogoCheckbox = new CheckBox();

            // Zoom scales the chosen image to fit the 200 by 100 box while keeping its aspect
            // ratio.
            PictureBox logo = new PictureBox { SizeMode = PictureBoxSizeMode.Zoom, Size = new Size(200, 100) };
            // These lists are passed to the helper with the matching table and root list; the
            // remove-row handler later drops the last entry from each.
            List<TextBox> hdr1 = new List<TextBox>();
            List<TextBox> hdr2 = new List<TextBox>();
            SlimLayoutSpacingPanel tbxheaderinputTable1 = new SlimLayoutSpacingPanel().ColumnCount(1).SizeAuto();
            SlimLayoutSpacingPanel tbxheaderinputTable2 = new SlimLayoutSpacingPanel().ColumnCount(1).SizeAuto();
            TextBox tbxheader = new TextBox();
            AddInputTables.AddTextInputTable(tbxheaderinputTable1, root.HeaderText1, 1, hdr1, 2, root);
            AddInputTables.AddTextInputTable(tbxheaderinputTable2, root.HeaderText2, 1, hdr2, 2, root);
            // The header input tables sit side by side in row 3, column 0 for HeaderText1 and
            // column 1 for HeaderText2.
            topControlPanel.Controls.Add(tbxheaderinputTable1, 0, 3);
            topControlPanel.Controls.Add(tbxheaderinputTable2, 1, 3);

            List<TextBox> ftr1 = new List<TextBox>();
            List<TextBox> ftr2 = new List<TextBox>();
            SlimLayoutSpacingPanel tbxfooterinputTable1 = new SlimLayoutSpacingPanel().ColumnCount(1).SizeAuto();
            SlimLayoutSpacingPanel tbxfooterinputTable2 = new SlimLayoutSpacingPanel().ColumnCount(1).SizeAuto();
            AddInputTables.AddTextInputTable(tbxfooterinputTable1, root.FooterText1, 1, ftr1, 2, root);
            AddInputTables.AddTextInputTable(tbxfooterinputTable2, root.FooterText2, 1, ftr2, 2, root);
            // The footer input tables go in row 1 of the bottom panel, in the same column order as
            // the header tables.
            bottomControlPanel.Controls.Add(tbxfooterinputTable1, 0, 1);
            bottomControlPanel.Controls.Add(tbxfooterinputTable2, 1, 1);
            
            // BIND READONLY PROPERTIES ---------------------------------------------------------------------------

            if (root.LogoLocation == "")
            {
                // An empty LogoLocation shows the built-in resource image. Any other value is
                // loaded from disk as a file path, and Image.FromFile throws if that file is
                // missing or is not an image.
                logo.Image = Dalleno.ZalriRia.Properties.Resources.ZalriRiaLogo;
            }
            else
            {
                logo.Image = Image.FromFile(root.LogoLocation);
            }

            tbxheader.Text = root.HeaderText;
            tbxheader.CenterVert(false);
            tbxheader.CenterHoriz(false);
            tbxheader.Height = tbxheader.Height * 2;
            tbxheader.Width = tbxheader.Width * 2;
            tbxheader.FontSize(16);
            Binder.Bind<string>(root, "HeaderText", tbxheader, "Text", true);
           
            // Property names are passed as strings, so renaming a property on S9aReportRoot means
            // changing the matching string here too.
            Binder.Bind<bool>(root, "ShowHeaderOnAllPages", cbxshowheaderonallpages, "Checked", true);
            Binder.Bind<bool>(root, "ShowFooterOnAllPages", cbxshowfooteronallpages, "Checked", true);

            Binder.Bind<bool>(root, "ShowFooter", cbxshowfooter, "Checked", true);
            Binder.Bind<bool>(root, "ShowHeader", cbxshowheader, "Checked", true);
            // reverseLogoCheckbox is bound but not placed in any panel; it holds the logo side,
            // which is read below and toggled by the switch button.
            Binder.Bind<bool>(root, "ReverseHeaderLogo", reverseLogoCheckbox, "Checked", true);

            // PLACE CONTROLS IN PANELS ---------------------------------------------------------------------------

            EditFields1Panel.Controls.Add(btnaddrow1, 0, 1);
            EditFields1Panel.Controls.Add(btnremoverow1, 0, 2);
            EditFields2Panel.Controls.Add(btnaddrow2, 0, 1);
            EditFields2Panel.Controls.Add(btnremoverow2, 0, 2);

            topControlPanel.Controls.Add(cbxshowheader, 0, 0);
            topControlPanel.Controls.Add(btnswitchcolumns, 1, 0);
            // The "on all pages" boxes, built and bound above, take the free cells at the end of the
            // rows of their show boxes.
            topControlPanel.Controls.Add(cbxshowheaderonallpages, 2, 0);
            // The check runs after the bind above. Unchecked puts the header text in column 0 and
            // the logo in column 1 of row 1; checked swaps them. The switch handler repeats this
            // choice, and the open handler applies it by column.
            if (!reverseLogoCheckbox.Checked)
            {
                topControlPanel.Controls.Add(logo, 1, 1);
                topControlPanel.Controls.Add(tbxheader, 0, 1);
            }
            else
            {
                topControlPanel.Controls.Add(logo, 0, 1);
                topControlPanel.Controls.Add(tbxheader, 1, 1);
            }
            // Column 2 of row 1 holds the add and remove buttons for the header rows.
            topControlPanel.Controls.Add(EditFields1Panel, 2, 1);

            bottomControlPanel.Controls.Add(cbxshowfooter, 0, 0);
            bottomControlPanel.Controls.Add(cbxshowfooteronallpages, 2, 0);
            bottomControlPanel.Controls.Add(EditFields2Panel, 2, 1);
            Label space1 = new Label() { Height = 45 };
            Controls.Add(topControlPanel);
            Controls.Add(space1);
            // footerPanel is added empty between the two spacers.
            SlimLayoutSpacingPanel footerPanel = new SlimLayoutSpacingPanel().SizeAuto().ColumnCount(4);
            Controls.Add(footerPanel);

            Label space2 = new Label() { Height = 45 };
            Controls.Add(space2);

            Button btnsave = new Button { Text = S9aPrettify.Prettify("Save_Template") }.SizeAuto();
            Button btnsaveAs = new Button { Text = S9aPrettify.Prettify("Save_Template_As") }.SizeAuto();
            Button btnopen = new Button { Text = S9aPrettify.Prettify("Open_Template") }.SizeAuto();
            bottomControlPanel.Controls.Add(btnsave, 0, 2);
            bottomControlPanel.Controls.Add(btnsaveAs, 1, 2);
            bottomControlPanel.Controls.Add(btnopen, 2, 2);
            // The bottom panel is added last, so it sits below the top panel, both spacers and
            // footerPanel.
            Controls.Add(bottomControlPanel);

            btnopen.Click += (sender, args) =>
            {
                Dalleno.Formatters.S9aReport.Json.S9aReportJsonFormatter Formatter = new Dalleno.Formatters.S9aReport.Json.S9aReportJsonFormatter();
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Filter = S9aMeta.S9TFileDialogFilter;
                // Any result other than Cancel goes on, and the file is read with the root's Bulk
                // section passed to the formatter.
                if(ofd.ShowDialog() != DialogResult.Cancel)
                {
                    S9aReportRoot Template = (S9aReportRoot)Formatter.Deserialize(ofd.FileName, (BulkSection)root.Bulk);

                    // Values are copied onto the existing root instead of replacing it, because
                    // the bindings and every handler hold this root object.
                    root.ShowHeader = Template.ShowHeader;
                    root.ShowHeaderOnAllPages = Template.ShowHeaderOnAllPages;
                    root.ShowFooter = Template.ShowFooter;
                    root.ShowFooterOnAllPages = Template.ShowFooterOnAllPages;
                    root.HeaderText = Template.HeaderText;
                    root.ReverseHeaderLogo = Template.ReverseHeaderLogo;
                    // The logo and the header text box take the sides the template gives, as the
                    // switch button places them.
                    topControlPanel.SetColumn(logo, root.ReverseHeaderLogo ? 0 : 1);
                    topControlPanel.SetColumn(tbxheader, root.ReverseHeaderLogo ? 1 : 0);
                    root.HeaderText1 = Template.HeaderText1;
                    root.HeaderText2 = Template.HeaderText2;
                    root.FooterText1 = Template.FooterText1;
                    root.FooterText2 = Template.FooterText2;

                    // New lists and tables are assigned to the captured locals. Lambdas capture
                    // the variables themselves, so the add and remove row handlers use these new
                    // objects from now on. Disposing an old table removes it from its parent panel
                    // before the new one goes into the same cell.
                    hdr1 = new List<TextBox>();
                    hdr2 = new List<TextBox>();
                    tbxheaderinputTable1.Dispose(); tbxheaderinputTable2.Dispose();
                    tbxheaderinputTable1 = new SlimLayoutSpacingPanel().ColumnCount(1).SizeAuto();
                    tbxheaderinputTable2 = new SlimLayoutSpacingPanel().ColumnCount(1).SizeAuto();
                    AddInputTables.AddTextInputTable(tbxheaderinputTable1, root.HeaderText1, 1, hdr1, 2, root);
                    AddInputTables.AddTextInputTable(tbxheaderinputTable2, root.HeaderText2, 1, hdr2, 2, root);
                    topControlPanel.Controls.Add(tbxheaderinputTable1, 0, 3);
                    topControlPanel.Controls.Add(tbxheaderinputTable2, 1, 3);

                    // Footer tables are replaced the same way, in row 1 of the bottom panel.
                    ftr1 = new List<TextBox>();
                    ftr2 = new List<TextBox>();
                    tbxfooterinputTable1.Dispose(); tbxfooterinputTable2.Dispose();
                    tbxfooterinputTable1 = new SlimLayoutSpacingPanel().ColumnCount(1).SizeAuto();
                    tbxfooterinputTable2 = new SlimLayoutSpacingPanel().ColumnCount(1).SizeAuto();
                    AddInputTables.AddTextInputTable(tbxfooterinputTable1, root.FooterText1, 1, ftr1, 2, root);
                    AddInputTables.AddTextInputTable(tbxfooterinputTable2, root.FooterText2, 1, ftr2, 2, root);
                    bottomControlPanel.Controls.Add(tbxfooterinputTable1, 0, 1);
                    bottomControlPanel.Controls.Add(tbxfooterinputTable2, 1, 1);
                }
            };

            btnsave.Click += (sender, args) =>
            {
                Dalleno.Formatters.S9aReport.Json.S9aReportJsonFormatter Formatter = new Dalleno.Formatters.S9aReport.Json.S9aReportJsonFormatter();
                // Save always writes to template.s9t under the user's
                // ApplicationData\ZalriRia folder. FileMode.Create replaces an existing file
                // with the same name.
                using (FileStream stream = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\ZalriRia\template.s9t", FileMode.Create, FileAccess.Write))
                {
                    Formatter.SerializeTemplate(stream, root);
                }
            };

            btnsaveAs.Click += (sender, args) =>
            {
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Filter = S9aMeta.S9TFileDialogFilter;

                // Save As writes only after a file is chosen, using the same SerializeTemplate
                // call as Save.
                if (sfd.ShowDialog() != DialogResult.Cancel)
                {
                    using (FileStream stream = new FileStream(sfd.FileName, FileMode.Create, FileAccess.Write))
                    {
                        Dalleno.Formatters.S9aReport.Json.S9aReportJsonFormatter Formatter = new Dalleno.Formatters.S9aReport.Json.S9aReportJsonFormatter();
                        Formatter.SerializeTemplate(stream, root);
                    }
                }
             };

            // ADD EVENT HANDLERS ---------------------------------------------------------------------------------

            btnswitchcolumns.Click += (sender, args) =>
            {
                // The checkbox is toggled first so the placement below reads the new side. For
                // example, unchecked starts with the text in column 0 and the logo in column 1;
                // after one click it is checked, and the logo goes to column 0 and the text to
                // column 1. Both controls are removed and then re-added.
                reverseLogoCheckbox.Checked = !reverseLogoCheckbox.Checked;
                topControlPanel.Controls.Remove(logo);
                topControlPanel.Controls.Remove(tbxheader);

                if (!reverseLogoCheckbox.Checked)
                {
                    topControlPanel.Controls.Add(logo, 1, 1);
                    topControlPanel.Controls.Add(tbxheader, 0, 1);
                }
                else
                {
                    topControlPanel.Controls.Add(logo, 0, 1);
                    topControlPanel.Controls.Add(tbxheader, 1, 1);
                }
            };

            logo.Click += (sender, args) =>
            {
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Filter = "Image files (*.jpg, *.jpeg, *.jpe, *.jfif, *.png) | *.jpg; *.jpeg; *.jpe; *.jfif; *.png";
                if (ofd.ShowDialog() != DialogResult.Cancel)
                {
                    // The image is loaded before its path is stored on the root, so a file that is
                    // not an image leaves the root's logo as it was. The previous image is released.
                    var image = Image.FromFile(ofd.FileName);
                    root.LogoLocation = ofd.FileName;
                    logo.Image?.Dispose();
                    logo.Image = image;
                    logo.Refresh();
                }
            };

            btnaddrow1.Click += (sender, args) =>
            {
                // A blank entry is added to both column lists, keeping HeaderText1 and HeaderText2
                // the same length. Each table is then passed again to the helper with its root
                // list and text-box list.
                root.HeaderText1.Add("");
                root.HeaderText2.Add("");

                AddInputTables.AddTextInputTable(tbxheaderinputTable1, root.HeaderText1, 1, hdr1, 2, root);
                AddInputTables.AddTextInputTable(tbxheaderinputTable2, root.HeaderText2, 1, hdr2, 2, root);
            };

            btnremoverow1.Click += (sender, args) =>
            {
                // A row is removed only when both columns have at least one entry and both last
                // entries are empty, so this button does not remove a row that holds text. For
                // example, ["A", ""] and ["B", ""] lose their last row, while ["A", ""] and ["B",
                // "x"] stay unchanged. The last item comes off the root lists, the text-box lists
                // and the table controls together, and IsDirty marks the root as changed.
                if (root.HeaderText1.Count >= 1 && root.HeaderText2.Count >= 1 && root.HeaderText1[root.HeaderText1.Count - 1] == "" && root.HeaderText2[root.HeaderText2.Count - 1] == "")
                {
                    root.HeaderText1.RemoveAt(root.HeaderText1.Count() - 1);
                    root.HeaderText2.RemoveAt(root.HeaderText2.Count() - 1);
                    hdr1.RemoveAt(hdr1.Count() - 1);
                    hdr2.RemoveAt(hdr2.Count() - 1);
                    tbxheaderinputTable1.Controls.RemoveAt(tbxheaderinputTable1.Controls.Count - 1);
                    tbxheaderinputTable2.Controls.RemoveAt(tbxheaderinputTable2.Controls.Count - 1);
                    root.IsDirty = true;
                }
            };


            // Footer counterpart of the header add-row handler, working on FooterText1/2,
            // ftr1/ftr2 and the footer tables.
            btnaddrow2.Click += (sender, args) =>
            {
                root.FooterText1.Add("");
                root.FooterText2.Add("");

                AddInputTables.AddTextInputTable(tbxfooterinputTable1, root.FooterText1, 1, ftr1, 2, root);
                AddInputTables.AddTextInputTable(tbxfooterinputTable2, root.FooterText2, 1, ftr2, 2, root);
            };

            btnremoverow2.Click += (sender, args) =>
            {
                // The same rule as the header remove handler, applied to the footer lists,
                // text-box lists and tables.
                if (root.FooterText1.Count >= 1 && root.FooterText2.Count >= 1 && root.FooterText1[root.FooterText1.Count - 1] == "" && root.FooterText2[root.FooterText2.Count - 1] == "")
                {
                    root.FooterText1.RemoveAt(root.FooterText1.Count() - 1);
                    root.FooterText2.RemoveAt(root.FooterText2.Count() - 1);
                    ftr1.RemoveAt(ftr1.Count() - 1);
                    ftr2.RemoveAt(ftr2.Count() - 1);
                    tbxfooterinputTable1.Controls.RemoveAt(tbxfooterinputTable1.Controls.Count - 1);
                    tbxfooterinputTable2.Controls.RemoveAt(tbxfooterinputTable2.Controls.Count - 1);
                    root.IsDirty = true;
                }
            };


        }
    }
}
