/*
 * Maps a region entity to the Region model, taking the country id and name from the related land1
 * record and leaving Currency null.
 */
using System.Web;
using BRILEVIO.Entities;
using BRILEVIO.Models;
using System.Data.Entity;
using BRILEVIO.Controllers.HelpClasses;

namespace BRILEVIO.Controllers.HelpClasses
{
    public class RegionHelper
    {
        public static Region GetRegion(region region)
        {
            // region.land1 is dereferenced directly, so the related country record must be loaded
            // or loadable when this runs.
            return new Models.Region
            {
                ChainId = region.kedjeid,
                Country = new Country()
                {
                    Id = region.land1.id,
                    CountryName = region.land1.Land1,
                    Currency = null
                },
                Id = region.id,
                Name = region.namn,
                RegionDescription = region.region1
            };
        }
    }
}
