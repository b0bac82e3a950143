using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharpCore.Fonts;
using SixLabors.Fonts;

namespace Dalleno.ZalriRia.Dependencies.Dalleno.Helpers.MigraDoc
{
    /// <summary>
    /// Resolves the PDF's font families to TrueType files registered with it. A family that is
    /// not registered takes its metric-compatible substitute (e.g. Arial: Liberation Sans), else
    /// the default family; a missing bold or italic face is simulated.
    /// </summary>
    public class EZFontResolver : IFontResolver
    {
        public static EZFontResolver Get { get; } = new EZFontResolver();

        private static readonly Dictionary<string, string[]> Substitutes = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "Arial", new[] { "Liberation Sans", "Arimo", "DejaVu Sans" } },
            { "Verdana", new[] { "DejaVu Sans", "Liberation Sans" } },
            { "Helvetica", new[] { "Liberation Sans", "DejaVu Sans" } },
            { "Times New Roman", new[] { "Liberation Serif", "DejaVu Serif" } },
            { "Courier New", new[] { "Liberation Mono", "DejaVu Sans Mono" } },
        };

        // Face name ("family|bold|italic") to file path.
        private readonly Dictionary<string, string> faces = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string DefaultFontName { get { return "Arial"; } }

        private static string FaceName(string familyName, bool bold, bool italic)
        {
            return familyName + "|" + (bold ? "b" : "") + "|" + (italic ? "i" : "");
        }

        /// <summary>
        /// Registers the TrueType files of the system's font folders.
        /// </summary>
        public void AddSystemFont()
        {
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var folders = new[]
            {
                Environment.GetFolderPath(Environment.SpecialFolder.Fonts),
                "/usr/share/fonts", "/usr/local/share/fonts",
                Path.Combine(home, ".fonts"), Path.Combine(home, ".local/share/fonts"),
            };
            foreach (var folder in folders.Where(folder => !string.IsNullOrEmpty(folder) && Directory.Exists(folder)))
            {
                foreach (var path in Directory.EnumerateFiles(folder, "*.ttf", SearchOption.AllDirectories))
                {
                    FontDescription description;
                    try { description = FontDescription.LoadDescription(path); }
                    catch (Exception) { continue; } // not a font file it can read
                    var style = description.Style;
                    var key = FaceName(description.FontFamilyInvariantCulture,
                        style == FontStyle.Bold || style == FontStyle.BoldItalic,
                        style == FontStyle.Italic || style == FontStyle.BoldItalic);
                    if (!faces.ContainsKey(key)) faces[key] = path;
                }
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            var families = new[] { familyName }
                .Concat(Substitutes.TryGetValue(familyName, out var substitutes) ? substitutes : new string[0])
                .Concat(new[] { DefaultFontName }.Concat(Substitutes[DefaultFontName]));
            foreach (var family in families)
            {
                // The exact face first, then the regular one with the style simulated.
                if (faces.ContainsKey(FaceName(family, isBold, isItalic))) return new FontResolverInfo(FaceName(family, isBold, isItalic));
                if (faces.ContainsKey(FaceName(family, isBold, false))) return new FontResolverInfo(FaceName(family, isBold, false), false, isItalic);
                if (faces.ContainsKey(FaceName(family, false, false))) return new FontResolverInfo(FaceName(family, false, false), isBold, isItalic);
            }
            return null;
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(faces[faceName]);
        }
    }
}
