namespace BRILEVIO.Models
{
    /// <summary>
    /// The three budget highlight thresholds in percent (installningarhk highlight1..3).
    /// </summary>
    public class BudgetHighlighting
    {
        public decimal Highlight1 { get; set; }
        public decimal Highlight2 { get; set; }
        public decimal Highlight3 { get; set; }
    }
}
