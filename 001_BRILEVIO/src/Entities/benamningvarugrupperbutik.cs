namespace BRILEVIO.Entities
{
    public partial class benamningvarugrupperbutik
    {
        /// <summary>
        /// The name of a store goods group in one language; land picks the language, land1 is the
        /// country row.
        /// </summary>
        public int id { get; set; }
        public int varugrupperkundid { get; set; }
        public string benamning { get; set; }
        public int land { get; set; }
        /// <summary>
        /// 0 marks the name the store can change (the one read as the department's default name).
        /// </summary>
        public int skrivskyddad { get; set; }
    
        public virtual land land1 { get; set; }
        public virtual varugrupperbutik varugrupperbutik { get; set; }
    }
}
