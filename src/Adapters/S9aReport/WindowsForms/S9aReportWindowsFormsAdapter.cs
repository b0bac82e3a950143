/*
 * Builds Windows Forms views of report roots, groups and tests, and registers factories that map
 * each model type to its view. Group and test tree nodes keep their model in Tag and bind its name
 * to Text and its Include flag to Checked. A group node builds a child node for each test through
 * the resolver and pushes its own checked state down to those children. The group panel edits the
 * flat GroupData list as rows of four text boxes. Register must run before the resolver is asked
 * for these views, including the test nodes a group node creates.
 */
using Dalleno.Helpers.CSharp;
using Dalleno.Helpers.S9a;
using Dalleno.Helpers.WindowsForms;
using Dalleno.S9aReport;
using Dalleno.ZalriRia.Dependencies.Dalleno.Helpers.WindowsForms;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Dalleno.Adapters.S9aReport.WindowsForms
{
    [System.ComponentModel.DesignerCategory("Code")]
    public class S9aReportTestTreeNode : NotificationTreeNode
    {
        public S9aReportTestTreeNode(Dalleno.S9aReport.S9aReportTest test)
        {
            // Tag holds the test itself, so code that holds the node can reach the model behind
            // it.
            base.Tag = test;
            Binder.Bind<string>(test, "Name", this, "Text", false);
            Binder.Bind<bool>(test, "Include", this, "Checked", true);
        }
    }
    [System.ComponentModel.DesignerCategory("Code")]
    public class S9aReportGroupPanel : global::Dalleno.Helpers.WindowsForms.SlimLayoutPanel
    {
        public S9aReportGroupPanel(Dalleno.S9aReport.S9aReportGroup group)
        {
            {
                this.ColumnCount(1);
                this.Controls.Add(new LabeledValueControl(new RefRead<string>("Name"), "Value", group, "Name", true, false).SizeAuto(120).FontSizeMult(2));
                var pageBreakBox = new global::System.Windows.Forms.CheckBox().SizeAuto();
                
                pageBreakBox.Text = S9aPrettify.Prettify("New_page_on_group");
                Binder.Bind<bool>(group, "PageBreak", pageBreakBox, "Checked", true);
                
                this.Controls.Add(pageBreakBox);
                var inputTable = new SlimLayoutSpacingPanel().ColumnCount(4).SizeAuto();
                var inputControls = new List<TextBox>();
                // GroupData is laid out four cells per row; inputControls collects the text boxes
                // created here, so the remove handler can trim them in step with the list.
                inputTable.AddTextInputTable(group.GroupData, 4, inputControls, 1, group, "GroupData", 100);
                var add = new global::System.Windows.Forms.Button().SizeAuto();
                var remove = new global::System.Windows.Forms.Button().SizeAuto();
                add.Text = S9aPrettify.Prettify("ADDROW");
                remove.Text = S9aPrettify.Prettify("REMOVEROW");
                add.Click += (sender, args) =>
                {
                    // Adding grows the list by one row of four empty strings, then calls
                    // AddTextInputTable again with the same inputControls list, as in the first
                    // build.
                    group.Raise("GroupData");
                    group.GroupData.Add("");
                    group.GroupData.Add("");
                    group.GroupData.Add("");
                    group.GroupData.Add("");
                    inputTable.AddTextInputTable(group.GroupData, 4, inputControls, 1, group, "GroupData", 100);
                };
                
                remove.Click += (sender, args) =>
                {
                    // A row is removed only when the count is a whole number of rows, is above
                    // one, and LastXAreEmpty reports the last four entries as empty. For example,
                    // eight entries with a blank last row drop to four, and four blank entries
                    // drop to zero.
                    if (group.GroupData.Count % 4 == 0 && group.GroupData.Count > 1 && AddInputTables.LastXAreEmpty(4, group.GroupData))
                    {
                        group.Raise("GroupData");
                        group.GroupData.RemoveRange(group.GroupData.Count - 4, 4);
                        inputControls.RemoveRange(inputControls.Count - 4, 4);
                        
                        // The table's last four controls are removed to match the four text boxes
                        // of the dropped row, so the row's boxes must be the last controls in the
                        // table.
                        inputTable.Controls.RemoveAt(inputTable.Controls.Count - 1);
                        inputTable.Controls.RemoveAt(inputTable.Controls.Count - 1);
                        inputTable.Controls.RemoveAt(inputTable.Controls.Count - 1);
                        inputTable.Controls.RemoveAt(inputTable.Controls.Count - 1);
                    }
                };
                
                // The text table sits in the left column, with add stacked above remove in the
                // right column.
                var buttons = new SlimLayoutSpacingPanel().ColumnCount(2);
                var buttonStackPanel = new SlimLayoutSpacingPanel().ColumnCount(1);
                buttonStackPanel.Controls.Add(add, 0, 0);
                buttonStackPanel.Controls.Add(remove, 0, 1);
                buttons.Controls.Add(inputTable, 0, 0);
                buttons.Controls.Add(buttonStackPanel, 1, 0);
                buttons.SizeAuto();
                
                this.Controls.Add(buttons);
            }
        }
    }
    [System.ComponentModel.DesignerCategory("Code")]
    public class S9aReportGroupTreeNode : NotificationTreeNode
    {
        
        public S9aReportGroupTreeNode(S9aReportGroup group)
        {
            base.Tag = group;
            // Unlike the test node, the name is wrapped in a RefRead with S9aPrettify's
            // interceptor for "Group", and its Value is bound to Text.
            Binder.Bind<string>(new RefRead<string>(group, "Name", S9aPrettify.InterceptStringEmptyUnnamed("Group")), "Value", this, "Text", false);
            Binder.Bind<bool>(group, "Include", this, "Checked", true);
            
            foreach (S9aReportTest test in group.TestList)
            {
                // Child nodes depend on the S9aReportTest to TreeNode registration in Register.
                this.Nodes.Add(global::Dalleno.Adapters.AdapterResolver.Resolve<System.Windows.Forms.TreeNode>(test));
            }
            
            // Changing the group's check sets Checked on every direct child node to the same
            // value.
            this.CheckedChanged += (sender, args) =>
            {
                foreach (TreeNode node in Nodes)
                {
                    node.Checked = Checked;
                }
            };
        }
    }
    public static class S9aReportWindowsFormsAdapter
    {
        /// <summary>
        /// S9aReportRoot has two Panel registrations, told apart by the keys "rootPanel" and
        /// "rootTemplate"; groups and tests each get one Panel and one TreeNode factory.
        /// </summary>
        public static void Register()
        {
            // The string passed in is used as the bulk path given to the root form.
            AdapterResolver.Register<System.String, System.Windows.Forms.Form>(bulkPath => new S9aReport.WindowsForms.S9aReportRootForm(bulkPath));
            AdapterResolver.Register<S9aReportRoot, System.Windows.Forms.Control>(root => new S9aReportRootControl(root));
            AdapterResolver.Register<S9aReportRoot, System.Windows.Forms.Panel>(root => new S9aReportRootPanel(root), new string[] { "rootPanel" });
            AdapterResolver.Register<S9aReportRoot, System.Windows.Forms.Panel>(root => new S9aReportTemplatePanel(root), new string[] { "rootTemplate" });
            AdapterResolver.Register<S9aReportRoot, System.Windows.Forms.TreeNode>(root => new Dalleno.Adapters.S9aReport.WindowsForms.S9aReportRootTreeNode(root));
            AdapterResolver.Register<S9aReportGroup, System.Windows.Forms.Panel>(group => new S9aReportGroupPanel(group));
            AdapterResolver.Register<S9aReportGroup, System.Windows.Forms.TreeNode>(group => new S9aReportGroupTreeNode(group));
            AdapterResolver.Register<S9aReportTest, System.Windows.Forms.Panel>(test => new S9aReportTestPanel(test));
            AdapterResolver.Register<S9aReportTest, System.Windows.Forms.TreeNode>(test => new S9aReportTestTreeNode(test));
        }
    }
}
