/*
 * Serves a store's pending delivery notes and lets the store mark each one as fetched. Get loads
 * the store's butikleverantorsbestallning rows whose hamtadtid is null and maps each row, its
 * order lines and their unique-info rows into DeliveryNote, Article and UniqueInfo models,
 * choosing department names by the store's region. MarkDeliveryOk stamps hamtadtid, which removes
 * the note from later Get results. Get and MarkDeliveryOk each open their own FENNENOREntities
 * context, and on any exception they log it and answer 500 with the exception data.
 * GetDeliveryRows works in the other direction: it turns an incoming note's articles into
 * order-line entities, merges duplicate article numbers, pads unique infos for articles whose
 * department maps to unit 6, and registers each article as a chain item through the helper
 * classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.Controllers.HelpClasses;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers.Delivery
{
    public class DeliveryController : ApiController
    {
        /// <summary>
        /// Bound to POST by its attribute; it accepts a DeliveryNote body and answers 200 without
        /// reading or changing any data.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage Delete(Models.Delivery.DeliveryNote deliveryNote)
        {
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// The store's delivery notes that it has not fetched yet (hamtadtid unset), with their
        /// rows and unique infos. It answers 404 for an unknown store.
        /// </summary>
        public HttpResponseMessage Get(int storeid)
        {
            try
            {
                using (var hk = new FENNENOREntities())
                {
                    // The store row is needed for two things: a missing row produces the 404
                    // below, and its regionid selects the department names in GetRegionArticles.
                    var store = hk.butikregister.Where(b => b.id == storeid).FirstOrDefault();
                    if (store == null)
                    {
                        return Request.CreateResponse(HttpStatusCode.NotFound, "Store with id " + storeid + " not found.");
                    }

                    // ToList runs the filtered query before Select, so the mapping, which calls
                    // private C# methods and reads navigation collections, runs in memory while
                    // the context is still open. Notes come back in ascending id order, and a
                    // store with nothing pending gets an empty list with status 200.
                    var deliveryNotes = hk.butikleverantorsbestallning.Where(b => b.butiksid == storeid && b.hamtadtid == null).OrderBy(b => b.id).ToList()
                        .Select(b => new Models.Delivery.DeliveryNote
                        {
                            Id = b.id,
                            DeliveryNumber = b.leveransnummer,
                            Articles = GetRegionArticles(store.regionid, b.butikleverantorsbestallningrader)
                        }).ToList();

                    return Request.CreateResponse(HttpStatusCode.OK, deliveryNotes);
                }
            }
            catch (Exception exception)
            {
                // This overload receives the store id, while MarkDeliveryOk logs through an
                // overload that takes a text label.
                ErrorHelper.SaveExceptionToServer(exception, storeid);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(exception));
            }
        }

        /// <summary>
        /// Marks a delivery note as fetched by its store, so it is no longer handed out. It
        /// answers 404 for an unknown note.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage MarkDeliveryOk(int deliveryId)
        {
            try
            {
                using (var hk = new FENNENOREntities())
                {
                    var delivery = hk.butikleverantorsbestallning.Where(b => b.id == deliveryId).FirstOrDefault();
                    if (delivery == null)
                    {
                        return Request.CreateResponse(HttpStatusCode.NotFound, "Delivery note with id " + deliveryId + " not found.");
                    }

                    // Any non-null hamtadtid excludes the note from Get. Calling this again for
                    // the same id overwrites the stamp with the newer time and still answers 200.
                    delivery.hamtadtid = DateTime.UtcNow;
                    // The change exists only on the tracked entity until SaveChanges writes it.
                    hk.SaveChanges();

                    return Request.CreateResponse(HttpStatusCode.OK);
                }
            }
            catch (Exception exception)
            {
                ErrorHelper.SaveExceptionToServer("DeliveryID: " + deliveryId, exception);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(exception));
            }
        }

        /// <summary>
        /// Builds one Article per order line and replaces null prices and quantities with 0 and
        /// null texts with "". The Department name is chosen in three steps: first the name whose
        /// RegionId equals the store's region, then the first name of any region, and finally "".
        /// For example, with names for regions 1 and 2 and regionid 2, the region 2 name is used;
        /// with regionid 3, the first name in the collection is used.
        /// </summary>
        private List<Models.Delivery.Article> GetRegionArticles(int regionid, IEnumerable<butikleverantorsbestallningrader> butikleverantorsbestallningrader)
        {
            return butikleverantorsbestallningrader.Select(x => new Models.Delivery.Article()
            {
                ArticleNumber = x.artikelnummer,
                CustomerPrice = x.utpris ?? 0,
                ResellerPrice = x.inpris ?? 0,
                Description = x.benamning ?? "",
                EanCode = x.streckkod ?? "",
                Quantity = x.antal ?? 0,
                Department = (x.varugrupperregion.BenamningVarugrupperRegion.FirstOrDefault(w => w.RegionId == regionid) != null
                                 ? x.varugrupperregion.BenamningVarugrupperRegion.First(w => w.RegionId == regionid).Benamning
                                 : (x.varugrupperregion.BenamningVarugrupperRegion.FirstOrDefault() != null
                                        ? x.varugrupperregion.BenamningVarugrupperRegion.First().Benamning
                                        : "")),
                UniqueInfos = GetUniqueInfo(x.butikleverantorsbestallningraderunik)
            }).ToList();
        }

        /// <summary>
        /// Copies each unique-info row field for field and leaves nulls as null, unlike
        /// GetUniqueRows, which turns nulls into "".
        /// </summary>
        private List<Models.Delivery.UniqueInfo> GetUniqueInfo(IEnumerable<butikleverantorsbestallningraderunik> raderUnik)
        {
            return raderUnik.Select(x => new Models.Delivery.UniqueInfo()
            {
                Color = x.farg,
                FrameNumber = x.ramnummer,
                InsuranceNumber = x.forsakringsnummer,
                KeyNumber = x.nyckelnummer,
                Make = x.marke,
                Model = x.model,
                SerialNumber = x.serienummer,
                Type = x.typ,
                KeyTag = x.nyckelbricka
            }).ToList();
        }

        /// <summary>
        /// Turns the note's articles into unsaved order-line entities. It also mutates
        /// deliveryNote: it may replace Articles and each unit-6 article's UniqueInfos.
        /// chainDepartmentEntities is searched by department name, regionEntities yields one price
        /// and one description per region, and storeId is passed on to the chain item helpers.
        /// </summary>
        private ICollection<butikleverantorsbestallningrader> GetDeliveryRows(Models.Delivery.DeliveryNote deliveryNote,
                                                                              List<varugrupperregion> chainDepartmentEntities,
                                                                              List<region> regionEntities, int storeId,
                                                                              FENNENOREntities hk)
        {
            // The supplier is resolved by the note's ChainSupplier name, and its Id becomes
            // leverantorerregionid on every row built below.
            var chainSupplier = ChainSupplierHelper.SaveChainSupplierByName(deliveryNote.ChainSupplier);
            var butikleverantorsbestallningraders = new List<butikleverantorsbestallningrader>();
            // Each group minus its first element, so the sequence is non-empty only when some
            // ArticleNumber occurs more than once. It is evaluated lazily, by Any.
            var duplicatedArticle =
                deliveryNote.Articles.GroupBy(s => s.ArticleNumber).SelectMany(grp => grp.Skip(1));
            if (duplicatedArticle.Any())
            {
                var groups = deliveryNote.Articles.GroupBy(s => s.ArticleNumber);
                // Merges lines that share an article number into one article. Scalar fields come
                // from the first line, quantities are summed, and unique infos are concatenated
                // after each line's own set is deduplicated. For example, two lines for article A
                // with quantities 2 and 3 become one A with quantity 5 and the first line's
                // prices.
                var newlist = groups.Select(x => new Models.Delivery.Article()
                {
                    Id = x.First().Id,
                    ArticleNumber = x.First().ArticleNumber,
                    EanCode = x.First().EanCode,
                    Quantity = x.Sum(y => y.Quantity),
                    CustomerPrice = x.First().CustomerPrice,
                    ResellerPrice = x.First().ResellerPrice,
                    Department = x.First().Department,
                    Description = x.First().Description,
                    UniqueInfos = x.SelectMany(GetUniqueInfoIfDuplicateArticels).ToList(),
                    DeliveryNote = x.First().DeliveryNote
                }).ToList();
                deliveryNote.Articles = newlist;
            }

            foreach (var a in deliveryNote.Articles)
            {
                var articleDepartmentName = a.Department;
                // The department is matched when any of its region names equals the article's
                // Department exactly, so case and surrounding spaces matter here, while GetUnit
                // trims and uppercases the same name.
                var department = chainDepartmentEntities.FirstOrDefault(x => x.BenamningVarugrupperRegion.Select(y => y.Benamning).Contains(articleDepartmentName));
                var butiksleverantorsbestallningrader = new butikleverantorsbestallningrader
                {
                    antal = a.Quantity,
                    artikelnummer = a.ArticleNumber,
                    benamning = a.Description,
                    inpris = a.ResellerPrice ?? 0,
                    utpris = a.CustomerPrice,
                    streckkod = a.EanCode,
                    enheterid = GetUnit(articleDepartmentName),
                    leverantorerregionid = chainSupplier.Id,
                    varugrupperregionid = department.id
                };

                // Only departments that GetUnit maps to 6 get unique-info rows; every other
                // article is saved with no unik children.
                if (GetUnit(articleDepartmentName) == 6)
                {
                    //Duplicates in the table butikleverantorsbestallningraderunik will crash when trying to save
                    a.UniqueInfos = RemoveDuplicatUniqueInfos(a, a.UniqueInfos);
                    // Pads the list so it reaches Quantity. For example, Quantity 3 with one kept
                    // info adds two blank infos. When Quantity is smaller than the count, nothing
                    // is removed. Padding runs after deduplication, so the blank entries are kept.
                    if (a.Quantity > a.UniqueInfos.Count)
                    {
                        var model = new BRILEVIO.Models.Delivery.UniqueInfo();
                        // With no existing infos, model stays an empty UniqueInfo, so Make, Model
                        // and Type of the padded entries fall back to "".
                        if (a.UniqueInfos != null && a.UniqueInfos.Any())
                        {
                            model = a.UniqueInfos.First();
                        }
                        // The count is taken once before the loop, because the loop itself grows
                        // the list.
                        var amountToSave = a.Quantity - a.UniqueInfos.Count;
                        for (int i = 0; i < amountToSave; i++)
                        {
                            a.UniqueInfos.Add(new BRILEVIO.Models.Delivery.UniqueInfo()
                                                  {
                                                      Id = 0,
                                                      FrameNumber = "",
                                                      InsuranceNumber = "",
                                                      SerialNumber = "",
                                                      KeyNumber = "",
                                                      Color = "",
                                                      Make = model.Make ?? "",
                                                      Model = model.Model ?? "",
                                                      Type = model.Type ?? "",
                                                      KeyTag = "",
                                                      Article = a
                                                  });
                        }
                    }

                    // Each remaining info becomes one unik child row of this order line.
                    butiksleverantorsbestallningrader.butikleverantorsbestallningraderunik =
                        GetUniqueRows(a.UniqueInfos);
                }

                // One price and one description are built per region, all with the same values
                // taken from the article.
                var itemPrices = new List<ChainItemPrice>();
                var itemDescriptions = new List<ChainItemDescription>();

                foreach (var region in regionEntities.ToList())
                {
                    itemPrices.Add(new ChainItemPrice
                    {
                        BuyPrice = (a.ResellerPrice == null ? 0 : Convert.ToDecimal(a.ResellerPrice)),
                        Sellprice = a.CustomerPrice,
                        RegionId = region.id
                    });

                    itemDescriptions.Add(new ChainItemDescription
                    {
                        Description = a.Description,
                        RegionId = region.id
                    });
                }

                // This item is used only when no chain item with this article number exists yet.
                var chainItem = new ChainItem()
                {
                    ItemNumber = a.ArticleNumber,
                    BarCode = a.EanCode,
                    Deleted = false,
                    ChainSupplier = chainSupplier,
                    ChainDepartment = ChainDepartmentHelper.GetChainDepartment(department),
                    ChainItemPrices = itemPrices,
                    ChainItemDescriptions = itemDescriptions,
                    Unit = new Unit {Id = GetUnit(articleDepartmentName)}
                };

                // An existing item, found by article number, only gets UpdateSchedule for this
                // store, so its prices and descriptions are not replaced with this delivery's
                // values.
                var chainItemInDb = ChainItemHelper.ChainItemExists(a.ArticleNumber);

                if (chainItemInDb != null)
                {
                    ChainItemHelper.UpdateSchedule(chainItemInDb.Id, storeId);
                }
                else
                {
                    ChainItemHelper.AddChainItem(chainItem, storeId);
                }

                // The order line is added whether the chain item was new or existing.
                butikleverantorsbestallningraders.Add(butiksleverantorsbestallningrader);
            }

            return butikleverantorsbestallningraders;
        }

        /// <summary>
        /// Maps each UniqueInfo to an unsaved unik row and turns every null text into "".
        /// </summary>
        private ICollection<butikleverantorsbestallningraderunik> GetUniqueRows(
            IEnumerable<Models.Delivery.UniqueInfo> uniqueInfos)
        {
            var butikleverantorsbestallningraderunik = new List<butikleverantorsbestallningraderunik>();

            foreach (var u in uniqueInfos.ToList())
            {
                butikleverantorsbestallningraderunik.Add(new butikleverantorsbestallningraderunik()
                {
                    farg = u.Color ?? "",
                    marke = u.Make ?? "",
                    model = u.Model ?? "",
                    nyckelnummer = u.KeyNumber ?? "",
                    ramnummer = u.FrameNumber ?? "",
                    forsakringsnummer = u.InsuranceNumber ?? "",
                    serienummer = u.SerialNumber ?? "",
                    typ = u.Type ?? "",
                    nyckelbricka = u.KeyTag ?? ""
                });
            }
            return butikleverantorsbestallningraderunik;
        }

        /// <summary>
        /// Maps a department name to a unit id. The name is trimmed and uppercased first, so " mtb
        /// " matches MTB and returns 6. Blank names, names that are not listed and ACCESSOR,
        /// EQUIPMENT or PARTS return 1, as does any exception.
        /// </summary>
        private int GetUnit(string department)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(department))
                {
                    return 1; //Styck
                }

                switch (department.Trim().ToUpper())
                {
                    case "ACCESSOR.":
                        return 1;
                    case "ACCESSOR":
                        return 1;
                    case "CITY":
                        return 6; //CykelID
                    case "CITYE":
                        return 6;
                    case "CITYT":
                        return 6;
                    case "EBIKE":
                        return 6;
                    case "EQUIPMENT":
                        return 1;
                    case "JUNIOR":
                        return 6;
                    case "MTB":
                        return 6;
                    case "OTHER":
                        return 6;
                    case "PARTS":
                        return 1;
                    case "RACING":
                        return 6;
                    case "SPORT":
                        return 6;
                    default:
                        return 1;
                }
            }
            catch (Exception)
            {
                return 1;
            }
        }

        /// <summary>
        /// Used when merging duplicate article numbers: it copies the article's infos, points each
        /// copy at this article, and then drops duplicates within that article. A null article or a
        /// null UniqueInfos gives an empty list, so that line adds no infos to the merged article.
        /// </summary>
        private List<Models.Delivery.UniqueInfo> GetUniqueInfoIfDuplicateArticels(Models.Delivery.Article article)
        {
            var uniqueInfos = new List<Models.Delivery.UniqueInfo>();
            if (article != null && article.UniqueInfos != null)
            {
                foreach (var uniqueInfo in article.UniqueInfos)
                {
                    uniqueInfos.Add(new Models.Delivery.UniqueInfo()
                    {
                        Id = uniqueInfo.Id,
                        FrameNumber = uniqueInfo.FrameNumber,
                        InsuranceNumber = uniqueInfo.InsuranceNumber,
                        SerialNumber = uniqueInfo.SerialNumber,
                        KeyNumber = uniqueInfo.KeyNumber,
                        Color = uniqueInfo.Color,
                        Make = uniqueInfo.Make,
                        Model = uniqueInfo.Model,
                        Type = uniqueInfo.Type,
                        KeyTag = uniqueInfo.KeyTag,
                        Article = article
                    });
                }

                uniqueInfos = RemoveDuplicatUniqueInfos(article, uniqueInfos);
            }

            return uniqueInfos;
        }

        /// <summary>
        /// Returns copies of the infos, skipping any info for which an already kept one matches on
        /// every one of the four numbers that the info itself has non-blank, compared trimmed and
        /// case-insensitively. Blank numbers act as wildcards. For example, after keeping frame
        /// "AB1" with serial "S1", an info with frame "ab1 " and blank other numbers is dropped,
        /// while frame "AB1" with serial "S9" is kept. The first info is always kept, and a null
        /// article or list gives an empty list.
        /// </summary>
        private List<Models.Delivery.UniqueInfo> RemoveDuplicatUniqueInfos(Models.Delivery.Article article, List<Models.Delivery.UniqueInfo> uniqueInfos)
        {
            var newUniqueInfos = new List<Models.Delivery.UniqueInfo>();
            if (article != null && uniqueInfos != null)
            {
                foreach (var uniqueInfo in uniqueInfos)
                {
                    //It is not allowed to have same framenumber, insurancenumber, serialnumber and keynumber
                    if (!newUniqueInfos.Exists(x => (String.IsNullOrWhiteSpace(uniqueInfo.FrameNumber) || (x.FrameNumber ?? "").ToLower().Trim() == uniqueInfo.FrameNumber.ToLower().Trim() ) &&
                                                    (String.IsNullOrWhiteSpace(uniqueInfo.InsuranceNumber) || (x.InsuranceNumber ?? "").ToLower().Trim() == uniqueInfo.InsuranceNumber.ToLower().Trim()) &&
                                                    (String.IsNullOrWhiteSpace(uniqueInfo.SerialNumber) || (x.SerialNumber ?? "").ToLower().Trim() == uniqueInfo.SerialNumber.ToLower().Trim()) &&
                                                    (String.IsNullOrWhiteSpace(uniqueInfo.KeyNumber) || (x.KeyNumber ?? "").ToLower().Trim() == uniqueInfo.KeyNumber.ToLower().Trim())))
                        newUniqueInfos.Add(new Models.Delivery.UniqueInfo()
                        {
                            Id = uniqueInfo.Id,
                            FrameNumber = uniqueInfo.FrameNumber,
                            InsuranceNumber = uniqueInfo.InsuranceNumber,
                            SerialNumber = uniqueInfo.SerialNumber,
                            KeyNumber = uniqueInfo.KeyNumber,
                            Color = uniqueInfo.Color,
                            Make = uniqueInfo.Make,
                            Model = uniqueInfo.Model,
                            Type = uniqueInfo.Type,
                            KeyTag = uniqueInfo.KeyTag,
                            Article = article
                        });
                }
            }

            return newUniqueInfos;
        }
    }
}
