/*
 * Shows a report root as a split view: a tree of groups and tests on the left with a move/group
 * toolbar, and on the right a panel whose content depends on the current view (an inspect/edit
 * control for the selected object, a PDF preview of the whole root, or the header/footer template
 * editor). Three buttons replace the current view and call a shared rebuild closure, which
 * disposes the old right-hand control and creates the new one. Tree selection changes also go
 * through that closure. The nested tree view keeps its own multi-selection and moves nodes while
 * keeping the root's group and test lists in the same order as the tree. Localize has to run
 * before a control is built, because the constructor and the view comparisons read the static
 * strings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Dalleno.Adapters.MigraDoc.Drawing;
using Dalleno.Adapters.S9aReport.MigraDoc;
using Dalleno.Helpers.CSharp;
using Dalleno.Helpers.WindowsForms;
using Dalleno.S9aReport;

namespace Dalleno.Adapters.S9aReport.WindowsForms
{
  /// <summary>
  /// With category "Code", the forms designer opens this file as code instead of trying to design
  /// it.
  /// </summary>
  [DesignerCategory("Code")]
  public class S9aReportRootControl : UserControl
  {
    /// <summary>
    /// Display texts, replaced by Localize. View names are compared by value against these fields,
    /// so a view built before Localize carries the old text.
    /// </summary>
    static string REORDER = "Reorder";
    static string INCLUDE = "Include";
    static string EXCLUDE = "Exclude";
    static string INSPECT_EDIT = "Inspect / Edit";
    static string PREVIEW = "Preview";
    static string SWITCH_TO = "Switch to";
    static string _VIEW = " view";
    static string HEADERFOOTERTEMPLATE = "headerFooterTemplate";
    static string MOVE_UP = "Move Up";
    static string MOVE_DOWN = "Move Down";
    static string ADD_GROUP = "Add Group";
    static string REMOVE_GROUP = "Remove Group";
    /// <summary>
    /// One right-hand view: Name picks the branch in the rebuild closure, Type and HintList are
    /// passed to AdapterResolver or the document builder, and Action runs on the new control.
    /// </summary>
    class ViewInfo
    {
      public string Name;
      public Type Type;
      public IList<string> HintList;
      public Action<Control> Action;
    }
    static List<ViewInfo> ViewList = new List<ViewInfo>
    {
      new ViewInfo
      {
        Name = INSPECT_EDIT,
        Type = typeof(Panel),
        HintList = new[] { "rootPanel" },
        Action = (control) => { },
      },
      new ViewInfo
      {
        Name = PREVIEW,
        Type = typeof(Control),
        HintList = new[] { "Pdf", "Preview" },
        Action = (control) => { control.CenterHoriz(); }
      },
      new ViewInfo
      {
        Name = HEADERFOOTERTEMPLATE,
        Type = typeof(Panel),
        HintList = new[] { "rootTemplate" },
        Action = (control) => { },
      },
    };

    static string leftGroupBoxText = new[] {
        REORDER,
        INCLUDE,
        EXCLUDE,
    }.Join(" / ");
    static string rightGroupBoxText = ViewList.Select((view) => view.Name).Join(" / ");

    Control selectedControl = null;
    object selected;
    /// <summary>
    /// Starts as the first list entry. The button handlers later replace it with fresh instances,
    /// so the field does not have to stay a member of ViewList.
    /// </summary>
    ViewInfo view = ViewList[0];
    /// <summary>
    /// Set until the first SizeChanged, which switches the control into preview.
    /// </summary>
    bool firstLoad = true;
    Button viewSwitchButton = new Button();
    Button editTemplate = new Button();
    Button preview = new Button();
    Button editInspect = new Button();

    /// <summary>
    /// Assigns each static text through the localizer, then rebuilds the view list and group box
    /// texts. Each ViewInfo.Name and each joined string keeps the value it was given when built, so
    /// rebuilding them here is what makes them use the new texts. The rebuilt list holds only the
    /// inspect/edit and preview views.
    /// </summary>
    public static void Localize(Localization.Localizer lng)
    {
      lng.SetText("headerFooterTemplate", ref HEADERFOOTERTEMPLATE);
      lng.SetText("REORDER", ref REORDER);
      lng.SetText("INCLUDE", ref INCLUDE);
      lng.SetText("EXCLUDE", ref EXCLUDE);
      lng.SetText("INSPECT_EDIT", ref INSPECT_EDIT);
      lng.SetText("PREVIEW", ref PREVIEW);
      lng.SetText("SWITCH_TO", ref SWITCH_TO);
      lng.SetText("_VIEW", ref _VIEW);
      lng.SetText("MOVE_UP", ref MOVE_UP);
      lng.SetText("MOVE_DOWN", ref MOVE_DOWN);
      lng.SetText("ADD_GROUP", ref ADD_GROUP);
      lng.SetText("REMOVE_GROUP", ref REMOVE_GROUP);

      ViewList = new List<ViewInfo>
      {
        new ViewInfo
        {
          Name = INSPECT_EDIT,
          Type = typeof(Panel),
          HintList = null,
          Action = (control) => { },
        },
        new ViewInfo
        {
          Name = PREVIEW,
          Type = typeof(Control),
          HintList = new[] { "Pdf", "Preview" },
          Action = (control) => { control.CenterHoriz(); }
        },
      };

      leftGroupBoxText = new[] {
        REORDER,
        INCLUDE,
        EXCLUDE,
      }.Join(" / ");
      rightGroupBoxText = ViewList.Select((view) => view.Name).Join(" / ");
    }

    /// <summary>
    /// Builds the whole layout in the constructor. Most behavior lives in closures that share the
    /// locals declared here (panel, split container, tree view), so the order in which they are
    /// created matters.
    /// </summary>
    public S9aReportRootControl(S9aReportRoot root)
    {
      editTemplate.Text = HEADERFOOTERTEMPLATE;
      editInspect.Text = INSPECT_EDIT;
      preview.Text = PREVIEW;
      editTemplate.SizeAuto();
      editInspect.SizeAuto();
      preview.SizeAuto();

      // The root is the first object shown. Tree selection later replaces it with the Tag of the
      // selected node.
      selected = root;

      var splitContainer = new SplitContainer().SizeFill();
      splitContainer.TabStop = false;
      Controls.Add(splitContainer);

      var leftGroupBox = new GroupBox().SizeFill();
      splitContainer.Panel1.Controls.Add(leftGroupBox);
      var rightGroupBox = new GroupBox().SizeFill();
      splitContainer.Panel2.Controls.Add(rightGroupBox);

      var panel = new Panel().SizeFill().ScrollAuto();
      rightGroupBox.Controls.Add(panel);

      selectedControl = null;

      S9aReportRootTreeView treeView = null;
      TreeView documentTreeView = null;

      // Rebuilds the right-hand panel for the current view and selection, disposing the previous
      // control first. Preview and template always render the whole root and collapse the tree
      // pane. Inspect/edit resolves an adapter for the selected object and shows the tree again.
      var viewUpdate = new Action(() =>
      {
        if (selectedControl != null)
        {
          panel.Controls.RemoveDispose(selectedControl);
        }

        if (selected != null)
        {
          if (view.Name == PREVIEW)
          {
            // The viewer is built from a fresh document each time and is given the report tree, so
            // it reflects the current group and test order.
            selectedControl = DocumentObjectPdfImage.GetPdfiumViewer(S9aReportRootDocument.Create(root, view.HintList), treeView, 75f);
            panel.Controls.AddAtomic(selectedControl);
            splitContainer.Panel1Collapsed = true;

            PdfiumViewer.PdfViewer childControl = (PdfiumViewer.PdfViewer)selectedControl;
            // Clamps the viewer to at least 150 high and 250 wide. For example, a 400x300 group
            // box gives 380x250, and a 200x100 box gives 250x150.
            childControl.Height = rightGroupBox.Height - 50 > 150 ? rightGroupBox.Height - 50 : 150;
            childControl.Width = rightGroupBox.Width - 20 > 250 ? rightGroupBox.Width - 20 : 250;
          }
          else if (view.Name == HEADERFOOTERTEMPLATE)
          {
            selectedControl = ((Control)AdapterResolver.Resolve(view.Type, root, view.HintList)).SizeAuto();
            panel.Controls.AddAtomic(selectedControl);
            splitContainer.Panel1Collapsed = true;
          }
          else
          {
            selectedControl = ((Control)AdapterResolver.Resolve(view.Type, selected, view.HintList)).SizeAuto();
            panel.Controls.AddAtomic(selectedControl);
            splitContainer.Panel1Collapsed = false;
          }
          view.Action(selectedControl);
        }
      });

      // The tree reports the Tag of each newly selected node. The right-hand control is rebuilt
      // under a wait cursor because building can be slow, as it is for a PDF.
      treeView = new S9aReportRootTreeView(root, (selected) =>
      {
        this.selected = selected;
        Cursor = Cursors.WaitCursor;
        viewUpdate();
        Cursor = Cursors.Default;
      }).SizeFill();
      leftGroupBox.Controls.Add(treeView);

      var viewButtonPanel = new SlimLayoutPanel();
      // Docked above the split container and 30 pixels high, holding the three view buttons.
      viewButtonPanel.ColumnCount(3);
      viewButtonPanel.Controls.Add(preview, 0, 0);
      viewButtonPanel.Controls.Add(editInspect, 0, 0);
      viewButtonPanel.Controls.Add(editTemplate, 0, 0);
      Controls.Add(viewButtonPanel);
      viewButtonPanel.DockTop();
      viewButtonPanel.Height = 30;

      {
        var treeViewToolStrip = new ToolStrip().DockBottom();
        treeViewToolStrip.LayoutStyle = ToolStripLayoutStyle.Flow;
        leftGroupBox.Controls.Add(treeViewToolStrip);
        // Each tool strip entry calls a tree view move/group method, with an Alt+arrow shortcut.
        treeViewToolStrip.Items.Add(new ShortcutToolStripMenuItem(MOVE_UP, treeView.MoveUp, Keys.Up, Keys.Alt, 30));
        treeViewToolStrip.Items.Add(new ShortcutToolStripMenuItem(MOVE_DOWN, treeView.MoveDown, Keys.Down, Keys.Alt, 30));
        treeViewToolStrip.Items.Add(new ShortcutToolStripMenuItem(ADD_GROUP, treeView.GroupAdd, Keys.Right, Keys.Alt, 30));
        treeViewToolStrip.Items.Add(new ShortcutToolStripMenuItem(REMOVE_GROUP, treeView.GroupRemove, Keys.Left, Keys.Alt, 30));

        int count = 0;
        LayoutEventHandler eventHandler = null;
        // Acts only on the second Layout event of the split container and then unsubscribes. Later
        // layouts never reset the splitter. It sizes the left pane to fit the tool strip exactly,
        // then fixes that pane so resizing the control only grows the right side.
        eventHandler = (sender, args) =>
        {
          if (++count != 2)
          {
            return;
          }

          splitContainer.Layout -= eventHandler;

          int toolStripWidth = treeViewToolStrip.Items.Cast<ToolStripItem>().Sum((item) => item.Width + item.Margin.Horizontal);
          int ancestorMarginWidth = treeViewToolStrip.AncestorMarginAndPadding(leftGroupBox).Horizontal;
          // For example, four items of 60, 70, 80 and 90 pixels with 2 pixels of margin each give
          // 308, plus 10 of ancestor margin and padding gives a splitter distance of 319.
          splitContainer.SplitterDistance = toolStripWidth + ancestorMarginWidth + 1;
          splitContainer.FixedPanel = FixedPanel.Panel1;
        };
        splitContainer.Layout += eventHandler;

        Func<int> viewIndexNext = () => (ViewList.IndexOf(view) + 1) % ViewList.Count();

        // Each view button installs a new ViewInfo, rebuilds the panel, and disables only itself,
        // so the button of the active view cannot be clicked again.
        editTemplate.Click += (sender, args) =>
        {
          view = new ViewInfo
          {
            Name = HEADERFOOTERTEMPLATE,
            Type = typeof(Panel),
            HintList = new[] { "rootTemplate" },
            Action = (control) => { },
          };

          Cursor = Cursors.WaitCursor;
          viewUpdate();
          Cursor = Cursors.Default;
          preview.Enabled = true;
          editTemplate.Enabled = false;
          editInspect.Enabled = true;
        };
        editInspect.Click += (sender, args) =>
        {
          // When leaving the preview, the node selected in the PDF's document tree is mapped back
          // to the matching report tree node, so inspect/edit opens on the object that was being
          // looked at.
          if (selectedControl.GetType() == typeof(PdfiumViewer.PdfViewer))
          {
            documentTreeView = DocumentObjectPdfImage.GetTreeView((PdfiumViewer.PdfViewer)selectedControl);
            treeView.ViewSwitchNodeSelect(documentTreeView);
          }
          view = new ViewInfo
          {
            Name = INSPECT_EDIT,
            Type = typeof(Panel),
            HintList = new[] { "rootPanel" },
            Action = (control) => { },
          };
          Cursor = Cursors.WaitCursor;
          viewUpdate();
          Cursor = Cursors.Default;
          preview.Enabled = true;
          editTemplate.Enabled = true;
          editInspect.Enabled = false;
        };
        preview.Click += (sender, args) =>
        {
          view = new ViewInfo
          {
            Name = PREVIEW,
            Type = typeof(Control),
            HintList = new[] { "Pdf", "Preview" },
            Action = (control) => { control.CenterHoriz(); }
          };

          Cursor = Cursors.WaitCursor;
          viewUpdate();
          Cursor = Cursors.Default;
          preview.Enabled = false;
          editTemplate.Enabled = true;
          editInspect.Enabled = true;
        };
      }

      // The preview viewer does not follow the group box size by itself, so it is re-clamped with
      // the same 150/250 minimums on every resize.
      SizeChanged += (sender, args) =>
      {
        if (view.Name == PREVIEW)
        {
          PdfiumViewer.PdfViewer childControl = (PdfiumViewer.PdfViewer)selectedControl;
          childControl.Height = rightGroupBox.Height - 50 > 150 ? rightGroupBox.Height - 50 : 150;
          childControl.Width = rightGroupBox.Width - 20 > 250 ? rightGroupBox.Width - 20 : 250;
        }
        // The first resize clicks the preview button, so the control opens in preview once it has
        // a real size.
        if (firstLoad)
        {
          preview.PerformClick();
          firstLoad = false;
        }
        return;
      };
      return;
    }

    /// <summary>
    /// A tree view with three levels: the root at level 0, groups at level 1, and tests at level 2
    /// (Remove and MoveInsert cast Tags on that basis). It supports Ctrl/Shift multi-selection
    /// drawn with colors, limited to nodes of one level. Drag and drop, and the move/group
    /// commands, change the model lists and the nodes in the same step.
    /// </summary>
    [DesignerCategory("Code")]
    public class S9aReportRootTreeView : NotificationTreeView
    {
      /// <summary>
      /// Greater than zero while Update runs. It suppresses the selection callback during moves,
      /// and nested Update calls keep it raised until the outermost one ends.
      /// </summary>
      int updateLevel = 0;
      TreeNode rootNode;
      TreeNode tempNodeList;

      /// <summary>
      /// Overwritten in the constructor with the root node's colors. GroupAdd uses these to clear
      /// the highlight.
      /// </summary>
      System.Drawing.Color defaultForeColor = SystemColors.ControlText;
      System.Drawing.Color defaultBackColor = System.Drawing.Color.White;

      /// <summary>
      /// The multi-selection, all at one level. Its first entry fixes which level may be added, and
      /// its last entry is where the selection returns after an unselect.
      /// </summary>
      List<TreeNode> selectedNodes = new List<TreeNode>();

      /// <summary>
      /// MoveSource marks a node that may be dragged. MoveDestTo places the node among the
      /// destination's siblings, and MoveDestInside places it among the destination's children.
      /// </summary>
      enum MoveType { None, MoveSource, MoveDestInside, MoveDestTo }

      public S9aReportRootTreeView(S9aReportRoot root, Action<object> selectedCallback = null)
      {
        ShowRootLines = false;
        CheckBoxes = true;
        bool mouseIsDown = false;

        // Mono selects a clicked node on mouse up, between MouseDown and MouseUp, and a drag never
        // gets there; so the mouse counts as down from the start of a drag to the next click, and
        // the dragged node is selected first, as Windows does on mouse down, unless it is part of
        // the selection. MouseUp's Ctrl+click unselect is for a node selected before the click.
        bool clickedSelectedNode = false;
        // Resets the drag flag on every press and records whether the press landed on the node
        // that was already selected. MouseUp uses that to tell a Ctrl+click unselect apart from a
        // fresh selection.
        MouseDown += (sender, args) =>
        {
          mouseIsDown = false;
          clickedSelectedNode = GetNodeAt(args.Location) == SelectedNode;
        };
        ItemDrag += (sender, args) =>
        {
          if (!selectedNodes.Contains((TreeNode)args.Item))
          {
            SelectedNode = (TreeNode)args.Item;
          }
          mouseIsDown = true;
        };

        // Reports the selection only for a plain selection outside Update. While Ctrl or Shift is
        // held the right-hand panel stays as it is, so building a multi-selection does not rebuild
        // it.
        Action runSelectedCallback = () =>
        {
          if (SelectedNode != null && selectedCallback != null && updateLevel == 0 && !Control.ModifierKeys.HasFlag(Keys.Control) && !Control.ModifierKeys.HasFlag(Keys.Shift))
          {
            selectedCallback(SelectedNode.Tag);
          }
        };

        // The root is always checked and expanded. BeforeCollapse and MouseUp below keep it that
        // way.
        rootNode = AdapterResolver.Resolve<TreeNode>(root, null).Checked(true).Expanded(true);
        Nodes.Add(rootNode);

        // previousSelectedNode is the anchor for Shift ranges and the node AfterSelect adds to the
        // set. The previous colors are the root's normal colors, used to clear a highlight.
        TreeNode previousSelectedNode = null;
        Color previousForeColor = rootNode.ForeColor;
        Color previousBackColor = rootNode.BackColor;
        defaultBackColor = rootNode.BackColor;
        defaultForeColor = rootNode.ForeColor;

        // flagUnselect marks a selection the code makes itself to move back to the last selected
        // node, so that it neither changes nor clears the set. preventSelection marks a Ctrl/Shift
        // click on a node of another level. ignorePreAndPostSelection and firstpass carry the
        // Ctrl+click unselect from MouseUp through the selection events that follow.
        bool flagUnselect = false;
        bool preventSelection = false;
        bool ignorePreAndPostSelection = false;
        bool firstpass = false;
        BeforeSelect += (sender, args) =>
        {
          if (ignorePreAndPostSelection)
          {
            return;
          }
          bool unSelect = false;
          // Ctrl toggles the clicked node. It is removed if already selected, and added only if
          // the set is empty or holds nodes of the same level. A click on another level marks the
          // selection to be undone.
          if (Control.ModifierKeys.HasFlag(Keys.Control))
          {
            if (selectedNodes.Contains(args.Node) && !flagUnselect)
            {
              selectedNodes.Remove(args.Node);
              args.Node.ForeColor = previousForeColor;
              args.Node.BackColor = previousBackColor;
              unSelect = true;
            }
            else
            {
              if ((selectedNodes.Count > 0 && selectedNodes.First().Level == args.Node.Level) || selectedNodes.Count == 0)
              {
                if (!flagUnselect)
                {
                  selectedNodes.Add(args.Node);
                  args.Node.ForeColor = Color.White;
                  args.Node.BackColor = SystemColors.Highlight;
                }
              }
            }

            if (selectedNodes.Any() && selectedNodes.First().Level != args.Node.Level)
            {
              preventSelection = true;
            }
          }
          else if (Control.ModifierKeys.HasFlag(Keys.Shift))
          {
            if (selectedNodes.Any() && selectedNodes.First().Level != args.Node.Level)
            {
              preventSelection = true;
            }
            else
            {
              if ((selectedNodes.Any() && selectedNodes.First().Level == args.Node.Level) || (!selectedNodes.Any()))
              {
                // Shift selects a range. If the anchor and the clicked node share a parent, every
                // sibling between them is added, both ends included. For example, anchor index 1
                // and click index 4 add indices 1 to 4.
                TreeNodeCollection nodes = args.Node.Parent != null ? args.Node.Parent.Nodes : args.Node.Nodes;
                if (previousSelectedNode != null && args.Node.Parent == previousSelectedNode.Parent)
                {
                  if (args.Node.Index > previousSelectedNode.Index)
                  {
                    for (int i = previousSelectedNode.Index; i <= args.Node.Index; i++)
                    {
                      if (!selectedNodes.Contains(nodes[i]))
                      {
                        selectedNodes.Add(nodes[i]);
                        nodes[i].ForeColor = Color.White;
                        nodes[i].BackColor = SystemColors.Highlight;
                      }
                    }
                  }
                  else
                  {
                    for (int i = args.Node.Index; i <= previousSelectedNode.Index; i++)
                    {
                      if (!selectedNodes.Contains(nodes[i]))
                      {
                        selectedNodes.Add(nodes[i]);
                        nodes[i].ForeColor = Color.White;
                        nodes[i].BackColor = SystemColors.Highlight;
                      }
                    }
                  }
                }
                else
                {
                  // With no anchor, the last selected node becomes the anchor, so a Shift range
                  // can start from a Ctrl selection.
                  if (previousSelectedNode == null && selectedNodes.Any())
                  {
                    previousSelectedNode = selectedNodes.Last();
                  }

                  if (previousSelectedNode != null)
                  {
                    // Across groups, the range runs from the anchor's position in its group to the
                    // clicked node's position in its group, and takes every test of each group in
                    // between. The end index is exclusive, and the clicked node itself is added in
                    // AfterSelect. For example, anchor test 2 of group 0 and clicked test 1 of
                    // group 2 add tests 2 onward of group 0, all of group 1, and test 0 of group
                    // 2. Tests are only added when the anchor is a test.
                    TreeNode clickedGroupNode = args.Node.Level == 2 ? args.Node.Parent : args.Node;
                    TreeNode previousGroupNode = previousSelectedNode.Level == 2 ? previousSelectedNode.Parent : previousSelectedNode;
                    TreeNode firstNodeChange = previousGroupNode.Index > clickedGroupNode.Index ? clickedGroupNode : previousGroupNode;
                    TreeNode lastNodeChange = previousGroupNode.Index < clickedGroupNode.Index ? clickedGroupNode : previousGroupNode;

                    // A group-level endpoint maps to the root itself, whose index would start the
                    // loop before the first group, so the loop starts at the first group instead.
                    if (firstNodeChange == rootNode)
                    {
                      firstNodeChange = rootNode.Nodes[0];
                    }

                    for (int i = firstNodeChange.Index; i <= lastNodeChange.Index; i++)
                    {
                      int firstTestIndex = i == firstNodeChange.Index ? (clickedGroupNode.Index < previousGroupNode.Index ? args.Node.Index : previousSelectedNode.Index) : 0;
                      int endTestIndex = i == lastNodeChange.Index ? (clickedGroupNode.Index > previousGroupNode.Index ? args.Node.Index : previousSelectedNode.Index) : rootNode.Nodes[i].Nodes.Count;
                      for (int j = firstTestIndex; j < endTestIndex; j++)
                      {
                        if (previousSelectedNode.Parent != null && previousSelectedNode.Parent.Level == 1 && !selectedNodes.Contains(rootNode.Nodes[i].Nodes[j]))
                        {
                          selectedNodes.Add(rootNode.Nodes[i].Nodes[j]);
                          rootNode.Nodes[i].Nodes[j].ForeColor = Color.White;
                          rootNode.Nodes[i].Nodes[j].BackColor = SystemColors.Highlight;
                        }
                      }
                    }
                  }
                }
              }
            }
          }
          // The clicked node becomes the next anchor, except after an unselect or a refused level
          // change, where AfterSelect reads a null anchor as the signal to restore the selection.
          previousSelectedNode = args.Node;

          if (unSelect || preventSelection)
          {
            previousSelectedNode = null;
          }
        };

        // Decides the set after each selection change. A plain click (no modifier, no drag, not a
        // restoring selection) clears the set first. The new node is then added if the level
        // allows it. A cancelled Ctrl/Shift change moves the tree's selection back to the last
        // selected node, or to the root.
        AfterSelect += (sender, args) =>
        {
          if (ignorePreAndPostSelection)
          {
            // After a Ctrl+click unselect, the first AfterSelect (caused by MouseUp's own
            // reselection) only clears firstpass. The next one ends the mode and restores the
            // selection.
            if (!firstpass)
            {
              ignorePreAndPostSelection = false;
              flagUnselect = true;
              if (selectedNodes.Count > 0)
              {
                SelectedNode = selectedNodes.Last();
              }
              else
              {
                SelectedNode = rootNode;
              }
              return;
            }
            firstpass = false;
            return;
          }
          if (!(Control.ModifierKeys.HasFlag(Keys.Control) || Control.ModifierKeys.HasFlag(Keys.Shift)) && !mouseIsDown && !flagUnselect)
          {
            foreach (var node in selectedNodes)
            {
              node.ForeColor = previousForeColor;
              node.BackColor = previousBackColor;
            }
            selectedNodes.Clear();
          }
          if (!selectedNodes.Contains(previousSelectedNode) && previousSelectedNode != null)
          {
            if ((selectedNodes.Any() && previousSelectedNode.Level == selectedNodes.First().Level) || (!selectedNodes.Any()))
            {
              selectedNodes.Add(previousSelectedNode);
              previousSelectedNode.ForeColor = Color.White;
              previousSelectedNode.BackColor = SystemColors.Highlight;
              return;
            }
          }
          if ((((Control.ModifierKeys.HasFlag(Keys.Control) || Control.ModifierKeys.HasFlag(Keys.Shift)) && previousSelectedNode == null && !flagUnselect) || preventSelection) && !ignorePreAndPostSelection)
          {
            preventSelection = false;
            flagUnselect = true;
            if (selectedNodes.Count > 0)
            {
              // Setting SelectedNode here raises nested Before/AfterSelect events. flagUnselect
              // makes them keep the set as it is, and it is cleared at the end of that nested
              // AfterSelect.
              SelectedNode = selectedNodes.Last();
            }
            else
            {
              SelectedNode = rootNode;
            }
            return;
          }
          if (flagUnselect)
          {
            flagUnselect = false;
          }
        };

        // Registered after the selection handler, so the callback sees the selection as that
        // handler left it.
        AfterSelect += (sender, args) => runSelectedCallback();

        // Checking or unchecking a node also refreshes the right-hand panel when a node is
        // selected.
        AfterCheck += (sender, args) => runSelectedCallback();

        {
          TreeNode dragDropSourceNode = null;

          // Runs after the first ItemDrag handler has fixed the selection. Only groups and tests
          // start a drag, and DoDragDrop does not return until the drag ends, so the source is
          // cleared afterwards in DragDrop or QueryContinueDrag.
          ItemDrag += (sender, args) =>
          {
            dragDropSourceNode = (TreeNode)args.Item;
            if (GetMoveType(dragDropSourceNode) == MoveType.MoveSource)
            {
              DoDragDrop(new DataObject(typeof(TreeNode).FullName, dragDropSourceNode), DragDropEffects.Move);
            }
            else
            {
              dragDropSourceNode = null;
            }
          };

          // Cancels the drag once the pointer leaves the form's client area, and reselects the
          // dragged node so the drop feedback selection does not stay on a destination.
          QueryContinueDrag += (sender, args) =>
          {
            Form form = FindForm();
            if (!form.ClientRectangle.Contains(form.PointToClient(Control.MousePosition)))
            {
              args.Action = DragAction.Cancel;
              SelectedNode = dragDropSourceNode;
              dragDropSourceNode = null;
            }
          };

          AllowDrop = true;

          // Drag coordinates are in screen space, which NodeAt converts. During the drag, the
          // selection shows where the node would go: the destination group when dropping inside,
          // otherwise the source.
          DragOver += (sender, args) =>
          {
            if (dragDropSourceNode == null)
            {
              return;
            }

            TreeNode dragDropDestNode = NodeAt(args.X, args.Y);
            MoveType moveType = GetMoveType(dragDropSourceNode, dragDropDestNode);

            args.Effect = moveType == MoveType.None ? DragDropEffects.None : DragDropEffects.Move;
            SelectedNode = moveType == MoveType.MoveDestInside ? dragDropDestNode : dragDropSourceNode;
          };

          // A same-level drop places the source among the destination's siblings. A drop on a node
          // one level up moves it to the end of that node's children.
          DragDrop += (sender, args) =>
          {
            if (dragDropSourceNode == null)
            {
              return;
            }

            TreeNode dragDropDestNode = NodeAt(args.X, args.Y);
            GetMoveType(dragDropSourceNode, dragDropDestNode)
            .On()
            .Case(MoveType.MoveDestTo, () => Update(() => MoveTo(dragDropDestNode, dragDropSourceNode)))
            .Case(MoveType.MoveDestInside, () => MoveInside(dragDropDestNode, dragDropSourceNode));
            dragDropSourceNode = null;
          };
        }

        BeforeCollapse += (sender, args) => args.Cancel = args.Node == rootNode;

        // A click on the root re-checks it. BeginInvoke posts the assignment so it runs after the
        // click's own check toggle has been processed.
        MouseUp += (sender, args) =>
        {
          TreeNode node = ((TreeView)sender).GetNodeAt(new Point(args.X, args.Y));
          if (node == rootNode)
          {
            BeginInvoke((MethodInvoker)(() => node.Checked = true));
          }
          mouseIsDown = false;
          // Ctrl+click on a node that was already selected before the press removes it from the
          // set and clears its highlight. The selection moves to the last remaining node or to the
          // root, with the ignore flags set so the selection handlers leave the set alone.
          if (node == SelectedNode && clickedSelectedNode && Control.ModifierKeys.HasFlag(Keys.Control))
          {
            if (selectedNodes.Contains(node))
            {
              ignorePreAndPostSelection = true;
              firstpass = true;
              selectedNodes.Remove(node);
            }

            SelectedNode = selectedNodes.Any() ? selectedNodes.Last() : rootNode;
            node.ForeColor = previousForeColor;
            node.BackColor = previousBackColor;
          }
        };
      }
      /// <summary>
      /// Selects the node matching another tree's selected node, if one is found, and otherwise
      /// leaves the selection unchanged.
      /// </summary>
      public void ViewSwitchNodeSelect(TreeView view)
      {
        if (view != null && view.SelectedNode != null)
        {
          TreeNode selectNode = FindViewNode(rootNode.Nodes, view);
          if (selectNode != null)
          {
            SelectedNode = selectNode;
          }
        }
      }
      /// <summary>
      /// Depth-first search over groups and their tests. A node matches when its index and text
      /// equal those of the other tree's selected node, and its parent's index also matches unless
      /// the other node has no parent. The first match wins.
      /// </summary>
      TreeNode FindViewNode(TreeNodeCollection nodes, TreeView treeView)
      {
        foreach (TreeNode node in nodes)
        {
          if (treeView.SelectedNode.Index == node.Index && ((treeView.SelectedNode.Parent != null && node.Parent != null && node.Parent.Index == treeView.SelectedNode.Parent.Index) || treeView.SelectedNode.Parent == null))
          {
            if (treeView.SelectedNode.Text == node.Text)
            {
              return node;
            }
          }

          if (node.Nodes != null && node.Nodes.Count > 0 && node.Level < 2)
          {
            TreeNode foundNode = FindViewNode(node.Nodes, treeView);
            if (foundNode != null)
            {
              return foundNode;
            }
          }
        }

        return null;
      }
      TreeNode NodeAt(int x, int y)
      {
        return GetNodeAt(PointToClient(new Point(x, y)));
      }
      /// <summary>
      /// Suspends redraw and counts nesting, so the selection callback stays off for the whole
      /// move, however many Update calls are nested.
      /// </summary>
      void Update(Action action)
      {
        BeginUpdate();
        updateLevel++;
        action();
        updateLevel--;
        EndUpdate();
      }
      /// <summary>
      /// Only groups (level 1) and tests (level 2) can be moved. The root cannot.
      /// </summary>
      MoveType GetMoveType(TreeNode sourceNode)
      {
        return sourceNode.Level.On()
        .Case(1, () => MoveType.MoveSource)
        .Case(2, () => MoveType.MoveSource)
        .Default(() => MoveType.None);
      }
      /// <summary>
      /// Uses the level difference. Zero means a sibling drop, for example a test onto a test. One
      /// means the destination is a parent, for example a test onto a group or a group onto the
      /// root. Anything else, such as a group onto a test, is refused.
      /// </summary>
      MoveType GetMoveType(TreeNode sourceNode, TreeNode destNode)
      {
        if (destNode == null)
        {
          return MoveType.None;
        }
        return (sourceNode.Level - destNode.Level).On()
        .Case(0, () => MoveType.MoveDestTo)
        .Case(1, () => MoveType.MoveDestInside)
        .Default(() => MoveType.None);
      }
      /// <summary>
      /// Detaches the object from its model list, either the root's groups or the owning group's
      /// tests found by walking up, and then detaches the node. Callers re-insert both to keep them
      /// in step.
      /// </summary>
      void Remove(TreeNode node)
      {
        node.Tag.On()
          .Case<S9aReportGroup>(group => ((S9aReportRoot)rootNode.Tag).GroupList.Remove(group))
          .Case<S9aReportTest>(test => ((S9aReportGroup)(GroupFind(node).Tag)).TestList.Remove(test));
        node.Remove();
      }
      /// <summary>
      /// When a selection exists, every selected node is moved to the destination and sourceNode is
      /// not used. Groups are never put inside groups and tests never under the root. The same
      /// index is used for the model list and the node collection.
      /// </summary>
      void MoveInsert(TreeNode destNode, TreeNode sourceNode, int index)
      {
        if (selectedNodes.Any())
        {
          foreach (var node in selectedNodes.ToList())
          {
            if (node.Tag is S9aReportGroup && destNode.Tag is S9aReportGroup)
            {
              continue;
            }
            if (destNode.Tag is S9aReportRoot && node.Tag is S9aReportTest)
            {
              continue;
            }

            // Removing a node that sits before the target index in the same parent shifts the
            // later siblings down by one. For example, moving child 0 to index 3 in A,B,C,D
            // inserts at 2 and gives B,C,A,D.
            if (node.Parent == destNode)
            {
              if (node.Index < index)
              {
                index--;
              }
            }

            Remove(node);
            destNode.Tag.On()
            .Case<S9aReportRoot>(root => root.GroupList.Insert(index, (S9aReportGroup)node.Tag))
            .Case<S9aReportGroup>(group => group.TestList.Insert(index, (S9aReportTest)node.Tag));
            destNode.Nodes.Insert(index, node);
          }
        }
        else
        {
          if (sourceNode.Parent == destNode)
          {
            if (sourceNode.Index < index)
            {
              index--;
            }
          }
          Remove(sourceNode);
          destNode.Tag.On()
          .Case<S9aReportRoot>(root => root.GroupList.Insert(index, (S9aReportGroup)sourceNode.Tag))
          .Case<S9aReportGroup>(group => group.TestList.Insert(index, (S9aReportTest)sourceNode.Tag));
          destNode.Nodes.Insert(index, sourceNode);
        }
      }
      void MoveTo(TreeNode destNode, TreeNode sourceNode)
      {
        if (selectedNodes.Any())
        {
          foreach (var node in selectedNodes.ToList())
          {
            // The node goes in at the destination's index when the destination comes at or before
            // it (moving up), and just after the destination otherwise. A node not yet in a tree
            // always goes after the destination. For example, dropping A onto C in A,B,C gives
            // B,C,A, and dropping C onto A gives C,A,B.
            int index = destNode.Index + (node.TreeView != null && destNode.IndexLinear() <= node.IndexLinear() ? 0 : 1);
            Update(() => MoveInsert(destNode.Parent, node, index));
            SelectedNode = node;
          }
        }
        else
        {
          int index = destNode.Index + (sourceNode.TreeView != null && destNode.IndexLinear() <= sourceNode.IndexLinear() ? 0 : 1);
          Update(() => MoveInsert(destNode.Parent, sourceNode, index));
          SelectedNode = sourceNode;
        }
      }
      /// <summary>
      /// The sources are copied to a list first, because each move takes them out of their current
      /// collection. Inserting at a rising index keeps their order, at the end of the destination
      /// or at its start.
      /// </summary>
      void MoveInside(TreeNode destNode, System.Collections.IEnumerable sourceNodes, bool atEnd = true)
      {
        Update(() =>
        {
          int index = atEnd ? destNode.Nodes.Cast<TreeNode>().Count() : 0;
          foreach (var node in sourceNodes.Cast<TreeNode>().ToList())
          {
            MoveInsert(destNode, node, index++);
          }
          destNode.Expanded(true);
        });
        SelectedNode = destNode;
      }
      void MoveInside(TreeNode destNode, TreeNode sourceNode, bool atEnd = true)
      {
        Update(() => MoveInside(destNode, new[] { sourceNode }, atEnd));
        SelectedNode = sourceNode;
      }
      /// <summary>
      /// Moves past the neighbor in the given direction. At the edge of a group, it moves into the
      /// parent's neighbor instead: to its end when going up, to its start when going down. Groups
      /// have the root as parent, which has no neighbors, so they stop at the edges.
      /// </summary>
      public void MoveDirection(TreeNode sourceNode, Func<TreeNode, TreeNode> dirNext, Func<TreeNode, TreeNode> dirOppositeExtreme, bool atEnd)
      {
        Update(() =>
        {
          if (dirNext(sourceNode) != null)
          {
            MoveTo(dirNext(sourceNode), sourceNode);
            return;
          }
          if (dirNext(sourceNode.Parent) != null)
          {
            MoveInside(dirNext(sourceNode.Parent), sourceNode, atEnd);
          }
        });
      }
      public void MoveUp()
      {
        if (SelectedNode != null && GetMoveType(SelectedNode) != MoveType.None)
        {
          MoveDirection(SelectedNode, node1 => node1.PrevNode, node2 => node2.LastNode, true);
        }
      }
      public void MoveDown()
      {
        if (SelectedNode != null && GetMoveType(SelectedNode) != MoveType.None)
        {
          MoveDirection(SelectedNode, node1 => node1.NextNode, node2 => node2.FirstNode, false);
        }
      }
      /// <summary>
      /// Walks up to the nearest group. The root or a null node stand for the last group.
      /// </summary>
      TreeNode GroupFind(TreeNode hintNode)
      {
        if (hintNode == null || hintNode == rootNode)
        {
          return rootNode.LastNode;
        }

        if (hintNode.Tag is S9aReportGroup)
        {
          return hintNode;
        }

        return GroupFind(hintNode.Parent);
      }
      /// <summary>
      /// Clears the selection before adding, so GroupFind receives null and the new empty group is
      /// always placed after the last group. A node not in a tree always goes after its destination
      /// in MoveTo.
      /// </summary>
      public void GroupAdd()
      {
        foreach (var node in selectedNodes)
        {
          node.ForeColor = defaultForeColor;
          node.BackColor = defaultBackColor;
        }
        SelectedNode = null;
        selectedNodes.Clear();
        MoveTo(GroupFind(SelectedNode), AdapterResolver.Resolve<TreeNode>(new S9aReportGroup("", true, false, null, null), null).Expanded(true));
      }
      /// <summary>
      /// Refuses to remove the only group. The group holding the selection (or the last group) is
      /// removed, and its tests move to the end of the previous group, or to the start of the next
      /// one when it was first.
      /// </summary>
      public void GroupRemove()
      {
        if (rootNode.Nodes.Cast<TreeNode>().Count() == 1)
        {
          return;
        }
        TreeNode removedGroupNode = GroupFind(SelectedNode);
        TreeNode targetGroupNode = removedGroupNode.PrevNode ?? removedGroupNode.NextNode;
        bool atEnd = targetGroupNode == removedGroupNode.PrevNode;
        // The removed node still holds its test nodes. Remove finds their group by walking up, so
        // each test is taken out of the removed group's list as it moves.
        Update(() => Remove(removedGroupNode));
        // The selection (the removed group) must not stand in for the tests that move.
        selectedNodes.Clear();
        MoveInside(targetGroupNode, removedGroupNode.Nodes, atEnd);
      }
    }
  }
}
