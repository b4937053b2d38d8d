/*
 * One row of a sales top list: item number, description and amount.
 */
namespace BRILEVIO.Models
{
    public class SalesItemTopList
    {
        public string ItemNumber { get; set; }
        public decimal Amount { get; set; }
        public string Description { get; set; }
    }
}
