/*
 * Shows a plot model in a non-interactive PlotView, with a bottom row of export buttons, one per
 * format. Each button asks for a file name, then resolves a stream for the plot through
 * AdapterResolver using the hints "Graph" and the format. It copies that stream into a newly
 * created file and hands write errors to a shared exception handler.
 */
using Dalleno.Adapters.OxyPlot;
using Dalleno.Adapters.OxyPlot.IO;
using Dalleno.Helpers.CSharp;
using Dalleno.Helpers.S9a;
using Dalleno.Helpers.WindowsForms;
using OxyPlot;
using OxyPlot.WindowsForms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace Dalleno.Adapters.OxyPlot.WindowsForms
{
  [DesignerCategory("Code")]
  public class PlotModelGraphControl : UserControl
  {
    public PlotModelGraphControl(PlotModel plotModel, IList<string> hintList)
    {
      var graph = new PlotView().SizeFill();
      Controls.Add(graph);
      graph.Model = plotModel;
      // Disabled so the plot cannot be panned or zoomed; wheel events are marked handled as well.
      graph.Enabled = false;
      graph.MouseWheel += (sender, args) => { if (args is HandledMouseEventArgs handled) handled.Handled = true; };

      var bottomPanel = new SlimLayoutPanel()
        .RowCount(1)
        .SizeAuto(0)
        .DockBottom();
      Controls.Add(bottomPanel);

      var exportInfoList = new[]
      {
        new { Hint = "Png", Filter = FileMeta.PngFileDialogFilter },
        new { Hint = "Svg", Filter = FileMeta.SvgFileDialogFilter }
      };

      for (var i = 0; i < exportInfoList.Length; i++)
      {
        // This per-iteration local gives each click handler its own format and filter to capture.
        var exportInfo = exportInfoList[i];
        var button = new Button().Text("Export: ".Prettify() + exportInfo.Hint).SizeAuto(0).CenterVert(false);
        // A minimum width of 120 keeps the buttons uniform, and the auto-sized height is kept.
        button.MinimumSize = new System.Drawing.Size(120, button.Size.Height);
        button.Click += (sender, args) =>
        {
          var dialog = new SaveFileDialog();
          dialog.Filter = exportInfo.Filter;
          // Cancelling returns before any file is created.
          if (dialog.ShowDialog() == DialogResult.Cancel)
            return;
          try
          {
            // FileMode.Create overwrites any existing file with that name.
            using (var fileStream = new FileStream(dialog.FileName, FileMode.Create, FileAccess.Write))
              AdapterResolver.Resolve<Stream>(plotModel, new[] { "Graph", exportInfo.Hint }).CopyTo(fileStream);
          }
          catch (Exception exception)
          {
            // The handler reports whether it dealt with the exception. If it did not, the
            // exception is rethrown with its original stack.
            if (!WindowsFormsExceptionHandlers.CreateFileExceptionHandler("exporting", dialog.FileName).Invoke(exception))
              throw;
          }
        };
        bottomPanel.Controls.Add(button);
      }
    }
  }
}
