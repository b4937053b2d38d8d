/*
 * Holds one Benamning string for a varugrupperregion row and a region row, each reached through
 * its id and its navigation property.
 */
namespace BRILEVIO.Entities
{
    public partial class BenamningVarugrupperRegion
    {
        public int Id { get; set; }
        public int VarugruppRegionId { get; set; }
        public int RegionId { get; set; }
        public string Benamning { get; set; }
    
        public virtual region region { get; set; }
        public virtual varugrupperregion varugrupperregion { get; set; }
    }
}
