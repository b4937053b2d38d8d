/*
 * Joins one forsaljning row to one betalningsmetod row and records a decimal summa between them.
 */
namespace BRILEVIO.Entities
{
    public partial class betalningstyp
    {
        public int id { get; set; }
        public int forsaljningid { get; set; }
        public int betalningsmetodid { get; set; }
        public decimal summa { get; set; }
    
        public virtual betalningsmetod betalningsmetod { get; set; }
        public virtual forsaljning forsaljning { get; set; }
    }
}
