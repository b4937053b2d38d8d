/*
 * Records one bokningskalenderbokningar row for a resursid between a start and a slut time,
 * optionally tied to a bokningskalenderanvandare and linked to any number of
 * bokningskalendertjanster.
 */
namespace BRILEVIO.Entities
{
    using System;
    using System.Collections.Generic;
    
    public partial class bokningskalenderbokningar
    {
        public bokningskalenderbokningar()
        {
            this.bokningskalendertjanster = new HashSet<bokningskalendertjanster>();
        }
    
        public int id { get; set; }
        public int pckassaid { get; set; }
        /// <summary>
        /// Nullable, so a row can exist without a linked bokningskalenderanvandare.
        /// </summary>
        public Nullable<int> anvandareid { get; set; }
        public int resursid { get; set; }
        public string kundnr { get; set; }
        public System.DateTime start { get; set; }
        public System.DateTime slut { get; set; }
        public string kontakt { get; set; }
        public string notering { get; set; }
        public Nullable<bool> skapadiweboffice { get; set; }
        /// <summary>
        /// A plain bool, while skapadDatumUTC and borttagenDatumUTC are nullable times that hold no
        /// value until set.
        /// </summary>
        public bool borttagen { get; set; }
        public Nullable<System.DateTime> skapadDatumUTC { get; set; }
        public Nullable<System.DateTime> borttagenDatumUTC { get; set; }
    
        public virtual bokningskalenderanvandare bokningskalenderanvandare { get; set; }
        public virtual bokningskalenderresurser bokningskalenderresurser { get; set; }
        public virtual ICollection<bokningskalendertjanster> bokningskalendertjanster { get; set; }
    }
}
