namespace BRILEVIO.Models
{
    /// <summary>
    /// A web-booking customer account (bokningskalenderanvandare). ResetPasswordURL and
    /// CultureName are only used for the forgotten-password mail.
    /// </summary>
    public class BookingCalendarUser
    {
        public int Id { get; set; }
        public string CustomerNo { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Telephone { get; set; }
        public string Email { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string ResetPasswordURL { get; set; }
        public string CultureName { get; set; }
    }
}
