namespace BRILEVIO.Entities
{
    
    /// <summary>
    /// The former price-file template table.
    /// </summary>
    public partial class MallarPrisfilerOld
    {
        public int id { get; set; }
        public string MallNamn { get; set; }
    }
}
