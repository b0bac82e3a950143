/*
 * Shows an image in a PictureBox, centred at its natural size, with ScrollAuto from the Windows
 * Forms helpers turned on.
 */
using System.Drawing;
using System.Windows.Forms;
using Dalleno.Helpers.WindowsForms;

namespace Dalleno.Adapters.Drawing.WindowsForms
{
    [System.ComponentModel.DesignerCategory("Code")]
    public class ImageControl : PictureBox
    {
        public ImageControl(Image image)
        {
            this.Image = image;
            this.SizeMode = PictureBoxSizeMode.CenterImage;

            this.ScrollAuto(true);
        }
    }
}
