/*
 * Links one artiklarbutik row to one forsaljningvarugrupper row through two non-nullable int ids
 * and matching references.
 */
namespace BRILEVIO.Entities
{
    public partial class forsaljningartiklar
    {
        public int id { get; set; }
        public int artiklarbutikid { get; set; }
        public int forsaljningvarugruppid { get; set; }

        public virtual artiklarbutik artiklarbutik { get; set; }
        public virtual forsaljningvarugrupper forsaljningvarugrupper { get; set; }
    }
}
