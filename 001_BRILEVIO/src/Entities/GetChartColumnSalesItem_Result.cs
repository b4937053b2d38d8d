/*
 * Has the same four nullable decimal figures and split date as
 * GetChartColumnSalesDepartment_Result, but is keyed only by the varubeskrivning text and has no
 * id.
 */
using System;

namespace BRILEVIO.Entities
{
    public partial class GetChartColumnSalesItem_Result
    {
        public string varubeskrivning { get; set; }
        public Nullable<decimal> Antal { get; set; }
        public Nullable<decimal> Nettobelopp { get; set; }
        public Nullable<decimal> Inpris { get; set; }
        public Nullable<decimal> Vinst { get; set; }
        public Nullable<int> SåldDatumÅr { get; set; }
        public Nullable<int> SåldDatumMånad { get; set; }
        public Nullable<int> SåldDatumDag { get; set; }
    }
}
