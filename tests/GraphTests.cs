using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using Dalleno.Adapters;
using Dalleno.Adapters.S9aReport.OxyPlotWindowsForms;
using Dalleno.S9aReport;
using Dalleno.ZalriRia.Dependencies.Dalleno.Helpers;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.WindowsForms;
using Xunit;
using MigraDocImage = MigraDocCore.DocumentObjectModel.Shapes.Image;

namespace ZalriRia.Tests
{
    public class GraphTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so setup runs before each one.
        /// </summary>
        public GraphTests() { ProgramSetup.Init(); }

        private static S9aReportTest Test(string section)
        {
            // The built sections hold one test, so the first test of the first group is the only
            // one.
            return new S9aReportRoot(TestData.Opened(section)).GroupList[0].TestList[0];
        }

        private static IEnumerable<Control> All(Control control)
        {
            // Depth first, all descendants but not the control itself.
            return control.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(All(child)));
        }

        /// <summary>The graph control on the test's panel, as the main window shows it; null if none.</summary>
        private static S9aReportTestGraphControl Graph(string section)
        {
            // SingleOrDefault throws if a panel ever holds two graph controls.
            return All(AdapterResolver.Resolve<Panel>(Test(section))).OfType<S9aReportTestGraphControl>().SingleOrDefault();
        }

        private static PlotModel Model(Control graph)
        {
            return All(graph).OfType<PlotView>().Single().Model;
        }

        private static string Number(double value)
        {
            // Up to three decimals with trailing zeros dropped and a dot in any culture; 1003.50
            // gives "1003.5".
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }

        /// <summary>Each series as title=points (long lines by count and ends), the legends, the axes.</summary>
        private static string Describe(PlotModel model)
        {
            var series = model.Series.Select(s =>
            {
                // Only scatter and line series are expected; any other series type makes the cast
                // throw.
                var points = s is ScatterSeries scatter ? scatter.Points.Select(p => new DataPoint(p.X, p.Y)).ToList() : ((LineSeries)s).Points;
                // A long series such as the 977-point reference curve shows as "977:" and its
                // first and last points.
                var shown = points.Count > 4 ? new[] { points.First(), points.Last() } : points.ToArray();
                return s.Title + "=" + (points.Count > 4 ? points.Count + ":" : "") + string.Join(" ", shown.Select(p => Number(p.X) + "," + Number(p.Y)));
            });
            return string.Join("; ", series) + " | " + model.Legends.Count + " legend | " + model.PlotType + " " + string.Join(" ", model.Axes.Select(a => a.GetType().Name + "@" + a.Position));
        }

        private static string Data(string instrument)
        {
            // An instrument with no entry throws KeyNotFoundException.
            return new Dictionary<string, string> { { "MAIN", GraphData.Main }, { "PR_F", GraphData.PreFault }, { "RAMP", GraphData.Ramp }, { "CT_M", GraphData.Ct }, { "IMPE", GraphData.Impedance } }[instrument];
        }

        /// <summary>
        /// In the RAMP row U1 falls from 57.74 V at 1 V/s and reaches 40 V after 17.74 s, at 17740
        /// ms. The trip at 11450 ms gives 57.74 - 11.45 = 46.29 V, the amplitude in the record. The
        /// IMPE row plots each shot at its REAL,IMAGINARY pair.
        /// </summary>
        [Theory]
        [InlineData("MAIN", "I1=1,5000 2,1003.5 4,501.2 | 1 legend | XY LinearAxis@Bottom LinearAxis@Left", "Export: Png, Export: Svg,  -> Linear")]
        [InlineData("PR_F", "I1=2,2006 5,101; Reference=977:1.003,560685.709 5,100; =1,0 1,6500; =1.3,0 1.3,6500; =4,0 4,6500; =5.2,0 5.2,6500 | 1 legend | XY LinearAxis@Bottom LinearAxis@Left", "Export: Png, Export: Svg")]
        [InlineData("RAMP", "U1=-500,57.74 0,57.74 17740,40 26610,40; Trip U1=11450,0 11450,46.29 0,46.29 | 1 legend | XY LinearAxis@Bottom LinearAxis@Left", "Export: Png, Export: Svg")]
        [InlineData("CT_M", "=0.002,10 0.01,100 0.05,130; =0.03,120 | 0 legend | XY LogarithmicAxis@Bottom LogarithmicAxis@Left", "Export: Png, Export: Svg")]
        [InlineData("IMPE", "=1,4; =2,-5 | 0 legend | Cartesian LinearAxis@Bottom LinearAxis@Left", "Export: Png, Export: Svg")]
        public void TestPanelShowsTheGraphOfEachInstrument(string instrument, string expected, string buttons)
        {
            var graph = Graph(Data(instrument));

            Assert.Equal(expected, Describe(Model(graph)));
            Assert.Equal(buttons, string.Join(", ", All(graph).OfType<Button>().Select(button => button.Text)));
        }

        [Fact]
        public void AxesAreMadeWithoutImpedanceModeHintsAndForAPrefaultShotThatChangesOnlyThePhase()
        {
            // No mode or fault-type hint takes them all, as the plot model does.
            Assert.Equal("=1,4; =2,-5 | 0 legend | Cartesian LinearAxis@Bottom LinearAxis@Left",
                Describe(AdapterResolver.Resolve<PlotModel>(Test(GraphData.Impedance), new[] { "Png" })));

            // Both shots have I1 at 2.000 A and the second differs only in PHASE. The phase is
            // then what varies, so the shot is plotted at X = 90.
            var phaseOnly = GraphData.Test("2", "PR_F", GraphData.State("1000", GraphData.Generator("I1", "0.500")) + GraphData.State("5000", GraphData.Generator("I1", "2.000")),
                GraphData.Record("300.0", "Trip", GraphData.Generator("I1", "2.000")) + GraphData.Record("200.0", "Trip", GraphData.Generator("I1", "2.000").Replace("PHASE = 0", "PHASE = 90")));
            // Update computes ActualMinimum and ActualMaximum, which the range checks below read.
            var model = Model(Graph(phaseOnly));
            ((IPlotModel)model).Update(true);

            Assert.Equal("I1=90,200 | 1 legend | XY LinearAxis@Bottom LinearAxis@Left", Describe(model));
            Assert.InRange(90, model.Axes[0].ActualMinimum, model.Axes[0].ActualMaximum);
            // The axis must cover 90 with a span of at least 1, not collapse onto the single
            // point.
            Assert.InRange(model.Axes[0].ActualMaximum - model.Axes[0].ActualMinimum, 1, 1000);
        }

        [Fact]
        public void AxesButtonSwitchesTheMainGraphBetweenLinearAndLogarithmic()
        {
            var graph = Graph(GraphData.Main);
            var button = All(graph).OfType<Button>().Single(b => b.Text.Contains("->"));

            button.PerformClick();
            button.PerformClick();
            Assert.Equal("Logarithmic -> Linear", button.Text);
            Assert.All(Model(graph).Axes, axis => Assert.IsType<LogarithmicAxis>(axis));
            button.PerformClick();
            Assert.All(Model(graph).Axes, axis => Assert.IsType<LinearAxis>(axis));
        }

        [Fact]
        public void ExportWritesPngAndSvgAndTheReportTakesTheGraphAsImage()
        {
            var model = Model(Graph(GraphData.PreFault));
            var folder = Path.Combine(TestData.ConfigFolder, "export");
            Directory.CreateDirectory(folder);
            // What the export buttons do with the file the dialog names.
            foreach (var format in new[] { "Png", "Svg" })
                using (var file = new FileStream(Path.Combine(folder, "graph." + format), FileMode.Create, FileAccess.Write))
                    AdapterResolver.Resolve<Stream>(model, new[] { "Graph", format }).CopyTo(file);

            using (var png = new Bitmap(Path.Combine(folder, "graph.Png")))
            {
                // The reference-curve pixel check samples every second pixel, a 300 by 200 grid
                // over this 600 by 400 image.
                Assert.Equal(new Size(600, 400), png.Size);
                // The reference curve is drawn in green.
                Assert.Contains(Enumerable.Range(0, 300 * 200).Select(i => png.GetPixel(i % 300 * 2, i / 300 * 2)), pixel => pixel.G > pixel.R + 60 && pixel.G > pixel.B + 60);
            }
            var svg = XDocument.Load(Path.Combine(folder, "graph.Svg"));
            Assert.Equal("svg", svg.Root.Name.LocalName);
            // More than 100 points can only come from the reference curve's polyline.
            Assert.Contains(svg.Descendants(), element => element.Name.LocalName == "polyline" && ((string)element.Attribute("points")).Split(' ').Length > 100);

            var image = AdapterResolver.Resolve<MigraDocImage>(Test(GraphData.PreFault), new[] { "Graph", "Png", "I1", "AMPLITUDE" });
            Assert.Equal(600, image.Source.Width);
        }

        [Fact]
        public void MainGraphNeedsAVaryingGeneratorAndGeneratorsInEveryRecord()
        {
            // With every I1 at 2.000 A and U1 held, no generator varies across the shots.
            Assert.Null(Graph(GraphData.Main.Replace("AMPLITUDE = 1.000", "AMPLITUDE = 2.000").Replace("AMPLITUDE = 4.000", "AMPLITUDE = 2.000")));
            // The pattern drops the GENERATORS block that follows BI = BI1 in each of the three
            // records. The state's block has no BI line before it and stays.
            Assert.Null(Graph(Regex.Replace(GraphData.Main, "(        BI = BI1\n)        GENERATORS BEGIN\n(?s:.*?)        GENERATORS END\n", "$1")));
        }

        [Fact]
        public void RampGraphDrawsTheRampedLetterOnly()
        {
            // U9 is a placeholder so U1 and I1 swap names, leaving I1 as the ramped generator.
            var currentRamp = GraphData.Ramp.Replace("U1", "U9").Replace("I1", "U1").Replace("U9", "I1");

            Assert.Equal("I1 Trip I1", string.Join(" ", Model(Graph(currentRamp)).Series.Select(s => s.Title)));
            Assert.Equal("Current", Model(Graph(currentRamp)).Axes[1].Title);
        }

        private static string TwoPhaseShot(string instrument, string settings, string i1, string i2)
        {
            var generators = GraphData.Generator("I1", i1) + GraphData.Generator("I2", i2);
            return GraphData.Test("1", instrument, settings,
                GraphData.Record("900.0", "Trip", generators) + GraphData.Record("400.0", "Trip", GraphData.Generator("I1", "3.000") + GraphData.Generator("I2", "3.000")));
        }

        [Theory]
        [InlineData("MAIN", "", "2.000", "2.500", "I1I2=3,400")]
        [InlineData("MAIN", "", "2.000", "2.000", "I1I2=2,900 3,400")]
        [InlineData("PR_F", "IEC_A_Inverse", "2.000", "2.500", "I2=2.5,900; I1I2=3,400")]
        [InlineData("PR_F", "Definite_Time_Under", "2.000", "2.500", "I1=2,900; I1I2=3,400")]
        public void ShotsArePlottedByTheirOffsets(string instrument, string curve, string i1, string i2, string expected)
        {
            var settings = GraphData.State("1000", GraphData.Generator("I1", "0.500") + GraphData.Generator("I2", "0.500"));
            // Two identical states, each with I1 and I2 at 0.5 A.
            settings += settings;
            if (curve != "")
                settings += "      REFERENCEGRAPHDATA BEGIN\n        MEASURED = A\n        CURVES BEGIN\n          CURVE BEGIN\n            TYPE = " + curve + "\n            I_SET = 5.00\n            TM = 0.10\n            DEFTIME = 0.10\n            MINTIME = 0\n          CURVE END\n        CURVES END\n      REFERENCEGRAPHDATA END\n";
            // In the rows, a shot with unequal phases plots one letter: the larger current, 2.5,
            // for the inverse curve; the smaller, 2, for the undercurrent curve. MAIN drops such a
            // shot. Equal phases share one series titled I1I2.
            var model = AdapterResolver.Resolve<PlotModel>(Test(TwoPhaseShot(instrument, settings, i1, i2)), new[] { "Png", "I1", "I2", "AMPLITUDE" });

            Assert.Equal(expected, string.Join("; ", model.Series.OfType<ScatterSeries>().Select(s => s.Title + "=" + string.Join(" ", s.Points.Select(p => Number(p.X) + "," + Number(p.Y))))));
        }

        /// <summary>
        /// The same two stages as the PreFault reference data.
        /// </summary>
        private static List<ReferenceCurve> Stages()
        {
            return new List<ReferenceCurve>
            {
                new ReferenceCurve { type = ReferenceCurveType.IEC_A_Inverse, i_set = 1, timeMultiplier = 0.2 },
                new ReferenceCurve { type = ReferenceCurveType.Definite_Time, i_set = 4, DefTime = 0.1 },
            };
        }

        [Fact]
        public void ReferenceCurveStepsDownWhereTheDefiniteTimeStageTakesOver()
        {
            var curves = Stages();
            var points = ReferenceCurveHelper.GetFinalCurve(ref curves, false, 0, 5);

            Assert.All(curves, curve => Assert.True(curve.inUse));
            var step = points.FindIndex(point => point.Y == 100);
            Assert.Equal(4, points[step].X, 6);
            Assert.Equal(points[step].X, points[step - 1].X);
            // IEC standard inverse at 4 A over 1 A: 0.2 × 0.14 / (4^0.02 - 1) = 0.99595 s, so the
            // curve drops from 995.95 ms to the 100 ms definite time at X = 4.
            Assert.Equal(995.95, points[step - 1].Y, 2);
            Assert.All(points.Skip(step), point => Assert.Equal(100, point.Y));
            Assert.Equal(new DataPoint(5, 100), points.Last());
            Assert.Equal(1, points.First().X, 6);
        }

        [Theory]
        // An undercurrent stage up to 1 A, then a definite-time stage from 2 A that is slower
        // than it or as fast; the undercurrent stage has no point where the other one takes over.
        [InlineData(1.0, 1000)]
        [InlineData(0.1, 100)]
        public void ReferenceCurveGoesOnFromAnUndercurrentStageToALaterDefiniteTimeStage(double underTime, double underMilliseconds)
        {
            var curves = new List<ReferenceCurve>
            {
                new ReferenceCurve { type = ReferenceCurveType.Definite_Time_Under, i_set = 1, DefTime = underTime },
                new ReferenceCurve { type = ReferenceCurveType.Definite_Time, i_set = 2, DefTime = 0.1 },
            };
            var points = ReferenceCurveHelper.GetFinalCurve(ref curves, false, 0, 5);

            Assert.All(curves, curve => Assert.True(curve.inUse));
            Assert.All(points.Where(point => point.X <= 1), point => Assert.Equal(underMilliseconds, point.Y));
            Assert.DoesNotContain(points, point => point.X > 1 && point.X < 2);
            var takeOver = points.First(point => point.X > 1);
            Assert.Equal(2, takeOver.X, 2);
            Assert.Equal(100, takeOver.Y);
            Assert.Equal(new DataPoint(5, 100), points.Last());
        }

        [Theory]
        [InlineData(false, new[] { 2.0 }, "2006 Unit time")]
        [InlineData(false, new[] { 5.0 }, "100 Unit time")]
        [InlineData(false, new[] { 5.0, 2.0 }, "2006 Unit time")]
        [InlineData(true, new[] { 5.0, 2.0 }, "100 Unit time")]
        [InlineData(false, new[] { 0.5 }, "No trip")]
        public void FastestPointTakesTheLastStageOrInExpertModeTheFastest(bool expertMode, double[] currents, string expected)
        {
            // At 2 A the inverse stage gives 0.2 × 0.14 / (2^0.02 - 1) ≈ 2.006 s. Without expert
            // mode the list {5, 2} gives that value, the one for the last current; in expert mode
            // it gives the 100 ms of 5 A. 0.5 A is below both settings.
            Assert.Equal(expected, ReferenceCurveHelper.GetFastestPoint(currents.ToList(), Stages(), expertMode, 0, 5));
        }
    }
}
