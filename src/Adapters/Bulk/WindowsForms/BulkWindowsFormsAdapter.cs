/*
 * Registers factories with AdapterResolver that turn a bulk item into a Windows Forms control,
 * panel or tree node. It also registers a factory that turns a list of bulk items into a grid
 * control tagged "Table".
 */
using Dalleno.Adapters.Bulk.WindowsForms;
using Dalleno.Bulk;
using System.Windows.Forms;

namespace Dalleno.Adapters.Bulk.WindowsForms
{
    public static class BulkWindowsFormsAdapter
    {
        public static void Register()
        {
            AdapterResolver.Register<BulkItem, Control>((BulkItem item) => new BulkItemControl(item));
            AdapterResolver.Register<BulkItem, Panel>((BulkItem item) => new BulkItemPanel(item));
            AdapterResolver.Register<BulkItem, TreeNode>((BulkItem item) => new BulkItemTreeNode(item));

            AdapterResolver.Register<System.Collections.Generic.IList<BulkItem>, Control>((System.Collections.Generic.IList<BulkItem> itemList) => new BulkItemListTableControl(itemList),
                new[] { "Table" });
        }
    }
}
