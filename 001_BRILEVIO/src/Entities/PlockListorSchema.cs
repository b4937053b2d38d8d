/*
 * Entity row that ties a ButikId and a MallId to a StartDatum–SlutDatum span and a StandardMall
 * integer, with navigations to the matching butikregister and MallarPlockListor rows.
 */
namespace BRILEVIO.Entities
{
    using System;
    
    public partial class PlockListorSchema
    {
        public int id { get; set; }
        public int ButikId { get; set; }
        public int MallId { get; set; }
        public System.DateTime StartDatum { get; set; }
        public System.DateTime SlutDatum { get; set; }
        public int StandardMall { get; set; }
    
        public virtual butikregister butikregister { get; set; }
        public virtual MallarPlockListor MallarPlockListor { get; set; }
    }
}
