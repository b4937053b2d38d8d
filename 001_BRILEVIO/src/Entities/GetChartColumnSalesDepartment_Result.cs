/*
 * Holds one row of four nullable decimal figures for an id and Benamning, with the date given as
 * three separate nullable ints.
 */
using System;

namespace BRILEVIO.Entities
{
    public partial class GetChartColumnSalesDepartment_Result
    {
        public Nullable<int> id { get; set; }
        public string Benamning { get; set; }
        public Nullable<decimal> Antal { get; set; }
        public Nullable<decimal> Nettobelopp { get; set; }
        public Nullable<decimal> Inpris { get; set; }
        public Nullable<decimal> Vinst { get; set; }
        /// <summary>
        /// A null in any of these three parts leaves no whole date to build from the row.
        /// </summary>
        public Nullable<int> SåldDatumÅr { get; set; }
        public Nullable<int> SåldDatumMånad { get; set; }
        public Nullable<int> SåldDatumDag { get; set; }
    }
}
