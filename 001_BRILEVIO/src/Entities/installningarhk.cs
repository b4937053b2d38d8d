/*
 * Holds one nyckel and varde string pair, the same shape as ignoreraattributkedjeartikelimport.
 */
namespace BRILEVIO.Entities
{
    public partial class installningarhk
    {
        public int id { get; set; }
        public string nyckel { get; set; }
        public string varde { get; set; }
    }
}
