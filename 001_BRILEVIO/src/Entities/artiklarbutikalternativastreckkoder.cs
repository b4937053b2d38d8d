/*
 * Holds one extra streckkod string for an artiklarbutik row, reached through artiklarbutikid and
 * the artiklarbutik property, with huvudstreckkod setting one apart.
 */
namespace BRILEVIO.Entities
{
    public partial class artiklarbutikalternativastreckkoder
    {
        public int id { get; set; }
        public int artiklarbutikid { get; set; }
        public string streckkod { get; set; }
        /// <summary>
        /// 1 marks the main barcode among them.
        /// </summary>
        public int huvudstreckkod { get; set; }
    
        public virtual artiklarbutik artiklarbutik { get; set; }
    }
}
