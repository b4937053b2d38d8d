/*
 * Pairs a raw byte[] fil with a beskrivning; the array reference is stored as given.
 */
namespace BRILEVIO.Entities
{
    public partial class exportfiler
    {
        public int id { get; set; }
        public byte[] fil { get; set; }
        public string beskrivning { get; set; }
    }
}
