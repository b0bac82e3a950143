/*
 * Converts a System.Drawing image into a MigraDoc image by encoding it as PNG in memory and giving
 * MigraDoc those bytes as a binary image source.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;

using MigraDocImage = MigraDocCore.DocumentObjectModel.Shapes.Image;

namespace Dalleno.Adapters.Drawing.MigraDoc
{
    public static class ImagePngImage
    {
        public static MigraDocImage Create(Image image)
        {
            using (var memoryStream = new MemoryStream())
            {
                image.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                var bytes = memoryStream.ToArray();
                // The lambda returns the byte array taken before the MemoryStream is disposed, so
                // the source stays readable afterward; each call gets a fresh GUID file name.
                return new MigraDocImage { Source = MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes.ImageSource.FromBinary(Guid.NewGuid() + ".png", () => bytes) };
            }
        }
    }
}
