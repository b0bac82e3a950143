/*
 * Builds Windows Forms controls that show one bulk item in a two-column table layout. A data item
 * becomes a label/value pair built by LabeledValueControl. A section becomes a heading at a larger
 * font size, followed by a nested two-column panel with its direct data children. An item whose
 * name follows the dynamic label pattern takes its value from the parent entry with the same
 * number. The matching dynamic text items are skipped, so their text appears only beside their
 * label.
 */
using Dalleno.Bulk;
using Dalleno.Helpers.CSharp;
using Dalleno.Helpers.S9a;
using Dalleno.Helpers.WindowsForms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Dalleno.Adapters.Bulk.WindowsForms
{
    [DesignerCategory("Code")]
    public class BulkItemControl : SlimLayoutPanel
    {
        public static IList<Control> Fill(TableLayoutPanel layoutPanel, BulkItem item,
            bool mutable = false, bool showLabel = true)
        {
            // Dispatches on the runtime type of item: a BulkData goes to the first branch and a
            // BulkSection to the second.
            return SwitchType<IList<Control>>.On(item).Case((BulkData subData) =>
            {
                var dynamicLabelRegex =
                    new Regex("^" + BulkItem.RegexStringDynamicLabel + "(" + BulkItem.RegexStringDynamicNumber + ")$");
                var dynamicValueRegex =
                    new Regex("^" + BulkItem.RegexStringDynamicText + "(" + BulkItem.RegexStringDynamicNumber + ")$");

                var isStringFormatLabel = false;
                // The dynamic patterns apply only to items that have a parent, because the value
                // lookup goes through Parent.
                if (item.Parent != null)
                {
                    if (dynamicLabelRegex.IsMatch(item.Name))
                        isStringFormatLabel = true;
                    // Dynamic text items show nothing themselves; their text appears next to the
                    // label with the same number.
                    if (dynamicValueRegex.IsMatch(item.Name))
                        return new List<Control>();
                }

                // No label when showLabel is false; a dynamic label passes the item itself instead
                // of its prettified name.
                object name = showLabel ? !isStringFormatLabel ? S9aPrettify.Name(item) : item : null;

                object value;
                if (isStringFormatLabel)
                {
                    // For example, a dynamic label that ends in 3 reads the parent entry named
                    // FormatStringDynamicText followed by "3".
                    value = item.Parent[BulkItem.FormatStringDynamicText +
                                        dynamicLabelRegex.Match(item.Name).Groups[1].Value];
                }
                else
                {
                    // The stored text is parsed with the invariant culture and shown with the
                    // current culture; DateTime.Parse throws FormatException if the text is not a
                    // date.
                    if (item.Name == "CREATED")
                    {
                        // Mutable mode passes the item itself rather than a read-only text.
                        value = mutable
                            ? (object) item
                            : new RefRead<string>(
                                DateTime.Parse(item.Value, CultureInfo.InvariantCulture).ToString());
                    }
                    else
                    {
                        value = mutable ? (object) item : S9aPrettify.Value(item);
                    }
                }

                // The last flag is true only for a mutable dynamic label.
                return LabeledValueControl.Fill(layoutPanel, name, "Value", value, "Value",
                    mutable, mutable & isStringFormatLabel);
            }).Case((BulkSection subSection) =>
            {
                var controls = new List<Control>();

                if (showLabel)
                {
                    // The section heading is drawn at 1.5 times the normal font size.
                    controls.AddRange(LabeledValueControl.Fill(layoutPanel,
                            null, null, item, "NameFull", false, false)
                        .Select(control => control.FontSizeMult(1.5f)));
                }

                // Only direct BulkData children get rows here; subsections are not rendered by
                // this branch.
                if (item.OfType<BulkData>().Any())
                {
                    var tablePanel = new SlimLayoutPanel()
                        .ColumnCount(2)
                        .SizeAuto();
                    // The nested panel goes into the outer layout, but the returned list holds
                    // only the label and value controls, not the panel.
                    layoutPanel.Controls.Add(tablePanel);

                    foreach (var data in item.OfType<BulkData>())
                    {
                        controls.AddRange(
                            LabeledValueControl.Fill(tablePanel, data, "Name", data, "Value",
                                mutable, false));
                    }
                }

                return controls;
            }).Default();
        }


        /// <summary>
        /// Fills this panel's own two columns; the list that Fill returns is not kept.
        /// </summary>
        public BulkItemControl(BulkItem item, bool mutable = false, bool showLabel = true
            
            )
        {
            this.ColumnCount(2);
            Fill(this, item, mutable, showLabel);
        }
    }

}
