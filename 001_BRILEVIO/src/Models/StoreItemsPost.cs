/*
 * Posted search over store items: which stores, what search text, and whether all details are
 * returned.
 */
namespace BRILEVIO.Models
{
    public class StoreItemsPost
    {
        public StoreItemsPost()
        {
            Alldetails = false;
        }

        public int[] StoreRights { get; set; }

        public string SearchString { get; set; }

        public bool Alldetails { get; set; }
    }
}
