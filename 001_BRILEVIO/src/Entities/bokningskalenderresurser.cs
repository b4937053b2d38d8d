/*
 * Holds one bokningskalenderresurser row for a butikregister: its namn, visningsnamn and
 * beskrivning, nullable hour limits, email server settings with emailamne and emailtext pairs, and
 * links to bilder, bokningskalenderbokningar, schema rows and bokningskalendertjanster.
 */
namespace BRILEVIO.Entities
{
    using System;
    using System.Collections.Generic;
    
    public partial class bokningskalenderresurser
    {
        public bokningskalenderresurser()
        {
            // All four collections start as empty sets, so a new row can take related rows without
            // a null check.
            this.bilder = new HashSet<bilder>();
            this.bokningskalenderbokningar = new HashSet<bokningskalenderbokningar>();
            this.bokningskalenderresurser_schema = new HashSet<bokningskalenderresurser_schema>();
            this.bokningskalendertjanster = new HashSet<bokningskalendertjanster>();
        }
    
        public int id { get; set; }
        /// <summary>
        /// Nullable, so a row need not be tied to an anvandarehk.
        /// </summary>
        public Nullable<int> anvandarehkid { get; set; }
        public int pckassaid { get; set; }
        public int butiksid { get; set; }
        public string namn { get; set; }
        public string visningsnamn { get; set; }
        public string beskrivning { get; set; }
        /// <summary>
        /// This and bokasenasttimmar, declared last, are nullable ints, so either limit may be
        /// absent and must be checked before use.
        /// </summary>
        public Nullable<int> avbokasenasttimmar { get; set; }
        public string avbokasenastmeddelande { get; set; }
        /// <summary>
        /// The emailsmtp fields are separate columns with a nullable port and SSL flag; the four
        /// emailamne and emailtext pairs follow them.
        /// </summary>
        public string emailadress { get; set; }
        public string emailsmtpserver { get; set; }
        public Nullable<int> emailsmtpport { get; set; }
        public string emailsmtpanvnamn { get; set; }
        public string emailsmtplosen { get; set; }
        public Nullable<bool> emailsmtpSSL { get; set; }
        public string emailamnebokning { get; set; }
        public string emailtextbokning { get; set; }
        public string emailamnebekrafta { get; set; }
        public string emailtextbekrafta { get; set; }
        public string emailamneavvisa { get; set; }
        public string emailtextavvisa { get; set; }
        public string emailamneavboka { get; set; }
        public string emailtextavboka { get; set; }
        /// <summary>
        /// Nullable bool, so it has three states, unlike the plain bool borttagen on
        /// bokningskalenderbokningar.
        /// </summary>
        public Nullable<bool> borttagen { get; set; }
        public Nullable<int> bokasenasttimmar { get; set; }
    
        public virtual anvandarehk anvandarehk { get; set; }
        public virtual ICollection<bilder> bilder { get; set; }
        public virtual ICollection<bokningskalenderbokningar> bokningskalenderbokningar { get; set; }
        public virtual butikregister butikregister { get; set; }
        public virtual ICollection<bokningskalenderresurser_schema> bokningskalenderresurser_schema { get; set; }
        public virtual ICollection<bokningskalendertjanster> bokningskalendertjanster { get; set; }
    }
}
