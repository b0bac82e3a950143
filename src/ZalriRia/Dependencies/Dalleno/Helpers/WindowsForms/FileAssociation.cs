namespace Dalleno.ZalriRia.Dependencies.Dalleno.Helpers.WindowsForms
{
    /// <summary>
    /// Plain data describing one file type: extension, program ID, description and executable path.
    /// </summary>
    public class FileAssociation
    {
        // Examples of file extensions: ".pdf", ".doc", ".png", picture
        public string Extension { get; set; }
        // Example of program IDs: "PDFDocumentExample", "WordDocumentExample", "PNGDocumentExample"
        public string ProgId { get; set; }
        public string FileTypeDescription { get; set; }
        public string ExecutableFilePath { get; set; }
    }
}
