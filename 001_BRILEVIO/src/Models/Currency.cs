namespace BRILEVIO.Models
{
    /// <summary>
    /// Currency row (valutor). Type holds the currency's name. Not to be confused with the enum
    /// BRILEVIO.Enums.Currency.
    /// </summary>
    public class Currency
    {
        public int Id { get; set; }
        public string Type { get; set; }
    }
}
