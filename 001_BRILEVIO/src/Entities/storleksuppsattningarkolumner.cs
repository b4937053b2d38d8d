/*
 * One named column that belongs to a storleksuppsattningar row through storleksuppsattningid.
 */
namespace BRILEVIO.Entities
{
    public partial class storleksuppsattningarkolumner
    {
        public int id { get; set; }
        public int storleksuppsattningid { get; set; }
        public string namn { get; set; }
    
        public virtual storleksuppsattningar storleksuppsattningar { get; set; }
    }
}
