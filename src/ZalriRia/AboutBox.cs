using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using Dalleno.Helpers.S9a;
using Dalleno.ZalriRia.Properties;

namespace Dalleno.ZalriRia
{
    /// <summary>
    /// The program's name, version and logo.
    /// </summary>
    [DesignerCategory("Code")]
    public class AboutBox : Form
    {
        public AboutBox()
        {
            var assemblyName = Assembly.GetExecutingAssembly().GetName();
            // The caption is the prettified "About" followed by the assembly's name, not a fixed
            // title.
            Text = S9aPrettify.Prettify("About") + " " + assemblyName.Name;
            ClientSize = new System.Drawing.Size(360, 240);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;

            // Setting DialogResult closes the form when it is shown with ShowDialog.
            var ok = new Button { Text = S9aPrettify.Prettify("OK"), DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            // The height is fixed at 90, so text longer than that does not enlarge the label.
            var info = new Label
            {
                Text = assemblyName.Name + "\n" + S9aPrettify.Prettify("Version") + " " + assemblyName.Version + "\n\n" + S9aPrettify.Prettify("ABOUT_TEXT"),
                Dock = DockStyle.Bottom,
                Height = 90,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
            };
            var logo = new PictureBox { Image = Resources.ZalriRiaLogo, SizeMode = PictureBoxSizeMode.Zoom, Dock = DockStyle.Fill };
            // Docking lays out the last-added control first. So ok sits lowest, info sits above
            // it, and the logo, added first, fills what remains.
            Controls.Add(logo);
            Controls.Add(info);
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}
