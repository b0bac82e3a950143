/*
 * Turns one report test's bulk data into an OxyPlot chart. The constructor matches the test
 * section's name and its INSTRUMENT text to one fill method. That method reads result records and
 * settings and adds series and legends to this model. The constructor then adds axes resolved for
 * the same test and hints. The hint list controls what gets drawn: which quantity is plotted
 * (amplitude, phase or frequency) and which generators are used, or which impedance modes and
 * fault types are kept.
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
using Dalleno.ZalriRia.Dependencies.Dalleno.Helpers;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Legends;

namespace Dalleno.Adapters.S9aReport.OxyPlot
{
	/// <summary>
	/// Marks the class as plain code, so the Visual Studio designer does not try to open it as a
	/// component.
	/// </summary>
	[DesignerCategory("Code")]
	public class S9aReportTestPlotModel : PlotModel
	{
		/// <summary>
		/// Builds a scatter of trip time against the chosen generator quantity, with one point per
		/// record. Records whose generators share a name set are grouped into one series, and each
		/// series gets the next marker type.
		/// </summary>
		private void FillTestIDMT(S9aReportTest test, IList<string> hintList)
		{
			// Result records are the RESULT items named RECORD; other items in RESULT are ignored.
			var resultRecordList = test.Bulk["RESULT"].ItemList.Where(i => i.Name == "RECORD");

			// The quantity is picked in the order AMPLITUDE, PHASE, FREQUENCY, and AMPLITUDE is
			// the fallback when none is hinted; e.g. hints {"FREQUENCY","PHASE"} give PHASE.
			var generatorOffsetFaultHint =
				hintList.Contains("AMPLITUDE")
					? "AMPLITUDE"
					: hintList.Contains("PHASE") ? "PHASE" : hintList.Contains("FREQUENCY") ? "FREQUENCY" : "AMPLITUDE";

			// Generator names starting with "3" take priority over names starting with U or I;
			// e.g. hints {"3U","I1"} keep only "3U". If neither kind is hinted, no generator
			// matches and no points are made.
			var generatorTypeHintList = hintList.Where(i => i.StartsWith("3")).Any()
			            	? hintList.Where(i => i.StartsWith("3")).ToArray()
			            	: hintList.Where(i => i.StartsWith("U") || i.StartsWith("I")).ToArray();

			Legends.Add(new Legend { LegendBorder = OxyColors.Black, LegendBackground = OxyColors.White });

			// Keyed by concatenated generator names such as "U1U2U3", so records that trip on the
			// same generator set share one series.
			var seriesByGeneratorNames = new Dictionary<string, ScatterSeries>();
			// Cast to MarkerType for each new series, starting at 1 and increasing, so each group
			// gets a distinct marker shape.
			var markerId = 1;

			foreach (var recordSection in resultRecordList)
			{
				var pointList = new List<ScatterPoint>();

				var sameOffsets = true;
				// A zero here means no offset has been seen yet in this record; generators whose
				// offset text is "0" never reach the comparison.
				double offsetToCompare = 0;

				foreach (var generatorSection in recordSection["GENERATORS"].Where(g => generatorTypeHintList.Contains((string) g["NAME"])))
				{
					// Generators left at a zero offset (exact text "0") are not plotted.
					if (generatorSection[generatorOffsetFaultHint].Value != "0")
					{
						// Records without TIME did not trip and add no points.
						if (recordSection.Exists("TIME"))
						{
							// X is the generator's offset and Y is the record's trip time; Tag
							// carries the generator name so it can be concatenated below.
							var scatterPoint = new ScatterPoint((double) generatorSection[generatorOffsetFaultHint], (double) recordSection["TIME"])
							                   	{
							                   		Tag = generatorSection["NAME"].Value
							                   	};

							if (offsetToCompare == 0)
							{
								offsetToCompare = scatterPoint.X;
							}
							else
							{
								if (offsetToCompare != scatterPoint.X)
								{
									sameOffsets = false;
								}
							}

							pointList.Add(scatterPoint);
						}
					}
				}

				// A record whose selected generators had different offsets is dropped completely.
				// Otherwise only the first point is kept and the others only add their names; e.g.
				// U1 and U2 both at 5.0 with TIME 0.3 give one point (5.0, 0.3) tagged "U1U2".
				if (pointList.Any() && sameOffsets)
				{
					var firstPoint = pointList.First();

					var generatorNames = "";
					foreach (var point in pointList)
					{
						generatorNames += (string)point.Tag;
					}

					firstPoint.Tag = generatorNames;

					if (seriesByGeneratorNames.ContainsKey((string) firstPoint.Tag))
					{
						seriesByGeneratorNames[(string) firstPoint.Tag].Points.Add(firstPoint);
					}
					else
					{
						var newScatterPointsSeries = new ScatterSeries
						                             	{
						                             		MarkerType = (MarkerType) markerId,
						                             		MarkerStroke = OxyColors.Black,
						                             		MarkerFill = OxyColors.Transparent,
						                             		RenderInLegend = true,
						                             		Title = (string) firstPoint.Tag
						                             	};

						newScatterPointsSeries.Points.Add(firstPoint);

						seriesByGeneratorNames.Add((string) firstPoint.Tag, newScatterPointsSeries);

						markerId++;
					}
				}
			}

			// Series are added only after all records are processed, in the dictionary's
			// enumeration order.
			foreach (var scatterSeriesKeyValue in seriesByGeneratorNames)
			{
				Series.Add(scatterSeriesKeyValue.Value);
			}
		}

		/// <summary>
		/// Plots the fault impedance ZL in the complex plane. Records with a TIME (tripped) are
		/// drawn as crosses that carry the time in their tracker text; records without a TIME are
		/// drawn as circles.
		/// </summary>
		private void FillTestImpedance(S9aReportTest test, IList<string> hintList)
		{
			// Modes named in the hints narrow the set; if the hints name none, every mode is used.
			// Fault types below follow the same rule.
			var modeList = S9aMeta.ImpedanceModeList.Intersect(hintList).ToList();
			if (!modeList.Any())
				modeList = S9aMeta.ImpedanceModeList.ToList();
			var faultTypeList = S9aMeta.ImpedanceFaultTypeList.Intersect(hintList).ToList();
			if (!faultTypeList.Any())
				faultTypeList = S9aMeta.ImpedanceFaultTypeList.ToList();

			// Keeps only RESULT items whose name is a selected mode and whose FAULTTYPE is a
			// selected fault type.
			var recordList = test.Bulk["RESULT"]
				.Where(modeSection => modeList.Contains(modeSection.Name) && faultTypeList.Contains((string)modeSection["FAULTTYPE"]))
				.ToList();

			var faultScatters =
				new ScatterSeries
					{
						MarkerType = MarkerType.Cross,
						MarkerStroke = OxyColors.Black,
						MarkerFill = OxyColors.Transparent
					};

			// Appends a "{Tag}" line to the default tracker format, so hovering over a cross also
			// shows its prettified trip time.
			faultScatters.TrackerFormatString = new[] {faultScatters.TrackerFormatString, "{Tag}"}.Join("\n");

			// X is the real part and Y the imaginary part of ZL; the tag reads "<name>: <value>"
			// from the prettified TIME.
			faultScatters.Points.AddRange(
				recordList.Where(modeSection => modeSection.Exists("TIME"))
					.Select(modeSection => new ScatterPoint((double)modeSection["ZL"]["REAL"], (double)modeSection["ZL"]["IMAGINARY"])
						{ Tag = (string)S9aPrettify.Name(modeSection["TIME"]) + ": " + S9aPrettify.Value(modeSection["TIME"]).Value }));

			Series.Add(faultScatters);

			var noTripScatters = new ScatterSeries
							{
								MarkerType = MarkerType.Circle,
								MarkerStroke = OxyColors.Black,
								MarkerFill = OxyColors.Transparent,
							};

			noTripScatters.Points.AddRange(
				recordList.Where(modeSection => !modeSection.Exists("TIME"))
					.Select(
						modeSection => new ScatterPoint((double)modeSection["ZL"]["REAL"], (double)modeSection["ZL"]["IMAGINARY"])));

			Series.Add(noTripScatters);
		}

		/// <summary>
		/// Works like FillTestIDMT, but also records the smallest and largest offset, which set the
		/// reference curve's range. For each record it plots the highest-offset point, or the
		/// lowest when the first reference curve is Definite_Time_Under. It then draws the
		/// reference tripping curve and dotted current limit lines.
		/// </summary>
		private void FillTestPreFaultFault(S9aReportTest test, IList<string> hintList)
		{
			var testSection = test.Bulk;
			var resultRecordList = testSection["RESULT"].ItemList.Where(i => i.Name == "RECORD");

			var generatorOffsetFaultHint =
				hintList.Contains("AMPLITUDE")
					? "AMPLITUDE"
					: hintList.Contains("PHASE") ? "PHASE" : hintList.Contains("FREQUENCY") ? "FREQUENCY" : "AMPLITUDE";

			var generatorTypeHintList = hintList.Where(i => i.StartsWith("3")).Any()
								? hintList.Where(i => i.StartsWith("3")).ToArray()
								: hintList.Where(i => i.StartsWith("U") || i.StartsWith("I")).ToArray();

			// xMaxValue starts at 0 and xMinValue at Double.MaxValue. Both are updated by every
			// selected generator, including zero offsets and records without TIME; with no
			// matching generator, xMinValue stays at Double.MaxValue.
			var xMaxValue = 0d;
			var xMinValue = Double.MaxValue;
			// The first MAX_DURATION under the second STATE (index 1), parsed with the invariant
			// culture; the marker lines below reach 1.3 times this value.
			var yMarkerLineValue = Double.Parse(testSection["SETTINGS"]["STATE", 1].All("MAX_DURATION")[0].Value, CultureInfo.InvariantCulture);

			Legends.Add(new Legend { LegendBorder = OxyColors.Black, LegendBackground = OxyColors.White });

			var seriesByGeneratorNames = new Dictionary<string, ScatterSeries>();
			var markerId = 1;

			// Decided from the first CURVE only; it switches point selection from the highest
			// offset to the lowest.
			var defTimeUnderReferenceCurve = false;

			if (testSection["SETTINGS"].Exists("REFERENCEGRAPHDATA") && testSection["SETTINGS"]["REFERENCEGRAPHDATA"].Any())
			{
				var referenceCurveList =
					testSection["SETTINGS"]["REFERENCEGRAPHDATA"]["CURVES"].ItemList.Where(i => i.Name == "CURVE");
				
				if (referenceCurveList.Count() > 0)
				{
					// Enum.Parse throws if TYPE is not a ReferenceCurveType member name.
					defTimeUnderReferenceCurve = (ReferenceCurveType) Enum.Parse(typeof (ReferenceCurveType), referenceCurveList.First()["TYPE"].Value) == ReferenceCurveType.Definite_Time_Under;
				}
			}

			foreach (var recordSection in resultRecordList)
			{
				var pointList = new List<ScatterPoint>();

				var sameOffsets = true;

				foreach (var generatorSection in recordSection["GENERATORS"].Where(g => generatorTypeHintList.Contains((string)g["NAME"])))
				{
					// Min and max are taken before the zero-offset and TIME checks, so they also
					// cover points that are never plotted.
					if (xMaxValue < (double)generatorSection[generatorOffsetFaultHint])
						xMaxValue = (double)generatorSection[generatorOffsetFaultHint];

					if (xMinValue > (double)generatorSection[generatorOffsetFaultHint])
						xMinValue = (double)generatorSection[generatorOffsetFaultHint];

					if (generatorSection[generatorOffsetFaultHint].Value != "0")
					{
						if (recordSection.Exists("TIME"))
						{
							var scatterPoint = new ScatterPoint((double)generatorSection[generatorOffsetFaultHint], (double)recordSection["TIME"])
							{
								Tag = generatorSection["NAME"].Value
							};

							pointList.Add(scatterPoint);
						}
					}
				}

				if (pointList.Any() && sameOffsets)
				{
					var highestPoint = pointList.First();
					var lowestPoint = pointList.First();

					foreach(var point in pointList)
					{
						// highestPoint ends as the highest offset and lowestPoint as the lowest;
						// ties keep the earlier point.
						highestPoint = highestPoint.X < point.X ? point : highestPoint;
						lowestPoint = lowestPoint.X > point.X ? point : lowestPoint;
					}

		            // Collects every point that shares the chosen X, so generators tied at that
		            // offset all appear in the tag. E.g. with U1=5, U2=7, U3=7 and no under-curve,
		            // the point kept is U2 (the earlier of the tie) and its tag becomes "U2U3".
		            var pointListByCoord = new List<ScatterPoint>();
					foreach(var point in pointList)
					{
						if (defTimeUnderReferenceCurve)
						{
							if (point.X == lowestPoint.X)
								pointListByCoord.Add(point);
						}
						else
						{
							if (point.X == highestPoint.X)
								pointListByCoord.Add(point);
						}
					}

					var pointForTrippingCurve = defTimeUnderReferenceCurve ? lowestPoint : highestPoint;

					var generatorNames = "";
					foreach (var point in pointListByCoord)
					{
						generatorNames += (string)point.Tag;
					}
					
					// The selected point's own name is replaced by the joined names, and that
					// string becomes the series key and legend title.
					pointForTrippingCurve.Tag = generatorNames;

					if (seriesByGeneratorNames.ContainsKey((string)pointForTrippingCurve.Tag))
					{
						seriesByGeneratorNames[(string)pointForTrippingCurve.Tag].Points.Add(pointForTrippingCurve);
					}
					else
					{
						var newScatterPointsSeries = new ScatterSeries
						{
							MarkerType = (MarkerType)markerId,
							MarkerStroke = OxyColors.Black,
							MarkerFill = OxyColors.Transparent,
							RenderInLegend = true,
							Title = (string)pointForTrippingCurve.Tag
						};

						newScatterPointsSeries.Points.Add(pointForTrippingCurve);

						seriesByGeneratorNames.Add((string)pointForTrippingCurve.Tag, newScatterPointsSeries);

						markerId++;
					}
				}
			}

			foreach (var scatterSeriesKeyValue in seriesByGeneratorNames)
			{
				Series.Add(scatterSeriesKeyValue.Value);
			}

			// Reference IdmtCurve(s)
			if (testSection["SETTINGS"].Exists("REFERENCEGRAPHDATA") &&
			    testSection["SETTINGS"]["REFERENCEGRAPHDATA"].Any())
			{
				// Every CURVE entry is read here, not just the first; the reference line is drawn
				// only when at least one exists.
				var referenceCurveList =
					testSection["SETTINGS"]["REFERENCEGRAPHDATA"]["CURVES"].ItemList.Where(i => i.Name == "CURVE");

				if (referenceCurveList.Count() > 0)
				{
					var referenceTrippingCurve = new LineSeries
					                              	{
					                              		MarkerStroke = OxyColors.DarkGreen,
														MarkerFill = OxyColors.Automatic,
					                              		Title = "Reference"
					                              	};

					var curveList = new List<ReferenceCurve>();

					foreach (var referenceCurve in referenceCurveList)
					{
						// I_max is 1.3 times the largest offset seen across all records.
						curveList.Add(
							new ReferenceCurve
								{
									type = (ReferenceCurveType) Enum.Parse(typeof (ReferenceCurveType), referenceCurve["TYPE"].Value),
									i_set = Double.Parse(referenceCurve["I_SET"].Value, CultureInfo.InvariantCulture),
									timeMultiplier = Double.Parse(referenceCurve["TM"].Value, CultureInfo.InvariantCulture),
									DefTime = Double.Parse(referenceCurve["DEFTIME"].Value, CultureInfo.InvariantCulture),
									I_max = xMaxValue*1.3
								}
							);
					}

					if (curveList.Count() > 0)
					{
						// Expert mode is on only for the exact text "ON".
						var expertMode = (testSection["MACHINE_CONFIG"]["EXPERTMODE"].Value == "ON");

						// curveList is passed by ref; the inUse flags checked below are read from
						// this list after the call.
						referenceTrippingCurve.Points.AddRange(
							ReferenceCurveHelper.GetFinalCurve(ref curveList, expertMode, xMinValue, xMaxValue));

						Series.Add(referenceTrippingCurve);

						foreach (var referenceCurve in curveList)
						{
							// Each curve in use gets two dotted vertical lines from 0 to 1.3 ×
							// MAX_DURATION: red at i_set and green at 1.3 × i_set. E.g. i_set 2
							// and MAX_DURATION 10 give lines at x=2 and x=2.6, both up to y=13.
							if (referenceCurve.inUse)
							{
								var selectedCurrentLimitLine = new LineSeries
								                                	{
								                                		RenderInLegend = false,
								                                		Color = OxyColors.Red,
								                                		LineStyle = LineStyle.Dot,
								                                		StrokeThickness = 2
								                                	};

								selectedCurrentLimitLine.Points.Add(
									new DataPoint(referenceCurve.i_set, 0));

								selectedCurrentLimitLine.Points.Add(
									new DataPoint(referenceCurve.i_set, yMarkerLineValue * 1.3));

								Series.Add(selectedCurrentLimitLine);

								var appliedCurrentRangeLimitLine = new LineSeries
								                                    	{
								                                    		RenderInLegend = false,
								                                    		Color = OxyColors.Green,
								                                    		LineStyle = LineStyle.Dot,
								                                    		StrokeThickness = 2
								                                    	};

								appliedCurrentRangeLimitLine.Points.Add(
									new DataPoint(referenceCurve.i_set * 1.3, 0));

								appliedCurrentRangeLimitLine.Points.Add(
									new DataPoint(referenceCurve.i_set * 1.3, yMarkerLineValue * 1.3));

								Series.Add(appliedCurrentRangeLimitLine);
							}
						}
					}
				}		
			}
		}

		/// <summary>
		/// Draws one line per matching state-0 generator. The line holds the state-0 value from
		/// -MAX_DURATION to 0, ramps to the state-1 value at rampTime, then stays flat. Dashed trip
		/// lines are added from the result record when it has full data.
		/// </summary>
		private void FillTestRamp(S9aReportTest test, IList<string> hintList)
		{
			var testSection = test.Bulk;
			var offsetFaultHint =
				hintList.Contains("AMPLITUDE")
					? "AMPLITUDE"
					: hintList.Contains("PHASE") ? "PHASE" : hintList.Contains("FREQUENCY") ? "FREQUENCY" : "AMPLITUDE";

			// U is used if it is hinted, else I; the hint is matched with Contains on the
			// generator name, so "I" matches any name containing that letter.
			var generatorTypeHint =
				hintList.Contains("U")
					? "U"
					: "I";

			var plotDataSetList = new List<PlotData>();
			// Tracks the longest ramp time, which sets how far every line is extended.
			var maxValue = Double.MinValue;

			// The pre-fault segment is drawn at negative times, so the fault state begins at x=0.
			var startOffset = -1 * Double.Parse(testSection["SETTINGS"]["STATE", 0]["MAX_DURATION"].Value, CultureInfo.InvariantCulture);

			foreach(var generatorState0Section in testSection["SETTINGS"]["STATE", 0]["GENERATORS"].All())
			{
				if(generatorState0Section["NAME"].Value.Contains(generatorTypeHint))
				{
					PlotData plotDataSet = new PlotData(generatorState0Section["NAME"].Value);
					var offset0 = Double.Parse(generatorState0Section[offsetFaultHint].Value, CultureInfo.InvariantCulture);

					plotDataSet.AddPoint(new DataPoint(startOffset, offset0));
					plotDataSet.AddPoint(new DataPoint(0, offset0));

					if (generatorState0Section.Exists(offsetFaultHint + "_RAMP"))
					{
						var rampRate = Double.Parse(generatorState0Section[offsetFaultHint + "_RAMP"].Value, CultureInfo.InvariantCulture);
						// Stays 0 if no state-1 generator has the same name, which makes the ramp
						// end at zero.
						double offset1 = 0;

						foreach (var generatorState1Item in
							testSection["SETTINGS"]["STATE", 1]["GENERATORS"].All("GENERATOR"))
						{
							if (generatorState1Item["NAME"].Value == plotDataSet.Name)
							{
								offset1 = Double.Parse(generatorState1Item[offsetFaultHint].Value, CultureInfo.InvariantCulture);
								break;
							}
						}
						
						// Ramp duration times 1000; e.g. going from 2 to 12 at rate 5 gives
						// (10/5)*1000 = 2000. Generators without a _RAMP entry keep just the flat
						// pre-fault segment.
						var rampTime = ((offset1 - offset0) / rampRate) * 1000;

						if (rampTime > maxValue)
						{
							maxValue = rampTime;
						}

						plotDataSet.AddPoint(
									new DataPoint(rampTime, offset1));
					}

					plotDataSetList.Add(plotDataSet);
				}
			}

			foreach(var plotDataSet in plotDataSetList)
			{
				// Extends every line flat to 1.5 × the longest ramp time, so all lines end at the
				// same x; e.g. a longest ramp of 2000 puts the end at 3000.
				plotDataSet.AddPoint(new DataPoint(maxValue * 1.5, plotDataSet.GetLastPoint().Y));

				var plotSeries = new LineSeries
				{
					MarkerType = MarkerType.Circle,
					MarkerStroke = OxyColors.Green,
					MarkerFill = OxyColors.Automatic,
				};

				// Keeps the default tracker format and only replaces a null with an empty string.
				plotSeries.TrackerFormatString = plotSeries.TrackerFormatString ?? "";
				plotSeries.Points.AddRange(plotDataSet.Points);
				plotSeries.RenderInLegend = true;
				plotSeries.LineLegendPosition = LineLegendPosition.None;
				plotSeries.Title = plotDataSet.Name;
				plotSeries.TextColor = OxyColor.FromRgb(0x7f, 0x7f, 0x7f);

				Series.Add(plotSeries);

				//Add trip line if all data exists
				if (testSection["RESULT"].Exists("RECORD") && testSection["RESULT"]["RECORD"].Exists("TIME") &&
				    testSection["RESULT"]["RECORD"].Exists("GENERATORS") && testSection["RESULT"]["RECORD"]["GENERATORS"].Exists("GENERATOR",0))
				{
					// Draws an L shape for the generator with this line's name: up from (tripTime,
					// 0) to (tripTime, tripOffset), then across to (0, tripOffset). Only the first
					// match is used.
					foreach (var generator in testSection["RESULT"]["RECORD"]["GENERATORS"])
					{
						if (generator.Exists(offsetFaultHint) && (string) generator["NAME"] == plotDataSet.Name)
						{
							var tripTime = Double.Parse(testSection["RESULT"]["RECORD"]["TIME"].Value, CultureInfo.InvariantCulture);
							var tripOffset = Double.Parse(generator[offsetFaultHint].Value, CultureInfo.InvariantCulture);

							var tripPoints = new List<DataPoint>();
							tripPoints.Add(new DataPoint(tripTime, 0));
							tripPoints.Add(new DataPoint(tripTime, tripOffset));
							tripPoints.Add(new DataPoint(0, tripOffset));

							var tripSeries = new LineSeries
							                 	{
							                 		MarkerType = MarkerType.Circle,
							                 		MarkerStroke = OxyColors.Green,
							                 		MarkerFill = OxyColors.Automatic,
							                 		LineStyle = LineStyle.Dash,
							                 	};

							tripSeries.TrackerFormatString = tripSeries.TrackerFormatString ?? "";
							tripSeries.Points.AddRange(tripPoints);
							tripSeries.Title = S9aPrettify.Prettify("Trip") + " " + plotDataSet.Name;
							tripSeries.RenderInLegend = false;
							tripSeries.LineLegendPosition = LineLegendPosition.None;

							Series.Add(tripSeries);

							break;
						}
					}
				}
			}

			// The legend sits inside the plot at the top right, with the longer symbol length set
			// here, so the line styles can be told apart.
			Legends.Add(new Legend
			{
				LegendPlacement = LegendPlacement.Inside,
				LegendPosition = LegendPosition.RightTop,
				LegendSymbolLength = 24,
				LegendBackground = OxyColors.White,
				LegendBorder = OxyColors.Black,
				LegendBorderThickness = 1,
			});
			IsLegendVisible = true;
		}

		private void FillTestCtMagnetization(S9aReportTest test, IList<string> hintList)
		{
			var testSection = test.Bulk;

			if (testSection["RESULT"]["RECORD"].Exists("SAMPLES") && testSection["RESULT"]["RECORD"]["SAMPLES"].Any())
			{
				var recordSection = testSection["RESULT"]["RECORD"];
				// Small markers (size 1.5), because every sample is drawn as a point on the line.
				var plotSeries = new LineSeries
				                 	{
				                 		MarkerType = MarkerType.Circle,
				                 		MarkerStroke = OxyColors.Green,
				                 		MarkerFill = OxyColors.Automatic,
				                 		MarkerSize = 1.5,
				                 	};

				plotSeries.TrackerFormatString = plotSeries.TrackerFormatString ?? "";

				plotSeries.Points.AddRange(
					recordSection["SAMPLES"].Select(
						sampleSection =>
						new DataPoint((double) sampleSection["I"], (double) sampleSection["U"])));

				Series.Add(plotSeries);

				var kneePoint = new ScatterSeries
				                	{
				                		MarkerType = MarkerType.Star,
				                		MarkerStroke = OxyColors.Red,
				                		MarkerFill = OxyColors.Automatic,
				                		MarkerSize = 10
				                	};

				// KNEE_VOLTAGE is read without checking that it exists whenever KNEE_CURRENT does.
				if (recordSection.Exists("KNEE_CURRENT"))
				{
					kneePoint.Points.Add(
						new ScatterPoint(
							(double) recordSection["KNEE_CURRENT"],
							recordSection["KNEE_VOLTAGE"].Get<double>()));

					// The label is fixed text: both values are rounded to 4 decimals and followed
					// by their prettified unit names.
					kneePoint.LabelFormatString = Math.Round(recordSection["KNEE_CURRENT"].Get<double>(), 4) +
					                              S9aPrettify.Prettify("UNIT_KNEE_CURRENT") + " , " +
					                              Math.Round(recordSection["KNEE_VOLTAGE"].Get<double>(), 4) +
					                              S9aPrettify.Prettify("UNIT_KNEE_VOLTAGE");
				}
				// The knee series is added even when it has no point.
				kneePoint.LabelMargin = 10;
				Series.Add(kneePoint);
			}
		}

		/// <summary>
		/// Only a section named TEST is charted, and its INSTRUMENT code picks exactly one fill
		/// method. Axes are added afterwards, whatever was filled.
		/// </summary>
		public S9aReportTestPlotModel(S9aReportTest test, IList<string> hintList)
		{
			PlotAreaBackground = OxyColors.White;
			BulkItem testSection = test.Bulk;

			testSection.Name.On()
				.Case("TEST",
							() =>
							{
								((string) testSection["INSTRUMENT"]).On().Case("CT_M", () => FillTestCtMagnetization(test, hintList)).
									Case("IMPE", () => FillTestImpedance(test, hintList)).
									Case("PR_F", () => FillTestPreFaultFault(test, hintList)).Case("RAMP",
									() =>
									FillTestRamp(test, hintList))
									.Case("MAIN", () => FillTestIDMT(test, hintList))
									.Default();
							})
				.Default();

			// Axes come from AdapterResolver for the same test and hints, not from the fill
			// methods.
			var axisList = 
				AdapterResolver.Resolve<IList<Axis>>(test, hintList);

			foreach(var axis in axisList)
			{
				Axes.Add(axis);
				// Each axis Tag must hold a PlotType value for this cast to work; with several
				// axes, the last one's Tag decides the plot type.
				PlotType = (PlotType) axis.Tag;
			}
		}
	}
}
