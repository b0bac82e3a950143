/*
 * Renders a MigraDoc document to PDF with PdfSharpCore and opens that PDF with PdfiumViewer.
 * Create stacks the rendered pages top to bottom in one bitmap, with a frame around each page and
 * a fixed gap between pages. GetPdfiumViewer builds a viewer, keeps it in the static field, and
 * selects the bookmark that matches a given TreeView's selection; GetTreeView fetches that
 * bookmark tree from a viewer.
 */
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.Rendering;
using Dalleno.Helpers.MigraDoc;
using PdfSharpCore;
using PdfSharpCore.Drawing;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Dalleno.Adapters.MigraDoc.Drawing
{
    public static class DocumentObjectPdfImage
    {
        private static readonly int gapVerticalSize = 10;

        /// <summary>
        /// Each call to GetPdfiumViewer replaces the viewer held here.
        /// </summary>
        private static PdfiumViewer.PdfViewer viewer;

        public static Image Create(DocumentObject documentObject, float dpi = 75)
        {
            // This pass only lays out the document to get the page count, sizes and orientation;
            // the pixels come from the PDF rendered below.
            var documentRenderer = new DocumentRenderer(documentObject.ToDocument());
            documentRenderer.PrepareDocument();

            var formattedDocument = documentRenderer.FormattedDocument;
            List<Bitmap> bitmaps = new List<Bitmap>();
            // The pages are drawn by rendering the document to PDF and the PDF pages to bitmaps,
            // since PdfSharpCore has no GDI+ drawing surface.
            var pdfRenderer = new PdfDocumentRenderer(true) { Document = documentObject.ToDocument() };
            pdfRenderer.RenderDocument();
            var pdfStream = new MemoryStream();
            pdfRenderer.Save(pdfStream, false);
            var pdfiumDocument = PdfiumViewer.PdfDocument.Load(pdfStream);

            #region Draw pages

            // MigraDoc numbers pages from 1, while Pdfium indexes them from 0, hence index - 1.
            for (int index = 1; index <= formattedDocument.PageCount; index++)
            {
                var pageInfo = formattedDocument.GetPageInfo(index);

                // An 8.5 by 11 inch page at 75 dpi gives 637 by 825, since the cast drops the
                // fraction of 637.5.
                int width = (int)(pageInfo.Width.Inch * dpi);
                int height = (int)(pageInfo.Height.Inch * dpi);

                var bitmap = pageInfo.Orientation == PdfSharpCore.PageOrientation.Portrait ? pdfiumDocument.Render(index - 1, width, height) : pdfiumDocument.Render(index - 1, height, width);

                bitmaps.Add(bitmap);
            }

            #endregion

            // Each page gets one pixel of frame on every side. Max throws on an empty list, so at
            // least one page is expected. Two 637 by 825 pages give width 639 and height 827 + 827
            // + 10 = 1664.
            int maxWidth = 1 + bitmaps.Max(bitmap => bitmap.Width) + 1;
            int sumHeight = bitmaps.Sum(bitmap => 1 + bitmap.Height + 1) + (bitmaps.Count() - 1) * gapVerticalSize;

            var resultBitmap = new Bitmap(maxWidth, sumHeight);
            var resultBitmapGraphics = Graphics.FromImage(resultBitmap);
            resultBitmapGraphics.Clear(System.Drawing.Color.Transparent);

            int currentTop = 0;
            foreach (var bitmap in bitmaps)
            {
                // Narrower pages are centred: a 600-pixel page in a 639-wide result starts at (639
                // - 602) / 2 = 18.
                int left = (maxWidth - (1 + bitmap.Width + 1)) / 2;
                // GDI+ outlines span width + 1 pixels, so this frame lies just outside the page
                // drawn at left + 1.
                resultBitmapGraphics.DrawRectangle(Pens.Black, left, currentTop, 1 + bitmap.Width + 1 - 1, 1 + bitmap.Height + 1 - 1);
                resultBitmapGraphics.DrawImage(bitmap, left + 1, currentTop + 1);

                currentTop += 1 + bitmap.Height + 1 + gapVerticalSize;
                // The page is copied into the result, so its own bitmap is released.
                bitmap.Dispose();
            }
            resultBitmapGraphics.Dispose();

            return resultBitmap;
        }

        /// <summary>
        /// Renders a fresh PDF, shows it in a new viewer at best fit with bookmarks visible, and
        /// expands the bookmark tree. When treeView has a selection, it also selects the bookmark
        /// that FindNode matches and keeps it highlighted.
        /// </summary>
        public static PdfiumViewer.PdfViewer GetPdfiumViewer(DocumentObject documentObject, TreeView treeView, float dpi = 75)
        {
            var stream = new MemoryStream();

            var documentRenderer = new PdfDocumentRenderer(true)
            {
                Document = documentObject.ToDocument()
            };
            documentRenderer.RenderDocument();
            documentRenderer.Save(stream, false);

            var pdfiumDocument = PdfiumViewer.PdfDocument.Load(stream);

            viewer = new PdfiumViewer.PdfViewer();
            viewer.Document = pdfiumDocument;
            viewer.ZoomMode = PdfiumViewer.PdfViewerZoomMode.FitBest;

            viewer.ShowBookmarks = true;
            viewer.Enabled = true;

            // The bookmark tree is found three control levels down by its runtime type name, and
            // every first-level control is enabled on the way.
            foreach (Control viewerElement in viewer.Controls)
            {
                viewerElement.Enabled = true;
                foreach (var child in viewerElement.Controls)
                {
                    foreach (Control treeViewElement in (child as Control).Controls)
                    {
                        if (treeViewElement.GetType().Name == "NativeTreeView")
                        {
                             (treeViewElement as TreeView).ExpandAll();
                            if(treeView != null && treeView.SelectedNode != null)
                            {
                                var selectedNode = FindNode((treeViewElement as TreeView).Nodes, treeView);
                                if(selectedNode != null)
                                {
                                    (treeViewElement as TreeView).SelectedNode = selectedNode;
                                    (treeViewElement as TreeView).HideSelection = false;
                                }
                            }
                        }
                    }
                }
            }

            return viewer;
        }

        /// <summary>
        /// Searches depth first and returns the first node whose Index and Text equal those of the
        /// selected node. When the selected node has a parent, the node's parent must also have the
        /// same Index. treeView.SelectedNode must be non-null.
        /// </summary>
        static TreeNode FindNode(TreeNodeCollection nodes, TreeView treeView)
        {
            foreach (TreeNode node in nodes)
            {
                if (treeView.SelectedNode.Index == node.Index && (treeView.SelectedNode.Parent == null || (node.Parent != null && node.Parent.Index == treeView.SelectedNode.Parent.Index)) && treeView.SelectedNode.Text == node.Text)
                {
                    return node;
                }
                if (node.Nodes != null && node.Nodes.Count > 0)
                {
                    var foundNode = FindNode(node.Nodes, treeView);
                    if (foundNode != null)
                    {
                        return foundNode;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same three-level search as GetPdfiumViewer and returns null when no
        /// NativeTreeView is found.
        /// </summary>
        public static TreeView GetTreeView(PdfiumViewer.PdfViewer viewer)
        {
            foreach (Control viewerElement in viewer.Controls)
            {
                viewerElement.Enabled = true;
                foreach (var child in viewerElement.Controls)
                {
                    foreach (Control treeViewElement in (child as Control).Controls)
                    {
                        if (treeViewElement.GetType().Name == "NativeTreeView")
                        {
                            return treeViewElement as TreeView;
                        }
                    }
                }
            }
            return null;
        }
    }
}
