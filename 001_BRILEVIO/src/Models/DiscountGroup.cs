using System;
using System.Collections.Generic;

namespace BRILEVIO.Models
{
    /// <summary>
    /// Discount group (rabattgrupper) for a quantity range of chain items or of a chain
    /// department, linked to the stores in StoreIds.
    /// </summary>
    public class DiscountGroup
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int AmountFrom { get; set; }
        /// <summary>
        /// No value means the range ends at AmountFrom.
        /// </summary>
        public int? AmountTo { get; set; }
        public bool CheapestForFree { get; set; }
        public decimal Discount { get; set; }
        /// <summary>
        /// True when Discount is a new price rather than a reduction.
        /// </summary>
        public bool NewPrice { get; set; }
        public bool AllArticlesOnly { get; set; }
        public DateTime ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }
        public bool PercentDiscount { get; set; }
        public bool? DiscountIndividualItems { get; set; }
        public int? ChainDepartmentId { get; set; }
        /// <summary>
        /// The chain department's name in the store's region; set only for a store's fetch.
        /// </summary>
        public string DepartmentName { get; set; }
        public List<int> ChainItemIds { get; set; }
        /// <summary>
        /// Item numbers of the chain items; set only for a store's fetch.
        /// </summary>
        public List<string> ItemNumbers { get; set; }
        public List<int> StoreIds { get; set; }
        public bool Deleted { get; set; }
    }
}
