/*
 * Registers with AdapterResolver a conversion from a MigraDoc DocumentObject to Stream, producing
 * a DocumentObjectPdfStream of PDF bytes, listed under the single entry "Pdf".
 */
using MigraDocCore.DocumentObjectModel;
using Dalleno.Formatters.MigraDoc.Pdf;
using System;
using System.Collections.Generic;
using System.IO;

namespace Dalleno.Adapters.MigraDoc.IO
{
    public static class MigraDocStreamAdapter
    {
        public static void Register()
        {
            AdapterResolver.Register<DocumentObject, Stream>
            (
                (DocumentObject documentObject) => new DocumentObjectPdfStream(documentObject),
                new List<String>
                {
	                "Pdf"
                }
            );
        }
    }
}
