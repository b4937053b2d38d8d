/*
 * Search result row that pairs an id with a matched itemnumber string.
 */
namespace BRILEVIO.Entities
{
    public partial class spu_searchItemNumber_Result
    {
        public int id { get; set; }
        public string itemnumber { get; set; }
    }
}
