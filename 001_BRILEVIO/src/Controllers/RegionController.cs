/*
 * Exposes regions over Web API: three read actions turn region entity rows, with their linked
 * country, into Region models, and a batch post creates or updates rows. Each action opens its own
 * FENNENOREntities context and disposes of it before returning, after every row has been mapped.
 * Reads answer 200 with the mapped data or 404 when no row matches. The batch post stops at the
 * first item it cannot apply and otherwise reports how many rows it created and overwrote.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using BRILEVIO.Models;
using BRILEVIO.Entities;
using System.Net.Http;
using System.Net;
using BRILEVIO.Controllers.HelpClasses;

namespace BRILEVIO.Controllers
{
    /// <summary>
    /// Every action needs an authenticated caller; the attributes on each action repeat this
    /// class-level requirement.
    /// </summary>
    [Authorize]
    public class RegionController : ApiController
    {
        [Authorize]
        public HttpResponseMessage Get()
        {
            using (FENNENOREntities context = new FENNENOREntities())
            {
                // The query is deferred, so Any() sends one existence check and the foreach sends
                // the full select: the table is queried twice.
                var regions = from r in context.region select r;

                if (regions.Any())
                {
                    List<Region> returnList = new List<Region>();
                    foreach (region r in regions)
                    {
                        // Only chain id, country, name, description and id are copied, and
                        // StorageSpots is always null in these responses.
                        returnList.Add(new Region
                        {
                            ChainId = r.kedjeid,
                            Country = new Country{
                                CountryName = r.land1.Land1,
                                Id = r.land1.id
                            },
                            Name = r.namn,
                            RegionDescription = r.region1,
                            Id = r.id,
                            StorageSpots = null
                        });
                    }
                    return Request.CreateResponse(HttpStatusCode.OK, returnList);
                }
                // The 404 body is an HttpError, which serializes with a Message property, while
                // the other read actions send a bare string.
                var message = string.Format("No regions exists in database.");
                HttpError err = new HttpError(message);
                return Request.CreateResponse(HttpStatusCode.NotFound, err);
            }
        }

        [Authorize]
        public HttpResponseMessage Get(int id)
        {
            // The try/finally with Dispose releases the context the same way the using blocks in
            // the other actions do.
            FENNENOREntities context = new FENNENOREntities();
            try
            {
                // FirstOrDefault returns the first row with this id, or null for an unknown id,
                // which leads to the 404 below.
                region region = context.region.Where(r => r.id == id).FirstOrDefault();

                if (region != null)
                {
                    Region returnRegion = new Region
                    {
                        ChainId = region.kedjeid,
                        Country = new Country
                        {
                            CountryName = region.land1.Land1,
                            Id = region.land1.id
                        },
                        Name = region.namn,
                        RegionDescription = region.region1,
                        Id = region.id,
                        StorageSpots = null
                    };
                    return Request.CreateResponse(HttpStatusCode.OK, returnRegion);
                }
                return Request.CreateResponse(HttpStatusCode.NotFound, "No regions exist in database.");
            }
            finally
            {
                if (context != null)
                {
                    context.Dispose();
                }
            }
        }

        [Authorize]
        public HttpResponseMessage GetByCountry(int countryId)
        {
            FENNENOREntities context = new FENNENOREntities();
            try
            {
                // This filters on the region's land foreign key, so countryId is a country id; an
                // unknown id matches no rows and gives a 404.
                var regions = context.region.Where(r => r.land == countryId);

                if (regions.Any())
                {
                    List<Region> returnList = new List<Region>();
                    foreach (var region in regions)
                    {
                        var returnRegion = new Region
                         {
                             ChainId = region.kedjeid,
                             Country = new Country
                             {
                                 CountryName = region.land1.Land1,
                                 Id = region.land1.id
                             },
                             Name = region.namn,
                             RegionDescription = region.region1,
                             Id = region.id,
                             StorageSpots = null
                         };
                        returnList.Add(returnRegion);
                    }
                    return Request.CreateResponse(HttpStatusCode.OK, returnList);
                }
                return Request.CreateResponse(HttpStatusCode.NotFound, "No regions found in this country.");
            }
            finally
            {
                if (context != null)
                {
                    context.Dispose();
                }
            }
        }

        [Authorize]
        public HttpResponseMessage PostWithFilter(SalesStatisticsPost salesStatisticsPost)
        {
            using (FENNENOREntities context = new FENNENOREntities())
            {
                var regions = from r in context.region select r;

                if (regions.Any())
                {
                    List<Region> returnList = new List<Region>();
                    foreach (region r in regions)
                    {
                        returnList.Add(new Region
                        {
                            ChainId = r.kedjeid,
                            Country = new Country
                            {
                                CountryName = r.land1.Land1,
                                Id = r.land1.id
                            },
                            Name = r.namn,
                            RegionDescription = r.region1,
                            Id = r.id,
                            StorageSpots = null
                        });
                    }
                    return Request.CreateResponse(HttpStatusCode.OK, returnList);
                }
                var message = string.Format("No regions exists in database.");
                HttpError err = new HttpError(message);
                return Request.CreateResponse(HttpStatusCode.NotFound, err);
            }
        }

        /// <summary>
        /// An item whose Id is negative is created, and any other Id updates the row with that id.
        /// Changes are saved item by item, so when a later item fails with 406 or 404, the earlier
        /// items stay saved and the error response does not count them.
        /// </summary>
        [Authorize]
        public HttpResponseMessage Post(List<BRILEVIO.Models.Region> regions)
        {
            int overwritten = 0;
            int created = 0;
            // Holds the name of the item being processed so a thrown exception is logged with it;
            // it stays "N/A" if the failure comes before the first item, e.g. when the list itself
            // is null and the foreach throws.
            string regionName = "N/A";
            try
            {
                using (FENNENOREntities context = new FENNENOREntities())
                {
                    foreach (var r in regions)
                    {
                        regionName = r.Name;
                        if (r.Id < 0)
                        {
                            // The country matches by id or by exact name, whichever row comes
                            // first, so a caller may send either; if neither matches, the batch
                            // stops with 406.
                            land country = (from land in context.land where land.id == r.Country.Id || land.Land1 == r.Country.CountryName select land).FirstOrDefault();
                            if (country != null)
                            {
                                
                                // The new row takes the matched country's database id, not the
                                // posted one, so a match by name alone still links to the right
                                // country.
                                var newRegion = new BRILEVIO.Entities.region
                                {
                                    kedjeid = 1,
                                    namn = country.Land1, //Countryname
                                    region1 = r.RegionDescription, //description
                                    land = country.id
                                };
                                context.region.Add(newRegion);
                                // Saving here commits the row at once: for items [new, new,
                                // unknown id 7] the two new rows are saved and then 404 is
                                // returned.
                                context.SaveChanges();
                                created++;
                            }
                            else
                            {
                                return Request.CreateResponse(HttpStatusCode.NotAcceptable, "The country supplied in region " + r.Name + " is not valid.");
                            }
                        }
                        else
                        {
                            region existingRegion = (from existing in context.region where existing.id == r.Id select existing).FirstOrDefault();
                            if (existingRegion != null)
                            {
                                // Only the description is overwritten; the posted name and country
                                // are not applied to existing rows.
                                existingRegion.region1 = r.RegionDescription;
                                context.SaveChanges();
                                overwritten++;
                            }
                            else
                            {
                                return Request.CreateResponse(HttpStatusCode.NotFound, string.Format("The region {0} with id {1} does not exist and cannot be updated.", r.Name, r.Id));
                            }
                        }
                    }
                    // Example: two new items and one existing item give 201 with "Regions updated,
                    // 1 overwritten, 2 created."; an empty list gives 201 with both counts at 0.
                    return Request.CreateResponse(HttpStatusCode.Created, "Regions updated, " + overwritten + " overwritten, " + created + " created.");
                }
            }
            catch (Exception e)
            {
                // The exception is stored with the current region name, and its data from
                // ErrorHelper becomes the 500 body.
                ErrorHelper.SaveExceptionToServer("RegionName: " + regionName, e);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(e));
            }
        }
    }
}
