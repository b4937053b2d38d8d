/*
 * Entity row that names a set whose columns are storleksuppsattningarkolumner rows; the
 * constructor starts that collection empty so columns can be added.
 */
namespace BRILEVIO.Entities
{
    using System.Collections.Generic;
    
    public partial class storleksuppsattningar
    {
        public storleksuppsattningar()
        {
            this.storleksuppsattningarkolumner = new HashSet<storleksuppsattningarkolumner>();
        }
    
        public int id { get; set; }
        public string namn { get; set; }
    
        public virtual ICollection<storleksuppsattningarkolumner> storleksuppsattningarkolumner { get; set; }
    }
}
