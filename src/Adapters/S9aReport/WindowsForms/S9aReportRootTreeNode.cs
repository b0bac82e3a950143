/*
 * Creates the tree node for a report root: the root is kept in Tag, FilePath is bound to the
 * node's Text, and each group gets an expanded child node built by AdapterResolver.
 */
using Dalleno.Helpers.CSharp;
using Dalleno.Helpers.WindowsForms;
using Dalleno.S9aReport;
using System.Windows.Forms;

namespace Dalleno.Adapters.S9aReport.WindowsForms
{
    [System.ComponentModel.DesignerCategory("Code")]
    public class S9aReportRootTreeNode : NotificationTreeNode
    {
        public S9aReportRootTreeNode(S9aReportRoot root)
        {
            this.Tag = root;
            Binder.Bind<string>(root, "FilePath", this, "Text", false);

            foreach (var group in root.GroupList)
            {
                Nodes.Add(AdapterResolver.Resolve<TreeNode>(group).Expanded(true));
            }
        }
    }
}
