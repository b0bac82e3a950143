/*
 * Turns the items of a bulk tree, which are sections and data, into display text: localized
 * labels, values with units, and ordered lists of the items to show. Localize must run first,
 * because it stores the Localizer that Prettify and Value call; until then lng is null. Name and
 * Value first look the item up in fixed tables keyed on its name and on context such as the parent
 * name, the test instrument or the item index. When that finds nothing, they return RefRead
 * wrappers that hold a text function and a callback passing the item and a property name to
 * Binder.Bind. Unit derives a suffix from a name or value, and PresentationItems chooses and
 * orders a section's children using the three sort lists.
 */
using Dalleno.Bulk;
using Dalleno.Helpers.CSharp;
using Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Dalleno.Helpers.S9a
{
    public static class S9aPrettify
    {
        /// <summary>
        /// Set by Localize and used by Prettify, Value and Localize itself; null until Localize has
        /// run.
        /// </summary>
        private static Localizer lng;

        #region Translations
        /// <summary>
        /// Default label and unit texts. Localize passes each field by ref to SetText under its own
        /// key, so these English strings are what Name, Value and Unit use until that call.
        /// </summary>
        private static String STD = "Standard used";
        private static String TEST_NAME = "Test name";
        private static String TEST_NUMBER = "Test number";
        private static String TEST_TYPE = "Test type";
        private static String EXTERNAL_TIMER = "External timer";
        private static String TRIP_TIME = "Trip time";
        private static String PULSE_TIME = "Time";
        private static String RECORD_TIME = "Record time";
        private static String STATE_TIME = "/State time";
        private static String JUST_TIME = "Time";
        private static String INDEX_NR = "#";
        private static String INDEX = "#";
        private static String VOLTAGE = "Voltage";
        private static String CURRENT = "Current";
        private static String BI = "BI";
        private static String R = "R";
        private static String X = "X";
        private static String Y = "Y";
        private static String COS_PHI = "cos φ";
        private static String PHI = "φ";
        private static String VOLTMETER_AMMETER = "Voltmeter/Ammeter";
        private static String PREFAULT_FAULT = "Prefault/Fault";
        private static String MANUAL_BINARY_SEARCH = "Manual binary search";
        private static String PREFAULT = "Prefault";
        private static String FAULT = "Fault";
        private static String SPEED = "Speed";
        private static String START = "Start";
        private static String END = "End";
        private static String FAULT_TYPE = "Fault type";

        private static String MAIN = "Main";
        private static String PREFAULTFAULT = "Prefault/Fault";
        private static String RAMP = "Ramp";
        private static String SEQUENCER = "Sequencer";
        private static String CT_MAGNETIZATION = "CT Magnetization";
        private static String IMPEDANCE = "Impedance";

        /// <summary>
        /// Value shows BINARY_ON and BINARY_OFF for the raw texts "On" and "Off", and BINARY_1 and
        /// BINARY_0 for "1" and "0", on binary input and output items.
        /// </summary>
        private static String BINARY_ON = "I";
        private static String BINARY_OFF = "O";
        private static String BINARY_1 = "I";
        private static String BINARY_0 = "O";

        private static String UNIT_A = "A";
        private static String UNIT_V = "V";
        private static String UNIT_PERCENTAGE = "%";
        private static String UNIT_TIME = "ms";
        private static String UNIT_ABS_TIME = "ms";
        private static String UNIT_EVENT_TIME = "ms";
        private static String UNIT_PULSE_TIME = "s";
        private static String UNIT_MAX_DURATION = "ms";
        private static String UNIT_PER_SECOND = "/s";
        private static String UNIT_PHASE = "°";
        private static String UNIT_PHASE_RAMP = "°/s";
        private static String UNIT_FREQUENCY = "Hz";
        private static String UNIT_FREQUENCY_RAMP = "Hz/s";
        private static String UNIT_U = "V";
        private static String UNIT_I = "A";
        private static String UNIT_KNEE_VOLTAGE = "V";
        private static String UNIT_KNEE_CURRENT = "A";
        private static String UNIT_PHI = "°";
        private static String UNIT_REAL = "Ω";
        private static String UNIT_IMAGINARY = "Ω";
        private static String UNIT_R = "Ω";
        private static String UNIT_X = "Ω";
        private static String UNIT_Z = "Ω";
        private static String UNIT_S = "VA";
        private static String UNIT_P = "W";
        private static String UNIT_Q = "Var";
        private static String UNIT_IND = "ind";
        private static String UNIT_CAP = "cap";

        private static String Z = "Z";
        private static String Q = "Q";
        private static String S = "S";
        private static String P = "P";

        /// <summary>
        /// Display order for RECORD sections. PresentationItems reads entries 0 to 22 by explicit
        /// index and compares upper-cased names, so adding or removing an entry also means editing
        /// that ThenBy chain.
        /// </summary>
        private static string[] RecordSortList = new string[] { "INDEX", "NAME", "GENERATOR", "I", "I_", "I1", "I2", "I3", "I4", "U", "U_", "U1", "U2", "U3", "U4", "TIME", "ABS_TIME", "JUST_TIME", "RECORD_TIME", "MAX_DURATION", "BI", "EVENT_TYPE", "BO" };
        /// <summary>
        /// Display order for SEQUENCE and PULSE sections. Names are compared case-sensitively, and
        /// the chain reads entries 0 to 6.
        /// </summary>
        private static string[] ImpedanceSortList = new string[] { "INDEX", "REAL", "IMAGINARY", "Z", "PHI", "PULSE_TIME", "BI" };
        /// <summary>
        /// Display order for VAM sections. Names are compared case-sensitively, and the chain reads
        /// entries 0 to 9.
        /// </summary>
        private static string[] VamSortList = new string[] { "VOLTMETER", "AMPMETER", "S", "COSFI", "P", "Q", "R", "X", "Z", "PHI" };
        #endregion

        /// <summary>
        /// Load language support for the prettifier.
        /// </summary>
        public static void Localize(Localizer language)
        {
            lng = language;

            // Each call passes a field by ref, so the loaded language can overwrite the default in
            // place for every later call.
            lng.SetText("UNIT_PERCENTAGE", ref UNIT_PERCENTAGE);
            lng.SetText("UNIT_TIME", ref UNIT_TIME);
            lng.SetText("UNIT_ABS_TIME", ref UNIT_ABS_TIME);
            lng.SetText("UNIT_EVENT_TIME", ref UNIT_EVENT_TIME);
            lng.SetText("UNIT_PULSE_TIME", ref UNIT_PULSE_TIME);
            lng.SetText("UNIT_MAX_DURATION", ref UNIT_MAX_DURATION);
            lng.SetText("UNIT_PER_SECOND", ref UNIT_PER_SECOND);
            lng.SetText("UNIT_PHASE", ref UNIT_PHASE);
            lng.SetText("UNIT_PHASE_RAMP", ref UNIT_PHASE_RAMP);
            lng.SetText("UNIT_FREQUENCY", ref UNIT_FREQUENCY);
            lng.SetText("UNIT_FREQUENCY_RAMP", ref UNIT_FREQUENCY_RAMP);
            lng.SetText("UNIT_U", ref UNIT_U);
            lng.SetText("UNIT_I", ref UNIT_I);
            lng.SetText("UNIT_KNEE_VOLTAGE", ref UNIT_KNEE_VOLTAGE);
            lng.SetText("UNIT_KNEE_CURRENT", ref UNIT_KNEE_CURRENT);
            lng.SetText("UNIT_PHI", ref UNIT_PHI);
            lng.SetText("UNIT_REAL", ref UNIT_REAL);
            lng.SetText("UNIT_IMAGINARY", ref UNIT_IMAGINARY);
            lng.SetText("UNIT_R", ref UNIT_R);
            lng.SetText("UNIT_X", ref UNIT_X);
            lng.SetText("UNIT_Z", ref UNIT_Z);
            lng.SetText("UNIT_S", ref UNIT_S);
            lng.SetText("UNIT_P", ref UNIT_P);
            lng.SetText("UNIT_Q", ref UNIT_Q);
            lng.SetText("UNIT_IND", ref UNIT_IND);
            lng.SetText("UNIT_CAP", ref UNIT_CAP);
            lng.SetText("BINARY_ON", ref BINARY_ON);
            lng.SetText("BINARY_OFF", ref BINARY_OFF);
            lng.SetText("BINARY_1", ref BINARY_1);
            lng.SetText("BINARY_0", ref BINARY_0);
            lng.SetText("UNIT_A", ref UNIT_A);
            lng.SetText("UNIT_V", ref UNIT_V);
            lng.SetText("MAIN", ref MAIN);
            // PREFAULTFAULT is read under the same key as PREFAULT_FAULT at the end of this
            // method, so both get the same text; Value uses one and Name uses the other.
            lng.SetText("PREFAULT_FAULT", ref PREFAULTFAULT);
            lng.SetText("RAMP", ref RAMP);
            lng.SetText("SEQUENCER", ref SEQUENCER);
            lng.SetText("CT_MAGNETIZATION", ref CT_MAGNETIZATION);
            lng.SetText("IMPEDANCE", ref IMPEDANCE);
            lng.SetText("STD", ref STD);
            lng.SetText("TEST_NAME", ref TEST_NAME);
            lng.SetText("TEST_NUMBER", ref TEST_NUMBER);
            lng.SetText("TEST_TYPE", ref TEST_TYPE);
            lng.SetText("EXTERNAL_TIMER", ref EXTERNAL_TIMER);
            lng.SetText("TRIP_TIME", ref TRIP_TIME);
            lng.SetText("PULSE_TIME", ref PULSE_TIME);
            lng.SetText("RECORD_TIME", ref RECORD_TIME);
            lng.SetText("STATE_TIME", ref STATE_TIME);
            lng.SetText("JUST_TIME", ref JUST_TIME);
            lng.SetText("INDEX_NR", ref INDEX_NR);
            lng.SetText("INDEX", ref INDEX);
            lng.SetText("VOLTAGE", ref VOLTAGE);
            lng.SetText("CURRENT", ref CURRENT);
            lng.SetText("BI", ref BI);
            lng.SetText("R", ref R);
            lng.SetText("X", ref X);
            lng.SetText("Y", ref Y);
            lng.SetText("COS_PHI", ref COS_PHI);
            lng.SetText("PHI", ref PHI);
            lng.SetText("VOLTMETER_AMMETER", ref VOLTMETER_AMMETER);
            lng.SetText("PREFAULT_FAULT", ref PREFAULT_FAULT);
            lng.SetText("MANUAL_BINARY_SEARCH", ref MANUAL_BINARY_SEARCH);
            lng.SetText("PREFAULT", ref PREFAULT);
            lng.SetText("FAULT", ref FAULT);
            lng.SetText("SPEED", ref SPEED);
            lng.SetText("START", ref START);
            lng.SetText("END", ref END);
            lng.SetText("FAULT_TYPE", ref FAULT_TYPE);
        }

        /// <summary>
        /// Looks the string up as a localization key. It passes GetText a readable fallback: the
        /// first character upper-cased, the rest lower-cased, underscores turned into spaces. For
        /// example, "ABS_TIME" gives "Abs time".
        /// </summary>
        public static String Prettify(this String str)
        {
            // The listed strings keep their own text as the fallback. The empty string must be in
            // this list, because First() on an empty string throws InvalidOperationException. A
            // null str also fails in that branch.
            if (!(str == "" || str == "3Uo" || str == "ms" || str == "s" || str == "STD" || str == "Verwendeter Standard:"))
            {
                str = lng.GetText(str, (new String(str.First(), 1).ToUpper() + str.Substring(1).ToLower()).Replace('_', ' '));
            }
            else
            {
                str = lng.GetText(str, str);
            }

            return str;
        }

        /// <summary>
        /// Builds the display label for an item. The context argument defaults to the item. Lookups
        /// of the parent, the TEST ancestor and the index go through context, so a caller can label
        /// an item as if it stood at another place in the tree.
        /// </summary>
        public static RefRead<String> Name(this BulkItem item, String emptyName = null, BulkItem context = null)
        {
            if (context == null)
            {
                context = item;
            }

            // Fixed label table. Cases that return null, such as NAME outside a TEST parent, fall
            // through to the generic handling below. TIME under a TIMER parent reads as the
            // external timer; everywhere else it reads as the trip time. For STATE, a PR_F test
            // labels index 0 as prefault and index 1 as fault. A RAMP test labels index 1 as the
            // end, and labels index 0 as the speed when every generator section holds only NAME
            // and *_RAMP items, otherwise as the start.
            String knownName = SwitchValue<String>.On<String>(item.Name)
                .Case("STD", () => STD)
                .Case("NAME", () => context.Parent.Name == "TEST" ? TEST_NAME : null)
                .Case("NR", () => context.Parent.Name == "TEST" ? TEST_NUMBER : null)
                .Case("INSTRUMENT", () => context.Parent.Name == "TEST" ? TEST_TYPE : null)
                .Case("TIME", () => SwitchValue<String>.On<String>(context.Parent.Name)
                    .Case("TIMER", () => EXTERNAL_TIMER)
                    .Default(() => TRIP_TIME))
                .Case("ABS_TIME", () => RECORD_TIME)
                .Case("JUST_TIME", () => JUST_TIME)
                .Case("PULSE_TIME", () => PULSE_TIME)
                .Case("EVENT_TIME", () => STATE_TIME)
                .Case("INDEX", () => INDEX_NR)
                .Case("U", () => VOLTAGE)
                .Case("I", () => CURRENT)
                .Case("SOURCE", () => BI)
                .Case("REAL", () => R)
                .Case("IMAGINARY", () => X)
                .Case("COSFI", () => COS_PHI)
                .Case("PHI", () => PHI)
                .Case("VAM", () => VOLTMETER_AMMETER)
                .Case("VOLTMETER", () => VOLTAGE)
                .Case("AMPMETER", () => CURRENT)
                .Case("SEQUENCE", () => PREFAULT_FAULT)
                .Case("PULSE", () => MANUAL_BINARY_SEARCH)
                .Case("STATE", () => SwitchValue<String>.On((String)context.Ancestor("TEST")["INSTRUMENT"])
                    .Case("PR_F", () => SwitchValue<String>.On(context.Index)
                        .Case(0, () => PREFAULT)
                        .Case(1, () => FAULT)
                        .Default())
                    .Case("RAMP", () => SwitchValue<String>.On(context.Index)
                        .Case(0, () => item["GENERATORS"].All(generatorSection => generatorSection.All(subItem => subItem.Name == "NAME" || subItem.Name.EndsWith("_RAMP"))) ? SPEED : START)
                        .Case(1, () => END)
                        .Default())
                    .Default(() => (String)null))
                .Case("FAULTTYPE", () => FAULT_TYPE)
                .Default(() => (String)null); // Unknown name

            // A known label is fixed text, so it is wrapped without any binding.
            if (knownName != null)
            {
                return new RefRead<String>(knownName);
            }

            // Fallback label: the item's own name passed through Prettify. It is called right away
            // when no emptyName is given, to build the text for unnamed items.
            Func<string> fallbackName = () => Prettify(item.Name);
            Func<String, String> intercept = InterceptStringEmptyUnnamed((emptyName == null ? fallbackName() : emptyName));
            // Label used for data items, and for sections that have neither dynamic children nor a
            // naming child; the callback passes the item's "Name" property to Binder.Bind.
            RefRead<String> defaultRefRead = new RefRead<String>(fallbackName, raise => Binder.Bind(item, "Name", raise), intercept);

            // Chooses the label by runtime type. Data gets the default. A section first tries its
            // dynamic sub-items, then a naming sub-item, then the default.
            return SwitchType<RefRead<String>>.On(item)

                .Case<BulkData>(data => defaultRefRead)

                .Case<BulkSection>(section =>
                {
                    // Anchored with ^ and $, so a sub-item name must consist only of the BulkItem
                    // dynamic text pattern followed by the dynamic number pattern.
                    Regex dynamicRegex = new Regex("^" + BulkItem.RegexStringDynamicText + BulkItem.RegexStringDynamicNumber + "$");
                    List<BulkItem> dynamicSubItemList = section.Where(dynamicSubItem => dynamicRegex.IsMatch(dynamicSubItem.Name))
                        .ToList();

                    if (dynamicSubItemList.Any())
                    {
                        // The label joins the values of the matching sub-items with "-", skipping
                        // empty values. The callback passes "ItemList" to Binder.Bind, tying the
                        // label to the section's child list rather than to any single value.
                        return new RefRead<String>(() => dynamicSubItemList
                            .Select(dynamicTextSubItem => dynamicTextSubItem.Value)
                            .JoinNonEmpty("-"), raise => Binder.Bind(section, "ItemList", raise), intercept);
                    }

                    // Takes the first sub-item that exists, in the order NAME, NR, ID; once one is
                    // found, the aggregate keeps returning it. For example, a section that has
                    // both NR and ID is named by NR.
                    BulkItem namingSubItem = new[] { "NAME", "NR", "ID" }
                        .Aggregate((BulkItem)null, (aggregateSubItem, name) =>
                        {
                            if (aggregateSubItem != null)
                            {
                                return aggregateSubItem;
                            }

                            return section.Exists(name) ? section[name] : null;
                        });

                    // When a naming sub-item exists, the label is bound to that sub-item's Value
                    // rather than to the section's name.
                    return namingSubItem != null ? new RefRead<String>(namingSubItem, "Value", intercept) : defaultRefRead;
                })

                .Default();
        }

        /// <summary>
        /// Builds the display value for an item. Like Name, context defaults to the item, and it
        /// supplies the full name used to pick number formatting.
        /// </summary>
        public static RefRead<String> Value(this BulkItem item, BulkItem context = null)
        {
            if (context == null)
            {
                context = item;
            }

            // Maps the instrument codes of an INSTRUMENT item to localized test-type labels; any
            // other name or code yields null and is handled by type below.
            String knownValue = SwitchValue<string>.On(item.Name)
                .Case("INSTRUMENT", () => SwitchValue<string>.On(item.Value)
                    .Case("MAIN", () => MAIN)
                    .Case("PR_F", () => PREFAULTFAULT)
                    .Case("RAMP", () => RAMP)
                    .Case("SEQR", () => SEQUENCER)
                    .Case("CT_M", () => CT_MAGNETIZATION)
                    .Case("IMPE", () => IMPEDANCE)
                    .Default(() => (String)null))
                .Default(() => (String)null);

            if (knownValue != null)
            {
                return new RefRead<String>(knownValue);
            }

            // For data, the text is the formatted value and its unit joined by a space, skipping
            // empty parts. Values at the listed measurement paths are parsed as Double and shown
            // with 3 significant digits. BI_1 to BI_4 and BO map On, Off, 1 and 0 to the binary
            // symbols and show any other text raw. Every other value goes through JustGetText,
            // with the raw text as the fallback.
            return SwitchType<RefRead<String>>.On(item)

                .Case<BulkData>(data => new RefRead<String>(() => new[] { new[] { "TESTFILE.TEST.RESULT.RECORD.KNEE_VOLTAGE", "TESTFILE.TEST.RESULT.RECORD.KNEE_CURRENT", "TESTFILE.TEST.RESULT.RECORD.SAMPLES.S.U", "TESTFILE.TEST.RESULT.RECORD.SAMPLES.S.I", "TESTFILE.TEST.RESULT.SEQUENCE.TIME", "TESTFILE.TEST.RESULT.PULSE.TIME", "TESTFILE.TEST.RESULT.SEQUENCE.ZL.REAL", "TESTFILE.TEST.RESULT.SEQUENCE.ZL.IMAGINARY", "TESTFILE.TEST.RESULT.PULSE.ZL.REAL", "TESTFILE.TEST.RESULT.PULSE.ZL.IMAGINARY" }.Contains(context.NameFull) ? data.Get<Double>().ToStringWithSignificantDigits(3) :
                            new[] { "BI_1", "BI_2", "BI_3", "BI_4", "BO" }.Contains(context.Name.ToUpper()) ? SwitchValue<string>.On(data.Get<string>())
                                .Case("On", () => BINARY_ON)
                                .Case("Off", () => BINARY_OFF)
                                .Case("1", () => BINARY_1)
                                .Case("0", () => BINARY_0)
                                .Default(() => data.Get<string>()) :
                                lng.JustGetText(data.Get<string>(), data.Get<string>()), Unit(data) }.JoinNonEmpty(" "),
                    raise => Binder.Bind(data, "Value", raise)))

                .Case<BulkSection>(section => SwitchValue<RefRead<String>>.On(section.Name)

                    .Case("GENERATOR", () => new RefRead<String>(() => section.Where(data => data.Name != "NAME").Select(data => Value(data).Value).Join("\n"), raise =>
                        Binder.Bind(section, "ItemList", raise)))

                    .Case("COMPONENTS", () => new RefRead<String>(() => section.All("COMPONENT").Select(componentSection => componentSection.Select(data => Value(data).Value).Join(": ")).Join("\n"), raise =>
                        Binder.Bind(section, "ItemList", raise)))

                    .Case("VOLTMETER", () => new RefRead<string>(section.Exists((String)section["TYPE"]) ? (String)section[(String)section["TYPE"]] + " " + UNIT_V + " " + (String)section["TYPE"] + (section.Exists("FREQUENCY") ? " " + (String)section["FREQUENCY"] + UNIT_FREQUENCY : "") : ""))

                    .Case("AMPMETER", () => new RefRead<string>(section.Exists((String)section["TYPE"]) ? (String)section[(String)section["TYPE"]] + " " + UNIT_A + " " + (String)section["TYPE"] + (section.Exists("FREQUENCY") ? " " + (String)section["FREQUENCY"] + UNIT_FREQUENCY : "") : ""))

                    .Default(() => new RefRead<String>(() => Prettify(item.Name), raise => Binder.Bind(item, "Name", raise)))
                )

                .Default();
        }

        /// <summary>
        /// Returns the unit suffix for an item, or "" when there is none. With value set to true,
        /// the unit is read from the item's Value instead of its Name.
        /// </summary>
        public static String Unit(BulkItem item, Boolean value = false, BulkItem context = null)
        {
            if (context == null)
            {
                context = item;
            }

            // Group 1 drops trailing digits, so "U1" and "U2" both resolve to "U". A name with
            // lower-case letters does not match, giving an empty group and no unit.
            Regex unitValueRegex = new Regex("^([A-Z_]+)[0-9]*$");

            // AMPLITUDE takes its unit from the value of the parent's NAME item. For example, a
            // generator named "I1" gives "A", and the ramp variant gives "A/s". COSFI reads the
            // sign of the sibling Q: positive gives the inductive suffix, negative the capacitive
            // one, and zero none.
            String unit = SwitchValue<String>.On<String>(unitValueRegex.Match(value ? item.Value : item.Name).Groups[1].Value)
                .Case("PERCENTAGE", () => UNIT_PERCENTAGE)
                .Case("TIME", () => UNIT_TIME)
                .Case("ABS_TIME", () => UNIT_ABS_TIME)
                .Case("JUST_TIME", () => UNIT_ABS_TIME)
                .Case("EVENT_TIME", () => UNIT_EVENT_TIME)
                .Case("PULSE_TIME", () => UNIT_PULSE_TIME)
                .Case("MAX_DURATION", () => UNIT_MAX_DURATION)
                .Case("AMPLITUDE", () => Unit(context.Parent["NAME"], true))
                .Case("AMPLITUDE_RAMP", () => Unit(context.Parent["NAME"], true) + UNIT_PER_SECOND)
                .Case("PHASE", () => UNIT_PHASE)
                .Case("PHASE_RAMP", () => UNIT_PHASE_RAMP)
                .Case("FREQUENCY", () => UNIT_FREQUENCY)
                .Case("FREQUENCY_RAMP", () => UNIT_FREQUENCY_RAMP)
                .Case("U", () => UNIT_V)
                .Case("I", () => UNIT_A)
                .Case("KNEE_VOLTAGE", () => UNIT_KNEE_VOLTAGE)
                .Case("KNEE_CURRENT", () => UNIT_KNEE_CURRENT)
                .Case("PHI", () => UNIT_PHI)
                .Case("COSFI", () => (context.Parent["Q"].Get<Double>() > 0
                    ? UNIT_IND
                    : context.Parent["Q"].Get<Double>() < 0
                        ? UNIT_CAP
                        : ""))
                .Case("REAL", () => UNIT_REAL)
                .Case("IMAGINARY", () => UNIT_IMAGINARY)
                .Case("R", () => UNIT_R)
                .Case("X", () => UNIT_X)
                .Case("Z", () => UNIT_Z)
                .Case("S", () => UNIT_S)
                .Case("P", () => UNIT_P)
                .Case("Q", () => UNIT_Q)
                .Default(() => "");

            // No unit is added when the value already ends with one, contains a line break, or is
            // "-". Because && binds tighter than ||, the unit != "" guard covers only the first
            // test; it matters because every string ends with "". Any exception raised while
            // testing the value is swallowed, and the unit computed above is returned.
            try
            {
                if (unit != "" && item.Value.EndsWith(unit) || item.Value.EndsWith(UNIT_A) || item.Value.EndsWith(UNIT_V) ||
                    item.Value.EndsWith(UNIT_PHASE) || item.Value.EndsWith(UNIT_FREQUENCY) || item.Value.EndsWith(UNIT_PER_SECOND) ||
                    item.Value.Contains("\n") || item.Value == "-" || item.Value.EndsWith(" %"))
                {
                    unit = "";
                }
            }
            catch (Exception)
            {
            }

            return unit;
        }

        /// <summary>
        /// Lists the items to show for an item. Data yields only itself, and sections not named
        /// below yield their children unchanged.
        /// </summary>
        public static IList<BulkItem> PresentationItems(this BulkItem item)
        {
            return SwitchType<IEnumerable<BulkItem>>.On(item)

                .Case<BulkData>(data => new[] { data })

                .Case<BulkSection>(section => SwitchValue<IEnumerable<BulkItem>>.On(section.Name)

                    .Case("RECORD", () => new IEnumerable<BulkItem>[] { section.OfType<BulkData>(),
                         section.Exists("GENERATORS") ?
                            section["GENERATORS"].Where(generatorSection => generatorSection.Ancestor("RESULT").All("RECORD").Count() == 1 ||
                                generatorSection.Ancestor("RESULT").All("RECORD").Any(recordSection => recordSection != generatorSection.Ancestor("RECORD") &&
                                recordSection["GENERATORS"].Any(siblingGeneratorSection => siblingGeneratorSection["NAME"].Value == generatorSection["NAME"].Value &&
                                    Value(siblingGeneratorSection).Value != Value(generatorSection).Value))) :
                            Enumerable.Empty<BulkItem>()
                        }.Flatten().OrderBy(i => i.Name.ToUpper().Equals(RecordSortList[0]) ? 1 : 2)
                        .ThenBy(i => i.Name.ToUpper().Equals(RecordSortList[1]) ? 1 : 2)
                        .ThenBy(i => i.Name.ToUpper().Equals(RecordSortList[2]) ? 1 : 2)
                        .ThenBy(i => i.Name.ToUpper().Equals(RecordSortList[3]) ? 1 : 2)
                        .ThenBy(i => i.Name.ToUpper().Equals(RecordSortList[4]) ? 1 : 2)
                        .ThenBy(i => i.Name.ToUpper().Equals(RecordSortList[5]) ? 1 : 2)
                        .ThenBy(i => i.Name.ToUpper().Equals(RecordSortList[6]) ? 1 : 2)
                        .ThenBy(i => i.Name.ToUpper().Equals(RecordSortList[7]) ? 1 : 2)
                        .ThenBy(i => i.Name.ToUpper().Equals(RecordSortList[8]) ? 1 : 2)
                        .ThenBy(i => i.Name.ToUpper().Equals(RecordSortList[9]) ? 1 : 2)
                        .ThenBy(i => i.Name.ToUpper().Equals(RecordSortList[10]) ? 1 : 2)
                        .ThenBy(i => i.Name.ToUpper().Equals(RecordSortList[11]) ? 1 : 2)
                        .ThenBy(i => i.Name.ToUpper().Equals(RecordSortList[12]) ? 1 : 2)
                        .ThenBy(i => i.Name.ToUpper().Equals(RecordSortList[13]) ? 1 : 2)
                        .ThenBy(i => i.Name.ToUpper().Equals(RecordSortList[14]) ? 1 : 2)
                        .ThenBy(i => i.Name.ToUpper().Equals(RecordSortList[15]) ? 1 : 2)
                        .ThenBy(i => i.Name.ToUpper().Equals(RecordSortList[16]) ? 1 : 2)
                        .ThenBy(i => i.Name.ToUpper().Equals(RecordSortList[17]) ? 1 : 2)
                        .ThenBy(i => i.Name.ToUpper().Equals(RecordSortList[18]) ? 1 : 2)
                        .ThenBy(i => i.Name.ToUpper().Equals(RecordSortList[19]) ? 1 : 2)
                        .ThenBy(i => i.Name.ToUpper().Equals(RecordSortList[20]) ? 1 : 2)
                        .ThenBy(i => i.Name.ToUpper().Equals(RecordSortList[21]) ? 1 : 2)
                        .ThenBy(i => i.Name.ToUpper().Equals(RecordSortList[22]) ? 1 : 2)
                        .ThenBy(i => i.Name))

                    .Case("SEQUENCE", () => new BulkItem[][] { section.OfType<BulkData>().Where(subItem => subItem.Name != "FAULTTYPE").ToArray(),
                        new[] { section["ZL"]["REAL"], section["ZL"]["IMAGINARY"], section["ZL"]["Z"], section["ZL"]["PHI"] }
                        }.Flatten().OrderBy(i => i.Name.Equals(ImpedanceSortList[0]) ? 1 : 2)
                        .ThenBy(i => i.Name.Equals(ImpedanceSortList[1]) ? 1 : 2)
                        .ThenBy(i => i.Name.Equals(ImpedanceSortList[2]) ? 1 : 2)
                        .ThenBy(i => i.Name.Equals(ImpedanceSortList[3]) ? 1 : 2)
                        .ThenBy(i => i.Name.Equals(ImpedanceSortList[4]) ? 1 : 2)
                        .ThenBy(i => i.Name.Equals(ImpedanceSortList[5]) ? 1 : 2)
                        .ThenBy(i => i.Name.Equals(ImpedanceSortList[6]) ? 1 : 2))

                    .Case("PULSE", () => new BulkItem[][] { section.OfType<BulkData>().Where(subItem => subItem.Name != "FAULTTYPE").ToArray(),
                        new[] { section["ZL"]["REAL"], section["ZL"]["IMAGINARY"], section["ZL"]["Z"], section["ZL"]["PHI"] }
                        }.Flatten().OrderBy(i => i.Name.Equals(ImpedanceSortList[0]) ? 1 : 2)
                        .ThenBy(i => i.Name.Equals(ImpedanceSortList[1]) ? 1 : 2)
                        .ThenBy(i => i.Name.Equals(ImpedanceSortList[2]) ? 1 : 2)
                        .ThenBy(i => i.Name.Equals(ImpedanceSortList[3]) ? 1 : 2)
                        .ThenBy(i => i.Name.Equals(ImpedanceSortList[4]) ? 1 : 2)
                        .ThenBy(i => i.Name.Equals(ImpedanceSortList[5]) ? 1 : 2)
                        .ThenBy(i => i.Name.Equals(ImpedanceSortList[6]) ? 1 : 2))

                    .Case("VAM", () => new IEnumerable<BulkItem>[] { section.OfType<BulkSection>().Where(subSection => subSection.Exists((String)subSection["TYPE"])).Cast<BulkItem>(),
                        section.OfType<BulkData>() }.Flatten().OrderBy(i => i.Name.Equals(VamSortList[0]) ? 1 : 2)
                        .ThenBy(i => i.Name.Equals(VamSortList[1]) ? 1 : 2)
                        .ThenBy(i => i.Name.Equals(VamSortList[2]) ? 1 : 2)
                        .ThenBy(i => i.Name.Equals(VamSortList[3]) ? 1 : 2)
                        .ThenBy(i => i.Name.Equals(VamSortList[4]) ? 1 : 2)
                        .ThenBy(i => i.Name.Equals(VamSortList[5]) ? 1 : 2)
                        .ThenBy(i => i.Name.Equals(VamSortList[6]) ? 1 : 2)
                        .ThenBy(i => i.Name.Equals(VamSortList[7]) ? 1 : 2)
                        .ThenBy(i => i.Name.Equals(VamSortList[8]) ? 1 : 2)
                        .ThenBy(i => i.Name.Equals(VamSortList[9]) ? 1 : 2))

                    .Default(() => section))

                .Default()
            .ToList();
        }

        /// <summary>
        /// Wraps the name as "(Unnamed_" + name + ")" and runs it through Prettify before passing
        /// it to InterceptStringEmpty. For a name "Abs time", the fallback text handed to GetText
        /// is "(unnamed abs time)", because Prettify lower-cases everything after the first
        /// character.
        /// </summary>
        public static Func<String, String> InterceptStringEmptyUnnamed(String name)
        {
            return RefRead<String>.InterceptStringEmpty(Prettify("(Unnamed_" + name + ")"));
        }
    }
}
