/*
 * Records one inleverans entry for an artiklarbutik row: a date, a decimal antal and inpris, a
 * sign string and three frifalt fields.
 */
namespace BRILEVIO.Entities
{
    using System;
    
    public partial class artiklarbutikinleverans
    {
        public int id { get; set; }
        public int pckassaid { get; set; }
        public int artiklarbutikid { get; set; }
        public System.DateTime datum { get; set; }
        /// <summary>
        /// Decimal, so antal can hold fractions.
        /// </summary>
        public decimal antal { get; set; }
        public decimal inpris { get; set; }
        public string sign { get; set; }
        public string frifalt1 { get; set; }
        public string frifalt2 { get; set; }
        public string frifalt3 { get; set; }
    
        public virtual artiklarbutik artiklarbutik { get; set; }
    }
}
