/*
 * Posted body carrying a set of store ids as rights.
 */
using System.Collections.Generic;

namespace BRILEVIO.Models
{
    public class UserRightsPost
    {
        public IEnumerable<int> StoreRights { get; set; }
    }
}
