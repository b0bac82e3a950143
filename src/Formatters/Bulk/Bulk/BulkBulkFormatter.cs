/*
 * Converts between a tree of BulkItem objects and a line-based text form. A section is written as
 * "NAME BEGIN", then its children, then "NAME END", and each value is written as "name = value" or
 * "name = \"value\"". Reading takes one item from the stream. The first line decides whether it is
 * a section or a data line; for a section, each child's lines are copied into a buffer and parsed
 * by a recursive call on that buffer. Writing walks the tree depth-first, indenting two spaces per
 * level. Binder and SurrogateSelector are not supported.
 */
using System.Text;
using Dalleno.Bulk;
using Dalleno.Helpers.CSharp;

namespace Dalleno.Formatters.Bulk.Bulk
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Text.RegularExpressions;

    public class BulkBulkFormatter : IFormatter
    {
        public StreamingContext Context { get; set; }

        /// <summary>
        /// Reads as null, and assigning any value throws NotSupportedException; SurrogateSelector
        /// below behaves the same way.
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
        /// Parses exactly one top-level item and requires the stream to end right after it, so even
        /// one extra blank line after the last END or data line raises SerializationException.
        /// </summary>
        public object Deserialize(Stream serializationStream)
        {
            // The reader is not disposed, so the caller's stream is left open.
            var textReader = new StreamReader(serializationStream);

            var graph = Deserialize(textReader);
            if (!textReader.EndOfStream)
            {
                throw new SerializationException();
            }

            return graph;
        }

        private BulkItem Deserialize(TextReader textReader)
        {

            // Each pattern spans the whole line and allows leading spaces. Group 1 is the name;
            // for data lines, group 2 is the value, with the surrounding quotes left out of the
            // quoted form.
            const string beginFormat = "^ *(" + BulkItem.RegexStringName + ") *BEGIN$";
            const string endFormat = "^ *(" + BulkItem.RegexStringName + ") *END$";
            const string dataQuotedFormat = "^ *(" + BulkItem.RegexStringName + ") *= *\"(" +
                                            BulkItem.RegexStringValueQuoted + ")\" *$";
            const string dataUnquotedFormat = "^ *(" + BulkItem.RegexStringName + ") *= *(" +
                                              BulkItem.RegexStringValueUnquoted + ")$";

            var sectionBeginRegex = new Regex(beginFormat);
            var sectionEndRegex = new Regex(endFormat);
            var dataQuotedRegex = new Regex(dataQuotedFormat);
            var dataUnquotedRegex = new Regex(dataUnquotedFormat);

        
            string line;
            // Empty input fails, and so does an END line where an item must start.
            if ((line = textReader.ReadLine()) == null)
            {
                throw new SerializationException();
            }
            if (sectionEndRegex.IsMatch(line))
            {
                throw new SerializationException();
            }

            if (sectionBeginRegex.IsMatch(line))
            {
                var sectionName = sectionBeginRegex.Match(line).Groups[1].Value;
                
                var graphList = new List<BulkItem>();

                // Each pass consumes one child, either a single data line or a whole nested
                // section, and ends by parsing that child's buffered text recursively.
                while(true)
                { 
                    var stringWriter = new StringWriter();

                    if ((line = textReader.ReadLine()) == null)
                    {
                        throw new SerializationException();
                    }
                    // An END for another name, e.g. "B END" while reading "A BEGIN", is a mismatch
                    // and fails.
                    if (sectionEndRegex.IsMatch(line))
                    {
                        if (sectionEndRegex.Match(line).Groups[1].Value == sectionName)
                        {
                            // section closed, lets exit
                            break;
                        }
                        throw new SerializationException();
                    }

                    // A nested section is copied line by line until its BEGIN/END count balances:
                    // for "B BEGIN", "C BEGIN", "C END", "B END" the depth goes 1, 2, 1, 0 and
                    // copying stops after "B END". Names on inner END lines are not compared here;
                    // the recursive parse of the buffer checks them.
                    if (sectionBeginRegex.IsMatch(line))
                    {
                        stringWriter.WriteLine(line);
                        var depth = 1;

                        while (true)
                        {
                            if ((line = textReader.ReadLine()) == null)
                            {
                                throw new SerializationException();
                            }
                            if (sectionEndRegex.IsMatch(line))
                            {
                                stringWriter.WriteLine(line);
                                if (--depth == 0)
                                {
                                    break;
                                }
                            }
                            else if (sectionBeginRegex.IsMatch(line))
                            {
                                stringWriter.WriteLine(line);
                                depth++;
                            }
                            else if (dataQuotedRegex.IsMatch(line) || dataUnquotedRegex.IsMatch(line))
                            {
                                stringWriter.WriteLine(line);
                            }
                            else
                            {
                                throw new SerializationException();
                            }
                        }
                    }
                    else if (dataQuotedRegex.IsMatch(line) || dataUnquotedRegex.IsMatch(line))
                    {
                        stringWriter.WriteLine(line);
                    }
                    else
                    {
                        throw new SerializationException();
                    }

                    // The buffer holds exactly one item, so the recursive call returns a BulkData
                    // or a BulkSection for this child.
                    graphList.Add(Deserialize(new StringReader(stringWriter.ToString())));
                }

                // A section whose BEGIN is directly followed by its END yields an empty child
                // list.
                return new BulkSection(sectionName, graphList);
            }
            else if (dataQuotedRegex.IsMatch(line))
            {
                var name = dataQuotedRegex.Match(line).Groups[1].Value;
                var value = dataQuotedRegex.Match(line).Groups[2].Value;

                return new BulkData(name, value, true);
            }
            else if (dataUnquotedRegex.IsMatch(line))
            {
                var name = dataUnquotedRegex.Match(line).Groups[1].Value;
                var value = dataUnquotedRegex.Match(line).Groups[2].Value;

                return new BulkData(name, value, false);
            }

            throw new SerializationException();
        }

        /// <summary>
        /// Writes the tree as UTF-8 text and flushes without disposing the writer, which leaves the
        /// caller's stream open.
        /// </summary>
        public void Serialize(Stream serializationStream, object graph)
        {
            var textWriter = new StreamWriter(serializationStream, Encoding.UTF8);

            Serialize(textWriter, 0, graph);
            textWriter.Flush();
        }

        private void Serialize(TextWriter textWriter, int indentLevel, object graph)
        {
            // Two spaces per nesting level, e.g. indentLevel 2 gives four spaces before the line.
            var indentationFormat = "".PadLeft(2 * indentLevel);
            var sectionBeginFormat = "{0} BEGIN";
            var sectionEndFormat = "{0} END";
            var dataQuotedFormat = "{0} = \"{1}\"";
            var dataUnquotedFormat = "{0} = {1}";

            SwitchType.On(graph)
                .Case(
                    (BulkData bulkData) =>
                    {
                        // The Quoted flag picks the form, so a value read with quotes is written
                        // back with them; Name and Value go in as format arguments and appear
                        // exactly as given.
                        textWriter.WriteLine(indentationFormat + (bulkData.Quoted ? dataQuotedFormat : dataUnquotedFormat), bulkData.Name, bulkData.Value);
                    })
                .Case<BulkSection>(
                    bulkSection =>
                    {
                        textWriter.WriteLine(indentationFormat + sectionBeginFormat, bulkSection.Name);
                        
                        // Children are written one level deeper between the BEGIN and END lines,
                        // which the reader pairs by name.
                        foreach (var bulkItem in bulkSection)
                        {
                            Serialize(textWriter, indentLevel + 1, bulkItem);
                        }
                        
                        textWriter.WriteLine(indentationFormat + sectionEndFormat, bulkSection.Name);
                    })
                .Default(() => { throw new SerializationException(); });
        }
    }
}
