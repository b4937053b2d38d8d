namespace BRILEVIO.Models
{
    /// <summary>
    /// A country (land) with the currency its stores sell in.
    /// </summary>
    public class Country
    {
        public int Id { get; set; }
        public string CountryName { get; set; }
        public Currency Currency { get; set; }
    }
}
