/*
 * Holds one decimal value for one short month of a budget row reached through the long budgetid.
 */
namespace BRILEVIO.Entities
{
    public partial class budgetmanad
    {
        public long id { get; set; }
        public long budgetid { get; set; }
        public short month { get; set; }
        public decimal value { get; set; }
    
        public virtual budget budget { get; set; }
    }
}
