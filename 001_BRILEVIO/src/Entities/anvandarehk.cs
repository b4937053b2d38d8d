/*
 * Holds one anvandarehk row with its integer keys, name and login strings and a borttagen int,
 * plus links to rights rows, butikregister rows, bokningskalenderresurser and rows of its own
 * type.
 */
namespace BRILEVIO.Entities
{
    using System;
    using System.Collections.Generic;
    
    public partial class anvandarehk
    {
        public anvandarehk()
        {
            // All four collections start as empty sets, not null, so a new object can take related
            // rows without a null check.
            this.anvadarehkrattigheter = new HashSet<anvadarehkrattigheter>();
            this.anvandarehk1 = new HashSet<anvandarehk>();
            this.anvandarehkbutik = new HashSet<anvandarehkbutik>();
            this.bokningskalenderresurser = new HashSet<bokningskalenderresurser>();
        }
    
        public int id { get; set; }
        public int valutorid { get; set; }
        public int kedjeid { get; set; }
        /// <summary>
        /// Nullable, so a row can exist with no skapadav value.
        /// </summary>
        public Nullable<int> skapadav { get; set; }
        public string anvandarnamn { get; set; }
        public string losenord { get; set; }
        public string fornamn { get; set; }
        public string efternamn { get; set; }
        public string epost { get; set; }
        public int borttagen { get; set; }
    
        public virtual ICollection<anvadarehkrattigheter> anvadarehkrattigheter { get; set; }
        /// <summary>
        /// This collection and anvandarehk2 both use the same type, so one row can hold a single
        /// related row and a set of related rows of its own kind.
        /// </summary>
        public virtual ICollection<anvandarehk> anvandarehk1 { get; set; }
        public virtual anvandarehk anvandarehk2 { get; set; }
        public virtual valutor valutor { get; set; }
        public virtual ICollection<anvandarehkbutik> anvandarehkbutik { get; set; }
        public virtual ICollection<bokningskalenderresurser> bokningskalenderresurser { get; set; }
    }
}
