/*
 * Shows a list of bulk items as a text grid with one row per item and one column for each distinct
 * prettified field name found in any row. Header and cell texts come from S9aPrettify, and the
 * sequences stay lazy until the base grid enumerates them.
 */
using System.Collections.Generic;
using Dalleno.Bulk;
using Dalleno.Helpers.S9a;
using Dalleno.Helpers.WindowsForms;
using System.Linq;
using System.ComponentModel;

namespace Dalleno.Adapters.Bulk.WindowsForms
{
    [DesignerCategory("Code")]
    public class BulkItemListTableControl : StaticDataGridView
    {
        public BulkItemListTableControl(IList<BulkItem> rowSectionList)
            : base(StaticDataGridViewHeaders(rowSectionList), StaticDataGridViewRows(rowSectionList))
        {
        }

        private static IEnumerable<string> StaticDataGridViewHeaders(IList<BulkItem> rowSectionList)
        {
            return rowSectionList
                .SelectMany(
                    rowSection =>
                        S9aPrettify.PresentationItems(rowSection)
                            .Select(item => S9aPrettify.Name(item).Value))
                .Distinct();
        }

        private static IEnumerable<IEnumerable<string>> StaticDataGridViewRows(IList<BulkItem> rowSectionList)
        {
            // Headers are rebuilt for each row so the cells line up with them. For example, rows
            // {x, y} and {y, z} give columns x, y, z, and the second row reads "", y, z.
            // SingleOrDefault throws if one row holds two items with the same prettified name.
            return rowSectionList
                .Select(rowSection =>
                    StaticDataGridViewHeaders(rowSectionList)
                        .Select(header => S9aPrettify.PresentationItems(rowSection)
                            .Where(item => S9aPrettify.Name(item).Value == header)
                            .Select(item => S9aPrettify.Value(item).Value)
                            .SingleOrDefault() ?? ""));
        }
    }
}
