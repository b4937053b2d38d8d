using System.Collections.Generic;

namespace BRILEVIO.Models
{
    /// <summary>
    /// Request to import a price file with a template for the stores in StoreIds.
    /// </summary>
    public class ImportPost
    {
        public int FileId { get; set; }
        public int TemplateId { get; set; }
        public List<int> StoreIds { get; set; }
    }
}
