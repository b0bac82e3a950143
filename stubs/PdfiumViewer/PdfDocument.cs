// Stand-in for PdfiumViewer (not served here): only the members this program calls, plus page size,
// page rendering and bookmarks for PdfViewer. Hands the work on to PDFium.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace PdfiumViewer
{
    public class PdfDocument : IDisposable
    {
        private static readonly object initLock = new object();
        private static bool initialized;

        // PDFium reads from the loaded bytes for as long as the document is open, so they stay
        // pinned until Dispose.
        private GCHandle pin;
        private IntPtr document;

        private PdfDocument(byte[] data)
        {
            lock (initLock)
            {
                if (!initialized)
                {
                    NativeMethods.FPDF_InitLibrary();
                    initialized = true;
                }
            }
            pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            document = NativeMethods.FPDF_LoadMemDocument(pin.AddrOfPinnedObject(), data.Length, null);
            if (document == IntPtr.Zero)
            {
                pin.Free();
                throw new IOException("PDFium could not load the document.");
            }
            PageCount = NativeMethods.FPDF_GetPageCount(document);
            Bookmarks = ReadBookmarks(IntPtr.Zero);
        }

        /// <summary>Loads the whole stream from its start, wherever it is positioned.</summary>
        public static PdfDocument Load(Stream stream)
        {
            var copy = new MemoryStream();
            stream.Position = 0;
            stream.CopyTo(copy);
            return new PdfDocument(copy.ToArray());
        }

        public int PageCount { get; }

        public IList<PdfBookmark> Bookmarks { get; }

        /// <summary>Page size in points (1/72 inch).</summary>
        public SizeF GetPageSize(int page)
        {
            IntPtr handle = LoadPage(page);
            try
            {
                return new SizeF((float)NativeMethods.FPDF_GetPageWidth(handle), (float)NativeMethods.FPDF_GetPageHeight(handle));
            }
            finally
            {
                NativeMethods.FPDF_ClosePage(handle);
            }
        }

        /// <summary>Renders the page stretched to width by height pixels on white.</summary>
        public Bitmap Render(int page, int width, int height)
        {
            if (width <= 0 || height <= 0)
                throw new ArgumentOutOfRangeException(nameof(width), "The size must be positive.");
            IntPtr handle = LoadPage(page);
            IntPtr native = NativeMethods.FPDFBitmap_Create(width, height, 1);
            if (native == IntPtr.Zero)
            {
                NativeMethods.FPDF_ClosePage(handle);
                throw new OutOfMemoryException("PDFium could not create the bitmap.");
            }
            try
            {
                NativeMethods.FPDFBitmap_FillRect(native, 0, 0, width, height, 0xFFFFFFFF);
                NativeMethods.FPDF_RenderPageBitmap(native, handle, 0, 0, width, height, 0, NativeMethods.FPDF_ANNOT);

                // PDFium's BGRA rows have the byte order of GDI+'s Format32bppArgb.
                var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                try
                {
                    IntPtr source = NativeMethods.FPDFBitmap_GetBuffer(native);
                    int sourceStride = NativeMethods.FPDFBitmap_GetStride(native);
                    var row = new byte[width * 4];
                    for (int y = 0; y < height; y++)
                    {
                        Marshal.Copy(source + y * sourceStride, row, 0, row.Length);
                        Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
                    }
                }
                finally
                {
                    bitmap.UnlockBits(data);
                }
                return bitmap;
            }
            finally
            {
                NativeMethods.FPDFBitmap_Destroy(native);
                NativeMethods.FPDF_ClosePage(handle);
            }
        }

        public void Dispose()
        {
            if (document != IntPtr.Zero)
            {
                NativeMethods.FPDF_CloseDocument(document);
                document = IntPtr.Zero;
                pin.Free();
            }
        }

        private IntPtr LoadPage(int page)
        {
            if (document == IntPtr.Zero)
                throw new ObjectDisposedException(nameof(PdfDocument));
            if (page < 0 || page >= PageCount)
                throw new ArgumentOutOfRangeException(nameof(page));
            IntPtr handle = NativeMethods.FPDF_LoadPage(document, page);
            if (handle == IntPtr.Zero)
                throw new IOException("PDFium could not load page " + page + ".");
            return handle;
        }

        private List<PdfBookmark> ReadBookmarks(IntPtr parent)
        {
            var list = new List<PdfBookmark>();
            for (IntPtr item = NativeMethods.FPDFBookmark_GetFirstChild(document, parent); item != IntPtr.Zero; item = NativeMethods.FPDFBookmark_GetNextSibling(document, item))
            {
                var bookmark = new PdfBookmark { Title = ReadTitle(item), PageIndex = ReadPageIndex(item) };
                bookmark.Children.AddRange(ReadBookmarks(item));
                list.Add(bookmark);
            }
            return list;
        }

        private static string ReadTitle(IntPtr bookmark)
        {
            // The first call gives the length in bytes of the UTF-16LE title with its NUL.
            int length = (int)NativeMethods.FPDFBookmark_GetTitle(bookmark, null, UIntPtr.Zero);
            if (length <= 2)
                return string.Empty;
            var buffer = new byte[length];
            NativeMethods.FPDFBookmark_GetTitle(bookmark, buffer, (UIntPtr)length);
            return Encoding.Unicode.GetString(buffer, 0, length - 2);
        }

        private int ReadPageIndex(IntPtr bookmark)
        {
            // A bookmark names its page either directly or through a GoTo action.
            IntPtr dest = NativeMethods.FPDFBookmark_GetDest(document, bookmark);
            if (dest == IntPtr.Zero)
            {
                IntPtr action = NativeMethods.FPDFBookmark_GetAction(bookmark);
                if (action != IntPtr.Zero)
                    dest = NativeMethods.FPDFAction_GetDest(document, action);
            }
            return dest == IntPtr.Zero ? -1 : NativeMethods.FPDFDest_GetDestPageIndex(document, dest);
        }
    }
}
