using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace BRILEVIO.Models
{
    public class Store
    {
        public int Id { get; set; }
        public Region Region { get; set; }

        /// <summary>
        /// Name is required, so model validation rejects a store without one.
        /// </summary>
        [Required]
        public string Name { get; set; }

        public string OrgNumber { get; set; }
        public string Address { get; set; }
        public string City { get; set; }

        /// <summary>
        /// Model validation rejects a short name longer than 5 characters.
        /// </summary>
        [StringLength(5)]
        public string ShortName { get; set; }

        public string PostNumber { get; set; }
        public string LicenseKey { get; set; }

        ///<Summary>
        /// Server timezone offset in hours
        ///</Summary>
        public decimal TimeZoneOffset { get; set; }

        ///<Summary>
        /// Store timezone name
        ///</Summary>
        public string TimeZoneId { get; set; }

        ///<Summary>
        /// DST enabled for eqch store ?
        ///</Summary>
        public bool TimeZoneDSTEnabled { get; set; }

        ///<Summary>
        /// Number (Kundnummer) used when we import items
        ///</Summary>
        public string CustomerNumber { get; set; }

        /// <summary>
        /// The image and settings below are navigation references. They are null unless loaded.
        /// </summary>
        public ImageWebOffice Image { get; set; }

        public BookingCalendarStoreSettings BookingCalendarStoreSettings { get; set; }

        public StoreEmailSettings StoreEmailSettings { get; set; }

        public List<StoreCategory> StoreCategories { get; set; }
    }
}
