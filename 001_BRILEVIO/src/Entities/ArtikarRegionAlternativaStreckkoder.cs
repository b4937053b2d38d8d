/*
 * Links one extra Streckkod string to an artiklarregion row through ArtiklarRegionId and its
 * navigation property.
 */
namespace BRILEVIO.Entities
{
    public partial class ArtikarRegionAlternativaStreckkoder
    {
        public int id { get; set; }
        public int ArtiklarRegionId { get; set; }
        public string Streckkod { get; set; }
    
        public virtual artiklarregion artiklarregion { get; set; }
    }
}
