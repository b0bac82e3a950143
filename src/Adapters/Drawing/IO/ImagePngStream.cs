/*
 * Holds a System.Drawing image as PNG bytes in a stream that is ready to read. The image is
 * encoded once, when the stream is built.
 */
using System.Drawing;
using System.IO;
using System.Linq;

namespace Dalleno.Adapters.Drawing.IO
{
    public class ImagePngStream : MemoryStream
    {
        public ImagePngStream(Image image)
        {
            using (var memoryStream = new MemoryStream())
            {
                image.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);

                var buffer = memoryStream.ToArray();
                this.Write(buffer, 0, buffer.Length);
            }

            // Rewinding lets readers start at the first PNG byte instead of the end left by Write.
            this.Position = 0;
        }
    }
}
