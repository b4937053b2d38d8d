using System.Collections.Generic;

namespace BRILEVIO.Models
{
    /// <summary>
    /// A bookable resource (bokningskalenderresurser), a member of the till's staff. Services
    /// holds the ids of the services it performs. EmailSmtpPassword is only a mask when read:
    /// "" for none, "**********" when one is set.
    /// </summary>
    public class BookingCalendarResource
    {
        public int Id { get; set; }
        public int PCKassaId { get; set; }

        /// <summary>
        /// The same value as PCKassaId, under the name the code also uses for it.
        /// </summary>
        public int WellaVexId
        {
            get { return PCKassaId; }
            set { PCKassaId = value; }
        }

        public int StoreId { get; set; }
        public string FullName { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public int? LastBookingTime { get; set; }
        public int? LastCancellationTime { get; set; }
        public string LastCancellationMessage { get; set; }
        public string Email { get; set; }
        public string EmailSmtpServer { get; set; }
        public int? EmailSmtpPort { get; set; }
        public string EmailSmtpUsername { get; set; }
        public string EmailSmtpPassword { get; set; }
        public bool EmailSmtpEnableSSL { get; set; }
        public string EmailSubjectBooking { get; set; }
        public string EmailBodyBooking { get; set; }
        public string EmailSubjectConfirm { get; set; }
        public string EmailBodyConfirm { get; set; }
        public string EmailSubjectReject { get; set; }
        public string EmailBodyReject { get; set; }
        public string EmailSubjectDelete { get; set; }
        public string EmailBodyDelete { get; set; }
        public List<int> Services { get; set; }
        public ImageWebOffice Image { get; set; }

        /// <summary>
        /// Set by the till: only the name is taken, and the store's resources that are not in
        /// the list are marked removed.
        /// </summary>
        public bool IsSentFromPCKassa { get; set; }
    }
}
