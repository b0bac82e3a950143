/*
 * Converts any readable stream into a MigraDoc image by copying its bytes into memory and handing
 * them to MigraDoc as a binary image source with a ".png" name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using MigraDocImage = MigraDocCore.DocumentObjectModel.Shapes.Image;

namespace Dalleno.Adapters.IO.MigraDoc
{
    public static class StreamImage
    {
        public static MigraDocImage Create(Stream stream)
        {
            using (var memoryStream = new MemoryStream())
            {
                // CopyTo reads from the stream's current position to its end, so bytes before that
                // position are left out.
                stream.CopyTo(memoryStream);
                // The image is read from the copied bytes; its unique name keeps images apart.
                var bytes = memoryStream.ToArray();
                return new MigraDocImage { Source = MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes.ImageSource.FromBinary(Guid.NewGuid() + ".png", () => bytes) };
            }
        }
    }
}
