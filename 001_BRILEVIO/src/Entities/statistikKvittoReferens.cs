/*
 * Child row of statistikForsaljningVarugrupper that records one kvittonr integer for that row.
 */
namespace BRILEVIO.Entities
{
    public partial class statistikKvittoReferens
    {
        public int id { get; set; }
        public int statistikForsaljningVarugrupperid { get; set; }
        public int kvittonr { get; set; }
    
        public virtual statistikForsaljningVarugrupper statistikForsaljningVarugrupper { get; set; }
    }
}
