using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.Advanced;
using PdfSharpCore.Pdf.IO;

namespace ZalriRia.Tests
{
    /// <summary>
    /// A PDF read back with PdfSharpCore: each page's text as lines (the words on one baseline,
    /// left to right, decoded through the fonts' ToUnicode maps), the outline as paths
    /// ("Title/Group/Test"), the fonts (without their subset prefix) and the pixel sizes
    /// ("400x100") of the distinct images.
    /// </summary>
    public class PdfReadBack
    {
        public List<List<string>> Pages { get; } = new List<List<string>>();
        public List<string> Bookmarks { get; } = new List<string>();
        public List<string> Images { get; }
        public SortedSet<string> Fonts { get; } = new SortedSet<string>();

        public PdfReadBack(Stream pdf)
        {
            var document = PdfReader.Open(pdf, PdfDocumentOpenMode.ReadOnly);
            AddBookmarks(document.Outlines, "");
            var images = new Dictionary<PdfObjectID, string>();

            foreach (var page in document.Pages)
            {
                var resources = page.Elements.GetDictionary("/Resources");
                var fonts = resources.Elements.GetDictionary("/Font");
                foreach (var name in fonts.Elements.Keys)
                    Fonts.Add(fonts.Elements.GetDictionary(name).Elements.GetName("/BaseFont").Substring(8));
                // Keys lose their slash to match the Tf operand, which the pattern below captures
                // without one.
                var maps = fonts.Elements.Keys.ToDictionary(name => name.TrimStart('/'), name => ToUnicode(fonts.Elements.GetDictionary(name)));
                var xObjects = resources.Elements.GetDictionary("/XObject");
                if (xObjects != null)
                    foreach (var name in xObjects.Elements.Keys)
                    {
                        var image = xObjects.Elements.GetDictionary(name);
                        if (image.Elements.GetName("/Subtype") == "/Image")
                            images[xObjects.Elements.GetReference(name).ObjectID] = image.Elements.GetInteger("/Width") + "x" + image.Elements.GetInteger("/Height");
                    }

                // ISO-8859-1 maps every byte to one char, so binary bytes in the content stream
                // survive as text.
                var content = string.Concat(page.Contents.Elements.Select(item => Encoding.GetEncoding("ISO-8859-1").GetString(((PdfDictionary)((PdfReference)item).Value).Stream.UnfilteredValue)));
                var words = new List<Tuple<double, double, string>>();
                double x = 0, y = 0;
                Dictionary<int, char> map = null;
                // BT starts a text object at 0,0; Td moves relative to the line start; Tf picks
                // the font map; each Tj hex string holds 4 hex digits per glyph.
                foreach (Match match in Regex.Matches(content, @"\bBT\b|(-?[\d.]+) (-?[\d.]+) Td|/(\w+) [\d.]+ Tf|<([0-9A-F]*)> Tj"))
                {
                    if (match.Value == "BT") x = y = 0;
                    else if (match.Groups[1].Success) { x += Number(match.Groups[1].Value); y += Number(match.Groups[2].Value); }
                    else if (match.Groups[3].Success) map = maps[match.Groups[3].Value];
                    else words.Add(Tuple.Create(Math.Round(y, 1), x, new string(Enumerable.Range(0, match.Groups[4].Length / 4)
                        .Select(i => map[Convert.ToInt32(match.Groups[4].Value.Substring(4 * i, 4), 16)]).ToArray())));
                }
                // PDF y grows upward, so sorting by y descending puts the top line first.
                Pages.Add(words.GroupBy(word => word.Item1).OrderByDescending(line => line.Key)
                    .Select(line => string.Join(" ", line.OrderBy(word => word.Item2).Select(word => word.Item3))).ToList());
            }
            Images = images.Values.ToList();
        }

        public IEnumerable<string> Lines => Pages.SelectMany(page => page);

        static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        static Dictionary<int, char> ToUnicode(PdfDictionary font)
        {
            var cmap = Encoding.ASCII.GetString(((PdfDictionary)font.Elements.GetReference("/ToUnicode").Value).Stream.UnfilteredValue);
            var map = new Dictionary<int, char>();
            foreach (Match range in Regex.Matches(cmap, "<([0-9A-F]+)><([0-9A-F]+)><([0-9A-F]+)>"))
                for (int glyph = Convert.ToInt32(range.Groups[1].Value, 16), last = Convert.ToInt32(range.Groups[2].Value, 16), code = Convert.ToInt32(range.Groups[3].Value, 16); glyph <= last; glyph++, code++)
                    map[glyph] = (char)code;
            return map;
        }

        void AddBookmarks(PdfOutlineCollection outlines, string path)
        {
            foreach (var outline in outlines)
            {
                Bookmarks.Add(path + outline.Title);
                AddBookmarks(outline.Outlines, path + outline.Title + "/");
            }
        }
    }
}
