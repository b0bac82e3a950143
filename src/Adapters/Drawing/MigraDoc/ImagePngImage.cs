using System;
using System.Drawing;
using System.IO;
using System.Linq;

using MigraDocImage = MigraDoc.DocumentObjectModel.Shapes.Image;

namespace Dalleno.Adapters.Drawing.MigraDoc
{
    public static class ImagePngImage
    {
        /// <summary>
        /// Re-encodes the image as PNG, whatever its source format, so the embedded data is always
        /// PNG.
        /// </summary>
        public static MigraDocImage Create(Image image)
        {
            using (var memoryStream = new MemoryStream())
            {
                image.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                return new MigraDocImage("base64:" + Convert.ToBase64String(memoryStream.ToArray()));
            }
        }
    }
}
