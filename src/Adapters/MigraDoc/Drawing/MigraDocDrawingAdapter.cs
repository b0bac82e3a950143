/*
 * Provides a Register entry point whose body is empty, so calling it registers no adapter with
 * AdapterResolver.
 */
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.Rendering;

using MigraDocCore.DocumentObjectModel.Shapes;
using PdfSharpCore;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using PdfiumViewer;
using System.Windows.Forms;
using MigraDocCore.DocumentObjectModel.IO;

namespace Dalleno.Adapters.MigraDoc.Drawing
{
    public static class MigraDocDrawingAdapter
    {
        public static void Register()
        {
        }
    }
}
