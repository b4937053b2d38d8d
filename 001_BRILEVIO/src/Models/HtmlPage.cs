namespace BRILEVIO.Models
{
    /// <summary>
    /// A page of the till's html pages (htmlsida), sent up by the till service.
    /// </summary>
    public class HtmlPage
    {
        public int id { get; set; }
        public string html { get; set; }
    }
}
