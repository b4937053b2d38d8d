using System.Collections.Generic;

namespace PCKassaHK.Models
{
    /// <summary>
    /// A signed-in head-office user and the stores that user may see (anvandarehkbutik).
    /// </summary>
    public class TokenUser
    {
        public string UserName { get; set; }
        public List<int> StoreIds { get; set; }
    }
}
