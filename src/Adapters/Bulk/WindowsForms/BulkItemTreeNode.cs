/*
 * Builds a Windows Forms tree that mirrors a bulk item's section hierarchy, with each node tagged
 * with its item. Also provides a panel that hosts a BulkItemControl for one item.
 */
using Dalleno.Bulk;
using Dalleno.Helpers.CSharp;
using Dalleno.Helpers.S9a;
using Dalleno.Helpers.WindowsForms;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Dalleno.Adapters.Bulk.WindowsForms
{
  [DesignerCategory("Code")]
  public class BulkItemTreeNode : TreeNode
  {
    public BulkItemTreeNode(BulkItem item)
    {
      Tag = item;
      // The index is shown only when the parent does not have exactly one child with this name, so
      // "[Phase:2]" appears instead of "[Phase]".
      Text = "[" + item.Name + (item.Parent.All(item.Name).Count() != 1 ? ":" + item.Index : "") + "]";

      // Only BulkSection children become nodes; data items are left out.
      foreach (var subItem in item.OfType<BulkSection>())
        Nodes.Add(new BulkItemTreeNode(subItem));
    }
  }

  [DesignerCategory("Code")]
  public class BulkItemPanel : SlimLayoutPanel
  {
    public BulkItemPanel(BulkItem item)
    {
      this.ColumnCount(1);
      Controls.Add(new BulkItemControl(item, false, true).SizeAuto(0));
    }
  }
}
