/*
 * Entity row that holds a varubeskrivning text for an artiklarregion within a regionid, with a
 * navigation to the artiklarregion.
 */
namespace BRILEVIO.Entities
{
    public partial class varubeskrivningartiklarregion
    {
        public int id { get; set; }
        public int regionid { get; set; }
        public string varubeskrivning { get; set; }
        public int artiklarregionid { get; set; }
    
        public virtual artiklarregion artiklarregion { get; set; }
    }
}
