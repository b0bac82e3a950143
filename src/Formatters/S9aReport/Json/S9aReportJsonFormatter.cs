/*
 * Reads and writes report layouts as JSON with Newtonsoft.Json, keeping the report body and its
 * header/footer template in separate documents. Serialize writes version, meta data, groups and
 * tests, while SerializeTemplate writes header, footer and logo settings. Reading a report
 * combines the JSON from the given stream with a fixed template file under the application-data
 * folder into one S9aReportRoot. The generic Deserialize builds root, groups and tests recursively
 * and ties each test to a TEST item of a BulkSection, taken from Context.Context or passed in, by
 * matching its ID. JSON reader errors surface as SerializationException, and failures inside the
 * generic Deserialize surface as NotSupportedException.
 */
using Dalleno.Bulk;
using Dalleno.Helpers.CSharp;
using Dalleno.S9aReport;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Dalleno.Formatters.S9aReport.Json
{
    public class S9aReportJsonFormatter : IFormatter
    {
        /// <summary>
        /// The parameterless and Stream overloads of Deserialize cast Context.Context to
        /// BulkSection, so it must hold the bulk data before they are called.
        /// </summary>
        public StreamingContext Context { get; set; }

        /// <summary>
        /// Reads as null, and setting it throws, as does setting SurrogateSelector.
        /// </summary>
        public SerializationBinder Binder
        {
            get
            {
                return null;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public ISurrogateSelector SurrogateSelector
        {
            get
            {
                return null;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Loads only the template file and returns a root with version 0, a null group list and no
        /// meta data. The folder is created if missing, but FileMode.Open still throws when the
        /// file itself does not exist.
        /// </summary>
        public object Deserialize()
        {
            if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\ZalriRia"))
            {
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\ZalriRia");
            }

            using
                (
                    var textReader =
                        new StreamReader(
                            new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\ZalriRia\template.s9t", FileMode.Open,
                            FileAccess.Read), true)
                )
            {
                try
                {
                    var jsonReader = new JsonTextReader(textReader);
                    // The template file is parsed as one JSON value, and the BulkSection for the
                    // root comes from Context.Context.
                    var graph = DeserializeTemplate(JToken.ReadFrom(jsonReader), (BulkSection)Context.Context);
                    // Anything left after the first JSON value, such as a second object, makes the
                    // file invalid rather than being silently ignored. The JSON reader may already
                    // hold it in its buffer, so it is asked first.
                    if (jsonReader.Read() || !textReader.EndOfStream)
                    {
                        throw new SerializationException();
                    }

                    return graph;
                }
                catch (JsonException)
                {
                    // Malformed JSON is reported as SerializationException; other exceptions pass
                    // through unchanged.
                    throw new SerializationException();
                }
            }
        }

        /// <summary>
        /// Works like the parameterless overload but reads the template from the given path with an
        /// explicit BulkSection, so Context is not used.
        /// </summary>
        public object Deserialize(string path, BulkSection bulk)
        {
            using (var textReader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read), true))
            {
                try
                {
                    var jsonReader = new JsonTextReader(textReader);
                    var graph = DeserializeTemplate(JToken.ReadFrom(jsonReader), bulk);
                    if (jsonReader.Read() || !textReader.EndOfStream)
                    {
                        throw new SerializationException();
                    }

                    return graph;
                }
                catch (JsonException)
                {
                    throw new SerializationException();
                }
            }
        }

        /// <summary>
        /// Builds a root from template properties only. Each text list is an array of one-property
        /// objects, e.g. "HeaderText1": [{"HeaderText":"A"},{"HeaderText":"B"}] gives ["A","B"].
        /// The JSON key ReverseHeader feeds reverseHeaderLogo.
        /// </summary>
        private S9aReportRoot DeserializeTemplate(JToken jtokenTemplate, BulkSection bulk)
        {
            var showHeader = (bool)jtokenTemplate["ShowHeader"];
            var showHeaderOnAllPages = (bool)jtokenTemplate["ShowHeaderOnAllPages"];
            var showFooter = (bool)jtokenTemplate["ShowFooter"];
            var showFooterOnAllPages = (bool)jtokenTemplate["ShowFooterOnAllPages"];
            var headerText = (string)jtokenTemplate["HeaderText"];
            var reverseHeaderLogo = (bool)jtokenTemplate["ReverseHeader"];
            var headerText1 = jtokenTemplate["HeaderText1"].Select(childJtoken => (string)childJtoken["HeaderText"]).ToList();
            var headerText2 = jtokenTemplate["HeaderText2"].Select(childJtoken => (string)childJtoken["HeaderText"]).ToList();
            var footerText1 = jtokenTemplate["FooterText1"].Select(childJtoken => (string)childJtoken["FooterText"]).ToList();
            var footerText2 = jtokenTemplate["FooterText2"].Select(childJtoken => (string)childJtoken["FooterText"]).ToList();
            var logoLocation = (string)jtokenTemplate["LogoLocation"];

            // Arguments are positional and must keep the constructor's order. Here the report
            // fields are fixed: version 0, null groups, null meta data and labels, merge off and
            // includeCreated on.
            return new S9aReportRoot(bulk, 0, null, showHeader, showHeaderOnAllPages, showFooter, showFooterOnAllPages, headerText, headerText1,
                headerText2, footerText1, footerText2, logoLocation, reverseHeaderLogo, null, null, false, true);
        }

        /// <summary>
        /// Reads the report body from the caller's stream and the header/footer settings from the
        /// template file, so both must be present. Only the template reader is disposed; the
        /// caller's stream stays open.
        /// </summary>
        public object Deserialize(Stream serializationStream)
        {
            var reader = new StreamReader(serializationStream, true);

            if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\ZalriRia"))
            {
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\ZalriRia");
            }

            try
            {
                using
                (
                    var textReader =
                        new StreamReader(
                            new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\ZalriRia\template.s9t", FileMode.Open,
                            FileAccess.Read), true)
                )
                {

                    var jsonReader = new JsonTextReader(reader);
                    var graph = Deserialize<S9aReportRoot>(JToken.ReadFrom(jsonReader), (BulkSection)Context.Context,
                        JToken.ReadFrom(new JsonTextReader(textReader)));

                    // The trailing-content check covers the caller's stream only; the template
                    // file is read as one JSON value without it.
                    if (jsonReader.Read() || !reader.EndOfStream)
                    {
                        throw new SerializationException();
                    }

                    return graph;
                }
            }
            catch (JsonException)
            {
                throw new SerializationException();
            }
        }

        /// <summary>
        /// Chooses what to build from T rather than from the token: the root reads its groups, each
        /// group reads its tests, and each test is looked up in bulk. Only the root case uses
        /// jtokenTemplate, which defaults to null for the other cases.
        /// </summary>
        private T Deserialize<T>(JToken jToken, BulkSection bulk, JToken jtokenTemplate = null)
        {
            // Any failure in the cases, such as a missing property, a wrong value type or an
            // unmatched test Id, is rethrown as NotSupportedException without the original
            // exception.
            try
            {
                return (T)SwitchValue<object>.On(typeof(T), null)
                    .Case(typeof(S9aReportRoot), () =>
                    {
                        var version = (int)jToken["Version"];
                        var includeCreated = (bool)jToken["IncludeCreated"];
                        var mergeMetaInfoWithHeader = (bool)jToken["MergeMetaWithHeader"];
                        // Meta data and labels are arrays of one-property objects, e.g.
                        // [{"ReportMeta":"x"}] gives ["x"].
                        var reportMetaDataLabels = jToken["ReportMetaDataLabels"].Select(childJtoken => (string)childJtoken["ReportMetaLabels"]).ToList();
                        var reportMetaData = jToken["ReportMetaData"].Select(childJtoken => (string)childJtoken["ReportMeta"]).ToList();

                        // The groups are passed on as a Select query without ToList, unlike the
                        // string lists, which are copied with ToList.
                        var childList = jToken["GroupList"].Select(childJToken => Deserialize<S9aReportGroup>(childJToken, bulk));

                        // These values come from the template token, not the report token, so a
                        // root can only be read together with a template; the reads mirror
                        // DeserializeTemplate.
                        var showHeader = (bool)jtokenTemplate["ShowHeader"];
                        var showHeaderOnAllPages = (bool)jtokenTemplate["ShowHeaderOnAllPages"];
                        var showFooter = (bool)jtokenTemplate["ShowFooter"];
                        var showFooterOnAllPages = (bool)jtokenTemplate["ShowFooterOnAllPages"];
                        var headerText = (string)jtokenTemplate["HeaderText"];
                        var reverseHeaderLogo = (bool)jtokenTemplate["ReverseHeader"];
                        var headerText1 = jtokenTemplate["HeaderText1"].Select(childJtoken => (string)childJtoken["HeaderText"]).ToList();
                        var headerText2 = jtokenTemplate["HeaderText2"].Select(childJtoken => (string)childJtoken["HeaderText"]).ToList();
                        var footerText1 = jtokenTemplate["FooterText1"].Select(childJtoken => (string)childJtoken["FooterText"]).ToList();
                        var footerText2 = jtokenTemplate["FooterText2"].Select(childJtoken => (string)childJtoken["FooterText"]).ToList();
                        var logoLocation = (string)jtokenTemplate["LogoLocation"];

                        return new S9aReportRoot(bulk, version, childList, showHeader, showHeaderOnAllPages, showFooter, showFooterOnAllPages, headerText, headerText1,
                            headerText2, footerText1, footerText2, logoLocation, reverseHeaderLogo, reportMetaData, reportMetaDataLabels,
                            mergeMetaInfoWithHeader, includeCreated);
                    })
                    .Case(typeof(S9aReportGroup), () => 
                    {
                        var name = (string)jToken["Name"];
                        var include = (bool)jToken["Include"];
                        // PageBreak may be absent and then counts as false; the writer always
                        // emits it.
                        var pageBreak = (jToken["PageBreak"] != null) ? (bool) jToken["PageBreak"] : false;
                        var childList = jToken["TestList"].Select(childJToken => Deserialize<S9aReportTest>(childJToken, bulk));
                        // GroupData entries are objects with one Entry property, e.g.
                        // [{"Entry":"x"}] gives ["x"].
                        var groupData = jToken["GroupData"].Select(childJtoken => (string) childJtoken["Entry"]).ToList();

                        return new S9aReportGroup(name, include, pageBreak, childList, groupData);
                    })
                    .Case(typeof(S9aReportTest), () =>
                    {
                        // Single requires exactly one TEST item whose ID equals the stored Id.
                        // With none, or with two items both having ID "5" for Id "5", it throws
                        // and the whole read fails with NotSupportedException.
                        var testBulk = bulk.All("TEST").Single(bulkTest => (string)bulkTest["ID"] == (string)jToken["Id"]);
                        var testInclude = (bool)jToken["Include"];
                        var testIncludeSettings = (bool)jToken["IncludeSettings"];
                        var testIncludeResult = (bool)jToken["IncludeResult"];
                        var testIncludeGraph = (bool)jToken["IncludeGraph"];
                        var testIncludeTimeStamp = (bool)jToken["IncludeTimeStamp"];
                        var testComments = (string)jToken["Comments"];
                        var testName = (string) jToken["Name"];
                        // IncludeReference and PageBreak are optional and default to false when
                        // missing.
                        var testIncludeReference = (jToken["IncludeReference"] != null) ? (bool) jToken["IncludeReference"] : false;
                        var testPageBreak = (jToken["PageBreak"] != null) ? (bool)jToken["PageBreak"] : false;

                        // No instrument cases are listed, so the default builds a plain
                        // S9aReportTest whatever INSTRUMENT holds.
                        return SwitchValue<S9aReportTest>.On((string)testBulk["INSTRUMENT"], null)
                            .Default(() => new S9aReportTest(testBulk, testInclude, testIncludeSettings, testIncludeResult, testIncludeGraph, testComments, testName, 
                                                             testIncludeTimeStamp, testIncludeReference, testPageBreak));
                    })
                    .Case(typeof(S9aReportGraph), () =>
                    {
                        // This case expects the token to be a JProperty, whose property name
                        // becomes the graph name.
                        var name = ((JProperty)jToken).Name;
                        var axesType = (string) jToken["AxesType"];
                        return new S9aReportGraph(name, axesType);
                    })
                    .Default();
            }
            catch (Exception)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Writes the report body only; template settings go through SerializeTemplate. The JSON is
        /// indented, and the writer is flushed but not closed, so the caller's stream stays open.
        /// </summary>
        public void Serialize(Stream serializationStream, object graph)
        {
            var writer = new JsonTextWriter(new StreamWriter(serializationStream));
            writer.Formatting = Formatting.Indented;

            Serialize(writer, graph);
            writer.Flush();
        }

        /// <summary>
        /// Writes the header, footer and logo settings that the Deserialize overloads read back
        /// from the template file.
        /// </summary>
        public void SerializeTemplate(Stream serializationStream, object graph)
        {
            var writer = new JsonTextWriter(new StreamWriter(serializationStream));
            writer.Formatting = Formatting.Indented;

            SerializeTemplate(writer, graph);
            writer.Flush();
        }

        /// <summary>
        /// Property names must match DeserializeTemplate and the root case of Deserialize&lt;T&gt;;
        /// ReverseHeaderLogo is stored under the key ReverseHeader.
        /// </summary>
        private void SerializeTemplate(JsonWriter jsonWriter, object graph)
        {
            SwitchType.On(graph)
            .Case<S9aReportRoot>(
            bulkReportRoot =>
            {
                jsonWriter.WriteStartObject();

                jsonWriter.WritePropertyName("ShowHeader");
                jsonWriter.WriteValue(bulkReportRoot.ShowHeader);
                jsonWriter.WritePropertyName("ShowHeaderOnAllPages");
                jsonWriter.WriteValue(bulkReportRoot.ShowHeaderOnAllPages);
                jsonWriter.WritePropertyName("ShowFooter");
                jsonWriter.WriteValue(bulkReportRoot.ShowFooter);
                jsonWriter.WritePropertyName("ShowFooterOnAllPages");
                jsonWriter.WriteValue(bulkReportRoot.ShowFooterOnAllPages);
                jsonWriter.WritePropertyName("HeaderText");
                jsonWriter.WriteValue(bulkReportRoot.HeaderText);
                jsonWriter.WritePropertyName("ReverseHeader");
                jsonWriter.WriteValue(bulkReportRoot.ReverseHeaderLogo);
                jsonWriter.WritePropertyName("HeaderText1");
                jsonWriter.WriteStartArray();
                // Each string is wrapped in its own object, e.g. ["A"] becomes
                // [{"HeaderText":"A"}], the shape the reader unwraps with Select.
                foreach (var item in bulkReportRoot.HeaderText1)
                {
                    jsonWriter.WriteStartObject();
                    jsonWriter.WritePropertyName("HeaderText");
                    jsonWriter.WriteValue(item);
                    jsonWriter.WriteEndObject();
                }
                jsonWriter.WriteEndArray();
                jsonWriter.WritePropertyName("HeaderText2");
                jsonWriter.WriteStartArray();
                foreach (var item in bulkReportRoot.HeaderText2)
                {
                    jsonWriter.WriteStartObject();
                    jsonWriter.WritePropertyName("HeaderText");
                    jsonWriter.WriteValue(item);
                    jsonWriter.WriteEndObject();
                }
                jsonWriter.WriteEndArray();
                jsonWriter.WritePropertyName("FooterText1");
                jsonWriter.WriteStartArray();
                foreach (var item in bulkReportRoot.FooterText1)
                {
                    jsonWriter.WriteStartObject();
                    jsonWriter.WritePropertyName("FooterText");
                    jsonWriter.WriteValue(item);
                    jsonWriter.WriteEndObject();
                }
                jsonWriter.WriteEndArray();
                jsonWriter.WritePropertyName("FooterText2");
                jsonWriter.WriteStartArray();
                foreach (var item in bulkReportRoot.FooterText2)
                {
                    jsonWriter.WriteStartObject();
                    jsonWriter.WritePropertyName("FooterText");
                    jsonWriter.WriteValue(item);
                    jsonWriter.WriteEndObject();
                }
                jsonWriter.WriteEndArray();
                jsonWriter.WritePropertyName("LogoLocation");
                jsonWriter.WriteValue(bulkReportRoot.LogoLocation);

                jsonWriter.WriteEndObject();
            });
        }

        /// <summary>
        /// Writes the root, then each group and each test by recursion. Keys must match those read
        /// by Deserialize&lt;T&gt;, e.g. MergeMetaInfoWithHeader is stored as MergeMetaWithHeader.
        /// </summary>
        private void Serialize(JsonWriter jsonWriter, object graph)
        {
            SwitchType.On(graph)
                .Case<S9aReportRoot>(
                    (bulkReportRoot) =>
                    {
                        jsonWriter.WriteStartObject();
                        jsonWriter.WritePropertyName("Version");
                        jsonWriter.WriteValue(bulkReportRoot.Version);
                        jsonWriter.WritePropertyName("IncludeCreated");
                        jsonWriter.WriteValue(bulkReportRoot.IncludeCreated);
                        jsonWriter.WritePropertyName("MergeMetaWithHeader");
                        jsonWriter.WriteValue(bulkReportRoot.MergeMetaInfoWithHeader);

                        jsonWriter.WritePropertyName("ReportMetaDataLabels");
                        jsonWriter.WriteStartArray();
                        foreach (var item in bulkReportRoot.ReportMetaDataLabels)
                        {
                            // Labels are wrapped like header texts, e.g.
                            // [{"ReportMetaLabels":"L"}], which is the shape the reader expects.
                            jsonWriter.WriteStartObject();
                            jsonWriter.WritePropertyName("ReportMetaLabels");
                            jsonWriter.WriteValue(item);
                            jsonWriter.WriteEndObject();
                        }
                        jsonWriter.WriteEndArray();
                        jsonWriter.WritePropertyName("ReportMetaData");
                        jsonWriter.WriteStartArray();
                        foreach (var item in bulkReportRoot.ReportMetaData)
                        {
                            jsonWriter.WriteStartObject();
                            jsonWriter.WritePropertyName("ReportMeta");
                            jsonWriter.WriteValue(item);
                            jsonWriter.WriteEndObject();
                        }
                        jsonWriter.WriteEndArray();

                        jsonWriter.WritePropertyName("GroupList");
                        jsonWriter.WriteStartArray();
                        // Each group is passed back into this method, which takes the
                        // S9aReportGroup case.
                        foreach (var bulkReportGroup in bulkReportRoot.GroupList)
                        {
                            Serialize(jsonWriter, bulkReportGroup);
                        }
                        jsonWriter.WriteEndArray();

                        jsonWriter.WriteEndObject();
                    })
               .Case<S9aReportGroup>(
                    (bulkReportGroup) =>
                    {
                        jsonWriter.WriteStartObject();
                        jsonWriter.WritePropertyName("Name");
                        jsonWriter.WriteValue(bulkReportGroup.Name);
                        jsonWriter.WritePropertyName("Include");
                        jsonWriter.WriteValue(bulkReportGroup.Include);
                        // PageBreak is always written, although the reader accepts it being
                        // absent.
                        jsonWriter.WritePropertyName("PageBreak");
                        jsonWriter.WriteValue(bulkReportGroup.PageBreak);

                        jsonWriter.WritePropertyName("GroupData");
                        jsonWriter.WriteStartArray();
                        foreach (var bulkReportGroupData in bulkReportGroup.GroupData)
                        {
                            jsonWriter.WriteStartObject();
                            jsonWriter.WritePropertyName("Entry");
                            jsonWriter.WriteValue(bulkReportGroupData);
                            jsonWriter.WriteEndObject();
                        }
                        jsonWriter.WriteEndArray();
                        jsonWriter.WritePropertyName("TestList");
                        jsonWriter.WriteStartArray();
                        // Tests are written inside their group's TestList, the array the reader
                        // walks for this group.
                        foreach (var bulkReportTest in bulkReportGroup.TestList)
                        {
                            Serialize(jsonWriter, bulkReportTest);
                        }

                        jsonWriter.WriteEndArray();
                        jsonWriter.WriteEndObject();
                    })
               .Case<S9aReportTest>(
                    (bulkReportTest) =>
                    {
                        jsonWriter.WriteStartObject();
                        jsonWriter.WritePropertyName("Name");
                        jsonWriter.WriteValue(bulkReportTest.Name);
                        jsonWriter.WritePropertyName("Id");
                        // Only the test's ID is stored, not its bulk content. Reading finds the
                        // TEST item again by this ID, so the bulk passed on reading must contain
                        // it.
                        jsonWriter.WriteValue((string)bulkReportTest.Bulk["ID"]);
                        jsonWriter.WritePropertyName("Include");
                        jsonWriter.WriteValue(bulkReportTest.Include);
                        jsonWriter.WritePropertyName("IncludeSettings");
                        jsonWriter.WriteValue(bulkReportTest.IncludeSettings);
                        jsonWriter.WritePropertyName("IncludeResult");
                        jsonWriter.WriteValue(bulkReportTest.IncludeResult);
                        jsonWriter.WritePropertyName("IncludeGraph");
                        jsonWriter.WriteValue(bulkReportTest.IncludeGraph);
                        jsonWriter.WritePropertyName("IncludeTimeStamp");
                        jsonWriter.WriteValue(bulkReportTest.IncludeTimeStamp);
                        jsonWriter.WritePropertyName("Comments");
                        jsonWriter.WriteValue(bulkReportTest.Comments);
                        // IncludeReference and PageBreak close the test object; the reader treats
                        // both as optional.
                        jsonWriter.WritePropertyName("IncludeReference");
                        jsonWriter.WriteValue(bulkReportTest.IncludeReference);
                        jsonWriter.WritePropertyName("PageBreak");
                        jsonWriter.WriteValue(bulkReportTest.PageBreak);
                        jsonWriter.WriteEndObject();
                    })
               .Default(() => { throw new SerializationException(); });
        }
    }
}
