/*
 * Holds the same four nullable decimals as the column rows for an id and Benamning, but without
 * any date parts.
 */
using System;

namespace BRILEVIO.Entities
{
    public partial class GetSalesDepartment_Result
    {
        public Nullable<int> id { get; set; }
        public string Benamning { get; set; }
        public Nullable<decimal> Antal { get; set; }
        public Nullable<decimal> Nettobelopp { get; set; }
        public Nullable<decimal> Inpris { get; set; }
        public Nullable<decimal> Vinst { get; set; }
    }
}
