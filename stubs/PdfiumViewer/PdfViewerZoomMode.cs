// Stand-in for PdfiumViewer (not served here): how PdfViewer sizes its pages.
namespace PdfiumViewer
{
    public enum PdfViewerZoomMode
    {
        FitHeight,
        FitWidth,
        FitBest
    }
}
