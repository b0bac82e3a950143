// Stand-in for OxyPlot.WindowsForms (not served here): only the members this program calls.
// Shows its model as a picture rendered by PngExporter at the control's client size. Like the real
// one it attaches itself to its model, so the model's InvalidatePlot (as after an axes switch) paints
// it anew; an attached model can still be exported elsewhere.
using System.Windows.Forms;

namespace OxyPlot.WindowsForms
{
    public class PlotView : Control, IPlotView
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
                if (model == value)
                    return;
                if (model != null)
                    ((IPlotModel)model).AttachPlotView(null);
                model = value;
                if (model != null)
                    ((IPlotModel)model).AttachPlotView(this);
                Invalidate();
            }
        }

        public void InvalidatePlot(bool updateData = true)
        {
            Invalidate();
        }

        // Nothing here tracks, zooms or copies: the program shows its graphs disabled.
        PlotModel IPlotView.ActualModel => model;
        Model IView.ActualModel => model;
        IController IView.ActualController => null;
        OxyRect IView.ClientArea => new OxyRect(0, 0, ClientSize.Width, ClientSize.Height);
        void IPlotView.HideTracker() { }
        void IPlotView.ShowTracker(TrackerHitResult trackerHitResult) { }
        void IPlotView.SetClipboardText(string text) { }
        void IView.SetCursorType(CursorType cursorType) { }
        void IView.HideZoomRectangle() { }
        void IView.ShowZoomRectangle(OxyRect rectangle) { }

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
