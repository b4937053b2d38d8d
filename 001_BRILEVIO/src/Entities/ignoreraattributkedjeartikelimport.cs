/*
 * Holds one nyckel and varde string pair under an int id.
 */
namespace BRILEVIO.Entities
{
    public partial class ignoreraattributkedjeartikelimport
    {
        public int id { get; set; }
        public string nyckel { get; set; }
        public string varde { get; set; }
    }
}
