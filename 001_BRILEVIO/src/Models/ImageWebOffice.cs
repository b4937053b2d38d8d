namespace BRILEVIO.Models
{
    /// <summary>
    /// An image uploaded from the web office. ImageType is the MIME type ("image/png"); the
    /// image bytes travel as Base64 in JSON.
    /// </summary>
    public class ImageWebOffice
    {
        public string Name { get; set; }
        public byte[] ImageData { get; set; }
        public string ImageType { get; set; }
    }
}
