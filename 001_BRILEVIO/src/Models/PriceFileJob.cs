using System;
using System.Collections.Generic;

namespace BRILEVIO.Models
{
    /// <summary>
    /// Import job of a price file (prisfilerjobb) for the given stores, with its progress.
    /// </summary>
    public class PriceFileJob
    {
        public int Id { get; set; }
        public int? ArticlesComplete { get; set; }
        public int? ArticlesTotal { get; set; }
        public int RowsComplete { get; set; }
        public int RowsTotal { get; set; }
        public DateTime Start { get; set; }
        public bool Done { get; set; }
        public PriceFile PriceFile { get; set; }
        public List<Store> Stores { get; set; }
    }
}
