/*
 * Builds the OxyPlot axes for one report test. The constructor picks a fill routine from the test
 * section's name and its INSTRUMENT value. Each routine adds up to two axes, with titles, units
 * and a zoom window taken from the test's RESULT or SETTINGS data. The constructor then styles
 * every added axis by its place in the list. Caller hints choose the scale kind, the value type
 * and which generators, modes or fault types feed the range. Add order matters, because the first
 * axis becomes the bottom axis and the second the left.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Dalleno.Bulk;
using Dalleno.Helpers.CSharp;
using Dalleno.Helpers.S9a;
using Dalleno.S9aReport;
using OxyPlot;
using OxyPlot.Axes;

namespace Dalleno.Adapters.S9aReport.OxyPlot
{
    /// <summary>
    /// DesignerCategory("Code") makes Visual Studio open the class in code view rather than the
    /// designer. Because the class derives from List&lt;Axis&gt;, the instance itself is the
    /// collection that the fill routines Add to.
    /// </summary>
    [DesignerCategory("Code")]
    public class S9aReportTestAxisList : List<Axis>
    {
        /// <summary>
        /// Padding factors read only by FillTestPreFaultFault for non-frequency value axes.
        /// scaleMax times the value spread is added above the largest value. scaleMin times the
        /// spread is taken off below the smallest value, but only when the spread is smaller than
        /// that value.
        /// </summary>
        private double scaleMin = 0.8;
        private double scaleMax = 1.2;

        /// <summary>
        /// Expects test.Bulk to be a section named TEST whose INSTRUMENT is one of the five listed
        /// codes; each code routes to one fill routine. The fill must run before the styling loop
        /// below, because that loop styles whatever axes the routine added.
        /// </summary>
        public S9aReportTestAxisList(S9aReportTest test, IList<string> hintList)
        {
            var testSection = test.Bulk;
            SwitchValue.On(testSection.Name, null)
                       .Case("TEST", () => {
                           SwitchValue.On((string)testSection["INSTRUMENT"], null)
                               .Case("CT_M", () => FillTestCtMagnetization(test, hintList))
                               .Case("IMPE", () => FillTestImpedance(test, hintList))
                               .Case("PR_F", () => FillTestPreFaultFault(test, hintList))
                               .Case("RAMP", () => FillTestRamp(test, hintList))
                               .Case("MAIN", () => FillTestIDMT(test, hintList))
                               .Default();
                       })
                       .Default();

            // Pairs each axis with its list index so that position follows add order. Index 0 goes
            // to the bottom, index 1 to the left, and a third or later axis would get
            // AxisPosition.None.
            foreach (var axisAndIndex in this.Select((axis, index) => new { Index = index, Axis = axis }))
            {
                axisAndIndex.Axis.Position = (
                    axisAndIndex.Index == 0 ? AxisPosition.Bottom :
                    axisAndIndex.Index == 1 ? AxisPosition.Left :
                    AxisPosition.None
                );
                axisAndIndex.Axis.AxislineStyle = LineStyle.Solid;
                axisAndIndex.Axis.MajorGridlineStyle = LineStyle.Solid;
                axisAndIndex.Axis.MinorGridlineStyle = LineStyle.Dot;
                // LogarithmicAxis does not derive from LinearAxis, so logarithmic axes fail this
                // test and keep their edge placement, while linear axes are drawn through zero.
                axisAndIndex.Axis.PositionAtZeroCrossing = axisAndIndex.Axis is LinearAxis;
            }
        }

        private void FillTestCtMagnetization(S9aReportTest test, IList<string> hintList)
        {
            // The first entry of CtMagnetizationAxesList that also appears in the hints wins, so
            // the list's order decides and the hints' order does not. With no match, the list's
            // first entry is used.
            string selectedAxesScaleKey = S9aMeta.CtMagnetizationAxesList.Intersect(hintList).FirstOrDefault() ?? S9aMeta.CtMagnetizationAxesList.First();

            // The forward and reverse modifiers move values into and out of the axis's working
            // space, so the center and half-span arithmetic below runs in log10 space for
            // logarithmic axes. For example, currents from 10 to 1000 become 1 and 3, giving a
            // center of 2 and a half-span of 1.1, and the zoom is 10^0.9 ≈ 7.9 to 10^3.1 ≈ 1259.
            Func<double, double> valueModifierFunc = SwitchValue<Func<double, double>>.On(selectedAxesScaleKey, null)
                .Case("Linear", () => { return
                    (double value) => { return value; };
                })
                .Case("Logarithmic", () => { return
                    (double value) => { return Math.Log10(value); };
                })
                .Default();

            Func<double, double> valueModifierFuncReverse = SwitchValue<Func<double, double>>.On(selectedAxesScaleKey, null)
                .Case("Linear", () => { return
                    (double value) => { return value; };
                })
                .Case("Logarithmic", () => { return
                    (double value) => { return Math.Pow(10, value); };
                })
                .Default();

            // Returns a factory rather than an axis, so each call below yields a separate
            // instance. Both axes are tagged PlotType.XY.
            Func<Axis> axisCreatorFunc = SwitchValue<Func<Axis>>.On(selectedAxesScaleKey, null)
                .Case("Linear", () => { return
                    () => { return new LinearAxis { Tag = PlotType.XY }; };
                })
                .Case("Logarithmic", () => { return
                    () => { return new LogarithmicAxis { Tag = PlotType.XY }; };
                })
                .Default();

            string selectedAxesUnitPrefixKey = SwitchValue<string>.On(selectedAxesScaleKey, null)
                .Case("Linear", () => "")
                .Case("Logarithmic", () => "Log")
                .Default();

            var bulkTest = test.Bulk;

            // Axes are added only when the RECORD has a non-empty SAMPLES list. Otherwise this
            // routine adds nothing, and the constructor's styling loop has nothing to touch.
            if (bulkTest["RESULT"]["RECORD"].Exists("SAMPLES") && bulkTest["RESULT"]["RECORD"]["SAMPLES"].Any())
            {
                var samples = bulkTest["RESULT"]["RECORD"]["SAMPLES"];

                // Init both axes
                Axis iAxis = axisCreatorFunc();
                iAxis.Title = (string)S9aPrettify.Name(samples.First()["I"], null, null);
                iAxis.Title += string.Format(" ({0})", S9aPrettify.Unit(samples.First()["I"], false, null));
                // The current axis is added before the voltage axis, so current ends up on the
                // bottom and voltage on the left.
                Add(iAxis);

                Axis uAxis = axisCreatorFunc();
                uAxis.Title = (string)S9aPrettify.Name(samples.First()["U"], null, null);
                uAxis.Title += string.Format(" ({0})", S9aPrettify.Unit(samples.First()["U"], false, null));
                Add(uAxis);

                // Calculate axis min and max
                double absoluteMinimum = Double.NegativeInfinity; // Do not used absolut minimum value, that the default is.
                // A scaling of 1.1 widens the window by 10% of the spread, split evenly on both
                // sides. Because absoluteMinimum is negative infinity, Math.Max never raises the
                // half-span.
                double scaling = 1.1;
                double iMin = valueModifierFunc(samples.Min(sampleSection => (double)sampleSection["I"]));
                double iMax = valueModifierFunc(samples.Max(sampleSection => (double)sampleSection["I"]));
                double uMin = valueModifierFunc(samples.Min(sampleSection => (double)sampleSection["U"]));
                double uMax = valueModifierFunc(samples.Max(sampleSection => (double)sampleSection["U"]));

                double iRange = Math.Max(absoluteMinimum, (scaling * (iMax - iMin)) / 2);
                double uRange = Math.Max(absoluteMinimum, (scaling * (uMax - uMin)) / 2);

                double iCenter = iMin + ((iMax - iMin) / 2);
                double uCenter = uMin + ((uMax - uMin) / 2);

                iAxis.Zoom(valueModifierFuncReverse(iCenter - iRange), valueModifierFuncReverse(iCenter + iRange));
                uAxis.Zoom(valueModifierFuncReverse(uCenter - uRange), valueModifierFuncReverse(uCenter + uRange));

                // Only KNEE_CURRENT is checked, and KNEE_VOLTAGE is read alongside it, so the
                // record is expected to hold both. Together they mark the knee point with one
                // extra gridline on each axis.
                if (bulkTest["RESULT"]["RECORD"].Exists("KNEE_CURRENT"))
                {
                    iAxis.ExtraGridlines = new[] { (double)bulkTest["RESULT"]["RECORD"]["KNEE_CURRENT"] };
                    uAxis.ExtraGridlines = new[] { (double)bulkTest["RESULT"]["RECORD"]["KNEE_VOLTAGE"] };
                }

                iAxis.ExtraGridlineStyle = LineStyle.LongDash;
                uAxis.ExtraGridlineStyle = LineStyle.LongDash;
            }
        }

        private void FillTestIDMT(S9aReportTest test, IList<string> hintList)
        {
            // The else-if chain gives AMPLITUDE priority over PHASE, and PHASE over FREQUENCY.
            // With none of them hinted, AMPLITUDE is used.
            const string defaultType = "AMPLITUDE";
            string type = defaultType;
            if (hintList.Contains("AMPLITUDE"))
            {
                type = "AMPLITUDE";
            }
            else if (hintList.Contains("PHASE"))
            {
                type = "PHASE";
            }
            else if (hintList.Contains("FREQUENCY"))
            {
                type = "FREQUENCY";
            }

            string[] generatorDataTypeList;
            // Generator names come from one prefix group of the hints: names starting with "3" win
            // over "U", which win over "I", and groups are never mixed. For example, hints {"I1",
            // "U2"} select ["U2"]. With no hint in any group, an exception stops the build.
            if (!hintList.Where(s => s.StartsWith("3")).Any())
            {
                if (!hintList.Where(s => s.StartsWith("U")).Any())
                {
                    if (!hintList.Where(s => s.StartsWith("I")).Any())
                    {
                        throw new Exception("missing type");
                    }
                    else
                    {
                        generatorDataTypeList = hintList.Where(s => s.StartsWith("I")).ToArray();
                    }
                }
                else
                {
                    generatorDataTypeList = hintList.Where(s => s.StartsWith("U")).ToArray();
                }
            }
            else
            {
                generatorDataTypeList = hintList.Where(s => s.StartsWith("3")).ToArray();
            }
            string[] selectedGeneratorDataTypeList = generatorDataTypeList;

            #region Axes Unit Scale
            // The scale kind is picked as in FillTestCtMagnetization: the first IDMTAxesList entry
            // found in the hints wins, else the list's first entry.
            string selectedAxesScaleKey = S9aMeta.IDMTAxesList.Intersect(hintList).FirstOrDefault() ?? S9aMeta.IDMTAxesList.First();

            Func<double, double> valueModifierFunc = SwitchValue<Func<double, double>>.On(selectedAxesScaleKey, null)
                .Case("Linear", () => { return
                    (double value) => { return value; };
                })
                .Case("Logarithmic", () => { return
                    (double value) => { return Math.Log10(value); };
                })
                .Default();

            Func<double, double> valueModifierFuncReverse = SwitchValue<Func<double, double>>.On(selectedAxesScaleKey, null)
                .Case("Linear", () => { return
                    (double value) => { return value; };
                })
                .Case("Logarithmic", () => { return
                    (double value) => { return Math.Pow(10, value); };
                })
                .Default();

            Func<Axis> axisCreatorFunc = SwitchValue<Func<Axis>>.On(selectedAxesScaleKey, null)
                .Case("Linear", () => { return
                    () => { return new LinearAxis { Tag = PlotType.XY }; };
                })
                .Case("Logarithmic", () => { return
                    () => { return new LogarithmicAxis { Tag = PlotType.XY }; };
                })
                .Default();

            string selectedAxesUnitPrefixKey = SwitchValue<string>.On(selectedAxesScaleKey, null)
                .Case("Linear", () => "")
                .Case("Logarithmic", () => "Log")
                .Default();
            #endregion Axes Unit Scale

            var bulkTest = test.Bulk;

            // The first selected name decides the unit. "3" and "U" names map alike, and only "I"
            // names turn AMPLITUDE into UNIT_A. PHASE and FREQUENCY map to the same keys for every
            // prefix. For example, "I1" with PHASE gives UNIT_PHI.
            string unitKey = selectedGeneratorDataTypeList.First().StartsWith("3") ? (type == "AMPLITUDE" ? "UNIT_V" : type == "PHASE" ? "UNIT_PHI" : "UNIT_FREQUENCY") :
                                   selectedGeneratorDataTypeList.First().StartsWith("U") ? (type == "AMPLITUDE" ? "UNIT_V" : type == "PHASE" ? "UNIT_PHI" : "UNIT_FREQUENCY") :
                                                                                           (type == "AMPLITUDE" ? "UNIT_A" : type == "PHASE" ? "UNIT_PHI" : "UNIT_FREQUENCY");

            BulkItem resultSection = bulkTest["RESULT"];

            #region Axis 0 - Current, voltage, or Phase
            // Init axis
            Axis valueAxis = axisCreatorFunc();
            // The title letter follows only the generator prefix, so a PHASE or FREQUENCY axis is
            // still titled U or I, and the unit in brackets shows the real quantity.
            valueAxis.Title = selectedGeneratorDataTypeList.First().StartsWith("3") ? "U" :
                              selectedGeneratorDataTypeList.First().StartsWith("U") ? "U" : "I";
            valueAxis.Title += string.Format(" ({0})", S9aPrettify.Prettify(unitKey));
            // The value axis is added first and the time axis second, so values run along the
            // bottom and time up the left.
            Add(valueAxis);
            #endregion Axis 0 - Current, voltage, or Phase

            #region Axis 1 - Time
            // Init axis
            Axis timeAxis = axisCreatorFunc();
            timeAxis.Title = "t";
            timeAxis.Title += string.Format(" ({0})", "ms");
            Add(timeAxis);
            #endregion Axis 1 - Time

            #region Axis calibration

            // Calculate axis min and max
            double absoluteMinimum = Double.NegativeInfinity; // Do not used absolut minimum value, that the default is.
            double scaling = 1.1;

            // The value range comes from the selected generators' entries named by type, across
            // every RESULT entry. The time maximum comes from each entry's TIME, skipping Timeout
            // events, and the time window always starts at 0.
            double min = valueModifierFunc(GetMin(resultSection, type, selectedGeneratorDataTypeList));
            double max = valueModifierFunc(GetMax(resultSection, type, selectedGeneratorDataTypeList));
            double timeMin = 0;
            double timeMax = valueModifierFunc(GetMax(resultSection, "TIME"));

            // Linear example: values from 1 to 5 give a half-span of 2.2 around a center of 3, so
            // the zoom is 0.8 to 5.2. Times from 0 to 200 give a half-span of 110 around a center
            // of 100, so the zoom is −10 to 210. The AbsoluteMinimum settings below then keep both
            // axes from showing anything below 0.
            double range = Math.Max(absoluteMinimum, (scaling * (max - min)) / 2);
            double timeRange = Math.Max(absoluteMinimum, (scaling * (timeMax - timeMin)) / 2);

            double center = ((max - min) / 2) + min;
            double timeCenter = ((timeMax - timeMin) / 2) + timeMin;

            valueAxis.Zoom(valueModifierFuncReverse(center - range), valueModifierFuncReverse(center + range));
            timeAxis.Zoom(valueModifierFuncReverse(timeCenter - timeRange), valueModifierFuncReverse(timeCenter + timeRange));

            valueAxis.AbsoluteMinimum = 0;
            timeAxis.AbsoluteMinimum = 0;

            #endregion Axis calibration
        }

        /// <summary>
        /// Scans the direct children of bulkItem for the largest value of compare, skipping
        /// children whose EVENT is "Timeout" and children without that key. Values are read through
        /// BulkItem's double conversion. With no qualifying child, Double.MinValue is returned.
        /// </summary>
        private double GetMax(BulkItem bulkItem, string compare)
        {
            double max = Double.MinValue;
            foreach (BulkItem subBulkItem in bulkItem)
            {
                if ((string)subBulkItem["EVENT"] != "Timeout" && subBulkItem.Exists(compare))
                {
                    if (max < (double)subBulkItem[compare])
                    {
                        max = (double)subBulkItem[compare];
                    }
                }
            }
            return max;
        }

        /// <summary>
        /// Unlike the two-argument overload, this one does not skip Timeout events. It descends
        /// into each child's GENERATORS section and only counts generators whose NAME is in type.
        /// Each child must have a GENERATORS section. It takes the first sub-item whose Name equals
        /// compare and parses its text with the invariant culture, so "." is the decimal separator.
        /// It returns Double.MinValue when nothing matches.
        /// </summary>
        private double GetMax(BulkItem bulkItem, string compare, string[] type)
        {
            double max = Double.MinValue;
            foreach (BulkItem subBulkItem in bulkItem)
            {
                foreach(BulkItem generatorSection in subBulkItem["GENERATORS"])
                {
                    if (type.Contains((string)generatorSection["NAME"]))
                    {
                        BulkItem subGeneratorSection = generatorSection.FirstOrDefault<BulkItem>(s => s.Name == compare);
                        if (subGeneratorSection != null)
                        {
                            if (max < double.Parse(subGeneratorSection.Value, CultureInfo.InvariantCulture))
                            {
                                max = double.Parse(subGeneratorSection.Value, CultureInfo.InvariantCulture);
                            }
                        }
                    }
                }
            }
            return max;
        }

        /// <summary>
        /// Mirrors the three-argument GetMax, with the comparison reversed. It returns
        /// Double.MaxValue when no selected generator carries compare.
        /// </summary>
        private double GetMin(BulkItem bulkItem, string compare, string[] type)
        {
            double min = Double.MaxValue;
            foreach (BulkItem subBulkItem in bulkItem)
            {
                foreach (BulkItem generatorSection in subBulkItem["GENERATORS"])
                {
                    if (type.Contains((string)generatorSection["NAME"]))
                    {
                        BulkItem subGeneratorSection = generatorSection.FirstOrDefault<BulkItem>(s => s.Name == compare);
                        if (subGeneratorSection != null)
                        {
                            if (min > double.Parse(subGeneratorSection.Value, CultureInfo.InvariantCulture))
                            {
                                min = double.Parse(subGeneratorSection.Value, CultureInfo.InvariantCulture);
                            }
                        }
                    }
                }
            }
            return min;
        }

        private void FillTestImpedance(S9aReportTest test, IList<string> hintList)
        {
            #region Input list creation
            // Picks Linear or Polar: the first ImpedanceAxisList entry found in the hints, else
            // the list's first entry.
            string selectedAxesKey = S9aMeta.ImpedanceAxisList.Intersect(hintList).FirstOrDefault() ?? S9aMeta.ImpedanceAxisList.First();

            // Each entry must be both in the mode hints and have a FAULTTYPE in the fault-type
            // hints to be used for the range. Hints that name no mode (or no fault type) take
            // them all, as the plot model does.
            List<string> modeHintList = (S9aMeta.ImpedanceModeList.Intersect(hintList).Any() ? S9aMeta.ImpedanceModeList.Intersect(hintList) : S9aMeta.ImpedanceModeList).ToList();
            List<string> faultTypeHintList = (S9aMeta.ImpedanceFaultTypeList.Intersect(hintList).Any() ? S9aMeta.ImpedanceFaultTypeList.Intersect(hintList) : S9aMeta.ImpedanceFaultTypeList).ToList();
            #endregion Input list creation

            #region Axes Unit Scale
            // Both kinds use the identity mapping in each direction, so the range arithmetic below
            // is the same for Cartesian and polar plots.
            Func<double, double> engineeringValueModifierFunc =
                SwitchValue<Func<double, double>>.On(selectedAxesKey, null)
                               .Case("Linear", () => {
                                   return ((double value) => { return value; });
                               })
                               .Case("Polar", () => {
                                   return ((double value) => { return value; });
                               })
                               .Default();

            Func<double, double> engineeringValueModifierFuncReverse =
                SwitchValue<Func<double, double>>.On(selectedAxesKey, null)
                               .Case("Linear", () => {
                                   return ((double value) => { return value; });
                               })
                               .Case("Polar", () => {
                                   return ((double value) => { return value; });
                               })
                               .Default();

            // A polar plot gets a MagnitudeAxis here and an AngleAxis for y. A linear plot gets
            // two LinearAxis instances tagged Cartesian.
            Func<Axis> xAxisCreatorFunc =
                SwitchValue<Func<Axis>>.On(selectedAxesKey, null)
                               .Case("Linear", () => {
                                   return (() => { return new LinearAxis { Tag = PlotType.Cartesian }; });
                               })
                               .Case("Polar", () => {
                                   return (() => { return new MagnitudeAxis {Tag = PlotType.Polar }; });
                               })
                               .Default();

            Func<Axis> yAxisCreatorFunc =
                SwitchValue<Func<Axis>>.On(selectedAxesKey, null)
                               .Case("Linear", () => {
                                   return (() => { return new LinearAxis { Tag = PlotType.Cartesian }; });
                               })
                               .Case("Polar", () => {
                                   return (() => { return new AngleAxis { Tag = PlotType.Polar }; });
                               })
                               .Default();

            string xAxisUnitPrefixKey =
                SwitchValue<string>.On(selectedAxesKey, null)
                               .Case("Linear", () => "")
                               .Case("Polar", () => "Abs")
                               .Default();

            string yAxisUnitPrefixKey =
                SwitchValue<string>.On(selectedAxesKey, null)
                               .Case("Linear", () => "")
                               .Case("Polar", () => "Arg")
                               .Default();
            #endregion Axes Unit Scale

            #region Axes
            var bulkTest = test.Bulk;
            // Keeps RESULT entries whose name is an allowed mode and whose FAULTTYPE is an allowed
            // fault type. At least one entry must survive, because Min and Max below need a
            // non-empty list.
            var recordList = bulkTest["RESULT"]
                        .Where<BulkItem>(modeSection => modeHintList.Contains(modeSection.Name) && faultTypeHintList.Contains((string)modeSection["FAULTTYPE"]))
                        .ToList();

            Axis xAxis = xAxisCreatorFunc();
            // Titles and units come from the first RESULT entry's ZL, whether or not the filter
            // kept that entry. On a polar plot the prefix ("Abs" or "Arg") is joined before the
            // unit text.
            xAxis.Title = (string)S9aPrettify.Name(bulkTest["RESULT"].First()["ZL"]["REAL"], null, null);
            xAxis.Unit = new[] { xAxisUnitPrefixKey, S9aPrettify.Unit(bulkTest["RESULT"].First()["ZL"]["REAL"], false, null) }.Join(" ");
            Add(xAxis);

            Axis yAxis = yAxisCreatorFunc();
            yAxis.Title = (string)S9aPrettify.Name(bulkTest["RESULT"].First()["ZL"]["IMAGINARY"], null, null);
            yAxis.Unit = new[] { yAxisUnitPrefixKey, S9aPrettify.Unit(bulkTest["RESULT"].First()["ZL"]["IMAGINARY"], false, null) }.Join(" ");
            Add(yAxis);

            #region Axis calibration
            // Each half-span is at least 1.0, and the spread is widened by 20%.
            double absoluteMinimum = 1.0;
            double scaling = 1.2;

            // Taking −|value| for the minimum and |value| for the maximum makes the window
            // symmetric about zero, matching the zero centers below. For example, REAL values −3
            // and 2 give xMin −3 and xMax 3, a half-span of 1.2 × 6 / 2 = 3.6, and a zoom of −3.6
            // to 3.6. If every |value| were 0.2, the half-span would be raised to 1.
            double xMin = engineeringValueModifierFunc(recordList.Min((modeSection) => -Math.Abs((double) modeSection["ZL"]["REAL"])));
            double xMax = engineeringValueModifierFunc(recordList.Max((modeSection) => Math.Abs((double)modeSection["ZL"]["REAL"])));
            double yMin = engineeringValueModifierFunc(recordList.Min((modeSection) => -Math.Abs((double)modeSection["ZL"]["IMAGINARY"])));
            double yMax = engineeringValueModifierFunc(recordList.Max((modeSection) => Math.Abs((double)modeSection["ZL"]["IMAGINARY"])));

            double xRange = Math.Max(absoluteMinimum, (scaling * (xMax - xMin)) / 2);
            double yRange = Math.Max(absoluteMinimum, (scaling * (yMax - yMin)) / 2);

            double xCenter = 0;
            double yCenter = 0;

            xAxis.Zoom(engineeringValueModifierFuncReverse(xCenter - xRange), engineeringValueModifierFuncReverse(xCenter + xRange));
            yAxis.Zoom(engineeringValueModifierFuncReverse(yCenter - yRange), engineeringValueModifierFuncReverse(yCenter + yRange));
            #endregion Axis calibration
            #endregion Axes
        }

        private void FillTestPreFaultFault(S9aReportTest test, IList<string> hintList)
        {
            #region Input list creation
            string selectedAxesKey = S9aMeta.ImpedanceAxisList.Intersect(hintList).FirstOrDefault() ?? S9aMeta.ImpedanceAxisList.First();

            List<string> modeHintList = (S9aMeta.ImpedanceModeList.Intersect(hintList).Any() ? S9aMeta.ImpedanceModeList.Intersect(hintList) : S9aMeta.ImpedanceModeList).ToList();
            List<string> faultTypeHintList = (S9aMeta.ImpedanceFaultTypeList.Intersect(hintList).Any() ? S9aMeta.ImpedanceFaultTypeList.Intersect(hintList) : S9aMeta.ImpedanceFaultTypeList).ToList();
            #endregion Input list creation

            var bulkTest = test.Bulk;

            // The time window starts at minus the first STATE's MAX_DURATION, which is parsed as
            // integer text.
            int timeMin = -1 * int.Parse(bulkTest["SETTINGS"]["STATE", 0].All("MAX_DURATION")[0].Value);
            int faultDuration = int.Parse(bulkTest["SETTINGS"]["STATE", 1].All("MAX_DURATION")[0].Value);

            List<string> amplitudePhaseFrequencyList = new List<string> { "AMPLITUDE", "PHASE", "FREQUENCY" };
            bool[] axSelectedArray = new bool[3];
            List<string> valuesToShow = new List<string> { };
            string chosenType = "";
            // Varying quantities are detected only when the first RECORD lists GENERATORS.
            if (bulkTest["RESULT"].Exists("RECORD", 0) && bulkTest["RESULT"]["RECORD", 0].Exists("GENERATORS"))
            {
                // For each result, each of the three quantities and each generator name, this
                // compares the largest and smallest text of that quantity across all RESULT
                // entries. A differing pair marks the generator for display. chosenType ends as
                // the last varying quantity in AMPLITUDE, PHASE, FREQUENCY order; for example, if
                // amplitude and frequency both vary, it ends as FREQUENCY.
                foreach (BulkItem result in bulkTest["RESULT"].ItemList)
                {
                    List<string> types = result["GENERATORS"].Select(g => g["NAME"].Value).ToList();
                    foreach (string mode in amplitudePhaseFrequencyList)
                    {
                        foreach (string type in types)
                        {
                            // Max and Min here compare strings, not numbers, so "10" ranks below
                            // "9". Only whether the two ends differ is used. A name missing from
                            // every entry yields null from Min, and the null check skips it.
                            string maxText = bulkTest["RESULT"].Select((r) => r["GENERATORS"].Where(s => (string)s["NAME"] == type).Max((g => g[mode].Value))).Max();
                            string minText = bulkTest["RESULT"].Select((r) => r["GENERATORS"].Where(s => (string)s["NAME"] == type).Min((g => g[mode].Value))).Min();

                            if (minText != maxText && minText != null)
                            {
                                axSelectedArray[amplitudePhaseFrequencyList.IndexOf(mode)] = true;
                                chosenType = mode;
                                if (!valuesToShow.Contains(type))
                                {
                                    valuesToShow.Add(type);
                                }
                            }
                        }
                    }
                }
            }

            // Expects valuesToShow to hold at least one name, which means some quantity must vary.
            // The unit mapping matches FillTestIDMT.
            string unitKey = valuesToShow.First().StartsWith("3") ? (chosenType == "AMPLITUDE" ? "UNIT_V" : chosenType == "PHASE" ? "UNIT_PHI" : "UNIT_FREQUENCY") :
                       valuesToShow.First().StartsWith("U") ? (chosenType == "AMPLITUDE" ? "UNIT_V" : chosenType == "PHASE" ? "UNIT_PHI" : "UNIT_FREQUENCY") :
                                                              (chosenType == "AMPLITUDE" ? "UNIT_A" : chosenType == "PHASE" ? "UNIT_PHI" : "UNIT_FREQUENCY");
            #region Axes
            Axis valueAxis = new LinearAxis { Tag = PlotType.XY };
            valueAxis.Title = unitKey == "UNIT_FREQUENCY" ? "f" :
                                         valuesToShow.First().StartsWith("U") ? S9aPrettify.Prettify("U") :
                                         valuesToShow.First().StartsWith("I") ? S9aPrettify.Prettify("I") :
                                         valuesToShow.First().StartsWith("3") ? S9aPrettify.Prettify("U") : "";
            valueAxis.Title += string.Format(" ({0})", S9aPrettify.Prettify(unitKey));
            Add(valueAxis);

            Axis timeAxis = new LinearAxis { Tag = PlotType.XY };
            timeAxis.Title = S9aPrettify.Prettify("TIME");
            // The time axis's unit comes from the first STATE's MAX_DURATION item, the same item
            // that set timeMin.
            timeAxis.Title += string.Format(" ({0})", S9aPrettify.Unit(bulkTest["SETTINGS"]["STATE", 0].All("MAX_DURATION")[0], false, null));
            Add(timeAxis);

            #region Axis calibration
            // The time half-span is at least 0.5, and scaling 1.0 adds no padding.
            double absoluteMinimum = 0.5;
            double scaling = 1.0;

            int absoluteTimeMinimum = timeMin;
            int timeMax = 0;
            double minValue = double.MaxValue;
            double maxValue = double.MinValue;


            // Fills a [generator, record] table of AMPLITUDE and FREQUENCY text. The generator
            // count comes from the first RECORD, and generators are matched by position rather
            // than by name, so every RECORD is expected to list the same number in the same order.
            int axCount = bulkTest["RESULT"].Where(r => r.Name == "RECORD").First()["GENERATORS"].Count();
            int valueCount = bulkTest["RESULT"].Where(r => r.Name == "RECORD").Count();
            string[,] values = new string[axCount, valueCount];
            string[,] frequencies = new string[axCount, valueCount];
            int i = 0;
            foreach (BulkItem result in bulkTest["RESULT"].Where(r => r.Name == "RECORD"))
            {
                int j = 0;
                foreach (BulkItem generator in result["GENERATORS"])
                {
                    values[j, i] = (string)generator["AMPLITUDE"];
                    frequencies[j, i] = (string)generator["FREQUENCY"];
                    j++;
                }
                i++;
            }
            // rangeType is not reset per generator. It holds the kind of the latest change seen by
            // any generator so far, and it also picks which field the time loop below parses.
            string rangeType = "AMPLITUDE";
            double chosenMax = 0, chosenMin = Double.MaxValue;
            // For each generator, the amplitude is checked first and the frequency only if the
            // amplitude is unchanged. generatorMin and maxX/maxY track that generator's range.
            // Generators whose values never change do not affect chosenMin or chosenMax; when
            // none changes (only the phase does), the value axis keeps OxyPlot's own range.
            for (int j = 0; j < axCount; j++)
            {
                bool isFirstValue = true;
                bool valuesChanged = false;
                double maxX = 0, maxY = 0, generatorMin = double.MaxValue;
                for (int k = 0; k < valueCount; k++)
                {
                    double x = Double.Parse(values[j, k], CultureInfo.InvariantCulture);
                    double y = Double.Parse(frequencies[j, k], CultureInfo.InvariantCulture);
                    if (isFirstValue)
                    {
                        maxX = x;
                        maxY = y;
                        isFirstValue = false;
                    }
                    else
                    {
                        // maxX and maxY are running maxima, not previous values. Example:
                        // amplitudes 1, 1, 3 set maxX to 1, skip the repeat, then on 3 set
                        // generatorMin to 1 and maxX to 3. For that generator, chosenMax becomes 3
                        // and chosenMin becomes 1.
                        if (maxX != x)
                        {
                            rangeType = "AMPLITUDE";
                            generatorMin = generatorMin < maxX ? generatorMin : maxX;
                            maxX = maxX > x ? maxX : x;
                            generatorMin = generatorMin < x ? generatorMin : x;
                            valuesChanged = true;
                        }
                        else if (maxY != y)
                        {
                            rangeType = "FREQUENCY";
                            generatorMin = generatorMin < maxY ? generatorMin : maxY;
                            maxY = maxY > y ? maxY : y;
                            generatorMin = generatorMin < y ? generatorMin : y;
                            valuesChanged = true;
                        }
                    }
                }

                if (rangeType == "AMPLITUDE" && valuesChanged == true)
                {
                    double generatorMax = maxX;

                    // chosenMax starts at 0, so it never drops below 0. chosenMin starts at
                    // Double.MaxValue, so the first changing generator sets it.
                    chosenMax = generatorMax > chosenMax ? generatorMax : chosenMax;
                    chosenMin = generatorMin < chosenMin ? generatorMin : chosenMin;
                }
                else if (rangeType == "FREQUENCY" && valuesChanged == true)
                {
                    double generatorMax = maxY;

                    chosenMax = generatorMax > chosenMax ? generatorMax : chosenMax;
                    chosenMin = generatorMin < chosenMin ? generatorMin : chosenMin;
                }
            }

            // Every non-Timeout record stretches timeMax to 1.2 × its TIME, rounded up. For
            // example, TIME 250 makes timeMax 300. The inner loop repeats the same update once per
            // generator, which does not change the result.
            foreach (BulkItem result in bulkTest["RESULT"].Where(r => r.Name == "RECORD"))
            {
                foreach (BulkItem generator in result["GENERATORS"])
                {
                    double value = Double.Parse((string)generator[rangeType], CultureInfo.InvariantCulture);
                    if ((string)result["EVENT"] != "Timeout")
                    {
                        double eventTime = Double.Parse((string)result["TIME"], CultureInfo.InvariantCulture);
                        if ((eventTime * 1.2) > timeMax) timeMax = (int)Math.Ceiling(eventTime * 1.2);
                    }
                }
            }

            double diff = chosenMax - chosenMin;
            // The title string decides the padding. Frequency adds 20% of the spread above and
            // below; for example, 49 to 51 gives a zoom of 48.6 to 51.4. Other quantities use
            // scaleMax and scaleMin; for example, amplitudes 1 to 3 give an upper bound of 1.2 × 2
            // + 3 = 5.4, and the lower bound drops to 0 because the spread of 2 is not below 1.
            if (valueAxis.Title == "f (" + S9aPrettify.Prettify("UNIT_FREQUENCY") + ")")
            {
                maxValue = diff * 0.2 + chosenMax;
                minValue = diff < chosenMin ? chosenMin - diff * 0.2 : 0;
            }
            else
            {
                maxValue = scaleMax * diff + chosenMax;
                minValue = diff < chosenMin ? chosenMin - diff * scaleMin : 0;
            }

            // With scaling 1.0, the window runs from absoluteTimeMinimum to timeMax, apart from
            // integer halving. For example, timeMin −1000 and timeMax 300 give a half-span of 650
            // around a center of −350, so the window is −1000 to 300 before the clamp below lifts
            // its start to 0.
            double timeRange = Math.Max(absoluteMinimum, (scaling * (timeMax - absoluteTimeMinimum)) / 2);

            int timeCenter = (absoluteTimeMinimum + ((timeMax - absoluteTimeMinimum) / 2));

            double timeOriginal = timeCenter - timeRange;
            if (timeOriginal < 0)
            {
                timeOriginal = 0;
            }


            // chosenMin only falls to chosenMax or below once some generator changed. Before that,
            // it stays at Double.MaxValue, above chosenMax's starting 0.
            if (chosenMin <= chosenMax) valueAxis.Zoom(minValue, maxValue);
            timeAxis.Zoom(timeOriginal, timeCenter + timeRange);
            #endregion Axis calibration
            #endregion Axes
        }

        private void FillTestRamp(S9aReportTest test, IList<string> hintList)
        {
            var bulkTest = test.Bulk;

            // These ifs are independent, so a later match overrides an earlier one: FREQUENCY
            // beats PHASE, which beats AMPLITUDE. For example, hints AMPLITUDE and PHASE give
            // PHASE.
            string type = "AMPLITUDE";
            if (hintList.Contains("AMPLITUDE"))
            {
                type = "AMPLITUDE";
            }
            if (hintList.Contains("PHASE"))
            {
                type = "PHASE";
            }
            if (hintList.Contains("FREQUENCY"))
            {
                type = "FREQUENCY";
            }

            #region Axes
            // The time axis is added first, so it becomes the bottom axis and any value axis goes
            // on the left.
            Axis timeAxis = new LinearAxis { Tag = PlotType.XY };
            timeAxis.Title = S9aPrettify.Prettify("TIME");
            timeAxis.Unit = S9aPrettify.Unit(bulkTest["SETTINGS"]["STATE", 0].All("MAX_DURATION")[0], false, null);
            Add(timeAxis);

            // Only the first generator in the first STATE with a <type>_RAMP entry gets a value
            // axis, and the break stops the search there. If no generator ramps, only the time
            // axis is added. The axis Key is set to the type so series can bind to it by key. The
            // title is Current for generator names starting with 'I' and Voltage otherwise.
            foreach (BulkItem generatorSection in bulkTest["SETTINGS"]["STATE", 0]["GENERATORS"].All())
            {
                if (generatorSection.Exists(type + "_RAMP"))
                {
                    Axis valueAxis = new LinearAxis { Tag = PlotType.XY };
                    valueAxis.Key = type;
                    valueAxis.Title = S9aPrettify.Prettify((generatorSection[type].Parent["NAME"].Value.First() == 'I' ? "Current" : "Voltage"));
                    valueAxis.Unit = S9aPrettify.Unit(generatorSection[type], false, null);
                    Add(valueAxis);
                    break;
                }
            }
            #endregion Axes
        }
    }
}
