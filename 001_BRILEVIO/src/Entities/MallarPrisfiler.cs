namespace BRILEVIO.Entities
{
    using System.Collections.Generic;
    
    /// <summary>
    /// A price-file template; its rows say which column holds what.
    /// </summary>
    public partial class MallarPrisfiler
    {
        public MallarPrisfiler()
        {
            this.MallarPrisfilerRader = new HashSet<MallarPrisfilerRader>();
            this.prisfilerjobb = new HashSet<prisfilerjobb>();
        }
    
        public int id { get; set; }
        public string MallNamn { get; set; }
        /// <summary>
        /// Deleted templates are only flagged.
        /// </summary>
        public bool Borttagen { get; set; }
    
        public virtual ICollection<MallarPrisfilerRader> MallarPrisfilerRader { get; set; }
        public virtual ICollection<prisfilerjobb> prisfilerjobb { get; set; }
    }
}
