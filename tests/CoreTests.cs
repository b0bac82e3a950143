using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Dalleno.Adapters;
using Dalleno.Bulk;
using Dalleno.Formatters.S9aReport.Json;
using Dalleno.Helpers.S9a;
using Dalleno.S9aReport;
using Xunit;

namespace ZalriRia.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so TestData.Init runs before each one.
        /// </summary>
        public CoreTests() { TestData.Init(); }

        [Fact]
        public void BulkFileIsReadAndWrittenBackUnchanged()
        {
            var text = TestData.File(TestData.MainTest);
            var bulk = TestData.Parse(text);

            // Writing the parsed file must give back its exact text, so spacing and the quoting of
            // each value must survive a round trip. NAME keeps its quotes and INSTRUMENT stays
            // bare.
            Assert.Equal(text, TestData.Write(bulk));
            var test = bulk["TEST"];
            // ["RECORD", 1] is the second RECORD under RESULT, and its Index reports that 1.
            Assert.Equal("TESTFILE.TEST.RESULT.RECORD", test["RESULT"]["RECORD", 1].NameFull);
            Assert.Equal(1, test["RESULT"]["RECORD", 1].Index);
            Assert.Equal("I> two shots", (string)test["NAME"]);
            Assert.True(test["NAME"].Quoted);
            Assert.False(test["INSTRUMENT"].Quoted);
            Assert.Equal(501.2, (double)test["RESULT"]["RECORD", 1]["TIME"]);
            Assert.Same(test, test["RESULT"]["RECORD"]["GENERATORS"].Ancestor("TEST"));
        }

        /// <summary>
        /// Each input breaks one rule: a value with no "=", an unclosed quote, an END with no
        /// BEGIN, an END naming another block, an inner block closed by the outer name, and a blank
        /// line after the last END.
        /// </summary>
        [Theory]
        [InlineData("A BEGIN\n  B 1\nA END\n")]
        [InlineData("A BEGIN\n  B = \"1\nA END\n")]
        [InlineData("A END\n")]
        [InlineData("A BEGIN\n  B = 1\nB END\n")]
        [InlineData("A BEGIN\n  C BEGIN\n  A END\nA END\n")]
        [InlineData("A BEGIN\nA END\n\n")]
        public void MalformedBulkIsRefused(string text)
        {
            Assert.Throws<SerializationException>(() => TestData.Parse(text));
        }

        [Fact]
        public void MissingItemAndQuoteInValueAreRefused()
        {
            var bulk = TestData.Parse(TestData.File(TestData.MainTest));

            // The file has RECORD 0 and 1 only, so asking for index 2 throws instead of giving
            // null.
            Assert.Throws<BulkInvalidException>(() => bulk["TEST"]["RESULT"]["RECORD", 2]);
            // A value holding a quote is refused, and the old value stays, as the next line
            // checks.
            Assert.Throws<ArgumentException>(() => bulk["TEST"]["NAME"].Value = "a \"b\"");
            Assert.Equal("I> two shots", (string)bulk["TEST"]["NAME"]);
        }

        [Fact]
        public void EditsMarkTheFileDirtyAndRemovedItemsLeaveTheirParent()
        {
            // Opened starts clean, so any dirtiness seen afterwards comes from the edit below.
            var bulk = TestData.Opened(TestData.MainTest);
            Assert.False(bulk.IsDirty);

            var result = bulk["TEST"]["RESULT"];
            var first = result["RECORD"];
            // Removing an item detaches it (Parent becomes null). The following RECORD then
            // answers result["RECORD"] and stays under result.
            result.Remove(first);
            Assert.Null(first.Parent);
            Assert.Same(result, result["RECORD"].Parent);
            Assert.True(bulk.IsDirty);
        }

        [Fact]
        public void LicenceCheckRefusesAFileMadeHere()
        {
            var bulk = TestData.Parse(TestData.File(TestData.MainTest));

            // A file written by these tests carries no valid licensing, so the check must fail.
            Assert.False(bulk.CheckLicensing());
        }

        [Fact]
        public void CleanAddsTheFieldsItAssertsWithoutMarkingDirty()
        {
            // COMMENTS is taken out so that Clean has to add it. It comes back as an empty value,
            // and Clean's own additions leave IsDirty false.
            var bulk = TestData.Parse(TestData.File(TestData.MainTest.Replace("    COMMENTS = \"Setting 1 A\"\n", "")));
            bulk.Clean();

            Assert.Equal("", (string)bulk["TEST"]["COMMENTS"]);
            Assert.False(bulk.IsDirty);
        }

        [Theory]
        [InlineData("TESTFILE", "1", true)]
        [InlineData("TESTFILE", "2", false)]
        [InlineData("OTHERFILE", "1", false)]
        public void IsSupportedRefusesAFileOfAnotherKind(string top, string version, bool supported)
        {
            // Both the top block name and VERSION are swapped. Only TESTFILE with version 1 is
            // supported.
            var text = TestData.File(TestData.MainTest).Replace("TESTFILE", top).Replace("VERSION = 1", "VERSION = " + version);

            Assert.Equal(supported, TestData.Parse(text).IsSupported());
        }

        [Fact]
        public void ReportSettingsAreWrittenAsJsonAndReadBackWithTheirTemplate()
        {
            var bulk = TestData.Opened(TestData.MainTest);
            var root = new S9aReportRoot(bulk) { HeaderText = "Acme", ShowFooterOnAllPages = false };
            root.HeaderText1.Add("Line 1");
            // The arguments are name, Include (false), PageBreak (true), a null, and the four
            // GroupData values, as the asserts below read them back.
            root.GroupList.Add(new S9aReportGroup("Second", false, true, null, new List<string> { "a", "b", "c", "d" }));
            var test = root.GroupList[0].TestList[0];
            root.GroupList[0].TestList.Remove(test);
            root.GroupList[1].TestList.Add(test);
            test.IncludeSettings = true;
            test.Comments = "Checked";

            var report = new MemoryStream();
            new S9aReportJsonFormatter().Serialize(report, root);
            // The template is written to the config folder before the report is read back with it.
            var templatePath = Path.Combine(TestData.ConfigFolder, "ZalriRia", "template.s9t");
            Directory.CreateDirectory(Path.GetDirectoryName(templatePath));
            using (var template = new FileStream(templatePath, FileMode.Create))
                new S9aReportJsonFormatter().SerializeTemplate(template, root);

            report.Position = 0;
            // The bulk in the streaming context is what lets read tests refer to the same items,
            // checked with Assert.Same below.
            var formatter = new S9aReportJsonFormatter { Context = new StreamingContext(StreamingContextStates.All, bulk) };
            var read = (S9aReportRoot)formatter.Deserialize(report);

            Assert.Equal("Acme", read.HeaderText);
            Assert.False(read.ShowFooterOnAllPages);
            Assert.Equal(new[] { "Line 1" }, read.HeaderText1);
            Assert.Equal(new[] { "All tests", "Second" }, read.GroupList.Select(group => group.Name));
            Assert.Empty(read.GroupList[0].TestList);
            var readGroup = read.GroupList[1];
            Assert.False(readGroup.Include);
            Assert.True(readGroup.PageBreak);
            Assert.Equal(new[] { "a", "b", "c", "d" }, readGroup.GroupData);
            var readTest = readGroup.TestList.Single();
            Assert.Same(bulk["TEST"], readTest.Bulk);
            Assert.True(readTest.IncludeSettings);
            Assert.Equal("Checked", readTest.Comments);
            Assert.False(read.IsDirty);
        }

        [Fact]
        public void ReportSettingsWithoutTheOptionalKeysReloadWithTheirDefaults()
        {
            var bulk = TestData.Opened(TestData.MainTest);
            var root = new S9aReportRoot(bulk);
            root.GroupList[0].PageBreak = true;
            root.GroupList[0].TestList[0].PageBreak = true;
            var report = new MemoryStream();
            new S9aReportJsonFormatter().Serialize(report, root);
            var json = Newtonsoft.Json.Linq.JObject.Parse(System.Text.Encoding.UTF8.GetString(report.ToArray()));
            // PageBreak and IncludeReference are stripped everywhere in the JSON. The reader must
            // then fall back to false for both.
            foreach (var property in json.Descendants().OfType<Newtonsoft.Json.Linq.JProperty>().Where(property => property.Name == "PageBreak" || property.Name == "IncludeReference").ToList())
                property.Remove();
            var templatePath = Path.Combine(TestData.ConfigFolder, "ZalriRia", "template.s9t");
            Directory.CreateDirectory(Path.GetDirectoryName(templatePath));
            using (var template = new FileStream(templatePath, FileMode.Create))
                new S9aReportJsonFormatter().SerializeTemplate(template, root);

            var formatter = new S9aReportJsonFormatter { Context = new StreamingContext(StreamingContextStates.All, bulk) };
            var read = (S9aReportRoot)formatter.Deserialize(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(json.ToString())));

            Assert.False(read.GroupList[0].PageBreak);
            Assert.False(read.GroupList[0].TestList[0].PageBreak);
            Assert.False(read.GroupList[0].TestList[0].IncludeReference);
            // With the first test's Id changed to "9", reading must fail with
            // NotSupportedException.
            json["GroupList"][0]["TestList"][0]["Id"] = "9";
            Assert.Throws<NotSupportedException>(() => formatter.Deserialize(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(json.ToString()))).ToString());
        }

        [Fact]
        public void ANewLocalizerGivesTheDefaultTextsBeforeALanguageIsSet()
        {
            // No language is set yet, so both calls must hand back the default text they were
            // given.
            var localizer = new Localization.LngLocalizer(TestData.ConfigFolder, TestData.ConfigFolder);
            var text = "Open";

            localizer.SetText("OPEN", ref text);

            Assert.Equal("Open", text);
            Assert.Equal("Quit", localizer.GetText("QUIT", "Quit"));
        }

        /// <summary>
        /// Two protected overloads of the same name. Raise has to pick one, and the event must fire
        /// exactly once.
        /// </summary>
        private class Overloaded : System.ComponentModel.INotifyPropertyChanged
        {
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged(string propertyName) { OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(propertyName)); }
            protected void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args) { PropertyChanged?.Invoke(this, args); }
        }

        [Fact]
        public void RaiseFindsTheEventArgsOverloadOfOnPropertyChanged()
        {
            var source = new Overloaded();
            var raised = new List<string>();
            source.PropertyChanged += (sender, args) => raised.Add(args.PropertyName);

            Dalleno.Helpers.CSharp.INotifyPropertyChangedImpl.Raise(source, "Name");

            Assert.Equal(new[] { "Name" }, raised);
        }

        [Fact]
        public void EncryptedTextDecryptsToTheSameText()
        {
            // A 32-byte key of the values 1 to 32. The text mixes non-ASCII letters and Ω, so the
            // round trip also checks the text encoding.
            var key = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();

            Assert.Equal("Mätvärde 5 Ω", Crypto.Crypto.Decrypt(Crypto.Crypto.Encrypt("Mätvärde 5 Ω", key), key));
        }

        private class Source { }
        private class Middle { }
        private class Wanted { public string Route; }

        [Fact]
        public void AdapterResolverPicksTheChainThatMatchesTheHints()
        {
            // Three adapters: Source to Wanted directly, and a chain Source to Middle (hint "Via")
            // to Wanted (hint "Middle").
            AdapterResolver.Register<Source, Wanted>(source => new Wanted { Route = "direct" });
            AdapterResolver.Register<Source, Middle>(source => new Middle(), new[] { "Via" });
            AdapterResolver.Register<Middle, Wanted>((middle, hints) => new Wanted { Route = "via " + string.Join(",", hints) }, new[] { "Middle" });

            Assert.Equal("direct", AdapterResolver.Resolve<Wanted>(new Source()).Route);
            // "Via" and "Middle" are used up by the chain, so the last adapter gets no hints left
            // and gives "via ". With "Extra" added, it gives "via Extra".
            Assert.Equal("via ", AdapterResolver.Resolve<Wanted>(new Source(), new[] { "Via", "Middle" }).Route);
            Assert.Equal("via Extra", AdapterResolver.Resolve<Wanted>(new Source(), new[] { "Via", "Middle", "Extra" }).Route);
            // Nothing is registered from a Middle array, so resolving it throws.
            Assert.Throws<NotSupportedException>(() => AdapterResolver.Resolve<Wanted>(new Middle[0]));
        }
    }
}
