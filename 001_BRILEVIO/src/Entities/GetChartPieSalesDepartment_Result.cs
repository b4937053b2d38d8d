/*
 * A plain Name and nullable Amount pair; a null Amount carries no value.
 */
using System;

namespace BRILEVIO.Entities
{
    public partial class GetChartPieSalesDepartment_Result
    {
        public string Name { get; set; }
        public Nullable<decimal> Amount { get; set; }
    }
}
