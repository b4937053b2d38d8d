/*
 * Entity row for a region under a kedjeid, with a namn, a region1 string and an integer land key.
 * It has navigation collections to the rows that reference it, and to varugrupperregion and
 * mallar. Those last two are also collections on the other side, so they form many-to-many links.
 */
namespace BRILEVIO.Entities
{
    using System.Collections.Generic;
    
    public partial class region
    {
        public region()
        {
            // All seven collections start empty, so related rows can be added to a new region
            // before it is saved.
            this.BenamningVarugrupperRegion = new HashSet<BenamningVarugrupperRegion>();
            this.butikregister = new HashSet<butikregister>();
            this.prislistaartiklarregion = new HashSet<prislistaartiklarregion>();
            this.statistikForsaljning = new HashSet<statistikForsaljning>();
            this.varugrupperregionmoms = new HashSet<varugrupperregionmoms>();
            this.mallar = new HashSet<mallar>();
            this.varugrupperregion = new HashSet<varugrupperregion>();
        }
    
        public int id { get; set; }
        public int kedjeid { get; set; }
        public string namn { get; set; }
        public string region1 { get; set; }
        /// <summary>
        /// The int key takes the name land, so the navigation to the land entity is named land1,
        /// because a C# class cannot have two members with the same name.
        /// </summary>
        public int land { get; set; }
    
        public virtual ICollection<BenamningVarugrupperRegion> BenamningVarugrupperRegion { get; set; }
        public virtual ICollection<butikregister> butikregister { get; set; }
        public virtual land land1 { get; set; }
        public virtual ICollection<prislistaartiklarregion> prislistaartiklarregion { get; set; }
        public virtual ICollection<statistikForsaljning> statistikForsaljning { get; set; }
        public virtual ICollection<varugrupperregionmoms> varugrupperregionmoms { get; set; }
        public virtual ICollection<mallar> mallar { get; set; }
        public virtual ICollection<varugrupperregion> varugrupperregion { get; set; }
    }
}
