namespace ZalriRia.Tests
{
    /// <summary>
    /// One small TEST section per instrument that has a graph, written for the graph tests.
    /// </summary>
    public static class GraphData
    {
        /// <summary>
        /// The extra text goes in just before GENERATOR END, so it must be whole indented lines,
        /// each ending in a newline. The Ramp data passes its AMPLITUDE_RAMP line this way. PHASE
        /// and FREQUENCY are fixed; a test that needs another phase edits the returned text.
        /// </summary>
        public static string Generator(string name, string amplitude, string extra = "")
        {
            return @"          GENERATOR BEGIN
            NAME = " + name + @"
            AMPLITUDE = " + amplitude + @"
            PHASE = 0
            FREQUENCY = 50.00
" + extra + @"          GENERATOR END
";
        }

        /// <summary>
        /// Settings and result are pasted between their BEGIN and END lines as given, so each must
        /// be empty or end in a newline. The CT and impedance data leave settings empty.
        /// </summary>
        public static string Test(string id, string instrument, string settings, string result)
        {
            return @"  TEST BEGIN
    ID = " + id + @"
    NAME = """ + instrument + @" graph""
    COMMENTS = """"
    INSTRUMENT = " + instrument + @"
    CREATED = ""03/14/2024 09:00:00""
    MACHINE_CONFIG BEGIN
      EXPERTMODE = OFF
    MACHINE_CONFIG END
    SETTINGS BEGIN
" + settings + @"    SETTINGS END
    RESULT BEGIN
" + result + @"    RESULT END
  TEST END
";
        }

        /// <summary>
        /// The generators must be whole GENERATOR blocks, as Generator returns them. The block sits
        /// under MAX_DURATION, not under a BI line, so the record-stripping pattern in the graph
        /// tests leaves it alone.
        /// </summary>
        public static string State(string maxDuration, string generators)
        {
            return "      STATE BEGIN\n        MAX_DURATION = " + maxDuration + "\n        GENERATORS BEGIN\n" + generators + "        GENERATORS END\n      STATE END\n";
        }

        /// <summary>
        /// A null time leaves the TIME line out, as the last PreFault shot does; the graph test
        /// expects that shot not to be plotted. BI is always BI1.
        /// </summary>
        public static string Record(string time, string evt, string generators)
        {
            return "      RECORD BEGIN\n" + (time == null ? "" : "        TIME = " + time + "\n") + "        EVENT = " + evt + "\n        BI = BI1\n        GENERATORS BEGIN\n" + generators + "        GENERATORS END\n      RECORD END\n";
        }

        /// <summary>I1 swept over three shots, U1 held; the first shot timed out.</summary>
        public static readonly string Main = Test("1", "MAIN",
            "      MODE = \"ON+TIME\"\n" + State("5000", Generator("U1", "57.74") + Generator("I1", "2.000")),
            Record("5000.0", "Timeout", Generator("U1", "57.74") + Generator("I1", "1.000")) +
            Record("1003.5", "Trip", Generator("U1", "57.74") + Generator("I1", "2.000")) +
            Record("501.2", "Trip", Generator("U1", "57.74") + Generator("I1", "4.000")));

        /// <summary>An inverse stage from 1 A and a definite-time stage from 4 A; the last shot has no TIME.</summary>
        public static readonly string PreFault = Test("2", "PR_F",
            State("1000", Generator("I1", "0.500")) + State("5000", Generator("I1", "2.000")) + @"      REFERENCEGRAPHDATA BEGIN
        MEASURED = A
        CURVES BEGIN
          CURVE BEGIN
            TYPE = IEC_A_Inverse
            I_SET = 1.00
            TM = 0.20
            DEFTIME = 0.00
            MINTIME = 0
          CURVE END
          CURVE BEGIN
            TYPE = Definite_Time
            I_SET = 4.00
            TM = 0.00
            DEFTIME = 0.10
            MINTIME = 0
          CURVE END
        CURVES END
      REFERENCEGRAPHDATA END
",
            Record("2006.0", "Trip", Generator("I1", "2.000")) +
            Record("101.0", "Trip", Generator("I1", "5.000")) +
            Record(null, "Timeout", Generator("I1", "0.900")));

        /// <summary>U1 ramps down at 1 V/s from 57.74 V to 40 V; I1 is held.</summary>
        public static readonly string Ramp = Test("3", "RAMP",
            State("500", Generator("U1", "57.74", "            AMPLITUDE_RAMP = -1.000\n") + Generator("I1", "1.000")) +
            State("0", Generator("U1", "40.00") + Generator("I1", "1.000")),
            Record("11450.0", "Trip", Generator("U1", "46.29") + Generator("I1", "1.000")));

        /// <summary>
        /// The graph plots each sample as current against voltage, for example 0.002,10, and the
        /// knee as one more point at 0.03,120.
        /// </summary>
        public static readonly string Ct = Test("4", "CT_M", "", @"      RECORD BEGIN
        KNEE_VOLTAGE = 120.0
        KNEE_CURRENT = 0.030
        SAMPLES BEGIN
          S BEGIN
            U = 10.0
            I = 0.002
          S END
          S BEGIN
            U = 100.0
            I = 0.010
          S END
          S BEGIN
            U = 130.0
            I = 0.050
          S END
        SAMPLES END
      RECORD END
");

        /// <summary>A tripped SEQUENCE shot on L1E and a PULSE shot on L2L3 that did not trip.</summary>
        public static readonly string Impedance = Test("5", "IMPE", "", @"      SEQUENCE BEGIN
        FAULTTYPE = L1E
        ZL BEGIN
          REAL = 1.000
          IMAGINARY = 4.000
          Z = 4.123
          PHI = 75.96
        ZL END
        TIME = 0.0300
      SEQUENCE END
      PULSE BEGIN
        FAULTTYPE = L2L3
        ZL BEGIN
          REAL = 2.000
          IMAGINARY = -5.000
          Z = 5.385
          PHI = -68.20
        ZL END
      PULSE END
");
    }
}
