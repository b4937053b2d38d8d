/*
 * Search result row that pairs an id with a matched catalogueNumber string.
 */
namespace BRILEVIO.Entities
{
    public partial class spu_searchChainItemCatalogueNumber_Result
    {
        public int id { get; set; }
        public string catalogueNumber { get; set; }
    }
}
