/*
 * Holds a MigraDoc document as PDF bytes written by MigraDocPdfFormatter, rewound to position 0 so
 * it is ready to read.
 */
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.Rendering;
using Dalleno.Formatters.MigraDoc.Pdf;
using System.IO;

namespace Dalleno.Adapters.MigraDoc.IO
{
    public class DocumentObjectPdfStream : MemoryStream
    {
        public DocumentObjectPdfStream(DocumentObject documentObject)
        {
            new MigraDocPdfFormatter().Serialize(this, documentObject);

            this.Position = 0;
        }
    }
}
