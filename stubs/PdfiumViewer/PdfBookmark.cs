// Stand-in for PdfiumViewer (not served here): one entry of a document's outline.
using System.Collections.Generic;

namespace PdfiumViewer
{
    public class PdfBookmark
    {
        public string Title { get; set; }

        /// <summary>Zero-based page index, or -1 when the bookmark leads to no page.</summary>
        public int PageIndex { get; set; }

        public List<PdfBookmark> Children { get; } = new List<PdfBookmark>();
    }
}
