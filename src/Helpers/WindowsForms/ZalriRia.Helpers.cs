/*
 * Builds Windows Forms controls in code: a menu item that binds a shortcut key and matches its
 * height to its owning strip, zero-padding table layout panels (one adds a column-spanning spacer
 * label), and a read-only grid filled from string headers and rows. After filling, the grid sets
 * each row's height itself and right-aligns cells whose first space-separated word parses as a
 * decimal.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Dalleno.Helpers.CSharp;

namespace Dalleno.Helpers.WindowsForms {
    [System.ComponentModel.DesignerCategory("Code")]
    public class ShortcutToolStripMenuItem : ToolStripMenuItem {
        public ShortcutToolStripMenuItem(string text, Action clickCallback, Keys key, Keys modifiers = Keys.Control, int height = 30) {
            // Modifiers are OR'd into the key, so Keys.S with the default Control becomes Ctrl+S,
            // which serves as both the shortcut and the tooltip text.
            key |= modifiers;
            Text = text;
            ShortcutKeys = key;
            ToolTipText = new KeysConverter().ConvertToString(key);
            Margin = new Padding(1);
            AutoSize = false;
            Width = TextRenderer.MeasureText(Text, Font).Width + Padding.Horizontal;
            Height = height;

            Click += (sender, args) => clickCallback();

            // The item takes the owner's inner height minus its own vertical margin only when the
            // owner does not auto-size; an owner 40 high with padding 2+2 and margin 1+1 gives 34.
            Action<ToolStrip> heightSetter = (owner) => {
                if(!owner.AutoSize)
                    Height = owner.Height - owner.Padding.Vertical - Margin.Vertical;
            };
            // The arguments give Owner as the followed state, OwnerChanged as its change event,
            // and how to add and remove a Layout handler that reruns heightSetter for that owner.
            Subscribe.FollowStateEvent<ToolStrip, LayoutEventHandler>(() => Owner, h => OwnerChanged += h, (owner, h) => owner.Layout += h, (owner, h) => owner.Layout -= h, owner => (sender, args) => heightSetter(owner), heightSetter);
        }
    }

    [System.ComponentModel.DesignerCategory("Code")]
    public class SlimLayoutSpacingPanel : SlimLayoutPanel {

        public static IList<Control> Fill(TableLayoutPanel layoutPanel) {
            var spares = new List<Control>();

            var spare = new Label().SizeAuto(0);
            layoutPanel.Controls.Add(spare);
            spares.Add(spare);
            // A table with zero columns still gets a span of 1, because a column span must be at
            // least 1.
            layoutPanel.SetColumnSpan(spare, layoutPanel.ColumnCount == 0 ? 1 : layoutPanel.ColumnCount);

            return spares;
        }

        public SlimLayoutSpacingPanel() {
            this.ColumnCount(1);
            SlimLayoutSpacingPanel.Fill(this);
        }
    }

    [System.ComponentModel.DesignerCategory("Code")]
    public class SlimLayoutPanel : TableLayoutPanel {
        public SlimLayoutPanel() {
            Padding = new Padding(0);
            Margin = new Padding(0);

            this.ScrollAuto(true);
        }
    }

    [System.ComponentModel.DesignerCategory("Code")]
    public class StaticDataGridView : DataGridView {
        public StaticDataGridView(IEnumerable<string> headers, IEnumerable<IEnumerable<string>> rows) {
            ColumnHeadersVisible = true;
            RowHeadersVisible = false;
            AllowUserToResizeColumns = false;
            AllowUserToOrderColumns = false;
            AllowUserToResizeRows = false;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            ReadOnly = true;
            TabStop = false;

            // The selection is cleared on every layout, so no cell stays highlighted in this
            // read-only view.
            Layout += (sender, args) => {
                ClearSelection();
            };

            Columns.AddRange(headers.Select(header => new DataGridViewTextBoxColumn {
                DefaultCellStyle = { WrapMode = DataGridViewTriState.True },
                Name = header,
            }).ToArray());

            // Rows are added only when there are headers, because a grid without columns cannot
            // take rows.
            if(Columns.Count > 0) {
                Rows.AddRange(rows.Select(row => {
                    var dataGridViewRow = new DataGridViewRow();
                    try {
                        dataGridViewRow.CreateCells(this, row.ToArray());
                    }
                    catch(Exception) {
                    }
                    return dataGridViewRow;
                }).ToArray());
            }
            // Row auto-sizing is switched off so the heights set below are kept.
            AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
            foreach(DataGridViewRow row in Rows) {
                foreach(DataGridViewCell cell in row.Cells) {
                    if(cell != null && cell.Value != null) {
                        // A value like "12 kg" splits to "12", which parses, so the cell is
                        // right-aligned.
                        var parts = cell.Value.ToString().Split(' ');
                        decimal _;
                        if(parts.Count() > 0 && decimal.TryParse(parts[0], out _))
                            cell.Style.Alignment = DataGridViewContentAlignment.MiddleRight;
                    }
                }
                // Each row height is the tallest word-wrapped text height among its cells,
                // measured at each cell's size.
                row.Height = row.Cells.Cast<DataGridViewCell>().Max(cell => TextRenderer.MeasureText((string)cell.Value, Font, cell.Size, TextFormatFlags.WordBreak).Height);
            }
        }
    }
}
