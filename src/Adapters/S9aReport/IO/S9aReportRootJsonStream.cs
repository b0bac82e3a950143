/*
 * An in-memory stream holding a report root serialized as JSON. It is rewound to the start so
 * readers get the whole document.
 */
using Dalleno.Formatters.S9aReport.Json;
using Dalleno.S9aReport;
using System.IO;

namespace Dalleno.Adapters.S9aReport.IO
{
    public class S9aReportRootJsonStream : MemoryStream
    {
        public S9aReportRootJsonStream(S9aReportRoot root)
        {
            new S9aReportJsonFormatter().Serialize(this, root);

            Position = 0;
        }
    }
}
