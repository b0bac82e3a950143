/*
 * Holds file dialog filter strings, each a shown description and a wildcard pattern split by a
 * vertical bar, for all files, PNG, SVG and PDF.
 */
namespace Dalleno.Helpers.CSharp
{
    public static class FileMeta
    {
        public const string AllFileDialogFilter = "All files (*.*)|*.*";
        public const string PngFileDialogFilter = "Portable Network Graphics (*.png)|*.png";
        public const string SvgFileDialogFilter = "Scalable Vector Graphics (*.svg)|*.svg";
        public const string PdfFileDialogFilter = "Portable Document Format (*.pdf)|*.pdf";
    }
}
