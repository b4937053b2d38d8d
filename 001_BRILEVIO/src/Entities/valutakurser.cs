/*
 * Entity row that gives a valutor a decimal kurs over a datumfran–datumtill span; both dates are
 * required, unlike the open-ended spans elsewhere.
 */
namespace BRILEVIO.Entities
{
    using System;
    
    public partial class valutakurser
    {
        public int id { get; set; }
        public int valutorid { get; set; }
        public System.DateTime datumfran { get; set; }
        public System.DateTime datumtill { get; set; }
        public decimal kurs { get; set; }
    
        public virtual valutor valutor { get; set; }
    }
}
