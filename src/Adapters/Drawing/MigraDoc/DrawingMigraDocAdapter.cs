/*
 * Registers with AdapterResolver a conversion from a System.Drawing image to a MigraDoc image that
 * ImagePngImage.Create builds, listed under the single entry "Png".
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using MigraDocImage = MigraDocCore.DocumentObjectModel.Shapes.Image;

namespace Dalleno.Adapters.Drawing.MigraDoc
{
    public static class DrawingMigraDocAdapter
    {
        public static void Register()
        {
            AdapterResolver.Register
            (
                (Image image) => ImagePngImage.Create(image),
                new List<String>
                {
                    "Png"
                }
            );
        }
    }
}
