/*
 * Entity row for a valutor, identified by a typ string. It is referenced by anvandarehk, land,
 * leverantorerbutik, leverantorerregion and valutakurser rows.
 */
namespace BRILEVIO.Entities
{
    using System.Collections.Generic;
    
    public partial class valutor
    {
        public valutor()
        {
            // All five collections start empty; valutakurser among them holds the dated kurs rows
            // for this valutor.
            this.anvandarehk = new HashSet<anvandarehk>();
            this.land = new HashSet<land>();
            this.leverantorerbutik = new HashSet<leverantorerbutik>();
            this.leverantorerregion = new HashSet<leverantorerregion>();
            this.valutakurser = new HashSet<valutakurser>();
        }
    
        public int id { get; set; }
        public string typ { get; set; }
    
        public virtual ICollection<anvandarehk> anvandarehk { get; set; }
        public virtual ICollection<land> land { get; set; }
        public virtual ICollection<leverantorerbutik> leverantorerbutik { get; set; }
        public virtual ICollection<leverantorerregion> leverantorerregion { get; set; }
        public virtual ICollection<valutakurser> valutakurser { get; set; }
    }
}
