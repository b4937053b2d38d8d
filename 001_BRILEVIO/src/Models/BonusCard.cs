namespace BRILEVIO.Models
{
    /// <summary>
    /// A customer's bonus card (bonuskort); CustomerNumber is the card owner's customer number
    /// in the store.
    /// </summary>
    public class BonusCard
    {
        public int Id { get; set; }
        public string CustomerNumber { get; set; }
        public string CardNumber { get; set; }
        public decimal Points { get; set; }
    }
}
