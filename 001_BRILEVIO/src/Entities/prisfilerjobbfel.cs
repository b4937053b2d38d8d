/*
 * Entity row that records a meddelande for a prisfilerjobb at a rad and kolumn position, with
 * optional exception text and a tidpunkt DateTime.
 */
namespace BRILEVIO.Entities
{
    using System;
    
    public partial class prisfilerjobbfel
    {
        public int id { get; set; }
        public int prisfilerjobbid { get; set; }
        public int rad { get; set; }
        public int kolumn { get; set; }
        public string meddelande { get; set; }
        public string exception { get; set; }
        public System.DateTime tidpunkt { get; set; }
    
        public virtual prisfilerjobb prisfilerjobb { get; set; }
    }
}
