using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using MigraDocImage = MigraDoc.DocumentObjectModel.Shapes.Image;

namespace Dalleno.Adapters.IO.MigraDoc
{
    public static class StreamImage
    {
        /// <summary>
        /// Reads the stream from its current position to the end; the caller keeps ownership and it
        /// is not disposed.
        /// </summary>
        public static MigraDocImage Create(Stream stream)
        {
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                // The "base64:" prefix makes MigraDoc read the image from inline data instead of a
                // file path.
                return new MigraDocImage("base64:" + Convert.ToBase64String(memoryStream.ToArray()));
            }
        }
    }
}
