/*
 * A described category that groups chain departments by listing their int ids rather than the
 * department objects.
 */
using System.Collections.Generic;

namespace BRILEVIO.Models
{
    public class DepartmentCategory
    {
        public long Id { get; set; }

        public string Description { get; set; }

        public List<int> ChainDepartmentIds { get; set; }
    }
}
