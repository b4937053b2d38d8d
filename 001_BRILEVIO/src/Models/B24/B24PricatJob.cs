/*
 * Plain model for one B24 job: its B24Id, Name, Created time, decimal Size, contact name and
 * email, and an IsPricat flag.
 */
using System;

namespace BRILEVIO.Models.B24
{
    public class B24PricatJob
    {
        public int Id { get; set; }
        public string B24Id { get; set; }
        public string Name { get; set; }
        public DateTime Created { get; set; }
        public decimal Size { get; set; }
        public string ContactName { get; set; }
        public string ContactEmail { get; set; }
        public bool IsPricat { get; set; }
    }
}
