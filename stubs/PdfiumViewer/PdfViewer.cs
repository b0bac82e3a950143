// Stand-in for PdfiumViewer (not served here): only the members this program calls.
// Layout, which the program relies on: PdfViewer > SplitContainer > SplitterPanel > NativeTreeView
// (the bookmarks, in Panel1) and a scrolling panel of pages (in Panel2). Pages are rendered by
// PDFium when they are painted, at the size the zoom mode gives them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PdfiumViewer
{
    public class PdfViewer : UserControl
    {
        private const int Gap = 8;

        private readonly SplitContainer split;
        private readonly NativeTreeView tree;
        private readonly Panel pages;
        private readonly List<PageControl> pageControls = new List<PageControl>();
        private readonly List<int> pageTops = new List<int>();
        private PdfDocument document;
        private PdfViewerZoomMode zoomMode = PdfViewerZoomMode.FitHeight;

        public PdfViewer()
        {
            // Sized before the splitter is placed, which must lie inside it; the bookmark pane then keeps
            // its width when the viewer is resized.
            split = new SplitContainer { Size = new Size(800, 600), FixedPanel = FixedPanel.Panel1 };
            split.SplitterDistance = 200;
            split.Dock = DockStyle.Fill;
            tree = new NativeTreeView { Dock = DockStyle.Fill };
            tree.AfterSelect += (sender, args) => ScrollToPage(args.Node.Tag is int page ? page : -1);
            pages = new Panel { Dock = DockStyle.Fill, AutoScroll = true, AutoScrollMargin = new Size(0, Gap), BackColor = Color.Gray };
            pages.Resize += (sender, args) => LayoutPages();
            split.Panel1.Controls.Add(tree);
            split.Panel2.Controls.Add(pages);
            Controls.Add(split);
        }

        /// <summary>The viewer disposes the document it shows when it is disposed itself.</summary>
        public PdfDocument Document
        {
            get { return document; }
            set
            {
                document = value;
                foreach (var page in pageControls)
                    page.Dispose();
                pageControls.Clear();
                tree.Nodes.Clear();
                if (document != null)
                {
                    for (int i = 0; i < document.PageCount; i++)
                        pageControls.Add(new PageControl(document, i));
                    pages.Controls.AddRange(pageControls.ToArray());
                    AddNodes(tree.Nodes, document.Bookmarks);
                }
                LayoutPages();
            }
        }

        public PdfViewerZoomMode ZoomMode
        {
            get { return zoomMode; }
            set
            {
                zoomMode = value;
                LayoutPages();
            }
        }

        public bool ShowBookmarks
        {
            get { return !split.Panel1Collapsed; }
            set { split.Panel1Collapsed = !value; }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
                document?.Dispose();
        }

        private static void AddNodes(TreeNodeCollection nodes, IEnumerable<PdfBookmark> bookmarks)
        {
            foreach (var bookmark in bookmarks)
            {
                var node = nodes.Add(bookmark.Title);
                node.Tag = bookmark.PageIndex;
                AddNodes(node.Nodes, bookmark.Children);
            }
        }

        private void ScrollToPage(int page)
        {
            if (page >= 0 && page < pageTops.Count)
                pages.AutoScrollPosition = new Point(0, pageTops[page]);
        }

        private void LayoutPages()
        {
            pageTops.Clear();
            // The scroll bar's width is always left free, so that its coming or going does not
            // change the page sizes.
            int viewWidth = pages.Width - SystemInformation.VerticalScrollBarWidth - 2 * Gap;
            int viewHeight = pages.Height - 2 * Gap;
            if (document == null || viewWidth <= 0 || viewHeight <= 0)
                return;

            var scroll = pages.AutoScrollPosition;
            int top = Gap;
            foreach (var page in pageControls)
            {
                var points = document.GetPageSize(page.Index);
                float scaleWidth = viewWidth / points.Width;
                float scaleHeight = viewHeight / points.Height;
                float scale = zoomMode == PdfViewerZoomMode.FitWidth ? scaleWidth
                    : zoomMode == PdfViewerZoomMode.FitHeight ? scaleHeight
                    : Math.Min(scaleWidth, scaleHeight);
                var size = new Size(Math.Max(1, (int)(points.Width * scale)), Math.Max(1, (int)(points.Height * scale)));
                int left = Gap + Math.Max(0, (viewWidth - size.Width) / 2);
                page.Bounds = new Rectangle(new Point(left + scroll.X, top + scroll.Y), size);
                pageTops.Add(top - Gap);
                top += size.Height + Gap;
            }
        }

        /// <summary>The bookmark tree; the program finds it by this type name.</summary>
        private class NativeTreeView : TreeView
        {
        }

        /// <summary>One page, rendered again whenever its size has changed.</summary>
        private class PageControl : Control
        {
            private readonly PdfDocument document;
            private Bitmap rendered;

            public PageControl(PdfDocument document, int index)
            {
                this.document = document;
                Index = index;
                SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
            }

            public int Index { get; }

            protected override void OnPaint(PaintEventArgs e)
            {
                var size = ClientSize;
                if (size.Width <= 0 || size.Height <= 0)
                    return;
                if (rendered == null || rendered.Size != size)
                {
                    rendered?.Dispose();
                    rendered = document.Render(Index, size.Width, size.Height);
                }
                e.Graphics.DrawImage(rendered, 0, 0, size.Width, size.Height);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    rendered?.Dispose();
                base.Dispose(disposing);
            }
        }
    }
}
