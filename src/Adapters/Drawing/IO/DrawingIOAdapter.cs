/*
 * Registers with AdapterResolver a conversion from Image to Stream that wraps the image in an
 * ImagePngStream, listed under the single entry "Png".
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Dalleno.Adapters.Drawing.IO
{
    public static class DrawingIOAdapter
    {
        public static void Register()
        {
            AdapterResolver.Register<Image, Stream>
            (
                (Image image) => new ImagePngStream(image),
                new List<String>
                {
                    "Png"
                }
            );
        }
    }
}
