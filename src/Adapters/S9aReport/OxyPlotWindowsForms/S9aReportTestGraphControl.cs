/*
 * Builds a Windows Forms control that shows an S9aReportTest as a plot: it resolves a PlotModel
 * from the test, then a view control for that model. When the report's instrument has more than
 * one axis view, a bottom panel gets a button that cycles through them. Each click resolves a new
 * axis list, with the chosen view name placed ahead of the caller's hints, and redraws the plot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Dalleno.Helpers.CSharp;
using Dalleno.Helpers.S9a;
using Dalleno.Helpers.WindowsForms;
using OxyPlot.Axes;

namespace Dalleno.Adapters.S9aReport.OxyPlotWindowsForms
{
    [DesignerCategory("Code")]
    public class S9aReportTestGraphControl : UserControl
    {
        public S9aReportTestGraphControl(Dalleno.S9aReport.S9aReportTest test, IList<string> hintList)
        {
            var plotModel = AdapterResolver.Resolve<global::OxyPlot.PlotModel>(test, hintList);
            Controls.Add(AdapterResolver.Resolve<Control>(plotModel, hintList).SizeFill());

            // Picks the list of axis views by the report's INSTRUMENT value; an unknown value
            // throws in Default(), as it already does in the plot model resolved above.
            var axesHintList = SwitchValue<IReadOnlyList<string>>.On((string)test.Bulk["INSTRUMENT"], null)
                .Case("CT_M", () => S9aMeta.CtMagnetizationAxesList)
                .Case("IMPE", () => S9aMeta.ImpedanceAxisList)
                .Case("PR_F", () => S9aMeta.PreFaultFaultAxisList)
                .Case("RAMP", () => S9aMeta.RampAxisList)
                .Case("MAIN", () => S9aMeta.IDMTAxesList)
                .Default();
            var axes = "";
            // axes starts as an empty name, which is not in the list, so IndexOf gives -1 and the
            // first view comes next; the modulo wraps past the last entry, e.g. with three views
            // index 2 gives (2+1)%3 = 0.
            Func<string> nextAxes = () => axesHintList[(axesHintList.ToList().IndexOf(axes) + 1) % axesHintList.Count()];
            Action updateAxes = () =>
            {
                plotModel.Axes.Clear();
                foreach (var axis in AdapterResolver.Resolve<IList<Axis>>(test, new[] { axes }.Concat(hintList).ToList()))
                {
                    plotModel.Axes.Add(axis);
                    // PlotType follows the Tag of the last axis added, so every resolved axis must
                    // carry a PlotType in its Tag.
                    plotModel.PlotType = (global::OxyPlot.PlotType)axis.Tag;
                }
                plotModel.InvalidatePlot(false);
            };

            var controlPanel = new SlimLayoutPanel().RowCount(1).SizeAuto(0).DockBottom();
            Controls.Add(controlPanel);

            // A single view gives nothing to cycle through, so no button is added.
            if (axesHintList.Count > 1)
            {
                var axesChangeButton = new Button().Text(S9aPrettify.Prettify(axes) + " -> " + S9aPrettify.Prettify(nextAxes())).SizeAuto(0).CenterVert(false);
                axesChangeButton.MinimumSize = new System.Drawing.Size(120, axesChangeButton.Size.Height);
                axesChangeButton.Click += (sender, args) =>
                {
                    axes = nextAxes();
                    axesChangeButton.Text(S9aPrettify.Prettify(axes) + " -> " + S9aPrettify.Prettify(nextAxes()));
                    updateAxes();
                };
                controlPanel.Controls.Add(axesChangeButton);
            }
        }
    };
}
