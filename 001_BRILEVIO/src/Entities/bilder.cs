/*
 * Holds one byte array in bild with its filnamn and typ strings; butiksid and
 * bokningskalenderresursid are both nullable, so a row may point to either, both or neither.
 */
namespace BRILEVIO.Entities
{
    using System;
    
    public partial class bilder
    {
        public int id { get; set; }
        public string filnamn { get; set; }
        public byte[] bild { get; set; }
        public string typ { get; set; }
        public Nullable<int> butiksid { get; set; }
        public Nullable<int> bokningskalenderresursid { get; set; }
    
        public virtual bokningskalenderresurser bokningskalenderresurser { get; set; }
        public virtual butikregister butikregister { get; set; }
    }
}
