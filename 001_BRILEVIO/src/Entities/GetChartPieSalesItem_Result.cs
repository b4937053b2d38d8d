/*
 * Has the same Name and nullable Amount shape as GetChartPieSalesDepartment_Result.
 */
using System;

namespace BRILEVIO.Entities
{
    public partial class GetChartPieSalesItem_Result
    {
        public string Name { get; set; }
        public Nullable<decimal> Amount { get; set; }
    }
}
