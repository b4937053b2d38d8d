/*
 * Entity row at the bottom of the chain statistikForsaljning, statistikForsaljningVarugrupper,
 * statistikForsaljningArtiklar. It carries the same figure columns for one artiklarbutik, plus
 * lagersaldo, inleverans and leverantorerbutik fields.
 */
namespace BRILEVIO.Entities
{
    using System;
    
    public partial class statistikForsaljningArtiklar
    {
        public int id { get; set; }
        public int statistikForsaljningVarugrupperid { get; set; }
        public int artiklarbutikid { get; set; }
        /// <summary>
        /// These text fields are stored on the row as well as reachable through the artiklarbutik
        /// navigation, so the two can differ if the artiklarbutik changes later.
        /// </summary>
        public string artikelnummer { get; set; }
        public string katalognummer { get; set; }
        public string varubeskrivning { get; set; }
        public int kvitton { get; set; }
        public decimal antal { get; set; }
        public decimal aterkop { get; set; }
        public decimal netto { get; set; }
        public decimal rabatt { get; set; }
        public decimal inpris { get; set; }
        public decimal vinst { get; set; }
        public decimal tg { get; set; }
        public decimal lagersaldo { get; set; }
        public decimal inleverans { get; set; }
        /// <summary>
        /// Nullable key, so a row may have no leverantorerbutik; leverantorsnamn is kept as text
        /// beside it.
        /// </summary>
        public Nullable<int> leverantorerbutikid { get; set; }
        public string leverantorsnamn { get; set; }
        public System.DateTime kassadatum { get; set; }
        /// <summary>
        /// These have the same names as the keys on statistikForsaljning, but this row has no
        /// navigation to butikregister or region.
        /// </summary>
        public int butikregisterid { get; set; }
        public int regionid { get; set; }
    
        public virtual artiklarbutik artiklarbutik { get; set; }
        public virtual leverantorerbutik leverantorerbutik { get; set; }
        public virtual statistikForsaljningVarugrupper statistikForsaljningVarugrupper { get; set; }
    }
}
