namespace BRILEVIO.Entities
{
    using System.Collections.Generic;
    
    /// <summary>
    /// A module that head-office users can be given rights to.
    /// </summary>
    public partial class moduler
    {
        public moduler()
        {
            this.anvadarehkrattigheter = new HashSet<anvadarehkrattigheter>();
        }
    
        public int id { get; set; }
        public string namn { get; set; }
    
        public virtual ICollection<anvadarehkrattigheter> anvadarehkrattigheter { get; set; }
    }
}
