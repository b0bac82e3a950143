namespace ZalriRia.Tests
{
    /// <summary>
    /// One small TEST section per instrument besides TestData.MainTest, each with the parts its
    /// report shows (settings, results, reference curve, graph data).
    /// </summary>
    public static class InstrumentData
    {
        /// <summary>
        /// Same text as GraphData.Generator; extra must be whole lines ending in a newline.
        /// </summary>
        static string Generator(string name, string amplitude, string extra = "") =>
            "          GENERATOR BEGIN\n            NAME = " + name + "\n            AMPLITUDE = " + amplitude +
            "\n            PHASE = 0\n            FREQUENCY = 50.00\n" + extra + "          GENERATOR END\n";

        static string Generators(string generators) => "        GENERATORS BEGIN\n" + generators + "        GENERATORS END\n";

        /// <summary>
        /// The id is also the minute in CREATED, so it must be a single digit. A two-digit id would
        /// give "09:010:00". The config lines follow EXPERTMODE and must end in a newline.
        /// </summary>
        static string Head(string id, string name, string instrument, string config = "") =>
            "  TEST BEGIN\n    ID = " + id + "\n    NAME = \"" + name + "\"\n    COMMENTS = \"Comment " + id + "\"\n" +
            "    INSTRUMENT = " + instrument + "\n    CREATED = \"03/14/2024 09:0" + id + ":00\"\n" +
            "    MACHINE_CONFIG BEGIN\n      EXPERTMODE = OFF\n" + config + "    MACHINE_CONFIG END\n";

        /// <summary>
        /// With TM 0.10 the 2 A shot's inverse-curve time is 0.1 × 0.14 / (2^0.02 - 1) ≈ 1.003 s,
        /// close to the 1003.2 ms recorded.
        /// </summary>
        public static readonly string PrefaultTest = Head("2", "I> prefault and fault", "PR_F") + @"    SETTINGS BEGIN
      STATE BEGIN
        MAX_DURATION = 1000
" + Generators(Generator("I1", "0.500")) + @"      STATE END
      STATE BEGIN
        MAX_DURATION = 3000
        OFF_DELAY = 100
        BI = BI1
" + Generators(Generator("I1", "2.000")) + @"      STATE END
      REFERENCEGRAPHDATA BEGIN
        MEASURED = A
        CURVES BEGIN
          CURVE BEGIN
            TYPE = IEC_A_Inverse
            I_SET = 1.00
            TM = 0.10
            DEFTIME = 0.00
            MINTIME = 0
          CURVE END
        CURVES END
      REFERENCEGRAPHDATA END
    SETTINGS END
    RESULT BEGIN
      RECORD BEGIN
        TIME = 1003.2
        EVENT = Trip
        BI = BI1
" + Generators(Generator("I1", "2.000")) + @"      RECORD END
      RECORD BEGIN
        TIME = 431.7
        EVENT = Trip
        BI = BI1
" + Generators(Generator("I1", "4.000")) + @"      RECORD END
    RESULT END
  TEST END
";

        /// <summary>
        /// I1 ramps from 0.800 A at 0.100 A/s; tripping at 4030.5 ms gives 0.8 + 0.1 × 4.0305 ≈
        /// 1.203 A, the recorded amplitude.
        /// </summary>
        public static readonly string RampTest = Head("3", "I> by ramp", "RAMP") + @"    SETTINGS BEGIN
      STATE BEGIN
        MAX_DURATION = 500
" + Generators(Generator("I1", "0.800", "            AMPLITUDE_RAMP = 0.100\n")) + @"      STATE END
      STATE BEGIN
" + Generators(Generator("I1", "1.500")) + @"      STATE END
    SETTINGS END
    RESULT BEGIN
      RECORD BEGIN
        TIME = 4030.5
        EVENT = Trip
        BI = BI1
" + Generators(Generator("I1", "1.203")) + @"      RECORD END
    RESULT END
  TEST END
";

        /// <summary>
        /// The records carry no GENERATORS block. The first one times out at 1000 ms, the first
        /// state's MAX_DURATION.
        /// </summary>
        public static readonly string SequencerTest = Head("4", "Two states", "SEQR") + @"    SETTINGS BEGIN
      STATE BEGIN
        NAME = ""Healthy""
        MAX_DURATION = 1000
        BI = None
" + Generators(Generator("I1", "0.000")) + @"      STATE END
      STATE BEGIN
        NAME = ""Fault""
        MAX_DURATION = 2000
        BI = BI1
" + Generators(Generator("I1", "1.500")) + @"      STATE END
    SETTINGS END
    RESULT BEGIN
      RECORD BEGIN
        TIME = 1000
        EVENT = Timeout
        BI = None
      RECORD END
      RECORD BEGIN
        TIME = 1210
        EVENT = Trip
        BI = BI1
      RECORD END
    RESULT END
  TEST END
";

        public static readonly string CtTest = Head("5", "CT core 1", "CT_M", "      STD = \"IEC 61869\"\n") + @"    SETTINGS BEGIN
      CORE = 1
    SETTINGS END
    RESULT BEGIN
      RECORD BEGIN
        KNEE_VOLTAGE = 121.8
        KNEE_CURRENT = 0.02760
        SAMPLES BEGIN
          S BEGIN
            U = 6.090
            I = 0.001525
          S END
          S BEGIN
            U = 121.8
            I = 0.02760
          S END
          S BEGIN
            U = 147.2
            I = 0.09861
          S END
        SAMPLES END
      RECORD END
    RESULT END
  TEST END
";

        /// <summary>
        /// Z and PHI agree with REAL and IMAGINARY: √(1.294² + 4.830²) ≈ 5.000 and atan(4.830 /
        /// 1.294) ≈ 75.0°. The second shot doubles both parts and has no TIME.
        /// </summary>
        public static readonly string ImpedanceTest = Head("6", "Distance zone 1", "IMPE") + @"    SETTINGS BEGIN
      PHASES = 3
      GOOFY = FALSE
      FREQUENCY = 50.000
      UPE = 57.74
      Ih BEGIN
        REAL = 0.500
        IMAGINARY = -0.100
      Ih END
      PREFAULTTIME = 1.000
      MAXTIME = 2.000
      OFFDELAY = 0.100
      ZEROVOLTAGE = 0.500
      POSTFAULT = 0.500
      TESTMETHOD = IF
      IF = 5.000
      GCMODE = NONE
      RATIOS = FALSE
    SETTINGS END
    RESULT BEGIN
      SEQUENCE BEGIN
        FAULTTYPE = L1E
        ZL BEGIN
          REAL = 1.294
          IMAGINARY = 4.830
          Z = 5.000
          PHI = 75.0
        ZL END
        TIME = 0.0311
        BI = BI1
      SEQUENCE END
      SEQUENCE BEGIN
        FAULTTYPE = L1E
        ZL BEGIN
          REAL = 2.588
          IMAGINARY = 9.659
          Z = 10.000
          PHI = 75.0
        ZL END
      SEQUENCE END
    RESULT END
  TEST END
";
    }
}
