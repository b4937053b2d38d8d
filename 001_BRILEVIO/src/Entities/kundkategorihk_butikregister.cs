/*
 * Joins one kundkategorihk to one butikregister by two int ids and matching references, with a
 * non-nullable hamtad that reads DateTime.MinValue until set.
 */
using System;

namespace BRILEVIO.Entities
{
    public partial class kundkategorihk_butikregister
    {
        public int id { get; set; }
        public int kundkategorihkid { get; set; }
        public int butikregisterid { get; set; }
        public System.DateTime hamtad { get; set; }

        public virtual butikregister butikregister { get; set; }
        public virtual kundkategorihk kundkategorihk { get; set; }
    }
}
