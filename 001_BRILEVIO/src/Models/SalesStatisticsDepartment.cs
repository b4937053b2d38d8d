using System;

namespace BRILEVIO.Models
{
    /// <summary>
    /// One row of statistikForsaljningVarugrupper: a store department's sales for one till date,
    /// under its chain department.
    /// </summary>
    public class SalesStatisticsDepartment
    {
        public int Id { get; set; }
        public int SalesStatisticsId { get; set; }
        public int StoreId { get; set; }
        public int ChainDepartmentId { get; set; }
        public string ChainDepartmentName { get; set; }
        public DateTime Date { get; set; }
        public int Reciepts { get; set; }
        public decimal Amount { get; set; }
        public decimal Net { get; set; }
        public decimal InPrice { get; set; }
        public decimal Profit { get; set; }
        public decimal TG { get; set; }
        public bool ValidExchangeRate { get; set; }
    }
}
