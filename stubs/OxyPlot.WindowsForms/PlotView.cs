// Stand-in for OxyPlot.WindowsForms (not served here): only the members this program calls.
// Shows its model as a picture rendered by PngExporter at the control's client size. It does not
// implement IPlotView, so the model is never attached to it and can also be exported elsewhere.
using System.Windows.Forms;

namespace OxyPlot.WindowsForms
{
    public class PlotView : Control
    {
        private PlotModel model;

        public PlotView()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            BackColor = System.Drawing.Color.White;
        }

        public PlotModel Model
        {
            get { return model; }
            set
            {
                model = value;
                Invalidate();
            }
        }

        // Mono raises MouseWheel with plain MouseEventArgs; the program's handler casts them to
        // HandledMouseEventArgs, as Windows gives them.
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e as HandledMouseEventArgs ?? new HandledMouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var size = ClientSize;
            // A control laid out to nothing has nothing to show.
            if (model == null || size.Width <= 0 || size.Height <= 0)
                return;
            using (var bitmap = new PngExporter { Width = size.Width, Height = size.Height }.ExportToBitmap(model))
                e.Graphics.DrawImage(bitmap, 0, 0, size.Width, size.Height);
        }
    }
}
