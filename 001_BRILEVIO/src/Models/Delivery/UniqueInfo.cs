namespace BRILEVIO.Models.Delivery
{
    /// <summary>
    /// The identity of one delivered unit (butikleverantorsbestallningraderunik). Article points
    /// back to the row and is left null in what the service answers.
    /// </summary>
    public class UniqueInfo
    {
        public int Id { get; set; }
        public string FrameNumber { get; set; }
        public string InsuranceNumber { get; set; }
        public string SerialNumber { get; set; }
        public string KeyNumber { get; set; }
        public string KeyTag { get; set; }
        public string Color { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string Type { get; set; }
        public Article Article { get; set; }
    }
}
