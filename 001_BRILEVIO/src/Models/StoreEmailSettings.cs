namespace BRILEVIO.Models
{
    /// <summary>
    /// A store's outgoing mail settings (butikepostinstallningar). Password is only a mask when
    /// read from the service: "" for none, "**********" when one is set.
    /// </summary>
    public class StoreEmailSettings
    {
        public int Id { get; set; }
        public int StoreId { get; set; }
        public string Sender { get; set; }
        public string Email { get; set; }
        public string Smtp { get; set; }
        public int? Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool SSL { get; set; }
        public string Signature { get; set; }
    }
}
