using System;
using System.Collections.Generic;

namespace BRILEVIO.Models
{
    /// <summary>
    /// Campaign (kampanjer) over the chain items in ChainItemIds.
    /// </summary>
    public class Promotion
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public List<int> ChainItemIds { get; set; }
    }
}
