/*
 * Registers with AdapterResolver a conversion from Image to a Windows Forms Control that shows it
 * in an ImageControl, listed under the entry "Image".
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Dalleno.Adapters.Drawing.WindowsForms
{
    public static class DrawingWindowsFormsAdapter
    {
        public static void Register()
        {
            AdapterResolver.Register<Image, Control>
            (
                (Image image) => new ImageControl(image),
                new List<String>
                {
                    "Image"
                }
            );
        }   
    }
}
