/*
 * Holds one butikregister row: id and regionid, name and address strings, licensnyckel and version
 * text, time zone fields and two nullable timestamps, plus one region reference and thirty-one
 * collections of related rows. The constructor fills every collection with an empty HashSet, so
 * code can add children to a new instance without null checks, but it leaves the single region
 * reference null. Nothing here keeps a child's int field, its back reference and the collection
 * here in step, so code that links rows must set every side it relies on.
 */
using System;
using System.Collections.Generic;

namespace BRILEVIO.Entities
{
    public partial class butikregister
    {
        /// <summary>
        /// There is one assignment for each collection property; a new collection property needs a
        /// matching line here, or it stays null on new instances.
        /// </summary>
        public butikregister()
        {
            this.anvandarehkbutik = new HashSet<anvandarehkbutik>();
            this.artiklarregion_butikregister = new HashSet<artiklarregion_butikregister>();
            this.betalningsvillkor = new HashSet<betalningsvillkor>();
            this.bilder = new HashSet<bilder>();
            this.bokningskalenderbutik = new HashSet<bokningskalenderbutik>();
            this.bokningskalenderresurser = new HashSet<bokningskalenderresurser>();
            this.bokningskalendertaggar = new HashSet<bokningskalendertaggar>();
            this.bokningskalendertjanster = new HashSet<bokningskalendertjanster>();
            this.budget = new HashSet<budget>();
            this.butikepostinstallningar = new HashSet<butikepostinstallningar>();
            this.butikleverantorsbestallning = new HashSet<butikleverantorsbestallning>();
            this.saknadefakturor = new HashSet<saknadefakturor>();
            this.forsaljning = new HashSet<forsaljning>();
            this.kundkategori = new HashSet<kundkategori>();
            this.lagerplatser = new HashSet<lagerplatser>();
            this.leveranssatt = new HashSet<leveranssatt>();
            this.leveransvillkor = new HashSet<leveransvillkor>();
            this.leverantorerbutik = new HashSet<leverantorerbutik>();
            this.PlockListorSchema = new HashSet<PlockListorSchema>();
            this.prisfilerjobb_butikregister = new HashSet<prisfilerjobb_butikregister>();
            this.varugrupperbutik = new HashSet<varugrupperbutik>();
            this.justeringnettobutik = new HashSet<justeringnettobutik>();
            this.kundkategorihk_butikregister = new HashSet<kundkategorihk_butikregister>();
            this.kundregister = new HashSet<kundregister>();
            this.rabattgrupper_butikregister = new HashSet<rabattgrupper_butikregister>();
            this.saknadekvitton = new HashSet<saknadekvitton>();
            this.statistikForsaljning = new HashSet<statistikForsaljning>();
            this.tillfalligtpris_butikregister = new HashSet<tillfalligtpris_butikregister>();
            this.sortiment = new HashSet<sortiment>();
            this.butikskategorier = new HashSet<butikskategorier>();
            this.mallar = new HashSet<mallar>();
        }

        /// <summary>
        /// id and regionid are non-nullable ints, so an unset instance reads 0 for both.
        /// </summary>
        public int id { get; set; }
        public int regionid { get; set; }
        public string namn { get; set; }
        public string orgnummer { get; set; }
        public string adress { get; set; }
        public string ort { get; set; }
        public string postnr { get; set; }
        public string licensnyckel { get; set; }
        public string kortnamn { get; set; }
        /// <summary>
        /// inloggad and installationsdatum are nullable, so null, not DateTime.MinValue, marks a
        /// value that was never set.
        /// </summary>
        public Nullable<System.DateTime> inloggad { get; set; }
        public string version { get; set; }
        /// <summary>
        /// TimeZoneOffset, TimeZoneId and TimeZoneDSTEnabled are independent fields; nothing here
        /// checks that they agree, and the offset and the DST flag may each be null.
        /// </summary>
        public Nullable<decimal> TimeZoneOffset { get; set; }
        public string TimeZoneId { get; set; }
        public Nullable<bool> TimeZoneDSTEnabled { get; set; }
        public string ExternalIPAddress { get; set; }
        public Nullable<System.DateTime> installationsdatum { get; set; }
        public string kundnummer { get; set; }

        /// <summary>
        /// Child classes in this folder hold their int field beside their butikregister reference
        /// under different names: butiksid in forsaljning, kundregister, kundkategori and
        /// butikleverantorsbestallning; butikregisterid in butikepostinstallningar,
        /// justeringnettobutik and kundkategorihk_butikregister; and kundregisterid in
        /// lagerplatser.
        /// </summary>
        public virtual ICollection<anvandarehkbutik> anvandarehkbutik { get; set; }
        public virtual ICollection<artiklarregion_butikregister> artiklarregion_butikregister { get; set; }
        public virtual ICollection<betalningsvillkor> betalningsvillkor { get; set; }
        public virtual ICollection<bilder> bilder { get; set; }
        public virtual ICollection<bokningskalenderbutik> bokningskalenderbutik { get; set; }
        public virtual ICollection<bokningskalenderresurser> bokningskalenderresurser { get; set; }
        public virtual ICollection<bokningskalendertaggar> bokningskalendertaggar { get; set; }
        public virtual ICollection<bokningskalendertjanster> bokningskalendertjanster { get; set; }
        public virtual ICollection<budget> budget { get; set; }
        public virtual ICollection<butikepostinstallningar> butikepostinstallningar { get; set; }
        public virtual ICollection<butikleverantorsbestallning> butikleverantorsbestallning { get; set; }
        public virtual ICollection<saknadefakturor> saknadefakturor { get; set; }
        /// <summary>
        /// Each forsaljning row also holds a kundregister reference, so one sale can appear both
        /// here and in kundregister.forsaljning.
        /// </summary>
        public virtual ICollection<forsaljning> forsaljning { get; set; }
        public virtual ICollection<kundkategori> kundkategori { get; set; }
        /// <summary>
        /// region is the only single reference among these virtual members; the constructor leaves
        /// it null, and regionid is set separately from it.
        /// </summary>
        public virtual region region { get; set; }
        public virtual ICollection<lagerplatser> lagerplatser { get; set; }
        public virtual ICollection<leveranssatt> leveranssatt { get; set; }
        public virtual ICollection<leveransvillkor> leveransvillkor { get; set; }
        public virtual ICollection<leverantorerbutik> leverantorerbutik { get; set; }
        public virtual ICollection<PlockListorSchema> PlockListorSchema { get; set; }
        public virtual ICollection<prisfilerjobb_butikregister> prisfilerjobb_butikregister { get; set; }
        public virtual ICollection<varugrupperbutik> varugrupperbutik { get; set; }
        public virtual ICollection<justeringnettobutik> justeringnettobutik { get; set; }
        public virtual ICollection<kundkategorihk_butikregister> kundkategorihk_butikregister { get; set; }
        public virtual ICollection<kundregister> kundregister { get; set; }
        public virtual ICollection<rabattgrupper_butikregister> rabattgrupper_butikregister { get; set; }
        public virtual ICollection<saknadekvitton> saknadekvitton { get; set; }
        public virtual ICollection<statistikForsaljning> statistikForsaljning { get; set; }
        public virtual ICollection<tillfalligtpris_butikregister> tillfalligtpris_butikregister { get; set; }
        public virtual ICollection<sortiment> sortiment { get; set; }
        /// <summary>
        /// butikskategorier also holds a collection of butikregister, so the two form a
        /// many-to-many shape; adding to one side here does not add to the other.
        /// </summary>
        public virtual ICollection<butikskategorier> butikskategorier { get; set; }
        public virtual ICollection<mallar> mallar { get; set; }
    }
}
