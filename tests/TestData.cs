using System;
using System.IO;
using System.Linq;
using System.Text;
using Dalleno.Bulk;
using Dalleno.Formatters.Bulk.Bulk;
using Dalleno.Helpers.S9a;
using Localization;

namespace ZalriRia.Tests
{
    /// <summary>
    /// Small test files in the bulk format, and the set-up Program.Main does before a file opens.
    /// </summary>
    public static class TestData
    {
        public static readonly string ConfigFolder = Path.Combine(Path.GetTempPath(), "zalriria-tests-" + Guid.NewGuid().ToString("N"));

        static TestData()
        {
            // The program keeps its template under ApplicationData ($XDG_CONFIG_HOME under Mono).
            Directory.CreateDirectory(ConfigFolder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigFolder);
            var localizer = new LngLocalizer(ConfigFolder, ConfigFolder) { Language = null };
            S9aPrettify.Localize(localizer);
        }

        public static void Init() { }

        public const string MainTest = @"  TEST BEGIN
    ID = 1
    NAME = ""I> two shots""
    COMMENTS = ""Setting 1 A""
    INSTRUMENT = MAIN
    CREATED = ""03/14/2024 08:31:05""
    MACHINE_CONFIG BEGIN
      EXPERTMODE = OFF
    MACHINE_CONFIG END
    SETTINGS BEGIN
      MODE = ""ON+TIME""
      STATE BEGIN
        MAX_DURATION = 5000
        GENERATORS BEGIN
          GENERATOR BEGIN
            NAME = I1
            AMPLITUDE = 2.000
            PHASE = 0
            FREQUENCY = 50.00
          GENERATOR END
        GENERATORS END
      STATE END
    SETTINGS END
    RESULT BEGIN
      RECORD BEGIN
        TIME = 1003.5
        EVENT = Trip
        BI = BI1
        GENERATORS BEGIN
          GENERATOR BEGIN
            NAME = I1
            AMPLITUDE = 2.000
            PHASE = 0
            FREQUENCY = 50.00
          GENERATOR END
        GENERATORS END
      RECORD END
      RECORD BEGIN
        TIME = 501.2
        EVENT = Trip
        BI = BI1
        GENERATORS BEGIN
          GENERATOR BEGIN
            NAME = I1
            AMPLITUDE = 4.000
            PHASE = 0
            FREQUENCY = 50.00
          GENERATOR END
        GENERATORS END
      RECORD END
    RESULT END
  TEST END
";

        /// <summary>
        /// A whole file: HEAD with its labels and a watermark that matches, then the tests. The
        /// signature is not the maker's, so the licence check refuses it.
        /// </summary>
        public static string File(params string[] tests)
        {
            var head = @"TESTFILE BEGIN
  HEAD BEGIN
    VERSION = 1
    SERIAL_NO = ""LX9-00001""
    CREATED = ""03/14/2024 08:12:40""
    WATERMARK = """"
    FEATURE_LIST = ""LX9-00001;VIEWER;MAIN;PR_F;RAMP;SEQR;CT_M;IMPE""
    SIGNED_HASH = """ + Convert.ToBase64String(new byte[128]) + @"""
    IDLABEL1 = ""Substation""
    IDTEXT1 = ""North""
    IDLABEL2 = ""Bay""
    IDTEXT2 = ""E04""
  HEAD END
";
            var bulk = Parse(head + string.Concat(tests) + "TESTFILE END\n");
            S9aMeta.Abrakadabra(bulk);
            return Write(bulk);
        }

        public static BulkItem Parse(string text)
        {
            return (BulkItem)new BulkBulkFormatter().Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(text)));
        }

        public static string Write(BulkItem bulk)
        {
            var stream = new MemoryStream();
            new BulkBulkFormatter().Serialize(stream, bulk);
            return new UTF8Encoding(false).GetString(stream.ToArray()).TrimStart('\uFEFF');
        }

        /// <summary>
        /// The file parsed and prepared the way the main window does after the licence check.
        /// </summary>
        public static BulkItem Opened(params string[] tests)
        {
            var bulk = Parse(File(tests));
            bulk.AddIDTexts();
            bulk.Clean();
            return bulk;
        }
    }
}
