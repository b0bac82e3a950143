// Stand-in for PdfiumViewer (not served here): the PDFium calls it needs, from the native library
// of the bblanchon.PDFium.Linux package. Under Mono "pdfium" is mapped to arm64/libpdfium.so or
// x64/libpdfium.so beside the program by a dllmap (see Stubs.dll.config).
using System;
using System.Runtime.InteropServices;

namespace PdfiumViewer
{
    internal static class NativeMethods
    {
        private const string Pdfium = "pdfium";

        public const int FPDF_ANNOT = 0x01;

        [DllImport(Pdfium)] public static extern void FPDF_InitLibrary();
        [DllImport(Pdfium)] public static extern IntPtr FPDF_LoadMemDocument(IntPtr dataBuf, int size, string password);
        [DllImport(Pdfium)] public static extern void FPDF_CloseDocument(IntPtr document);
        [DllImport(Pdfium)] public static extern int FPDF_GetPageCount(IntPtr document);
        [DllImport(Pdfium)] public static extern IntPtr FPDF_LoadPage(IntPtr document, int pageIndex);
        [DllImport(Pdfium)] public static extern void FPDF_ClosePage(IntPtr page);
        [DllImport(Pdfium)] public static extern double FPDF_GetPageWidth(IntPtr page);
        [DllImport(Pdfium)] public static extern double FPDF_GetPageHeight(IntPtr page);

        [DllImport(Pdfium)] public static extern IntPtr FPDFBitmap_Create(int width, int height, int alpha);
        [DllImport(Pdfium)] public static extern int FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width, int height, uint color);
        [DllImport(Pdfium)] public static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int startX, int startY, int sizeX, int sizeY, int rotate, int flags);
        [DllImport(Pdfium)] public static extern IntPtr FPDFBitmap_GetBuffer(IntPtr bitmap);
        [DllImport(Pdfium)] public static extern int FPDFBitmap_GetStride(IntPtr bitmap);
        [DllImport(Pdfium)] public static extern void FPDFBitmap_Destroy(IntPtr bitmap);

        [DllImport(Pdfium)] public static extern IntPtr FPDFBookmark_GetFirstChild(IntPtr document, IntPtr bookmark);
        [DllImport(Pdfium)] public static extern IntPtr FPDFBookmark_GetNextSibling(IntPtr document, IntPtr bookmark);
        // "unsigned long" is 64 bits on Linux x64 and arm64, hence UIntPtr.
        [DllImport(Pdfium)] public static extern UIntPtr FPDFBookmark_GetTitle(IntPtr bookmark, byte[] buffer, UIntPtr bufferLength);
        [DllImport(Pdfium)] public static extern IntPtr FPDFBookmark_GetDest(IntPtr document, IntPtr bookmark);
        [DllImport(Pdfium)] public static extern IntPtr FPDFBookmark_GetAction(IntPtr bookmark);
        [DllImport(Pdfium)] public static extern IntPtr FPDFAction_GetDest(IntPtr document, IntPtr action);
        [DllImport(Pdfium)] public static extern int FPDFDest_GetDestPageIndex(IntPtr document, IntPtr dest);
    }
}
