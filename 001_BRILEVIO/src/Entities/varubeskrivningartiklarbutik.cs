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
        /// <summary>
        /// 0 marks the description that is not overwritten (the one read as the default).
        /// </summary>
        public int Überskriven { get; set; }
        /// <summary>
        /// Further information, the time the description was changed and whether it is unread
        /// (burword 1), as read by the item-number lookup.
        /// </summary>
        public string upplysning { get; set; }
        public System.Nullable<System.DateTime> andradatum { get; set; }
        public int burword { get; set; }
    
        public virtual artiklarbutik artiklarbutik { get; set; }
        public virtual land land1 { get; set; }
    }
}
