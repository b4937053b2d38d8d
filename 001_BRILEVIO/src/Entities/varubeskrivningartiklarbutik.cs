namespace BRILEVIO.Entities
{
    public partial class varubeskrivningartiklarbutik
    {
        public int id { get; set; }
        /// <summary>
        /// land holds the country key of the description; land1 is the linked country.
        /// </summary>
        public int land { get; set; }
        public string varubeskrivning { get; set; }
        public int artiklarkunderid { get; set; }
    
        public virtual artiklarbutik artiklarbutik { get; set; }
        public virtual land land1 { get; set; }
    }
}
