namespace BRILEVIO.Models
{
    /// <summary>
    /// An exported file as stored in exportfiler.
    /// </summary>
    public class ExportFile
    {
        public string Description { get; set; }
        public byte[] File { get; set; }
    }
}
