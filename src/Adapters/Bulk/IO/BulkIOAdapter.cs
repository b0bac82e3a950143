/*
 * Exposes a BulkItem as a stream by serializing it into memory with BulkBulkFormatter, and
 * registers that conversion under the "Bulk" hint.
 */
using Dalleno.Adapters.Bulk.IO;
using Dalleno.Bulk;
using Dalleno.Formatters.Bulk.Bulk;
using System.IO;
using Dalleno.Adapters;

namespace Dalleno.Adapters.Bulk.IO
{
  public static class BulkIOAdapter
  {
    public static void Register()
    {
      AdapterResolver.Register<BulkItem, Stream>((item) => new BulkItemBulkStream(item), new[] { "Bulk" });
    }
  }

  public class BulkItemBulkStream : MemoryStream
  {
    public BulkItemBulkStream(BulkItem item)
    {
      new BulkBulkFormatter().Serialize(this, item);
      // Rewind after writing, or readers would start at the end and read nothing.
      Position = 0;
    }
  }
}
