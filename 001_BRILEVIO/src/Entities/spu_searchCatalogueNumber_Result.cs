/*
 * Search result row that pairs an id with a matched cataloguenumber string.
 */
namespace BRILEVIO.Entities
{
    public partial class spu_searchCatalogueNumber_Result
    {
        public int id { get; set; }
        public string cataloguenumber { get; set; }
    }
}
