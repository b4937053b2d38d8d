/*
 * Holds figures per artikelnr and varubeskrivning; unlike the other rows here its id is a plain
 * int, so it reads 0 when unset and is never null.
 */
using System;

namespace BRILEVIO.Entities
{
    public partial class GetSalesItem_Result
    {
        public string artikelnr { get; set; }
        public string varubeskrivning { get; set; }
        public int id { get; set; }
        public Nullable<decimal> Antal { get; set; }
        public Nullable<decimal> Nettobelopp { get; set; }
        public Nullable<decimal> Inpris { get; set; }
        public Nullable<decimal> Vinst { get; set; }
    }
}
