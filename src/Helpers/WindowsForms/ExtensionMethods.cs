/*
 * Extends Windows Forms types with chainable helpers: most methods set something on the receiver
 * and return it typed as the caller's own subclass, so calls such as SizeAuto().CenterVert()
 * compose. Collection helpers remove and dispose items, tree helpers expand, check, colour and
 * index nodes, and the rest size, dock, centre, colour and scroll controls. Several helpers work
 * on the control tree rather than one control: OnAncestor walks up through Parent and OnDescendant
 * walks down through Controls, and either can keep listening for later changes. SizeDynamicWidth
 * and ScrollAuto build on OnAncestor, while SizeAuto and the centring methods attach event
 * handlers that redo the sizing or positioning later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Dalleno.Helpers.CSharp;
using System.Drawing;

namespace Dalleno.Helpers.WindowsForms
{
    public static class ExtensionMethods
    {
	
        /// <summary>
        /// Removes before disposing, so the collection never holds a disposed item; the caller must
        /// not use the item afterwards.
        /// </summary>
        public static void RemoveDispose(this ToolStripItemCollection thisToolStripItemCollection, ToolStripItem toolStripItem)
        {
            thisToolStripItemCollection.Remove(toolStripItem);
            toolStripItem.Dispose();
        }

        public static void ClearDispose(this ToolStripItemCollection thisToolStripItemCollection)
        {
            // Snapshots the items into a list first, because removing from the live collection
            // while enumerating it would break the enumeration; an empty collection does nothing.
            foreach (var toolStripItem in thisToolStripItemCollection.Cast<ToolStripItem>().ToList())
            {
                thisToolStripItemCollection.RemoveDispose(toolStripItem);
            }
        }

        /// <summary>
        /// AddRows makes controls beyond the column count wrap into new rows, so the column count
        /// stays fixed while rows grow; returning the panel as T keeps the caller's subclass for
        /// further chained calls.
        /// </summary>
        public static T ColumnCount<T>(this T thisTableLayoutPanel, int columnCount)
            where T : TableLayoutPanel
        {
            thisTableLayoutPanel.ColumnCount = columnCount;
            thisTableLayoutPanel.GrowStyle = TableLayoutPanelGrowStyle.AddRows;
            return thisTableLayoutPanel;
        }

        /// <summary>
        /// Mirror of ColumnCount: rows stay fixed and extra controls open new columns.
        /// </summary>
        public static T RowCount<T>(this T thisTableLayoutPanel, int rowCount)
            where T : TableLayoutPanel
        {
            thisTableLayoutPanel.RowCount = rowCount;
            thisTableLayoutPanel.GrowStyle = TableLayoutPanelGrowStyle.AddColumns;
            return thisTableLayoutPanel;
        }

        /// <summary>
        /// With children set, expanding opens the whole subtree via ExpandAll and collapsing calls
        /// Collapse(false), which also collapses child nodes; without it, only this node expands,
        /// or Collapse(true) leaves the children's own expanded state alone.
        /// </summary>
        public static T Expanded<T>(this T thisTreeNode, bool expanded, bool children = false)
            where T: TreeNode
        {
            if (expanded)
            {
                if (children)
                {
					thisTreeNode.ExpandAll();
                }
                else
                {
                    thisTreeNode.Expand();
                }
            }
            else
            {
				thisTreeNode.Collapse(!children);
            }

            return thisTreeNode;
        }

        public static T Checked<T>(this T thisTreeNode, bool @checked)
            where T: TreeNode
        {
			thisTreeNode.Checked = @checked;
            return thisTreeNode;
        }

        /// <summary>
        /// Always sets this node's ForeColor; with recursive it recurses depth-first, so every
        /// descendant gets the same colour.
        /// </summary>
        public static T TreeNodeColor<T>(this T thisTreeNode, Color color, bool recursive = false)
            where T : TreeNode
        {
			thisTreeNode.ForeColor = color;

            if (recursive)
            {
                foreach (TreeNode treeNode in thisTreeNode.Nodes)
                {
					treeNode.TreeNodeColor(color, recursive);
                }
            }

            return thisTreeNode;
        }

        /// <summary>
        /// Counts one step back per previous sibling (stepping onto that sibling's last child when
        /// it has children) and one step up per parent, with a first root node at 0. For roots A
        /// (children A1, A2) and B: A=0, A1=1+0=1, A2=1+A1=2, B=1+A2=3.
        /// </summary>
        public static int IndexLinear(this TreeNode thisTreeNode)
        {
			return (thisTreeNode.PrevNode == null) ? ((thisTreeNode.Parent == null) ? 0 : (1 + thisTreeNode.Parent.IndexLinear())) : 1 + (thisTreeNode.PrevNode.LastNode ?? thisTreeNode.PrevNode).IndexLinear();              
        }

        /// <summary>
        /// Layout of the new control is suspended while it joins the collection and resumed
        /// afterwards, so its layout runs once after it is attached.
        /// </summary>
        public static void AddAtomic(this Control.ControlCollection thisControlCollection, Control control)
        {
            control.SuspendLayout();
			thisControlCollection.Add(control);
            control.ResumeLayout();
        }


        public static void RemoveDispose(this Control.ControlCollection thisControlCollection, Control control)
        {
            thisControlCollection.Remove(control);
            control.Dispose();
        }

        /// <summary>
        /// Copies to a list before removing, for the same reason as the ToolStripItemCollection
        /// version.
        /// </summary>
        public static void ClearDispose(this Control.ControlCollection thisControlCollection)
        {
            foreach (var control in thisControlCollection.Cast<Control>().ToList())
            {
                thisControlCollection.RemoveDispose(control);
            }
        }

		/// <summary>
		/// Tests this control, then each parent in turn, running action on each match; firstOnly
		/// stops at the first match. If the walk reaches a control with no parent and future is
		/// true, it waits on that topmost control's ParentChanged and resumes the walk from the new
		/// parent. With firstOnly false, this waiting still happens after matches.
		/// </summary>
		public static void OnAncestor(this Control thisControl, Func<Control, bool> predicate, Action<Control> action, bool future = true, bool firstOnly = true)
        {
            if (predicate(thisControl))
            {
                action(thisControl);

                if (firstOnly)
                {
                    return;
                }
            }

            if (thisControl.Parent != null)
            {
                thisControl.Parent.OnAncestor(predicate, action, future, firstOnly);
            }
            else
            {
                if (future)
                {
                    // Declared null before it is assigned, so the lambda can call itself when the
                    // control is still parentless after ParentChanged fires.
                    Action subscribe = null;

					subscribe = () =>
                    {
                        Action subscriptionBody = () =>
                        {
                            if(thisControl.Parent != null)
                            {
								thisControl.Parent.OnAncestor(predicate, action, future, firstOnly);
                            }
                            else
                            {
                                subscribe();
                            }
                        };

                        // The body either continues the walk from the new parent or, if the parent
                        // is still null, calls subscribe again to wait for the next ParentChanged.
                        Subscribe.Once(eHandler => thisControl.ParentChanged += eHandler, eHandler => thisControl.ParentChanged -= eHandler, subscriptionBody, false);
                    };

                    subscribe();
                }
            }
        }

		/// <summary>
		/// Adapts a parameterless action by ignoring the matched control.
		/// </summary>
		public static void OnAncestor(this Control thisControl, Func<Control, bool> predicate, Action action, bool future = true, bool firstOnly = true)
        {
            thisControl.OnAncestor(predicate, control => action(), future, firstOnly);
        }

		/// <summary>
		/// Visits this control before its children, so matches run parent-first across the current
		/// subtree. With future set, every visited control also gets a ControlAdded handler that
		/// runs the same walk on each control added later, including that control's own children.
		/// </summary>
		public static void OnDescendant(this Control thisControl, Func<Control, bool> predicate, Action<Control> action, bool future = true)
        {
            if (predicate(thisControl))
            {
                action(thisControl);
            }

            foreach (Control control in thisControl.Controls)
            {
                control.OnDescendant(predicate, action, future);
            }

            if (future)
            {
                thisControl.ControlAdded += (sender, args) =>
                {
					args.Control.OnDescendant(predicate, action, future);
                };
            }
        }

		public static void OnDescendant(this Control thisControl, Func<Control, bool> predicate, Action action, bool future = true)
        {
            thisControl.OnDescendant(predicate, control => action(), future);
        }

        /// <summary>
        /// Returns the chain starting with this control and going upward, with topAncestor
        /// included; if topAncestor is null or not in the chain, the list ends at the root. For a
        /// button in a panel in a form: [button, panel, form].
        /// </summary>
        public static IList<Control> Ancestors(this Control thisControl, Control topAncestor = null)
        {
            var list = new List<Control>();
            Control control = thisControl;

            while(control != null)
            {
                list.Add(control);

                if(control == topAncestor)
                {
                    break;
                }
                else
                {
                    control = control.Parent;
                }
            }

            return list;
        }

        /// <summary>
        /// Sums, side by side, the Padding of every chain member except this control and the Margin
        /// of every member except topAncestor. For a button in a panel inside topAncestor form F,
        /// the result is button.Margin + panel.Padding + panel.Margin + F.Padding, the inset from
        /// F's edge to the button.
        /// </summary>
        public static Padding AncestorMarginAndPadding(this Control thisControl, Control topAncestor)
        {
            return thisControl.Ancestors(topAncestor).Aggregate
                (
                    new Padding(0),
                    (padding, control) => padding + ((control == thisControl) ? new Padding(0) : control.Padding) + ((control == topAncestor) ? new Padding(0) : control.Margin) 
                );
        }

        public static T Text<T>(this T thisControl, string text)
            where T : Control
        {
            thisControl.Text = text;
            return thisControl;
        }

        /// <summary>
        /// The new Font gets only the family name and the size, so style and unit fall back to that
        /// constructor's defaults.
        /// </summary>
        public static T FontSize<T>(this T thisControl, float size)
            where T : Control
        {
			thisControl.Font = new Font(thisControl.Font.Name, size);
            return thisControl;
        }

        /// <summary>
        /// Scales the current size, for example 8.25 × 2 gives 16.5 points.
        /// </summary>
        public static T FontSizeMult<T>(this T thisControl, float sizeMult)
            where T : Control
        {
			return thisControl.FontSize(thisControl.Font.Size * sizeMult);
        }

        public static T FontFamily<T>(this T thisControl, FontFamily fontFamily)
            where T : Control
        {
			thisControl.Font = new Font(fontFamily, thisControl.Font.Size);
            return thisControl;
        }

        /// <summary>
        /// Applies the colour to this control and, recursively, to every child control. For a
        /// DataGridView, header visual styles are turned off because otherwise the header cell
        /// ForeColor is ignored.
        /// </summary>
        public static T Color<T>(this T thisControl, Color color)
            where T : Control
        {
            thisControl.ForeColor = color;

            SwitchType.On<Control>(thisControl)
                .Case
                (
                    (DataGridView dataGridView) =>
                    {
                        dataGridView.EnableHeadersVisualStyles = false;
                        dataGridView.ColumnHeadersDefaultCellStyle.ForeColor = color;
                    }
                );

            foreach(Control control in thisControl.Controls)
            {
                control.Color(color);
            }

            return thisControl;
        }

        /// <summary>
        /// Each setter turns AutoSize off, so AutoSize cannot override the explicit width and
        /// height.
        /// </summary>
        public static T Size<T>(this T thisControl, int width, int height)
            where T : Control
        {
			return thisControl.SizeWidth(width).SizeHeight(height);
        }

        public static T SizeWidth<T>(this T thisControl, int width)
            where T : Control
        {
            thisControl.AutoSize = false;
            thisControl.Width = width;
            return thisControl;
        }

        public static T SizeHeight<T>(this T thisControl, int height)
            where T : Control
        {
            thisControl.AutoSize = false;
            thisControl.Height = height;
            return thisControl;
        }

        /// <summary>
        /// Turns AutoSize on with width as a minimum width (0 means no floor), then adds behaviour
        /// by concrete type. Calling it again on the same TextBox or DataGridView attaches another
        /// set of handlers.
        /// </summary>
        public static T SizeAuto<T>(this T thisControl, int width = 0)
            where T : Control
        {
            thisControl.AutoSize = true;
            thisControl.MinimumSize = new Size(width, 0);

            SwitchType.On<Control>(thisControl)
                .Case((Panel thisPanel) =>
                {
                    thisPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                })
                .Case((PictureBox pictureBox) =>
                {
                    pictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
                })
                .Case((TextBox thisTextBox) =>
                {
                    // Width floor is the larger of the requested width and 50.
                    int WidthMin = (width > 50) ? width : 50;

                    // Width is the measured text width plus 20% of its height, but at least the
                    // floor: text measuring 120×15 gives 120+3=123; an empty text falls back to
                    // the floor.
                    Action sizeSetter = delegate
                    {
                        Size size = TextRenderer.MeasureText(thisTextBox.Text, thisTextBox.Font);
                        thisTextBox.Size = new Size(Math.Max(WidthMin, size.Width + (int)(size.Height * 0.2f)), thisTextBox.Height);
                        int SelectionStart = thisTextBox.SelectionStart;
                        int SelectionLength = thisTextBox.SelectionLength;
                        // Collapses the selection to the start and then restores the saved range,
                        // so caret and selection end where they were before the resize.
                        thisTextBox.Select(0, 0);
                        thisTextBox.Select(SelectionStart, SelectionLength);
                    };

                    // Runs once now and again whenever text or font change, since either alters
                    // the measured width.
                    sizeSetter();
                    thisTextBox.TextChanged += (sender, args) => sizeSetter();
                    thisTextBox.FontChanged += (sender, args) => sizeSetter();
                })
                .Case((DataGridView dataGridView) =>
                {
                    // AutoSize is switched back off here because the size comes from the
                    // Invalidated handler below instead.
                    dataGridView.AutoSize = false;
                    dataGridView.ScrollBars = ScrollBars.None;
                    dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
                    dataGridView.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
                    dataGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
                    dataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;

                    // On each repaint the client area is sized to hold every row and column
                    // without scrollbars. For 3 rows of 22 with no dividers and 23-pixel visible
                    // column headers, the height is 2+66+23=91.
                    dataGridView.Invalidated += (sender, args) =>
                        {
                            int offsetHeight = 2 + dataGridView.Rows.Cast<DataGridViewRow>().Sum(row => row.Height + row.DividerHeight);
                            int offsetWidth = 3 + dataGridView.Columns.Cast<DataGridViewColumn>().Sum(column => column.Width + column.DividerWidth);
                            int offsetWidthHeaders = (dataGridView.RowHeadersVisible) ? dataGridView.RowHeadersWidth : 0;
                            int offsetHeightHeaders = (dataGridView.ColumnHeadersVisible) ? dataGridView.ColumnHeadersHeight : 0;

                            dataGridView.ClientSize = new Size(offsetWidth + offsetWidthHeaders, offsetHeight + offsetHeightHeaders);
                        };
                });

            return thisControl;
        }

        public static T SizeFill<T>(this T thisControl)
            where T: Control
        {
			thisControl.Dock = DockStyle.Fill;
            return thisControl;
        }

		/// <summary>
		/// Once the first ancestor matching predicate is found (now or after the control is
		/// attached), each Layout of that ancestor resizes this control to fit its width. Default
		/// extra offset is 0 and default height is the control's current height.
		/// </summary>
		public static T SizeDynamicWidth<T>(this T thisControl, Func<Control, bool> predicate, Func<int> offsetGetter = null, Func<int, int> heightGetter = null)
            where T : Control
        {
            if(offsetGetter == null)
            {
				offsetGetter = () => 0;
            }

            if (heightGetter == null)
            {
				heightGetter = width => thisControl.Height;
            }

			Action<Control> sizeSetter = ancestor =>
            {
                if(ancestor == null)
                {
                    return;
                }

                int offsetWidth = thisControl.AncestorMarginAndPadding(ancestor).Horizontal;
                // Leaves room for two vertical scrollbars and the margins and paddings in between.
                // With an 800-pixel ancestor, 17-pixel scrollbars, a 20-pixel inset and no extra
                // offset: 800−34−20=746.
                int width = ancestor.Width - (2 * SystemInformation.VerticalScrollBarWidth) - offsetWidth - offsetGetter();
                int height = heightGetter(width);

				thisControl.Size = new Size(width, height);
            };

			thisControl.OnAncestor(predicate, ancestor => ancestor.Layout += (sender, args) => sizeSetter(ancestor));
            return thisControl;
        }

        public static T Center<T>(this T thisControl, bool position = false)
            where T : Control
        {
			return thisControl.CenterVert(position).CenterHoriz(position);
        }

        /// <summary>
        /// Clearing Top and Bottom anchors stops anchoring from pinning the vertical position.
        /// </summary>
        public static T CenterVert<T>(this T thisControl, bool position = false)
            where T : Control
        {
            thisControl.Anchor &= (~AnchorStyles.Top & ~AnchorStyles.Bottom);

            if(position)
            {
                // Centres in the parent's client area: a 40-high control in a 300-high client gets
                // Top=(300−40)/2=130.
                Action<Control> topSetter = parent => thisControl.Top = (parent.ClientSize.Height - thisControl.Height) / 2;

                // The arguments supply the current-parent getter, the ParentChanged hook, Layout
                // add and remove for a given parent, a Layout handler that recentres, and a direct
                // recentre call.
                Subscribe.FollowStateEvent<Control, LayoutEventHandler>
                (
                    () => thisControl.Parent,
                    handler => thisControl.ParentChanged += handler,
                    (parent, handler) => parent.Layout += handler,
                    (parent, handler) => parent.Layout -= handler,
                    parent => (sender, args) => topSetter(parent),
                    parent => topSetter(parent)
                );
            }

            return thisControl;
        }

		/// <summary>
		/// Horizontal counterpart of CenterVert: Left and Right anchors are cleared and Left
		/// becomes (parent client width − width)/2.
		/// </summary>
		public static T CenterHoriz<T>(this T thisControl, bool position = false)
            where T : Control
        {
            thisControl.Anchor &= (~AnchorStyles.Left & ~AnchorStyles.Right);

            if (position)
            {
                Action<Control> leftSetter = parent => thisControl.Left = (parent.ClientSize.Width - thisControl.Width) / 2;

                Subscribe.FollowStateEvent<Control, LayoutEventHandler>
                (
                    () => thisControl.Parent,
                    handler => thisControl.ParentChanged += handler,
                    (parent, handler) => parent.Layout += handler,
                    (parent, handler) => parent.Layout -= handler,
                    parent => (sender, args) => leftSetter(parent),
                    parent => leftSetter(parent)
                );
            }

            return thisControl;
        }

        public static T DockTop<T>(this T thisControl)
			where T: Control
        {
            thisControl.Dock = DockStyle.Top;
            return thisControl;
        }

        public static T DockBottom<T>(this T thisControl)
			where T : Control
        {
			thisControl.Dock = DockStyle.Bottom;
            return thisControl;
        }

        public static T DockLeft<T>(this T thisControl)
			where T : Control
        {
			thisControl.Dock = DockStyle.Left;
            return thisControl;
        }

        public static T DockRight<T>(this T thisControl)
			where T : Control
        {
			thisControl.Dock = DockStyle.Right;
            return thisControl;
        }

        /// <summary>
        /// True only for a ScrollableControl with AutoScroll on; any other control gives false.
        /// </summary>
        public static bool ScrollIsAuto<T>(this T thisControl)
			where T : Control
        {
            return SwitchType<bool>.On<Control>(thisControl)
                .Case
                (
                    (ScrollableControl scrollableControl) => scrollableControl.AutoScroll
                )
                .Default(() => false);
        }

		/// <summary>
		/// Unless deferToAncestor is set, turns on AutoScroll for a ScrollableControl receiver, so
		/// the ancestor search below then finds the control itself first.
		/// </summary>
		public static T ScrollAuto<T>(this T thisControl, bool deferToAncestor = false)
			where T : Control
        {
            if (!deferToAncestor)
            {
				SwitchType.On<Control>(thisControl)
                .Case
                (
                    (ScrollableControl scrollableControl) => scrollableControl.AutoScroll = true
                );
            }

            Control autoScrollControl = null;
            // Takes the nearest auto-scrolling control, including this one; because OnAncestor
            // waits for a parent by default, it can be found after the control is attached.
            thisControl.OnAncestor(control => control.ScrollIsAuto(), control => autoScrollControl = control);
			// Clicking the control moves focus to that auto-scrolling control; a click before one
			// is found does nothing.
			thisControl.Click += (sender, args) => { if (autoScrollControl != null) autoScrollControl.Focus(); };

            return thisControl;
        }
    }
}
