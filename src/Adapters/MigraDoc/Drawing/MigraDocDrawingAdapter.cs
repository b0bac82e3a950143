using MigraDoc.DocumentObjectModel;
using MigraDoc.Rendering;

using MigraDoc.DocumentObjectModel.Shapes;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfiumViewer;
using System.Windows.Forms;
using MigraDoc.DocumentObjectModel.IO;

namespace Dalleno.Adapters.MigraDoc.Drawing
{
    public static class MigraDocDrawingAdapter
    {
        /// <summary>
        /// Registers nothing; picture rendering is reached by calling DocumentObjectPdfImage
        /// directly.
        /// </summary>
        public static void Register()
        {
        }
    }
}
