namespace BRILEVIO.Models
{
    /// <summary>
    /// The till's settings for SMS booking confirmations (SMSInst): whether they are sent, the
    /// sender name and the message text.
    /// </summary>
    public class SMSConfirm
    {
        public bool Active { get; set; }
        public string Sender { get; set; }
        public string Message { get; set; }
    }
}
