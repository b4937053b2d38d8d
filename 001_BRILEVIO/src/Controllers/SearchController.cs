/*
 * Answers an authorized search request by running one or more stored-procedure searches over store
 * items, chain items, chain departments, stores, cashiers and suppliers, then merging their hits.
 * Search picks which searches to run from the requested types. Each private helper calls one
 * procedure with the search text, the result limit and the store ids, then maps the rows to
 * SearchResult with a fixed type. All helpers share the one context opened by Search. The merged
 * hits are deduplicated by id, name and type before they are returned.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.Entities;
using BRILEVIO.Enums;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers
{
    public class SearchController : ApiController
    {
        [Authorize]
        public HttpResponseMessage Search(SearchPost post)
        {
            // The context must stay open until every AddRange call has run. The helpers return
            // deferred Select and Take steps, so their rows are pulled only when AddRange
            // enumerates them.
            using (var hk = new FENNENOREntities())
            {
                var result = new List<SearchResult>();

                // With no types, or with AnyHkTargetHitType as the only type, eight searches run.
                // The four chain item searches are not among them and run only when their types
                // are named.
                if (post.Types == null || post.Types.Count == 0 || (post.Types.Count == 1 && post.Types.First() == HkType.AnyHkTargetHitType))
                {
                    // Each search adds at most Results hits, so this branch can gather up to eight
                    // times Results before deduplication; for example, Results 10 gives up to 80.
                    result.AddRange(ItemNumbers(hk, post.SearchString, post.StoreIds, post.Results));
                    result.AddRange(Barcodes(hk, post.SearchString, post.StoreIds, post.Results));
                    result.AddRange(CatalogueNumbers(hk, post.SearchString, post.StoreIds, post.Results));
                    result.AddRange(ItemDescription(hk, post.SearchString, post.StoreIds, post.Results));
                    result.AddRange(ChainDepartmentDescription(hk, post.SearchString, post.StoreIds, post.Results));
                    result.AddRange(Stores(hk, post.SearchString, post.StoreIds, post.Results));
                    result.AddRange(StoreUsers(hk, post.SearchString, post.StoreIds, post.Results));
                    result.AddRange(ChainSuppliers(hk, post.SearchString, post.StoreIds, post.Results));
                }
                else
                {
                    // Each search runs once for each time its type appears in the list. A type
                    // with no case here adds nothing, such as AnyHkTargetHitType listed together
                    // with other types.
                    foreach (var type in post.Types)
                    {
                        switch (type)
                        {
                            case HkType.Cashier:
                                result.AddRange(StoreUsers(hk, post.SearchString, post.StoreIds, post.Results));
                                break;
                            case HkType.ChainDepartment:
                                result.AddRange(ChainDepartmentDescription(hk, post.SearchString, post.StoreIds, post.Results));
                                break;
                            case HkType.Store:
                                result.AddRange(Stores(hk, post.SearchString, post.StoreIds, post.Results));
                                break;
                            case HkType.StoreItemBarcode:
                                result.AddRange(Barcodes(hk, post.SearchString, post.StoreIds, post.Results));
                                break;
                            case HkType.StoreItemCatalogueNumber:
                                result.AddRange(CatalogueNumbers(hk, post.SearchString, post.StoreIds, post.Results));
                                break;
                            case HkType.StoreItemName:
                                result.AddRange(ItemDescription(hk, post.SearchString, post.StoreIds, post.Results));
                                break;
                            case HkType.StoreItemNumber:
                                result.AddRange(ItemNumbers(hk, post.SearchString, post.StoreIds, post.Results));
                                break;
                            case HkType.ChainSupplier:
                                result.AddRange(ChainSuppliers(hk, post.SearchString, post.StoreIds, post.Results));
                                break;
                            // The chain item cases are the only way to reach these four searches.
                            case HkType.ChainItemItemNumber:
                                result.AddRange(ChainItemNumber(hk, post.SearchString, post.StoreIds, post.Results));
                                break;
                            case HkType.ChainItemBarcode:
                                result.AddRange(ChainItemBarcode(hk, post.SearchString, post.StoreIds, post.Results));
                                break;
                            case HkType.ChainItemCatalogueNumber:
                                result.AddRange(ChainItemCatalogueNumber(hk, post.SearchString, post.StoreIds, post.Results));
                                break;
                            case HkType.ChainItemDescription:
                                result.AddRange(ChainItemDescription(hk, post.SearchString, post.StoreIds, post.Results));
                                break;
                        }
                    }
                }

                // Grouping on the Id, Name and Type key drops repeated hits, for example the same
                // barcode found twice because its type was listed twice. Hits that share an Id but
                // differ in Type stay separate. LINQ to Objects keeps the groups in the order each
                // key first appeared.
                result =
                    result.GroupBy(x => new {x.Id, x.Name, x.Type})
                        .Select(
                            x =>
                                new SearchResult
                                {
                                    Id = x.Key.Id,
                                    Name = x.Key.Name,
                                    Type = x.Key.Type
                                }).ToList();

                return Request.CreateResponse(HttpStatusCode.OK, result);
            }
        }

        /// <summary>
        /// The limit goes both to the procedure and to Take, so this source never yields more than
        /// Results hits. With Results 5 and eight rows returned, five are kept.
        /// </summary>
        private IEnumerable<SearchResult> ItemNumbers(FENNENOREntities hk, string itemNumber, IEnumerable<int> storeIds, int results)
        {
            // The store ids are sent as one comma-separated argument, so 3 and 7 become "3,7".
            // string.Join throws on a null collection, so StoreIds must be set.
            return hk.spu_searchItemNumber(itemNumber, results, string.Join(",", storeIds))
                .Select(x => new SearchResult
                {
                    Id = x.id,
                    Name = x.itemnumber,
                    Type = HkType.StoreItemNumber
                }).Take(results);
        }

        /// <summary>
        /// Name holds the matched barcode itself, so two items that share a barcode but have
        /// different ids stay as two hits.
        /// </summary>
        private IEnumerable<SearchResult> Barcodes(FENNENOREntities hk, string barcode, IEnumerable<int> storeIds, int results)
        {
            return hk.spu_searchBarcodes(barcode, results, string.Join(",", storeIds))
                .Select(x => new SearchResult
                {
                    Id = x.id,
                    Name = x.barcode,
                    Type = HkType.StoreItemBarcode
                }).Take(results);
        }

        /// <summary>
        /// This search follows the item number pattern, with the catalogue number column as Name.
        /// </summary>
        private IEnumerable<SearchResult> CatalogueNumbers(FENNENOREntities hk, string catalogueNumber, IEnumerable<int> storeIds, int results)
        {
            return hk.spu_searchCatalogueNumber(catalogueNumber, results, string.Join(",", storeIds))
                .Select(x => new SearchResult
                {
                    Id = x.id,
                    Name = x.cataloguenumber,
                    Type = HkType.StoreItemCatalogueNumber
                }).Take(results);
        }

        /// <summary>
        /// The search text is matched by the description procedure. The description becomes Name,
        /// tagged as StoreItemName.
        /// </summary>
        private IEnumerable<SearchResult> ItemDescription(FENNENOREntities hk, string description, IEnumerable<int> storeIds, int results)
        {
            return hk.spu_searchItemDescription(description, results, string.Join(",", storeIds))
                .Select(x => new SearchResult
                {
                    Id = x.id,
                    Name = x.description,
                    Type = HkType.StoreItemName
                }).Take(results);
        }

        /// <summary>
        /// Chain department hits take their Name from the description column, like the store,
        /// cashier and supplier searches below.
        /// </summary>
        private IEnumerable<SearchResult> ChainDepartmentDescription(FENNENOREntities hk, string description, IEnumerable<int> storeIds, int results)
        {
            return hk.spu_searchChainDepartmentDescription(description, results, string.Join(",", storeIds))
                .Select(x => new SearchResult
                {
                    Id = x.id,
                    Name = x.description,
                    Type = HkType.ChainDepartment
                }).Take(results);
        }

        /// <summary>
        /// Store, cashier and supplier searches all read the description column. Only the procedure
        /// called and the fixed Type tell their hits apart.
        /// </summary>
        private IEnumerable<SearchResult> Stores(FENNENOREntities hk, string name, IEnumerable<int> storeIds, int results)
        {
            return hk.spu_searchStoreName(name, results, string.Join(",", storeIds))
                .Select(x => new SearchResult
                {
                    Id = x.id,
                    Name = x.description,
                    Type = HkType.Store
                }).Take(results);
        }

        /// <summary>
        /// Cashier hits come from the store user procedure and are tagged Cashier, the type that
        /// selects this search in the switch.
        /// </summary>
        private IEnumerable<SearchResult> StoreUsers(FENNENOREntities hk, string name, IEnumerable<int> storeIds, int results)
        {
            return hk.spu_searchStoreUser(name, results, string.Join(",", storeIds))
                .Select(x => new SearchResult
                {
                    Id = x.id,
                    Name = x.description,
                    Type = HkType.Cashier
                }).Take(results);
        }

        /// <summary>
        /// The same store id filter string is passed to the supplier search as to every other
        /// procedure.
        /// </summary>
        private IEnumerable<SearchResult> ChainSuppliers(FENNENOREntities hk, string name, IEnumerable<int> storeIds, int results)
        {
            return hk.spu_searchChainSupplierName(name, results, string.Join(",", storeIds))
                .Select(x => new SearchResult
                {
                    Id = x.id,
                    Name = x.description,
                    Type = HkType.ChainSupplier
                }).Take(results);
        }

        /// <summary>
        /// The chain item searches repeat the store helpers' shape but call separate procedures and
        /// use the ChainItem types. This keeps their hits distinct from store item hits with the
        /// same id and text during deduplication.
        /// </summary>
        private IEnumerable<SearchResult> ChainItemNumber(FENNENOREntities hk, string name, IEnumerable<int> storeIds, int results)
        {
            return hk.spu_searchChainItemNumber(name, results, string.Join(",", storeIds))
                .Select(x => new SearchResult
                {
                    Id = x.id,
                    Name = x.itemnumber,
                    Type = HkType.ChainItemItemNumber
                }).Take(results);
        }

        /// <summary>
        /// The barcode column becomes Name, tagged ChainItemBarcode.
        /// </summary>
        private IEnumerable<SearchResult> ChainItemBarcode(FENNENOREntities hk, string name, IEnumerable<int> storeIds, int results)
        {
            return hk.spu_searchChainItemBarcode(name, results, string.Join(",", storeIds))
                .Select(x => new SearchResult
                {
                    Id = x.id,
                    Name = x.barcode,
                    Type = HkType.ChainItemBarcode
                }).Take(results);
        }

        /// <summary>
        /// This row type exposes catalogueNumber in camel case, unlike the store catalogue search's
        /// cataloguenumber column.
        /// </summary>
        private IEnumerable<SearchResult> ChainItemCatalogueNumber(FENNENOREntities hk, string name, IEnumerable<int> storeIds, int results)
        {
            return hk.spu_searchChainItemCatalogueNumber(name, results, string.Join(",", storeIds))
                .Select(x => new SearchResult
                {
                    Id = x.id,
                    Name = x.catalogueNumber,
                    Type = HkType.ChainItemCatalogueNumber
                }).Take(results);
        }

        /// <summary>
        /// Chain item descriptions become Name, capped by Take at Results like every other source.
        /// </summary>
        private IEnumerable<SearchResult> ChainItemDescription(FENNENOREntities hk, string name, IEnumerable<int> storeIds, int results)
        {
            return hk.spu_searchChainItemDescription(name, results, string.Join(",", storeIds))
                .Select(x => new SearchResult
                {
                    Id = x.id,
                    Name = x.description,
                    Type = HkType.ChainItemDescription
                }).Take(results);
        }
    }
}
