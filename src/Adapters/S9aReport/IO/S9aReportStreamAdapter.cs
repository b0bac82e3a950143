/*
 * Registers a "Json" converter from a report root to a Stream, producing a rewound in-memory JSON
 * stream.
 */
using Dalleno.S9aReport;
using System.IO;

namespace Dalleno.Adapters.S9aReport.IO
{
    public static class S9aReportStreamAdapter
    {
        public static void Register()
        {
            AdapterResolver.Register<S9aReportRoot, Stream>((S9aReportRoot root) =>
            {
                return new S9aReportRootJsonStream(root);
            }, new[] { "Json" });
        }
    }
}
