namespace BRILEVIO.Entities
{
    using System;
    
    /// <summary>
    /// One column of a price-file template; KolumnTyp holds a TemplateColumnType, Kolumn is null when
    /// the column is not set.
    /// </summary>
    public partial class MallarPrisfilerRader
    {
        public int id { get; set; }
        public int mallid { get; set; }
        public Nullable<int> Kolumn { get; set; }
        public int KolumnTyp { get; set; }
    
        public virtual MallarPrisfiler MallarPrisfiler { get; set; }
    }
}
