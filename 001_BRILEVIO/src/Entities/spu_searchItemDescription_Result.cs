/*
 * Search result row that pairs an id with a matched description text.
 */
namespace BRILEVIO.Entities
{
    public partial class spu_searchItemDescription_Result
    {
        public int id { get; set; }
        public string description { get; set; }
    }
}
