using System.Collections.Generic;

namespace BRILEVIO.Models
{
    /// <summary>
    /// Head-office user (anvandarehk) with module rights, store access and an optional booking
    /// calendar resource.
    /// </summary>
    public class User
    {
        public int Id { get; set; }
        public int ChainId { get; set; }
        public int CurrencyId { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public List<UserPrivileges> Privileges { get; set; }
        public List<UserStoreAccess> StoreAccess { get; set; }
        public BookingCalendarResource BookingCalendarResource { get; set; }
    }
}
