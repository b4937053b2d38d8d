/*
 * Entity Framework entity for a store supplier, with contact data, currency and the article and
 * sales-statistics rows that reference it. It links to a store, a currency and optionally a chain
 * supplier through its foreign keys.
 */
namespace BRILEVIO.Entities
{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// A supplier of one store; wellavexlopnr is its number in the till. leverantorerregionid links it
    /// to a chain supplier and is null while unlinked.
    /// </summary>
    public partial class leverantorerbutik
    {
        public leverantorerbutik()
        {
            // The collections start empty so a new supplier never has null navigation properties.
            this.artiklarbutik = new HashSet<artiklarbutik>();
            this.statistikForsaljningArtiklar = new HashSet<statistikForsaljningArtiklar>();
        }
    
        public int id { get; set; }
        public int wellavexlopnr { get; set; }
        public string leverantorsnr { get; set; }
        public string kundnr { get; set; }
        public string orgnr { get; set; }
        /// <summary>
        /// butiksid is nullable, so a supplier row can exist without a store; butikregister is then
        /// null.
        /// </summary>
        public Nullable<int> butiksid { get; set; }
        public string namn { get; set; }
        public string adress1 { get; set; }
        public string adress2 { get; set; }
        public string telefon { get; set; }
        public string fax { get; set; }
        public string epost { get; set; }
        public string postnr { get; set; }
        public string ort { get; set; }
        public string kontakt { get; set; }
        public string notering { get; set; }
        /// <summary>
        /// valuta is required and names the row of valutor.
        /// </summary>
        public int valuta { get; set; }
        public Nullable<int> stoldskyddsreg { get; set; }
        public Nullable<bool> anvandbestpunkt { get; set; }
        public Nullable<decimal> bestpunktsumma { get; set; }
        public Nullable<int> leverantorerregionid { get; set; }
    
        /// <summary>
        /// Articles and sales statistics rows that point at this supplier are reached through these
        /// collections.
        /// </summary>
        public virtual ICollection<artiklarbutik> artiklarbutik { get; set; }
        public virtual butikregister butikregister { get; set; }
        public virtual leverantorerregion leverantorerregion { get; set; }
        public virtual valutor valutor { get; set; }
        public virtual ICollection<statistikForsaljningArtiklar> statistikForsaljningArtiklar { get; set; }
    }
}
