namespace BRILEVIO.Models
{
    /// <summary>
    /// The default subject and body of a resource's booking mails, one pair per booking state.
    /// EmailHelper fills them with string.Format: {0} new line, {1} resource, {2} store name,
    /// {3} address, {4} post number, {5} city, {6} first name, {7} last name, {8} customer
    /// number, {9} telephone, {10} date, {11} time, {12} services.
    /// </summary>
    public static class BookingCalendarEmailExamples
    {
        public const string EmailSubjectUnConfirmed = "Your booking at {2} has been received";
        public const string EmailBodyUnConfirmed = "Hello {6} {7},{0}{0}We have received your booking of {12} with {1} on {10} at {11}. You will get a new mail when it is confirmed.{0}{0}{2}{0}{3}{0}{4} {5}";
        public const string EmailSubjectConfirmed = "Your booking at {2} is confirmed";
        public const string EmailBodyConfirmed = "Hello {6} {7},{0}{0}Your booking of {12} with {1} on {10} at {11} is confirmed. Welcome!{0}{0}{2}{0}{3}{0}{4} {5}";
        public const string EmailSubjectRejected = "Your booking at {2} could not be accepted";
        public const string EmailBodyRejected = "Hello {6} {7},{0}{0}Unfortunately your booking of {12} with {1} on {10} at {11} could not be accepted. Please choose another time.{0}{0}{2}{0}{3}{0}{4} {5}";
        public const string EmailSubjectDeleted = "Your booking at {2} has been cancelled";
        public const string EmailBodyDeleted = "Hello {6} {7},{0}{0}Your booking with {1} on {10} at {11} has been cancelled.{0}{0}{2}{0}{3}{0}{4} {5}";
    }
}
