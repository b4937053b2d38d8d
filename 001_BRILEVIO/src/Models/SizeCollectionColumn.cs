namespace BRILEVIO.Models
{
    /// <summary>
    /// One size of a size collection (storleksuppsattningarkolumner).
    /// </summary>
    public class SizeCollectionColumn
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
