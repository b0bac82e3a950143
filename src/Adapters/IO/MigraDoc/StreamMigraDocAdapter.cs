/*
 * Registers with AdapterResolver a conversion from Stream to MigraDoc image via
 * StreamImage.Create, passing no list of entries.
 */
using System.IO;

using MigraDocImage = MigraDocCore.DocumentObjectModel.Shapes.Image;

namespace Dalleno.Adapters.IO.MigraDoc
{
    public static class StreamMigraDocAdapter
    {
        public static void Register()
        {
            AdapterResolver.Register
            (
                (Stream stream) => StreamImage.Create(stream)
            );
        }
    }
}
