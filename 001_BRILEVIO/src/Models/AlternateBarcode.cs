namespace BRILEVIO.Models
{
    /// <summary>
    /// An extra barcode of an item; ItemId is the item it belongs to and Main marks the main one.
    /// </summary>
    public class AlternateBarcode
    {
        public int Id { get; set; }
        public int ItemId { get; set; }
        public string Barcode { get; set; }
        public bool Main { get; set; }
    }
}
