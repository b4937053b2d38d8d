namespace BRILEVIO.Controllers.B24.Models
{
    /// <summary>
    /// One item of a B24 PRICAT price catalogue: its prices, references (item id, EAN13
    /// barcodes), properties (description, unitOfMeasure) and goods classes.
    /// </summary>
    public class pricatItem
    {
        public pricatItemPrice[] priceBase { get; set; }
        public pricatItemItemReference[] itemReference { get; set; }
        public pricatItemProperty[] property { get; set; }
        public pricatItemGoodsClass[] goodsClass { get; set; }
    }
}
