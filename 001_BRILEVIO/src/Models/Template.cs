/*
 * A named report template: flags for rolling, week, month, quarter and year periods, and id lists
 * of stores, store categories, chain suppliers, regions and chain departments it covers.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace BRILEVIO.Models
{
    public class Template
    {
        public int Id { get; set; }
        [Required]
        public string Name { get; set; }
        /// <summary>
        /// Each period flag is a separate bool, so several can be set together.
        /// </summary>
        public bool Rolling { get; set; }
        public bool Week { get; set; }
        public bool Month { get; set; }
        public bool Quarter { get; set; }
        public bool Year { get; set; }

        public List<int> StoreIds { get; set; }
        public List<int> StoreCategoryIds { get; set; }

        public List<int> ChainSupplierIds { get; set; }
        public List<int> RegionIds { get; set; }

        public List<int> ChainDepartmentIds { get; set; }

    }
}
