/*
 * Serves store records through authorized Web API actions backed by the butikregister set of a
 * FENNENOREntities context. The list actions map each row to a Store with nested Region, Country
 * and Currency objects and return the list with status 200. Two Heartbeat overloads stamp the
 * current UTC time on one store row, and optionally its time zone offset, answering 204, or 404
 * when the id matches no row. One POST action limits the stores to the ids in the caller's
 * StoreRights, and another passes its filter to StoreHelper and turns any exception into a 404.
 * The list actions use the instance fields _customerList and _store as scratch space, and they set
 * _customerList to null when nothing matches.
 */
using System; 
using System.Collections.Generic; 
using System.Linq; 
using System.Net; 
using System.Net.Http; 
using System.Web.Http; 
using BRILEVIO.Entities;
using BRILEVIO.Models;  
using BRILEVIO.Addons; 
using System.Web.Script.Serialization;
using BRILEVIO.Controllers.HelpClasses;

namespace BRILEVIO.Controllers
{
    public class StoreController : ApiController
    {
        // GET: api/Store
        private List<Store> _customerList;
        /// <summary>
        /// _store holds only the most recently mapped store and is overwritten on each loop pass,
        /// while _customerList holds the result that the list actions send back.
        /// </summary>
        private Store _store;
        private System.Text.UTF8Encoding _enc;
        private byte[] _key;
        private byte[] _iv;
        private cTripleDES _des;
        private JavaScriptSerializer _serializer;

        [Authorize]
        public HttpResponseMessage Get()
        {
            // Each action opens and disposes its own context, so all navigation properties are
            // read and copied into plain objects inside this block before the response is built.
            using (FENNENOREntities ent = new FENNENOREntities())
			{
                // The identity projection keeps every row, so this action returns all stores;
                // Any() and the foreach each run the query against the database.
                var objs = ent.butikregister.Select(k =>k);
                if (objs.Any())
                {
                    _customerList = new List<Store>();
                    foreach (var s in objs)
                    {
                        // Region, Country and Currency come from the navigation chain s.region,
                        // region.land1 and land1.valutor. A null TimeZoneOffset becomes 0.
                        // Categories with borttagen true are dropped, so every StoreCategory sent
                        // here has Removed set to false.
                        _store = new Store()
                        {
                            Address  = s.adress,
                            City = s.ort,
                            Id = s.id,
                            LicenseKey = s.licensnyckel,
                            Name = s.namn,
                            OrgNumber = s.orgnummer,
                            PostNumber = s.postnr,
                            ShortName = s.kortnamn,
                            Region = new Region()
                            {
                                Id = s.region.id,
                                ChainId = s.region.kedjeid,
                                Country = new Country()
                                {
                                    CountryName = s.region.land1.Land1,
                                    Id = s.region.land,
                                    Currency = new Currency()
                                    {
                                        Id = s.region.land1.valutor.id,
                                        Type = s.region.land1.valutor.typ,
                                    },
                                },
                                Name = s.region.namn,
                                RegionDescription = s.region.region1
                            },
                            TimeZoneOffset = s.TimeZoneOffset ?? 0,
                            CustomerNumber = s.kundnummer,
                            StoreCategories = s.butikskategorier.Where(x => !x.borttagen).Select(x => new StoreCategory() { Id = x.id, Name = x.namn, Removed = x.borttagen}).ToList()
                        };
                        _customerList.Add(_store);
                    }
                }
                else
                {
                    // An empty table yields a null body value rather than an empty list, so
                    // clients must handle both shapes.
                    _customerList = null;
                }
            }
          // The status is 200 whether or not any store was found.
          return Request.CreateResponse(HttpStatusCode.OK, _customerList);
        }

        [Authorize]
        public HttpResponseMessage Get(int storeId)
	   {
          using (FENNENOREntities ent = new FENNENOREntities())
			{
                // Filtering by id gives the same Store shape as the parameterless Get, as a list
                // of the matching rows.
                var objs = ent.butikregister.Where(k => k.id == storeId);
                if (objs.Any())
                {
                    _customerList = new List<Store>();
                    foreach (var s in objs)
                    {
                        _store = new Store()
                        {
                            Address  = s.adress,
                            City = s.ort,
                            Id = s.id,
                            LicenseKey = s.licensnyckel,
                            Name = s.namn,
                            OrgNumber = s.orgnummer,
                            PostNumber = s.postnr,
                            ShortName = s.kortnamn,
                            Region = new Region()
                            {
                                Id = s.region.id,
                                ChainId = s.region.kedjeid,
                                Country = new Country()
                                {
                                    CountryName = s.region.land1.Land1,
                                    Id = s.region.land,
                                    Currency = new Currency()
                                    {
                                        Id = s.region.land1.valutor.id,
                                        Type = s.region.land1.valutor.typ,
                                    },
                                },
                                Name = s.region.namn,
                                RegionDescription = s.region.region1
                            },
                            TimeZoneOffset = s.TimeZoneOffset ?? 0,
                            CustomerNumber = s.kundnummer,
                            StoreCategories = s.butikskategorier.Where(x => !x.borttagen).Select(x => new StoreCategory() { Id = x.id, Name = x.namn, Removed = x.borttagen}).ToList()
                        };
                        _customerList.Add(_store);
                    }
                }
                else
                {
                    _customerList = null;
                }
            }
           // An unknown storeId still answers 200, with a null body value, unlike Heartbeat, which
           // answers 404.
           return Request.CreateResponse(HttpStatusCode.OK, _customerList);
		}

        [Authorize]
        [HttpGet]
        public HttpResponseMessage Heartbeat(int storeId)
        {
            using (FENNENOREntities ent = new FENNENOREntities())
            {
                // FirstOrDefault yields the first row with this id, or null when there is none,
                // and that null drives the 404 below.
                var store = ent.butikregister.Where(b => b.id == storeId).FirstOrDefault();
                if (store == null)
                {
                    return Request.CreateResponse(HttpStatusCode.NotFound);
                }
                // The stamp is taken in UTC, and SaveChanges writes it back before the context is
                // disposed.
                store.inloggad = DateTime.UtcNow;
                ent.SaveChanges();
            }
            // Success carries no body, so callers should check only the status code.
            return Request.CreateResponse(HttpStatusCode.NoContent);
        }

        [Authorize]
        [HttpGet]
        public HttpResponseMessage Heartbeat(int storeId, int timeZoneOffset)
        {
            using (FENNENOREntities ent = new FENNENOREntities())
            {
                var store = ent.butikregister.Where(b => b.id == storeId).FirstOrDefault();
                if (store == null)
                {
                    return Request.CreateResponse(HttpStatusCode.NotFound);
                }
                store.inloggad = DateTime.UtcNow;
                // The offset is stored exactly as received, and both Get actions return it
                // unchanged, or 0 when it was never set.
                store.TimeZoneOffset = timeZoneOffset;
                ent.SaveChanges();
            }
            return Request.CreateResponse(HttpStatusCode.NoContent);
        }

        [Authorize]
        public HttpResponseMessage PostWithFilterGetStores(UserRightsPost userRightsPost)
        {
            using (FENNENOREntities ent = new FENNENOREntities())
            {
                // Contains over StoreRights becomes an id-list filter in the database query. For
                // example, rights {3, 7} return stores 3 and 7 sorted by namn, and an empty list
                // returns a null body value.
                var objs = ent.butikregister.Where(k => userRightsPost.StoreRights.Contains(k.id)).OrderBy(k=>k.namn);
                if (objs.Any())
                {
                    _customerList = new List<Store>();
                    foreach (var s in objs)
                    {
                        // This mapping does not set TimeZoneOffset or StoreCategories, so stores
                        // from this action lack the offset and category data that the Get actions
                        // fill in.
                        _store = new Store()
                        {
                            Address  = s.adress,
                            City = s.ort,
                            Id = s.id,
                            LicenseKey = s.licensnyckel,
                            Name = s.namn,
                            OrgNumber = s.orgnummer,
                            PostNumber = s.postnr,
                            ShortName = s.kortnamn,
                            CustomerNumber = s.kundnummer,
                            Region = new Region()
                            {
                                Id = s.region.id,
                                ChainId = s.region.kedjeid,
                                Country = new Country()
                                {
                                    CountryName = s.region.land1.Land1,
                                    Id = s.region.land,
                                    Currency = new Currency()
                                    {
                                        Id = s.region.land1.valutor.id,
                                        Type = s.region.land1.valutor.typ,
                                    },
                                },
                                Name = s.region.namn,
                                RegionDescription = s.region.region1
                            }
                        };
                        _customerList.Add(_store);
                    }
                }
                else
                {
                    _customerList = null;
                }
            }
            return Request.CreateResponse(HttpStatusCode.OK, _customerList);
        }

        [Authorize]
        public HttpResponseMessage PostWithFilter(SalesStatisticsPost salesStatisticsPost)
        {
            try
            {
                // Selection by region ids is done entirely by StoreHelper.GetStoresByRegionIDs,
                // and its list is returned as the 200 body.
                List<Store> storeList = StoreHelper.GetStoresByRegionIDs(salesStatisticsPost);
                return Request.CreateResponse(HttpStatusCode.OK, storeList);
            }
            catch (Exception e)
            {
                // Every exception, whatever its cause, is handed to ErrorHelper and answered as
                // 404 with the data from GetExceptionData, not as 500.
                ErrorHelper.SaveExceptionToServer(e, 0);
                return Request.CreateResponse(HttpStatusCode.NotFound, ErrorHelper.GetExceptionData(e));
            }
        }
        /// <summary>
        /// This method builds a data-URI prefix for base64 image content. For example, "image/png"
        /// gives "data:image/png;base64,", while null, empty or whitespace input falls back to the
        /// image/jpeg prefix.
        /// </summary>
        private string ConstructImageTypeString(string str)
        {
            if (str != null && str.Trim() != "")
            {
                return string.Format("data:{0};base64,",str);
            }
            return "data:image/jpeg;base64,";
        }
    }
}
