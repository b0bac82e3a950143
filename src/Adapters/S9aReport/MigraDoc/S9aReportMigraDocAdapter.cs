/*
 * Registers the converter from a report root to a MigraDoc Document, with no hint names. The
 * caller's hint list is passed through to S9aReportRootDocument.Create.
 */
using Dalleno.S9aReport;
using MigraDocCore.DocumentObjectModel;
using System.Collections.Generic;

namespace Dalleno.Adapters.S9aReport.MigraDoc
{
    public static class S9aReportMigraDocAdapter
    {
        public static void Register()
        {
            AdapterResolver.Register<S9aReportRoot, Document>((S9aReportRoot root, IList<string> hintList) => 
            {
                return S9aReportRootDocument.Create(root, hintList);
            }, null);
        }
    }
}
