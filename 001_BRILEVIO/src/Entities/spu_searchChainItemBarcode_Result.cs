/*
 * Search result row that pairs an id with a matched barcode string.
 */
namespace BRILEVIO.Entities
{
    public partial class spu_searchChainItemBarcode_Result
    {
        public int id { get; set; }
        public string barcode { get; set; }
    }
}
