/*
 * Holds an int kundnr beside namn, orgnummer, address strings and a licensnyckel; unlike
 * kundregister, kundnr here is an int, not a string.
 */
namespace BRILEVIO.Entities
{
    public partial class kedjeregister
    {
        public int id { get; set; }
        public int kundnr { get; set; }
        public string namn { get; set; }
        public string orgnummer { get; set; }
        public string adress { get; set; }
        public string ort { get; set; }
        public string postnr { get; set; }
        public string licensnyckel { get; set; }
    }
}
