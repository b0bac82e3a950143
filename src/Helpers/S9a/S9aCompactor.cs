/*
 * Turns S9a test result trees (BulkItem) into flat report tables, and drops columns whose values
 * never change or say nothing. Event tables are dispatched on the instrument prefix to a
 * per-instrument builder, which fills TableRow dictionaries (column key to display text) from the
 * SETTINGS, RESULT, EVENT_RESULT and MACHINE_CONFIG sections. CompactTable then pads missing cells
 * with "-", carries values down, trims constant columns and merges each generator's fields into
 * one cell. rows2bulkitems last turns every row into a ROW_n section with a fixed column order.
 * Settings tables for MAIN, RAMP, SEQR and PR_F build their rows directly and merge generators per
 * row, while the impedance and flat settings tables emit NAME/VALUE sections. Generator component
 * percentages are shown only when some component differs from its default, and the Clone helpers
 * give deep copies so source items are not changed.
 */
using Dalleno.Bulk;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
namespace Dalleno.Helpers.S9a
{
    /// <summary>
    /// This class is a helper class for the S9a report generator. The reason for
    /// its existence is that the S9a viewer needs a lot of logic for removing
    /// unnecessary items from the results in order to avoid cluttering up the reports.
    /// </summary>
    public static class S9aCompactor
    {
        #region Public methods

        /// <summary>
        /// Compacts the event tables from S9a test objects
        /// This method removes duplicate columns as well as
        /// checks for the type of table that's passed and handles
        /// them accordingly
        /// </summary>
        /// <param name="test"></param>
        /// <returns></returns>
        public static IList<BulkItem> CreateEventTable(BulkItem test)
        {
            // When true, CompactTable skips its fill-down step and CombineGenerators keeps "-"
            // values. Only the MAIN branch sets it, and the same flag is passed to rows2bulkitems.
            bool idmt = false;
            // Headers listed here survive CompactTable's constant-column trimming even when every
            // row holds the same value.
            List<string> whitelist = new List<string>();
            List<TableRow> rows;
            // Dispatch uses the first four characters of INSTRUMENT, so a value shorter than four
            // characters throws ArgumentOutOfRangeException. CT_M and unknown prefixes start from
            // an empty row list, which CompactTable returns empty.
            switch (test["INSTRUMENT"].Value.Substring(0, 4))
            {
                case "SEQR":
                    rows = createSEQRtable(test);
                    // With expert mode OFF, BI is whitelisted. A BI column reading "1" in every
                    // row is then still shown instead of being trimmed away as constant.
                    if (test["MACHINE_CONFIG"]["EXPERTMODE"].Value == "OFF") whitelist.Add("BI");
                    break;
                case "PR_F":
                    rows = createPR_Ftable(test);
                    break;
                case "MAIN":
                    rows = createMAINtable(test);
                    // MAIN rows keep their own "-" generator values and are not carried down from
                    // the previous row.
                    idmt = true;
                    break;
                case "RAMP":
                    rows = createRAMPtable(test);
                    break;
                case "CT_M":
                default:
                    rows = new List<TableRow>();
                    break;
            }

            // Compaction has to run before conversion. It pads every row to the same header set,
            // trims constant columns and merges the per-field GENERATOR_* cells into one cell per
            // generator, which rows2bulkitems then orders.
            rows = CompactTable(rows, whitelist, idmt);

            return rows2bulkitems(rows, idmt);
        }


        /// <summary>
        /// RAMP event tables never get rows here, so CreateEventTable returns an empty list for
        /// RAMP instruments.
        /// </summary>
        static List<TableRow> createRAMPtable(BulkItem test)
        {
            return new List<TableRow>();
        }

        /// <summary>
        /// Creates an event table that was formerly known as a main table
        /// with the mode ON+TIME
        /// </summary>
        /// <param name="test">Test bulk item to extract the table from</param>
        /// <returns>List of table rows with the event information of the object</returns>
        static List<TableRow> createMAINtable(BulkItem test)
        {
            // Each of the three lists stays empty when its section is missing. Only the
            // single-result HOLD branch reads states.
            List<BulkItem> states = new List<BulkItem>();
            // Each list stays empty when its section or first entry is missing.
            if (test.Exists("SETTINGS", 0) && test["SETTINGS"].Exists("STATE", 0))
                states = test["SETTINGS"].All("STATE");
            List<BulkItem> results = new List<BulkItem>();
            if (test.Exists("RESULT", 0) && test["RESULT"].Exists("RECORD", 0))
                results = test["RESULT"].All("RECORD");
            List<BulkItem> eventresults = new List<BulkItem>();
            if (test.Exists("EVENT_RESULT", 0) && test["EVENT_RESULT"].Exists("EVENT_RECORD", 0))
                eventresults = test["EVENT_RESULT"].All("EVENT_RECORD");
            List<TableRow> s9atable = new List<TableRow>();
            // Branches are tried in this order: HOLD with several results, HOLD with one result,
            // ONTIME_HOLD with any results, then expert mode ON, and otherwise the default TIME/BI
            // table. SETTINGS MODE is read here without an existence check.
            if (test["SETTINGS"]["MODE"].Value == "HOLD" && results.Count > 1)
            {
                //=============================================================================================================
                int index = 1;
                // Each result becomes a row numbered from 1 with its BI, OFF_DELAY, BO, NAME and
                // generator fields, components included.
                foreach (BulkItem result in results)
                {
                    TableRow row = new TableRow();
                    row.Set("INDEX", index++);
                    AddState2Row(row, result);
                    s9atable.Add(row);
                }
                // Ratio rows are collected apart and inserted afterwards, so that the positions
                // used while pairing rows stay fixed.
                List<TableRow> stateDifferences = new List<TableRow>();
                index = 1;
                // Pairs rows (0,1), (2,3) and so on by visiting odd positions. With an odd number
                // of results the last row has no ratio row; with three results, for example, only
                // one ratio row, "2/1", is made.
                for (; index < s9atable.Count; index += 2)
                {
                    TableRow row = new TableRow();
                    // The index reads later over earlier, e.g. "2/1" for the first pair. The slash
                    // is what CompactTable uses to keep ratio rows out of fill-down.
                    row.Set("INDEX", (index + 1).ToString() + "/" + (index).ToString());
                    foreach (KeyValuePair<string, string> cell in s9atable[index].Cells)
                    {
                        try
                        {
                            if (cell.Key.StartsWith("GENERATOR_I") || cell.Key.StartsWith("GENERATOR_U"))
                            {
                                // Only the text before the first space is parsed, so "2.000 A"
                                // gives 2.0. If the earlier row lacks the key, or the text is not
                                // a number, the exception is swallowed below and the cell is left
                                // out.
                                double first = double.Parse(s9atable[index - 1].Cells[cell.Key].Split(' ')[0], CultureInfo.InvariantCulture);
                                double second = double.Parse(s9atable[index].Cells[cell.Key].Split(' ')[0], CultureInfo.InvariantCulture);
                                // A ratio is written only when both values are nonzero and differ.
                                // For example, 2.0 then 3.0 gives 100*3/2 = "150.00 %", while
                                // equal values leave the cell absent, and CompactTable later pads
                                // that cell with "-".
                                if (Math.Abs(first) > 0 && Math.Abs(second) > 0 && second != first)
                                    row.Set(cell.Key, (100 * second / first).ToString("0.00") + " %");
                            }
                        }
                        catch (Exception)
                        {
                            //noop
                        }
                    }
                    stateDifferences.Add(row);
                }
                // Each pair's ratio row goes directly after that pair. Every insert shifts later
                // rows by one, so the positions are 2, 5, 8…, giving the order row1, row2, ratio,
                // row3, row4, ratio.
                index = 2;
                foreach(TableRow row in stateDifferences)
                {
                    s9atable.Insert(index, row);
                    index += 3;
                }
                //=============================================================================================================

            }
            else if (test["SETTINGS"]["MODE"].Value == "HOLD" && results.Count == 1)
            {
                //=============================================================================================================
                TableRow row = new TableRow();
                // Needs at least one state, because states[0] is read. Only generator fields whose
                // result value differs from the first state are added.
                AddDiffState2Row(row, results[0], states[0]);
                // If nothing differs, the result's full state is shown, so the row is not empty.
                if (row.Cells.Count == 0)
                    AddState2Row(row, results[0]);
                s9atable.Add(row);
                //=============================================================================================================
            }
            else if (test["SETTINGS"]["MODE"].Value == "ONTIME_HOLD" && results.Count > 0)
            {
                //=============================================================================================================
                //Every row has the same headers and should be viewed in its own row
                int index = 1;
                foreach (BulkItem result in results)
                {
                    TableRow row = new TableRow();
                    row.Set("INDEX", index++);
                    // ONTIME_HOLD rows carry TIME as JUST_TIME, BI and plain generator fields,
                    // without components.
                    AddMain2Row(row, result);
                    s9atable.Add(row);
                }
                //=============================================================================================================
            }
            else if (test["MACHINE_CONFIG"]["EXPERTMODE"].Value == "ON")
            {
                //=============================================================================================================
                int time = 0; //For saving the absolute time between each event result
                // Names are given only to events of the first two event records. ON+TIME uses
                // "On"/"Off delay", OFF+TIME uses "On"/"Off", and any other mode leaves NAME
                // unset.
                string[] eventnames = new string[2] {"On", "Off delay"};
                string[] eventnames2 = new string[2] {"On", "Off"};
                // statei counts event records, not single events, so every event in the first
                // record gets the first name.
                int statei = 0;
                int index = 1;
                foreach (BulkItem eventresult in eventresults)
                {
                    foreach(BulkItem be in eventresult["BI_EVENTS"].All("BI_EVENT"))
                    {
                        TableRow row = new TableRow();
                        row.Set("INDEX", index++);
                        if (statei < 2 && test.Exists("SETTINGS") && test["SETTINGS"].Exists("MODE"))
                        {
                            if (test["SETTINGS"]["MODE"].Value == "ON+TIME")
                                row.Set("NAME", eventnames[statei]);
                            else if (test["SETTINGS"]["MODE"].Value == "OFF+TIME")
                                row.Set("NAME", eventnames2[statei]);
                        }
                        // EVENT_TIME must be integer text, or int.Parse throws and the whole table
                        // fails.
                        int curTime = int.Parse(be["EVENT_TIME"].Value);
                        // ABS_TIME is the running total plus this event's time. For example, a
                        // Trip at 30 gives 30 and moves the total to 30; a later non-Trip event at
                        // 50 then shows 80 but leaves the total at 30.
                        row.Set("ABS_TIME", time + curTime);
                        row.TrySet(be, "EVENT_TIME");
                        row.TrySet(be, "EVENT_TYPE");
                        // Only the exact strings Trip and Timeout advance the running total.
                        if (be["EVENT_TYPE"].Value == "Trip" || be["EVENT_TYPE"].Value == "Timeout")
                            time += curTime;
                        // Adds BI_1, BI_2… from the event's comma-separated STATUS.
                        AddStatuses2Row(row, be);
                        s9atable.Add(row);
                    }
                    statei++;
                }
                //=============================================================================================================
            }
            else
            {
                //Default table
                //=============================================================================================================
                foreach (BulkItem result in results)
                {
                    // Default rows hold only the result's TIME and BI when present, so results
                    // without either give rows that CompactTable may reduce to nothing.
                    TableRow row = new TableRow();
                    row.TrySet(result, "TIME");
                    row.TrySet(result, "BI");
                    s9atable.Add(row);
                }
                //=============================================================================================================
            }

            return s9atable;
        }
        #endregion

        #region S9a BulkItem tables

        /// <summary>
        /// Creates a list of generator bulkitems with the removal of unused headers
        /// for S9a
        /// </summary>
        /// <param name="generators">List of generators in bulk items</param>
        /// <returns>List of generator bulk items cleaned for unused headers</returns>
        public static List<BulkItem> CreateGeneratorTable(List<BulkItem> generators)
        {
            // Returns one new section per input item, holding deep copies of its children, so the
            // input list is never changed.
            List<BulkItem> tableStates = new List<BulkItem>();
            bool includeComp = false;
            // First pass: one non-default COMPONENTS child anywhere turns components on for every
            // item, and both loops stop at the first match.
            foreach (BulkItem state in generators)
            {
                foreach (BulkItem generator in state)
                {
                    if (generator.Name == "COMPONENTS")
                    {
                        // Default here means the first three COMPONENT entries read exactly "100",
                        // "0" and "0". Text such as "100.0" counts as different, and fewer than
                        // three COMPONENT entries are read without a guard.
                        if (generator["COMPONENT", 0]["PERCENTAGE"].Value != "100" ||
                            generator["COMPONENT", 1]["PERCENTAGE"].Value != "0" ||
                            generator["COMPONENT", 2]["PERCENTAGE"].Value != "0")
                        {
                            includeComp = true;
                            break;
                        }
                    }
                }
                if (includeComp)
                    break;
            }
            // Second pass copies every non-COMPONENTS child, and COMPONENTS children only when the
            // first pass found a difference.
            foreach (BulkItem state in generators)
            {
                BulkSection bs = new BulkSection(state.Name);
                foreach (BulkItem generator in state)
                {
                    if (generator.Name != "COMPONENTS")
                    {
                        bs.Add(Clone(generator));
                    }
                    else if (includeComp)
                    {
                         bs.Add(Clone(generator));
                    }
                }
                tableStates.Add(bs);
            }

            return tableStates;
        }

        /// <summary>
        /// Checks if any component differs from the default
        /// The default means that all generator lines with an 1 in their NR
        /// will have a setting of 100 and those with 3 or 5 will have a setting of 0
        /// </summary>
        /// <param name="states"></param>
        /// <returns>True if some component is not set as default</returns>
        static bool IsCompNonDefault(IList<BulkItem> states)
        {
            // Walks states, then GENERATORS, GENERATOR, COMPONENTS and COMPONENT, and returns on
            // the first deviation. An empty list, or states without generators, returns false.
            foreach (BulkItem item in states)
            {
                if (item.Exists("GENERATORS"))
                {
                    foreach (BulkItem g in item["GENERATORS"].All("GENERATOR"))
                    {
                        if (g.Exists("COMPONENTS") && g["COMPONENTS"].Exists("COMPONENT", 0))
                        {
                            foreach (BulkItem c in g["COMPONENTS"].All("COMPONENT"))
                            {
                                // Component NR 1 must read exactly "100", and NR 3 or 5 must read
                                // exactly "0". Other NR values are never checked.
                                string nr = c["NR"].Value;
                                if (nr == "1" && c["PERCENTAGE"].Value != "100")
                                    return true;
                                else if ((nr == "3" || nr == "5") && c["PERCENTAGE"].Value != "0")
                                    return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Setting names skipped by CreateFlatSettingsTable, both at SETTINGS level and one level
        /// down.
        /// </summary>
        static string[] FlatSettingsBlacklist = { "BI_SETTINGS" };

        /// <summary>
        /// Creates a settings table in CMCU format for the MAIN module
        /// </summary>
        /// <param name="test">Test module of the MAIN module</param>
        /// <returns>Settings table in CMCU format</returns>
        public static IList<BulkItem> CreateMAINSettingsTable(BulkItem test, bool idmt = true)
        {
            List<TableRow> table = new List<TableRow>();
            TableRow row = new TableRow();
            // Components are considered only in expert mode; otherwise they are never shown in
            // this table.
            bool expertmode = (test["MACHINE_CONFIG"]["EXPERTMODE"].Value == "ON");
            bool includecomp;
            if (expertmode)
                includecomp = IsCompNonDefault(test["SETTINGS"].All("STATE"));
            else
                includecomp = false; //default value
            int i = 1;
            // Result generators, when present, take priority over the settings state. Each child
            // item of RESULT then becomes a numbered row.
            if (test["RESULT"].Exists("RECORD", 0) && test["RESULT"]["RECORD", 0].Exists("GENERATORS"))
            {
                foreach (BulkItem state in test["RESULT"])
                {
                    row = new TableRow();
                    row.Set("INDEX", i++);
                    AddGenerators2Row(row, state, includecomp);
                    // Generators are merged here per row, so CompactTable later sees keys such as
                    // "I1" instead of GENERATOR_I1_AMPLITUDE and trims those merged columns when
                    // they are identical in every row.
                    CombineGenerators(row, idmt);
                    table.Add(row);
                }
            }
            else
            {
                // With no result generators, a single row is built from the first SETTINGS state.
                // This row gets no INDEX unless the ON+TIME branch below adds one.
                AddGenerators2Row(row, test["SETTINGS"]["STATE", 0], includecomp);
                CombineGenerators(row, idmt);
                // ON+TIME in expert mode splits into two rows. The first is "ON" with MAX_DURATION
                // "-"; the second is a copy named "Off delay", whose MAX_DURATION comes from the
                // state's OFF_DELAY when present and otherwise keeps "-".
                if ((test["SETTINGS"]["MODE"].Value == "ON+TIME" & expertmode))
                {
                    row.Set("NAME", "ON");
                    row.Set("MAX_DURATION", "-");
                    row.Set("INDEX", 1);
                    table.Add(row);
                    // The copy is needed because row was already added to the table, and setting
                    // cells on the same object would change the first row too.
                    row = row.Clone();
                    row.Set("NAME", "Off delay");
                    row.TrySet(test["SETTINGS"]["STATE", 0], "OFF_DELAY", "MAX_DURATION");
                    row.Set("INDEX", 2);
                    table.Add(row);
                }
                else
                    table.Add(row);
            }
            // No CompactTable call is needed before this point, because CompactTable's own
            // CombineGenerators finds no GENERATOR_* keys left. Its padding and trimming still
            // apply to the merged columns.
            return rows2bulkitems(CompactTable(table, new List<string>() { ""}, idmt), idmt);
        }

        /// <summary>
        /// Creates a CMCU settings table for ramp
        /// </summary>
        /// <param name="states"></param>
        /// <returns></returns>
        public static IList<BulkItem> CreateRampSettingsTable(IList<BulkItem> states)
        {
            List<TableRow> table = new List<TableRow>();
            // Component visibility is decided once across all states, so every row shows
            // components or none does.
            bool includecomp = IsCompNonDefault(states);

            //Time, Generators & Bi/Bo
            TableRow row = new TableRow();
            row.Set("INDEX", 1);
            row.Set("NAME", S9aPrettify.Prettify("Start"));
            // The start row takes state 0 without ramp data. BO is dropped below, so this row
            // shows generator levels, BI and MAX_DURATION.
            AddState2Row(row, states[0], false, includecomp);
            row.TrySet(states[0], "MAX_DURATION");
            CombineGenerators(row);
            if (row.Headers.Contains("BO"))
                row.Cells.Remove("BO");
            table.Add(row);

            //Ramps
            row = new TableRow();
            row.Set("INDEX", 2);
            row.Set("NAME", S9aPrettify.Prettify("Speed"));
            // The speed row holds only the *_RAMP generator fields of state 0. CombineGenerators
            // merges them under the generator key, e.g. GENERATOR_I1_AMPLITUDE_RAMP under "I1".
            AddRamp2Row(row, states[0]);
            CombineGenerators(row);
            table.Add(row);

            //Output
            row = new TableRow();
            row.Set("INDEX", 3);
            row.Set("NAME", S9aPrettify.Prettify("Stop"));
            // The stop row uses state 1 with ramp set, which adds its TIME as ABS_TIME and its
            // ramp fields. At least two states are needed.
            AddState2Row(row, states[1], true, includecomp);
	        CombineGenerators(row);
            table.Add(row);

            // No CompactTable call here, so rows are not padded with "-" and keep only the cells
            // each row set.
            return rows2bulkitems(table);
        }

        /// <summary>
        /// Creates a settings table in the CMCU format of the SEQR module
        /// </summary>
        /// <param name="states"></param>
        /// <returns></returns>
        public static IList<BulkItem> CreateSEQRSettingsTable(IList<BulkItem> states)
        {
            List<TableRow> table = new List<TableRow>();
            int i = 1;
            // The same component decision applies to every row.
            bool includecomp = IsCompNonDefault(states);
            foreach (BulkItem state in states)
            {
                TableRow row = new TableRow();
                row.Set("INDEX", i++);
                // MAX_DURATION is set before the state fields, so a MAX_DURATION key from
                // AddState2Row would not replace it; AddState2Row never sets that key.
                row.TrySet(state, "MAX_DURATION");
                AddState2Row(row, state, false, includecomp);
                CombineGenerators(row);
                table.Add(row);
            }
            // A row without NAME contributes an empty string, which counts as a distinct value. So
            // names "A" and missing make two values and the column stays, while "A","A" or "-","A"
            // removes it.
            List<string> names = GetColumn(table, "NAME");
            names.RemoveAll((cell) => cell == "-");
            if (names.Distinct().Count() < 2)
                RemoveColumn(table, "NAME");
            return rows2bulkitems(table);
        }

        /// <summary>
        /// Creates a settings table in CMCU format for the PR_F module
        /// </summary>
        /// <param name="states"></param>
        /// <returns></returns>
        public static IList<BulkItem> CreatePR_FSettingsTable(IList<BulkItem> states)
        {
            List<TableRow> table = new List<TableRow>();
            bool includecomp = IsCompNonDefault(states);
            string delay = "";
            string[] names = new string[3]
            {
                S9aPrettify.Prettify("Prefault"),
                S9aPrettify.Prettify("Fault"),
                S9aPrettify.Prettify("Off Delay")
            };
            // Reads only states[0] and states[1], as Prefault and Fault, so two states are needed.
            // Rows get INDEX 1 and 2.
            for (int i = 1; i < 3; i++)
            {
                TableRow r = new TableRow();
                r.Set("NAME", names[i - 1]);
                r.Set("INDEX", i);
                r.TrySet(states[i - 1], "MAX_DURATION");
                AddState2Row(r, states[i - 1], false, includecomp);
                CombineGenerators(r);
                // OFF_DELAY is taken out of the state row and becomes the MAX_DURATION of an extra
                // Off Delay row.
                if (r.Headers.Contains("OFF_DELAY"))
                {
                    delay = r.Cells["OFF_DELAY"];
                    r.Cells.Remove("OFF_DELAY");
                }
                if (r.Headers.Contains("BO"))
                    r.Cells.Remove("BO");
                table.Add(r);
                // The Off Delay row follows the state that has the OFF_DELAY; delay is reset so
                // that a later state does not repeat it.
                if (delay != "")
                {
                    // The copy is taken after BO and OFF_DELAY were removed, so the Off Delay row
                    // repeats the state's generators and BI with a new name, INDEX 3 and
                    // MAX_DURATION.
                    TableRow r2 = r.Clone();
                    r2.Set("INDEX", 3);
                    r2.Set("MAX_DURATION", delay);
                    r2.Set("NAME", names[2]);
                    table.Add(r2);
                    delay = "";
                }
            }
            // Same NAME rule as the SEQR table: the column is dropped when fewer than two distinct
            // non-"-" names remain.
            List<string> nametemp = GetColumn(table, "NAME");
            nametemp.RemoveAll((cell) => cell == "-");
            if (nametemp.Distinct().Count() < 2)
                RemoveColumn(table, "NAME");
            return rows2bulkitems(table);
        }

        /// <summary>
        /// Creates calculated items and adds them to the impedance result table
        /// </summary>
        /// <param name="faultTypeItems"></param>
        /// <returns></returns>
        public static IList<BulkItem> CreateImpedanceResultTable(IList<BulkItem> faultTypeItems)
        {
            // Works on a deep copy, so the caller's fault-type items are left unchanged.
            List<BulkItem> faultTypes = Clone(faultTypeItems);
            int counter = 1;
            foreach (BulkItem faultType in faultTypes)
            {
                // Only items with both ZL parts are numbered and extended. Others are returned
                // unchanged and do not advance the counter, so numbering has no gaps.
                if (faultType.Exists("ZL") && faultType["ZL"].Exists("REAL") && faultType["ZL"].Exists("IMAGINARY"))
                {
                    double im = double.Parse(faultType["ZL"]["IMAGINARY"].Value, CultureInfo.InvariantCulture);
                    double re = double.Parse(faultType["ZL"]["REAL"].Value, CultureInfo.InvariantCulture);
                    // Polar form of ZL. For re=3, im=4: magnitude 5.000 and angle atan2(4,3) =
                    // 53.1 degrees.
                    double abs = Math.Sqrt(im * im + re * re);
                    double angle = (Math.Atan2(im, re)) * 180 / Math.PI;
                    // Atan2 returns values in (-180, 180], so this maps angles into [0, 360). For
                    // re=1, im=-1, -45 becomes 315.0.
                    if (angle < 0)
                        angle += 360;

                    //Adding the new impedance values
                    faultType.Insert(0, new BulkData("INDEX", counter.ToString(), true));
                    faultType["ZL"].ItemList.Add(new BulkData("Z", abs.ToString("0.000"), false));
                    faultType["ZL"].ItemList.Add(new BulkData("PHI", angle.ToString("0.0"), false));

                    //Rewriting an existing item
                    faultType["ZL"]["REAL"].Value = re.ToString("0.000");
                    faultType["ZL"]["IMAGINARY"].Value = im.ToString("0.000");

                    //Formatting time
                    if (faultType.Exists("TIME"))
                    {
                        double time = double.Parse(faultType["TIME"].Value, CultureInfo.InvariantCulture);
                        // TIME is re-added at the end as PULSE_TIME with three decimals and the
                        // original quoting, then the TIME item is removed.
                        faultType.ItemList.Add(new BulkData("PULSE_TIME", time.ToString("0.000"), faultType["TIME"].Quoted));
                        faultType.Remove(faultType["TIME"]);
                    }
                    counter++;
                }
            }
            return faultTypes;
        }

        /// <summary>
        /// Creates a settings table for the impedance BulkItem,
        /// the formatting follows the CMCU standard
        /// </summary>
        /// <param name="test"></param>
        /// <returns></returns>
        public static IList<BulkItem> CreateImpedanceSettingsTable(BulkItem test)
        {
            // Every setting read below uses the SETTINGS indexer and double.Parse without checks,
            // so a missing or non-numeric value fails the whole table.
            List<BulkItem> table = new List<BulkItem>();
            double val = 0;
            double val2 = 0;
            table.Add(CreateSettingsItem("PHASES", test["SETTINGS"]["PHASES"].Value + " " + S9aPrettify.Prettify("Phase(s)")));
            // Only the exact text "TRUE" selects the "<-" direction; any other value, including
            // "true", gives "->".
            table.Add(CreateSettingsItem("CT_DIRECTION", test["SETTINGS"]["GOOFY"].Value.Equals("TRUE") ? S9aPrettify.Prettify("<-") : S9aPrettify.Prettify("->")));
            val = double.Parse(test["SETTINGS"]["FREQUENCY"].Value, CultureInfo.InvariantCulture);
            table.Add(CreateSettingsItem("FREQUENCY", val.ToString("0.000") + " " + S9aPrettify.Unit(test["SETTINGS"]["FREQUENCY"],false)));
            val = double.Parse(test["SETTINGS"]["UPE"].Value, CultureInfo.InvariantCulture);
            // The second line shows a phase of 0 with no value read from the settings.
            table.Add(CreateSettingsItem("UPE", val.ToString("0.00") + " " + S9aPrettify.Prettify("UNIT_U") + "\n0 " + S9aPrettify.Prettify("UNIT_PHASE")));
            val = double.Parse(test["SETTINGS"]["Ih"]["REAL"].Value, CultureInfo.InvariantCulture);
            val2 = double.Parse(test["SETTINGS"]["Ih"]["IMAGINARY"].Value, CultureInfo.InvariantCulture);
            // Ih is shown as magnitude and angle, normalized to [0, 360) the same way as ZL. For
            // example, real 0 and imaginary -2 gives 2.00 at 270.00.
            double abs = Math.Sqrt(val * val + val2 * val2);
            double angle = (Math.Atan2(val2, val)) * 180 / Math.PI;
            if (angle < 0)
                angle += 360;
            string data = abs.ToString("0.00") + " " + S9aPrettify.Prettify("UNIT_I") + "\n" + angle.ToString("0.00") + " " + S9aPrettify.Prettify("UNIT_PHASE");
            table.Add(CreateSettingsItem("Ih", data));
            val = double.Parse(test["SETTINGS"]["PREFAULTTIME"].Value, CultureInfo.InvariantCulture);
            // The stored value is multiplied by 1000 before printing, so 0.5 prints as "500".
            // OFFDELAY below is scaled the same way.
            table.Add(CreateSettingsItem("PREFAULTTIME", (val * 1000).ToString() + " " + S9aPrettify.Prettify("UNIT_TIME")));
            val = double.Parse(test["SETTINGS"]["MAXTIME"].Value, CultureInfo.InvariantCulture);
            table.Add(CreateSettingsItem("MAXTIME", val.ToString("0.000") + " " + S9aPrettify.Prettify("UNIT_PULSE_TIME")));
            val = double.Parse(test["SETTINGS"]["OFFDELAY"].Value, CultureInfo.InvariantCulture);
            table.Add(CreateSettingsItem("OFFDELAY", (val * 1000).ToString() + " " + S9aPrettify.Prettify("UNIT_TIME")));
            val = double.Parse(test["SETTINGS"]["ZEROVOLTAGE"].Value, CultureInfo.InvariantCulture);
            table.Add(CreateSettingsItem("ZEROVOLTAGE", val.ToString("0.000") + " " + S9aPrettify.Prettify("UNIT_PULSE_TIME")));
            val = double.Parse(test["SETTINGS"]["POSTFAULT"].Value, CultureInfo.InvariantCulture);
            table.Add(CreateSettingsItem("POSTFAULT", val.ToString("0.000") + " " + S9aPrettify.Prettify("UNIT_PULSE_TIME")));
            // The prettified method name always starts the cell. For IF, UF or ZS (matched in any
            // case) a second line with the matching value and unit is added, and other methods
            // leave only the name and a trailing newline.
            data = S9aPrettify.Prettify(test["SETTINGS"]["TESTMETHOD"].Value) + "\n";
            switch (test["SETTINGS"]["TESTMETHOD"].Value.ToUpper())
            {
                case "IF":
                    val = double.Parse(test["SETTINGS"]["IF"].Value, CultureInfo.InvariantCulture);
                    data = data + val.ToString("0.00") + " " + S9aPrettify.Prettify("UNIT_I");
                    break;
                case "UF":
                    val = double.Parse(test["SETTINGS"]["UF"].Value, CultureInfo.InvariantCulture);
                    data = data + val.ToString("0.00") + " " + S9aPrettify.Prettify("UNIT_U");
                    break;
                case "ZS":
                    val = double.Parse(test["SETTINGS"]["ZS"].Value, CultureInfo.InvariantCulture);
                    data = data + val.ToString("0.00") + " " + S9aPrettify.Prettify("UNIT_R");
                    break;
            }
            table.Add(CreateSettingsItem("TESTMETHOD", data));
            // NONE and unknown modes add no rows. CLASSIC adds K as magnitude and angle; SIEMENS
            // adds the KR and KX factors as RE_DIV_RL and XE_DIV_XL.
            switch (test["SETTINGS"]["GCMODE"].Value.ToUpper())
            {
                case "NONE":
                    break;
                case "CLASSIC":
                    double im = double.Parse(test["SETTINGS"]["K"]["IMAGINARY"].Value, CultureInfo.InvariantCulture);
                    double re = double.Parse(test["SETTINGS"]["K"]["REAL"].Value, CultureInfo.InvariantCulture);
                    angle = (Math.Atan2(im,re)) * 180 / Math.PI;
                    if (angle < 0)
                        angle += 360;
                    double abs2 = Math.Sqrt(im * im + re * re);
                    table.Add(CreateSettingsItem("KMAG", abs2.ToString("0.000") + " " + S9aPrettify.Prettify("UNIT_R")));
                    table.Add(CreateSettingsItem("KANG", angle.ToString("0.0") + " " + S9aPrettify.Prettify("UNIT_PHASE")));
                    break;
                case "SIEMENS":              
                    double kx = double.Parse(test["SETTINGS"]["S"]["KX"].Value, CultureInfo.InvariantCulture);
                    double kr = double.Parse(test["SETTINGS"]["S"]["KR"].Value, CultureInfo.InvariantCulture);
                    table.Add(CreateSettingsItem("RE_DIV_RL", kr.ToString("0.000")));
                    table.Add(CreateSettingsItem("XE_DIV_XL", kx.ToString("0.000")));
                    break;
            }
            // TRUE adds the CT and VT ratio rows, FALSE adds only the marker row, and any other
            // value adds no RATIOS row at all.
            switch (test["SETTINGS"]["RATIOS"].Value.ToUpper())
            { 
                case "TRUE":
                    table.Add(CreateSettingsItem("RATIOS", S9aPrettify.Prettify("PRIMARY_VALUES")));
                    double CT_pri = double.Parse(test["SETTINGS"]["CT"]["PRIMARY"].Value, CultureInfo.InvariantCulture);
                    double CT_sec = double.Parse(test["SETTINGS"]["CT"]["SECONDARY"].Value, CultureInfo.InvariantCulture);
                    double VT_pri = double.Parse(test["SETTINGS"]["VT"]["PRIMARY"].Value, CultureInfo.InvariantCulture);
                    double VT_sec = double.Parse(test["SETTINGS"]["VT"]["SECONDARY"].Value, CultureInfo.InvariantCulture);
                    data = CT_pri.ToString() + " " + S9aPrettify.Prettify("UNIT_I") + " / " + CT_sec.ToString() + " " + S9aPrettify.Prettify("UNIT_I");
                    table.Add(CreateSettingsItem("CT_RATIO", data));
                    // The VT primary is divided by 1000 and written with a " k" prefix to the
                    // unit, so 110000 gives "110.0 k".
                    data = (VT_pri / 1000).ToString("0.0") + " k" + S9aPrettify.Prettify("UNIT_U") + " / " + VT_sec.ToString() + " " + S9aPrettify.Prettify("UNIT_U");
                    table.Add(CreateSettingsItem("VT_RATIO", data));
                    break;
                case "FALSE":
                    table.Add(CreateSettingsItem("RATIOS", S9aPrettify.Prettify("SECONDARY_VALUES")));
                    break;
            }
            return table;
        }

        /// <summary>
        /// Help method for creating a settings BulkItem with two BulkData items,
        /// Name and Value
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Data"></param>
        /// <returns></returns>
        static BulkItem CreateSettingsItem(string Name, string Data)
        {
            // The section is named after the setting, and NAME repeats that key. The renderer
            // receives the internal key, not a prettified label.
            return new BulkSection(Name) {
                new BulkData("NAME",Name,true),
                new BulkData("VALUE",Data,true)        
            };
        }

        /// <summary>
        /// Creates a settings table that has all of the settings inside one cell
        /// </summary>
        /// <param name="test">Module to take the settings from</param>
        /// <returns></returns>
        public static IList<BulkItem> CreateFlatSettingsTable(BulkItem test)
        {
            List<BulkItem> table = new List<BulkItem>(); 
            // Each direct child of SETTINGS becomes one NAME/VALUE row, except the blacklisted
            // names.
            foreach (BulkItem b in test["SETTINGS"])
            {
                if (FlatSettingsBlacklist.Contains(b.Name))
                    continue;
                if (b is BulkData) 
                {
                    BulkSection row = new BulkSection(b.Name) {
                        new BulkData("NAME", S9aPrettify.Name(b), true),
                        new BulkData("VALUE", S9aPrettify.Value(b),b.Quoted)
                    };
                    table.Add(row);
                }
                else if (b is BulkSection)
                {
                    // A section is flattened into one multi-line VALUE, one "Name: Value" line per
                    // data child.
                    BulkSection row = new BulkSection(b.Name) { new BulkData("NAME", S9aPrettify.Name(b), true) };
                    string data = "";
                    foreach (BulkItem b2 in b)
                    {
                        if (FlatSettingsBlacklist.Contains(b2.Name))
                            continue;
                        if (b2 is BulkData)
                        {
                            data += (data.Length > 0 ? "\n" : "") + S9aPrettify.Name(b2) + ": " + S9aPrettify.Value(b2);
                        }
                        else if (b2 is BulkSection)
                            data += (data.Length > 0 ? "\n" : "") + "HAVE SUBITEMS";
                    }

                    row.Add(new BulkData("VALUE", data, true));
                    table.Add(row);
                }
            }
            return table;
        }
        #endregion

        #region Private helper methods
        /// <summary>
        /// These are the merged column keys that CombineGenerators produces. rows2bulkitems puts
        /// them right after INDEX and NAME. "I_" and "U_" are the keys for generators named just
        /// "I" or "U", whose header is GENERATOR_I_AMPLITUDE.
        /// </summary>
        static string[] GeneratorNames = {
                        "I", "I_", "I1", "I2", "I3", "I4", //Current
                        "U", "U_", "U1", "U2", "U3", "U4", //Voltage
                        "3Uo", "3Vo"                        //3 times
                        };

        /// <summary>
        /// Combines generator lines (generator nr & component nr) into
        /// one single line in the S9aCompactor data structure
        /// </summary>
        /// <param name="row">TableRow to combine the generator lines in</param>
        /// <returns>TableRow with the combined generator lines</returns>
        static TableRow CombineGenerators(TableRow row, bool idmt = false, bool firstRow = false)
        {
            // Merged headers are removed only after the loop. Headers is a copied list, so AddLine
            // adding keys during the loop does not disturb the iteration.
            List<string> remove = new List<string>();
            foreach (string header in row.Headers)
            {
                if (header.StartsWith("GENERATOR"))
                {
                    string gennum = "";
                    // "GENERATOR_" is ten characters long, so the generator key starts at position
                    // 10. A leading "3" takes three characters ("3Uo"), and anything else takes
                    // two ("I1", "U_"). Keys shorter than that throw.
                    if (header.Substring(10, 1) == "3")
                        gennum = header.Substring(10, 3);
                    else
                        gennum = header.Substring(10, 2);

                    // Plain fields are appended to the generator's cell, one per line, in header
                    // order. "-" values are skipped unless idmt is set. UoFiltering can drop
                    // fields, yet every GENERATOR header is still removed.
                    if ((row.Cells[header] != "-" | idmt) && !header.Contains("COMPONENT") && UoFiltering(row.Headers, header))
                        row.AddLine(gennum, row.Cells[header]);
                    else if (row.Cells[header] != "-" && header.Contains("COMPONENT"))
                        row.AddLine(gennum, header.Substring(header.IndexOf("_COMPONENT_") + 11, 1) + ": " + row.Cells[header]);
                    remove.Add(header);
                    
                }
            }
            foreach (string s in remove)
                row.Cells.Remove(s);
            return row;
        }

        /// <summary>
        /// Filters if this is either amplitude or something else
        /// used in the processing of impedance tests
        /// </summary>
        /// <param name="headers"></param>
        /// <param name="header"></param>
        /// <returns></returns>
        static bool UoFiltering (List<string> headers, string header)
        {
            string[] arr = new string[4]
            {
                "GENERATOR_3Uo_AMPLITUDE","GENERATOR_I1_AMPLITUDE",
                "GENERATOR_I2_AMPLITUDE","GENERATOR_I3_AMPLITUDE"
            };
            // When a 3Uo amplitude column exists, only that amplitude and the I1 to I3 amplitudes
            // are kept. All phases, frequencies and other generators are left out of the merged
            // cells; without it, every header passes.
            if (headers.Contains("GENERATOR_3Uo_AMPLITUDE"))
            {
                //Has to be a data item as phase is unimportant
                return (arr.Contains(header)) ? true : false;
            }
            else
                return true;
        }

        /// <summary>
        /// Creates a S9aCompactor datatable from a PR_F S9a bulk item
        /// </summary>
        /// <param name="test"></param>
        /// <returns></returns>
        static List<TableRow> createPR_Ftable(BulkItem test)
        {
            List<BulkItem> states = new List<BulkItem>();
            // Missing sections leave the lists empty, which makes the SEQUENCE count check and the
            // single-result check decide what is built.
            if (test.Exists("SETTINGS", 0) && test["SETTINGS"].Exists("STATE", 0))
                states = test["SETTINGS"].All("STATE");
            List<BulkItem> results = new List<BulkItem>();
            if (test.Exists("RESULT", 0) && test["RESULT"].Exists("RECORD", 0))
                results = test["RESULT"].All("RECORD");
            List<BulkItem> resultevents = new List<BulkItem>();
            if (test.Exists("EVENT_RESULT", 0) && test["EVENT_RESULT"].Exists("EVENT_RECORD", 0))
                resultevents = test["EVENT_RESULT"].All("EVENT_RECORD");

            List<TableRow> s9atable = new List<TableRow>();
            if (test["MACHINE_CONFIG"]["EXPERTMODE"].Value == "ON")
            {
            switch (test["SETTINGS"]["MODE"].Value)
            {
                //=============================================================================================================
                case "PREFAULT":
                case "FAULT":
                    {
                            foreach (BulkItem eventresult in resultevents)
                            {
                                foreach (BulkItem b in eventresult["BI_EVENTS"].All("BI_EVENT"))
                                {
                                    TableRow row = new TableRow();
                                    row.Set("NAME", test["SETTINGS"]["MODE"].Value);
                                    row.TrySet(b, "EVENT_TYPE");
                                    row.TrySet(b, "EVENT_TIME");
                                    row.TrySet(b, "EVENT_TIME", "ABS_TIME");
                                    AddStatuses2Row(row, b);
                                    s9atable.Add(row);
                                }
                            }
                            break;
                        }
                //=============================================================================================================
                case "SEQUENCE":
                        // SEQUENCE needs one event record per state, or the table stays empty.
                        if (resultevents.Count != states.Count)
                            break;
                        int time = 0;
                        string[] names = new string[3]
                        {
                            "Prefault",
                            "Fault",
                            "Off delay"
                        };
                        for (int i = 0; i < resultevents.Count; i++)
                        {
                            // Every child of BI_EVENTS is read as an event here, without filtering
                            // on the BI_EVENT name.
                            foreach (BulkItem be in resultevents[i]["BI_EVENTS"])
                            {
                                TableRow row = new TableRow();
                                if (i < 3)
                                    row.Set("NAME", names[i]);
                                row.Set("INDEX", i + 1);
                                row.TrySet(be, "EVENT_TIME");
                                row = AddStatuses2Row(row, be);
                                // State fields are added after the default name, so a state's own
                                // NAME replaces names[i]. The row also repeats that state's BI, BO
                                // and generator settings.
                                row = AddState2Row(row, states[i]);
                                int currentTime = int.Parse(be["EVENT_TIME"].Value);
                                // The comparison is case-insensitive here, unlike the MAIN
                                // builder, so "trip" and "Trip" both advance the running total.
                                string status = be["EVENT_TYPE"].Value.ToUpper();
                                row.TrySet(be, "EVENT_TYPE");
                                row.Set("ABS_TIME", time + currentTime);
                                if (status == "TIMEOUT" || status == "TRIP")
                                    time += currentTime;
                                s9atable.Add(row);
                            }
                        }
                        break;
                default:
                        break;
            }
            }
            else if (results.Count == 1)
            {
                TableRow row = new TableRow();
                // Without expert mode, a row is made only for exactly one result that has both
                // TIME and BI. TIME becomes JUST_TIME, and the generator fields where state 1
                // differs from state 0 are added, so two states are needed.
                if (results[0].Exists("TIME") && results[0].Exists("BI"))
                {
                    row.TrySet(results[0], "BI");
                    row.TrySet(results[0], "TIME", "JUST_TIME");
                    AddDiffState2Row(row, states[1], states[0]);
                    s9atable.Add(row);
                }
            }
            return s9atable;
        }

        /// <summary>
        /// Creates a S9aCompactor datatable from a SEQR S9a bulk item
        /// </summary>
        /// <param name="test"></param>
        /// <returns></returns>
        static List<TableRow> createSEQRtable(BulkItem test)
        {
            List<BulkItem> states = new List<BulkItem>();
            if (test.Exists("SETTINGS", 0) && test["SETTINGS"].Exists("STATE", 0))
                states = test["SETTINGS"].All("STATE");
            List<BulkItem> results = new List<BulkItem>();
            if (test.Exists("RESULT", 0) && test["RESULT"].Exists("RECORD", 0))
                results = test["RESULT"].All("RECORD");
            List<BulkItem> resultevents = new List<BulkItem>();
            if (test.Exists("EVENT_RESULT", 0) && test["EVENT_RESULT"].Exists("EVENT_RECORD", 0))
                resultevents = test["EVENT_RESULT"].All("EVENT_RECORD");

            List<TableRow> s9atable = new List<TableRow>();
            // Expert mode needs matching counts of states, event records and results. Otherwise
            // the OFF branch or an empty table follows.
            if (test["MACHINE_CONFIG"]["EXPERTMODE"].Value == "ON" && resultevents.Count == states.Count && results.Count == states.Count)
            {
                int time = 0;
                for (int i = 0; i < states.Count; i++)
                {
                    foreach (BulkItem be in resultevents[i]["BI_EVENTS"].All("BI_EVENT"))
                    {
                        TableRow row = new TableRow();
                        int currentTime = int.Parse(be["EVENT_TIME"].Value);
                        row.Set("INDEX", i + 1);
                        // Time is added before ABS_TIME is set and taken back for events typed
                        // "Event". For example, Trip 40 shows 40; a later Event 10 shows 50 but
                        // the total stays 40; a Timeout 100 then shows 140.
                        time += currentTime;
                        row.Set("ABS_TIME", time);
                        row.Set("EVENT_TIME", currentTime);
                        string eventType = be["EVENT_TYPE"].Value;
                        row.Set("EVENT_TYPE", eventType);
                        if (eventType == "Event")
                            time -= currentTime;
                        row = AddStatuses2Row(row, be);
                        row = AddState2Row(row, states[i]);
                        // Result fields are added only to the event whose type matches the
                        // result's EVENT text exactly. They are added after the state fields, so
                        // matching keys such as BI show the result's value.
                        if (eventType == results[i]["EVENT"].Value)
                            row = AddState2Row(row, results[i]);
                        s9atable.Add(row);
                    }
                }
            }
            else if (test["MACHINE_CONFIG"]["EXPERTMODE"].Value == "OFF" && states.Count == results.Count)
            {
                for (int i = 0; i < states.Count; i++)
                {
                    TableRow row = new TableRow();
                    row.Set("INDEX", i + 1);
                    // JUST_TIME is the state's MAX_DURATION unless the result has its own TIME.
                    // Both must be integer text for int.Parse.
                    int time = int.Parse(states[i]["MAX_DURATION"].Value);
                    if (results[i].Exists("TIME"))
                        time = int.Parse(results[i]["TIME"].Value);
                    row.Set("JUST_TIME", time);
                    row = AddState2Row(row, states[i]);
                    // The result is applied after the state, so its values replace the settings
                    // for any key both carry.
                    row = AddState2Row(row, results[i]);
                    s9atable.Add(row);
                }
            }
            return s9atable;
        }

        /// <summary>
        /// Creates a list of bulkitems representing a table row
        /// </summary>
        /// <param name="rows">List of S9a table rows</param>
        /// <returns>List of BulkItems representing table rows</returns>
        static List<BulkItem> rows2bulkitems(List<TableRow> rows, bool idmt = false)
        {
            List<BulkItem> tables = new List<BulkItem>();
            for (int i = 0; i < rows.Count; i++)
            {
                TableRow row = rows[i];
                List<BulkItem> sortedheaders = new List<BulkItem>();
                // Column order is INDEX, NAME, merged generator cells, the time columns,
                // MAX_DURATION, keys containing "BI" (BI, BI_1…), EVENT_TYPE, BO, PHI, then all
                // other keys alphabetically. Each rule sorts matches first and keeps the earlier
                // rules' order.
                foreach (KeyValuePair<string, string> cell in row.Cells
                    .OrderBy(cell => cell.Key.Equals("INDEX") ? 1 : 2)
                    .ThenBy(cell => cell.Key.Equals("NAME") ? 1 : 2)
                    .ThenBy(cell => GeneratorNames.Contains(cell.Key) ? 1 : 2)
                    .ThenBy(cell => cell.Key.Equals("TIME") ? 1 : 2)
                    .ThenBy(cell => cell.Key.Equals("ABS_TIME") ? 1 : 2)
                    .ThenBy(cell => cell.Key.Equals("JUST_TIME") ? 1 : 2)
                    .ThenBy(cell => cell.Key.Equals("PULSE_TIME") ? 1 : 2)
                    .ThenBy(cell => cell.Key.Equals("EVENT_TIME") ? 1 : 2)
                    .ThenBy(cell => cell.Key.Equals("RECORD_TIME") ? 1 : 2)
                    .ThenBy(cell => cell.Key.Equals("MAX_DURATION") ? 1 : 2)
                    .ThenBy(cell => cell.Key.Contains("BI") ? 1 : 2)
                    .ThenBy(cell => cell.Key.Equals("EVENT_TYPE") ? 1 : 2)
                    .ThenBy(cell => cell.Key.Equals("BO") ? 1 : 2)
                    .ThenBy(cell => cell.Key.Equals("PHI") ? 1 : 2)
                    .ThenBy(cell => cell.Key)    //Should order the headers on an internal level
                    )
                {
                    BulkItem header = new BulkData(cell.Key, cell.Value, false);
                    sortedheaders.Add(header);
                }
                // Sections are named by position (ROW_0, ROW_1…), and every cell becomes an
                // unquoted BulkData.
                BulkItem data = new BulkSection("ROW_" + i.ToString(),sortedheaders);
                tables.Add(data);
            }
            return tables;
        }

        /// <summary>
        /// Adds all of the status events to a table row
        /// </summary>
        /// <param name="row">Row to extend</param>
        /// <param name="eventRes">Event result to get the statuses from</param>
        /// <returns></returns>
        static TableRow AddStatuses2Row(TableRow row, BulkItem eventRes)
        {
            // Splits STATUS on commas without trimming, so "1,0,1" gives BI_1=1, BI_2=0, BI_3=1.
            // An empty STATUS gives a single empty BI_1.
            var statuses = eventRes["STATUS"].Value.Split(',');
            int index = 1;
            foreach (var status in statuses)
            {
                row.Set("BI_" + index++, status);
            }
            return row;
        }

        /// <summary>
        /// Adds state settings to the table row of a S9aCompactor object
        /// </summary>
        /// <param name="row">Row to contain the new data</param>
        /// <param name="state">State that should be added</param>
        /// <returns></returns>
        static TableRow AddState2Row(TableRow row, BulkItem state)
        {
           // Short form used by the event builders: no ramp data, and components always included.
           return AddState2Row(row, state, false, true);
        }

        static TableRow AddMain2Row(TableRow row, BulkItem state)
        {
            if (state.Exists("GENERATORS"))
            {
                foreach (BulkItem generator in state["GENERATORS"].All("GENERATOR"))
                {
                        string nr = generator["NAME"].Value;
                        // TIME and BI are set again for each generator with the same values; only
                        // the generator keys differ between iterations.
                        row.TrySet(state, "TIME","JUST_TIME");
                        row.TrySet(state, "BI");
                        row.TrySet(generator, "AMPLITUDE", "GENERATOR_" + nr + "_AMPLITUDE");
                        row.TrySet(generator, "PHASE", "GENERATOR_" + nr + "_PHASE");
                        row.TrySet(generator, "FREQUENCY", "GENERATOR_" + nr + "_FREQUENCY");
                }
            }
            return row;
        }

        static TableRow AddGenerators2Row(TableRow row, BulkItem state, bool includeComp)
        {
            if (state.Exists("GENERATORS"))
            {
                // Cell keys take the generator's NAME, e.g. NAME "I1" gives
                // GENERATOR_I1_AMPLITUDE. CombineGenerators later cuts that name back out of the
                // key.
                foreach (BulkItem generator in state["GENERATORS"].All("GENERATOR"))
                {
                    string nr = generator["NAME"].Value;
                    row.TrySet(generator, "AMPLITUDE", "GENERATOR_" + nr + "_AMPLITUDE");
                    row.TrySet(generator, "PHASE", "GENERATOR_" + nr + "_PHASE");
                    row.TrySet(generator, "FREQUENCY", "GENERATOR_" + nr + "_FREQUENCY");
                    if (includeComp)
                    {
                        if (generator.Exists("COMPONENTS") && generator["COMPONENTS"].Exists("COMPONENT", 0))
                        {
                            foreach (BulkItem component in generator["COMPONENTS"].All("COMPONENT"))
                            {
                                // Components are keyed by their NR text, and CombineGenerators
                                // reads only one character of it.
                                string cnr = component["NR"].Value;
                                row.TrySet(component, "PERCENTAGE", "GENERATOR_" + nr + "_COMPONENT_" + cnr + "_PERCENTAGE");
                            }
                        }
                    }
                }
            }
            return row;
        }

        /// <summary>
        /// Adds state settings to the table row of a S9aCompactor object
        /// </summary>
        /// <param name="row">Row to contain the new data</param>
        /// <param name="state">State that should be added</param>
        /// <param name="ramp">If the addition of ramp data should be included</param>
        /// <param name="includeComp">If it should include the generator components</param>
        /// <returns></returns>
        static TableRow AddState2Row(TableRow row, BulkItem state, bool ramp, bool includeComp)
        {
            // With ramp set, the state's TIME goes into ABS_TIME and the *_RAMP generator fields
            // are added. Settings tables use this for a ramp's stop state.
            if (ramp)
                row.TrySet(state, "TIME", "ABS_TIME");
            row.TrySet(state, "BI");
            row.TrySet(state, "OFF_DELAY");
            row.TrySet(state, "BO");
            row.TrySet(state, "NAME");
            row = AddGenerators2Row(row, state, includeComp);
            if (ramp)
                row = AddRamp2Row(row, state);
            return row;
        }

        /// <summary>
        /// Adds ramp data to the S9a table Row
        /// </summary>
        /// <param name="row">Row to extend</param>
        /// <param name="state">Module to extend by</param>
        /// <returns>TableRow extended with ramp data</returns>
        static TableRow AddRamp2Row(TableRow row, BulkItem state)
        {
            if (state.Exists("GENERATORS"))
            {
                foreach (BulkItem generator in state["GENERATORS"].All("GENERATOR"))
                {
                    string nr = generator["NAME"].Value;
                    // The _RAMP suffix keeps these cells out of CompactTable's fill-down and
                    // constant-column trimming.
                    row.TrySet(generator, "AMPLITUDE_RAMP", "GENERATOR_" + nr + "_AMPLITUDE_RAMP");
                    row.TrySet(generator, "PHASE_RAMP", "GENERATOR_" + nr + "_PHASE_RAMP");
                    row.TrySet(generator, "FREQUENCY_RAMP", "GENERATOR_" + nr + "_FREQUENCY_RAMP");
                }
            }
            return row;
        }

        /// <summary>
        /// Extends a row with the different settings, if there are any different
        /// ones within the settings BulkItem and the report BulkItem
        /// </summary>
        /// <param name="row">row to extend</param>
        /// <param name="result">result to make comparisons with</param>
        /// <param name="state">settings to make comparisons with</param>
        /// <returns></returns>
        static TableRow AddDiffState2Row(TableRow row, BulkItem result, BulkItem state)
        {
            bool resultDiffFields = false;
            if (state.Exists("GENERATORS") && result.Exists("GENERATORS"))
            {
                // Generators are compared by position, only when both lists are the same length,
                // and named after the result's generator.
                List<BulkItem> resultArr = result["GENERATORS"].All("GENERATOR").ToList();
                List<BulkItem> settingsArr = state["GENERATORS"].All("GENERATOR").ToList();
                if (resultArr.Count == settingsArr.Count)
                {
                    for (int i = 0; i < resultArr.Count; i++)
                    {
                        string nr = resultArr[i]["NAME"].Value;
                        // Each comparison is of raw value text, and the result's prettified value
                        // is written. The flag records whether any field differed.
                        resultDiffFields |= row.TrySetIfDiff(resultArr[i], settingsArr[i], "AMPLITUDE", "GENERATOR_" + nr + "_AMPLITUDE");
                        resultDiffFields |= row.TrySetIfDiff(resultArr[i], settingsArr[i], "PHASE", "GENERATOR_" + nr + "_PHASE");
                        resultDiffFields |= row.TrySetIfDiff(resultArr[i], settingsArr[i], "FREQUENCY", "GENERATOR_" + nr + "_FREQUENCY");
                    }
                }
            }
            // When something differed, BI from the result argument is written without prettifying
            // and with a trailing space, replacing any BI already in the row.
            if (resultDiffFields)
                row.TrySet(result, "BI", false);
            return row;
        }

        /// <summary>
        /// Compacts a table, in the sense that it removes unused headers
        /// </summary>
        /// <param name="rows">Rows to compact</param>
        /// <returns>Compacted rows</returns>
        private static List<TableRow> CompactTable(List<TableRow> rows, List<string> WhitelistHeaders, bool idmt)
        {
            // Collects the union of keys in first-seen order, so every row can be padded to the
            // same columns.
            List<string> headers = new List<string>();
            foreach (var c in rows)
            {
                foreach (KeyValuePair<string, string> cell in c.Cells)
                {
                    if (!headers.Contains(cell.Key))
                        headers.Add(cell.Key);
                }
            }
            //Filling in missing cells--so that "-" is placed wherever there is an empty cell
            
            for (int i = 0; i < rows.Count; i++)
            {
                TableRow r = rows[i];
                foreach (String header in headers)
                {
                    if (!r.Cells.ContainsKey(header))
                        r.Set(header, "-");
                }
            }
            // Fill-down: a "-" cell takes the previous row's value, and since the previous row is
            // already filled, a value carries through a run of blanks. Rows ["1.000 A", "-", "-"]
            // all become "1.000 A".
            if (!idmt)
            {
                for (int j = 1; j < rows.Count; ++j)
                {
                    TableRow r = rows[j];
                    foreach (string header in headers)
                    {
                        // Not filled: names with _RAMP or TIME, EVENT_TYPE, NAME and BI. Rows also
                        // need an INDEX without "/", which keeps HOLD ratio rows out.
                        if (!header.Contains("_RAMP") && !header.Contains("TIME")
                            && !header.Equals("EVENT_TYPE") && !header.Equals("NAME") && !header.Equals("BI")
                            && r.Cells[header].Equals("-") && r.Cells.ContainsKey("INDEX") && !r.Cells["INDEX"].Contains("/"))
                            r.Set(header, rows[j - 1].Cells[header]);
                    }
                }
            }
            
            List<string> remove = new List<string>();
            if (rows.Count > 1)
            {
                #region Row trimming           
                //Going through every data in each column, if every value is the same,
                //remove that column and let the header be the same as this value is exactly
                foreach (string header in headers)
                {
                    // GetColumn returns one entry per row, so "-" padding is removed before
                    // comparing.
                    List<string> list = GetColumn(rows, header);
                    list.RemoveAll((cell) => cell == "-");      //Ignore the cells with no values
                    // A column goes when at least two real values exist and all are equal. ["1
                    // A","1 A","-"] is removed, while ["1 A","-","-"] stays. Time columns, INDEX,
                    // EVENT_TYPE, ramp fields and whitelisted headers are never removed.
                    if (list.Distinct().Count() < 2 && list.Count>1 && header.ToUpper() != "ABS_TIME" &&
                        header.ToUpper() != "TIME" && header.ToUpper() != "JUST_TIME" &&
                        header.ToUpper() != "INDEX" && !header.Contains("_RAMP")
                        && header.ToUpper() != "EVENT_TYPE" && !WhitelistHeaders.Contains(header)) //If more than 1, some value has changed and should be visible
                    {
                        remove.Add(header);
                    }
                }
                // Removed in a separate loop because headers is being enumerated above.
                foreach (string header in remove)
                {
                    rows = RemoveColumn(rows, header);
                    headers.Remove(header);
                }
                #endregion
            }
            // The flag marks the first row only. CombineGenerators does not read it.
            bool firstRow = true;
            foreach (TableRow row in rows)
            {
                CombineGenerators(row, idmt, firstRow);
                firstRow = false;
            }

            // A table whose only column is INDEX (numbering with no data) is returned empty.
            // headers still lists the per-field GENERATOR keys merged above, so a table holding
            // only generator data is kept.
            if (headers.Count == 0 || (headers.Count == 1 && headers.First() == "INDEX"))
                rows = new List<TableRow>();

            return rows;
        }

        /// <summary>
        /// Gets a single column from a list of TableRows
        /// </summary>
        /// <param name="rows">TableRows</param>
        /// <param name="header">Column to extract</param>
        /// <returns>List of data from each row in the header</returns>
        static List<string> GetColumn(List<TableRow> rows, string header)
        {
            List<string> values = new List<string>();
            foreach (TableRow row in rows)
            {
                // Missing keys yield an empty string, not "-", so the two are treated as different
                // values by the Distinct checks in the settings tables.
                if (row.Cells.ContainsKey(header))
                    values.Add(row.Cells[header]);
                else
                    values.Add("");
            }
            return values;
        }

        /// <summary>
        /// Removes a column from all of the rows
        /// </summary>
        /// <param name="rows">List of TableRows to remove from</param>
        /// <param name="header">Column header to remove</param>
        /// <returns>List of modified table rows</returns>
        static List<TableRow> RemoveColumn(List<TableRow> rows, string header)
        {
            // Changes the rows in place and returns the same list.
            foreach (TableRow row in rows)
            {
                if (row.Cells.ContainsKey(header))
                {
                    row.Cells.Remove(header);
                }
            }
            return rows;
        }
        #endregion

        /// <summary>
        /// One table row: column key mapped to display text. Set replaces a value, and AddLine
        /// appends to it on a new line, which is how merged generator cells are built.
        /// </summary>
        private class TableRow
        {
            public Dictionary<string, string> Cells;
            public TableRow()
            {
                Cells = new Dictionary<string, string>();
            }
            public TableRow(Dictionary<string, string> cells)
            {
                // Uses the given dictionary as is. Clone passes a fresh one, so cloned rows do not
                // share cells.
                this.Cells = cells;
            }
            public void Set(string key, string value)
            {
                if (Cells.ContainsKey(key))
                    Cells[key] = value;
                else
                    Cells.Add(key, value);
            }
            public void Set(string key, int value)
            {
                Set(key, value.ToString());
            }
            public void AddLine(string key, string value)
            {
                // Appends on a new line, so repeated calls build a multi-line cell such as "1.000
                // A\n0.0 °".
                if (Cells.ContainsKey(key))
                    Cells[key] += "\n" + value;
                else
                    Cells.Add(key, value);
            }
            public override string ToString()
            {
                string str = "";
                foreach (var c in Cells)
                {
                    str += "(" + c.Key + "," + c.Value + ")";
                }
                return str;
            }
            public bool TrySet(BulkItem bi, string key)
            {
                return TrySet(bi, key, true);
            }
            public List<string> Headers
            {
                get
                {
                    // Returns a snapshot copy, so callers may add or remove cells while iterating
                    // the result.
                    return Cells.Keys.ToList();
                }
            }
            public TableRow Clone()
            {
                Dictionary<string, string> clone = new Dictionary<string, string>();
                foreach (var cell in Cells)
                    clone.Add(cell.Key, cell.Value);
                return new TableRow(clone);
            }
            public bool TrySet(BulkItem bi, string key, bool prettify)
            {
                if (bi.Exists(key))
                {
                    // Without prettifying, the raw value is written with a trailing space
                    // appended.
                    if (prettify)
                        Set(key, S9aPrettify.Value(bi[key]));
                    else
                        Set(key, bi[key].Value + " ");
                    return true;
                }
                else 
                    return false;
            }
            public bool TrySetIfDiff(BulkItem bi1, BulkItem bi2, string key)
            {
                // Compares raw value text, so "1.0" and "1.00" count as different. Writes the
                // first item's prettified value when they differ.
                if (bi1.Exists(key) && bi2.Exists(key) && bi1[key].Value != bi2[key].Value)
                {
                    Set(key, S9aPrettify.Value(bi1[key]));
                    return true;
                }
                else return false;
            }
            public bool TrySetIfDiff(BulkItem bi1, BulkItem bi2, string key, string cellKey)
            {
                if (bi1.Exists(key) && bi2.Exists(key) && bi1[key].Value != bi2[key].Value)
                {
                    Set(cellKey, S9aPrettify.Value(bi1[key]));
                    return true;
                }
                else return false;
            }
            public bool TrySet(BulkItem bi, string key, string cellKey)
            {
                if (bi.Exists(key))
                {
                    Set(cellKey, S9aPrettify.Value(bi[key]));
                    return true;
                }
                else return false;
            }
        }

        /// <summary>
        /// Method that clones a bulkdata or bulkSection element
        /// </summary>
        /// <param name="item">Item to clone</param>
        /// <returns>cloned bulkitem</returns>
        public static BulkItem Clone (BulkItem item)
        {
            // Copies recursively through the list overload. Items that are neither BulkData nor
            // BulkSection give null.
            if (item is BulkData)
                return new BulkData(item.Name, item.Value, item.Quoted);
            else if (item is BulkSection)
                return new BulkSection(item.Name, Clone(item.ItemList));
            else
                return null;
        }

        /// <summary>
        /// Method that clones an entire table
        /// </summary>
        /// <param name="items">a table to clone</param>
        /// <returns>cloned list</returns>
        public static List<BulkItem> Clone(IList<BulkItem> items)
        {
            List<BulkItem> clone = new List<BulkItem>();
            // Items that are neither BulkData nor BulkSection are left out, so the copy can be
            // shorter than the input.
            foreach (BulkItem item in items)
            {
                if (item is BulkData)
                {
                    clone.Add(new BulkData(item.Name, item.Value, item.Quoted));
                }
                else if (item is BulkSection)
                    clone.Add(new BulkSection(item.Name, Clone(item.ItemList)));
            }
            return clone;
        }
    }
}
