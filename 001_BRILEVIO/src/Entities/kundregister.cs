/*
 * Holds one row for a butiksid with Foretag, name and address strings, a second Lev address set,
 * KreditOk, KreditGrans and Poang values, four nullable int links with matching references, and a
 * forsaljning collection that starts empty.
 */
using System;
using System.Collections.Generic;

namespace BRILEVIO.Entities
{
    public partial class kundregister
    {
        public kundregister()
        {
            this.forsaljning = new HashSet<forsaljning>();
        }

        public int id { get; set; }
        /// <summary>
        /// kundnr is a string here, while kedjeregister keeps kundnr as an int, so comparing the
        /// two needs a conversion.
        /// </summary>
        public string kundnr { get; set; }
        public int butiksid { get; set; }
        /// <summary>
        /// Each of these four ids is nullable, so the matching reference below may be null, and
        /// code must check before following it.
        /// </summary>
        public Nullable<int> betalningsvillkorid { get; set; }
        public Nullable<int> leveransvillkorid { get; set; }
        public Nullable<int> leveranssattid { get; set; }
        public Nullable<int> KategoriId { get; set; }
        public string Foretag { get; set; }
        public string OrgNr { get; set; }
        public string Fornamn { get; set; }
        public string Efternamn { get; set; }
        public string Adress { get; set; }
        public string PostNr { get; set; }
        public string Ort { get; set; }
        public string Telefon { get; set; }
        public string Mobil { get; set; }
        public string Fax { get; set; }
        public string Referens { get; set; }
        public string EpostAdr { get; set; }
        /// <summary>
        /// KreditOk, KreditGrans, Poang and Nyhetsbrev are all nullable, so null is distinct from
        /// false or 0.
        /// </summary>
        public Nullable<bool> KreditOk { get; set; }
        public Nullable<decimal> KreditGrans { get; set; }
        public Nullable<int> Poang { get; set; }
        public string Notering { get; set; }
        public Nullable<bool> Nyhetsbrev { get; set; }
        public string LevAdress { get; set; }
        public string LevPostnr { get; set; }
        public string LevOrt { get; set; }

        public virtual betalningsvillkor betalningsvillkor { get; set; }
        public virtual bonuskort bonuskort { get; set; }
        public virtual butikregister butikregister { get; set; }
        public virtual ICollection<forsaljning> forsaljning { get; set; }
        public virtual kundkategori kundkategori { get; set; }
        public virtual leveranssatt leveranssatt { get; set; }
        public virtual leveransvillkor leveransvillkor { get; set; }
    }
}
