/*
 * Entity for a chain supplier row. It holds the supplier's contact details, currency and
 * order-point setting, with navigation collections to the items, delivery-note rows, store links
 * and report templates that refer to it.
 */
namespace BRILEVIO.Entities
{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// A chain supplier. anvandbestpunkt holds "J" or "N".
    /// </summary>
    public partial class leverantorerregion
    {
        /// <summary>
        /// Every collection starts as an empty HashSet, so a new supplier can be given links by Add
        /// or enumerated without a null check.
        /// </summary>
        public leverantorerregion()
        {
            this.artiklarregion = new HashSet<artiklarregion>();
            this.butikleverantorsbestallningrader = new HashSet<butikleverantorsbestallningrader>();
            this.leverantorerbutik = new HashSet<leverantorerbutik>();
            this.mallar = new HashSet<mallar>();
        }
    
        public int id { get; set; }
        public string nummer { get; set; }
        public string namn { get; set; }
        public string orgnummer { get; set; }
        public string adress1 { get; set; }
        public string adress2 { get; set; }
        public string postnr { get; set; }
        public string ort { get; set; }
        public string levarantorsnummer { get; set; }
        public string telefon { get; set; }
        public string fax { get; set; }
        public string epost { get; set; }
        public string kontakt { get; set; }
        public string notering { get; set; }
        public int valuta { get; set; }
        /// <summary>
        /// A text flag rather than a bool, so any test on it must compare strings.
        /// </summary>
        public string anvandbestpunkt { get; set; }
        /// <summary>
        /// Nullable, so a supplier may have no order-point sum at all.
        /// </summary>
        public Nullable<decimal> bestpunktsumma { get; set; }
    
        public virtual ICollection<artiklarregion> artiklarregion { get; set; }
        public virtual ICollection<butikleverantorsbestallningrader> butikleverantorsbestallningrader { get; set; }
        public virtual ICollection<leverantorerbutik> leverantorerbutik { get; set; }
        public virtual valutor valutor { get; set; }
        public virtual ICollection<mallar> mallar { get; set; }
    }
}
