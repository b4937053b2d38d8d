using System;

namespace BRILEVIO.Models
{
    /// <summary>
    /// A receipt number of a store registered as missing (saknadekvitton), with when.
    /// </summary>
    public class MissingReciepts
    {
        public int Id { get; set; }
        public int StoreId { get; set; }
        public int RecieptNumber { get; set; }
        public DateTime DateTime { get; set; }
    }
}
