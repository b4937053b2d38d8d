/*
 * Creates or updates a chain customer category from a posted model by copying each model property
 * onto a column of the kundkategorihk table. The model's Id picks the branch: a positive Id
 * updates the matching row, and any other value inserts a new row. Every response is a bare status
 * code with no body.
 */
namespace BRILEVIO.Controllers
{
    using System.Linq;
    using System.Linq.Expressions;
    using System.Net;
    using System.Net.Http;
    using System.Web.Http;

    using BRILEVIO.Entities;
    using BRILEVIO.Models;

    public class ChainCustomerCategoryController : ApiController
    {
        // POST api/ChainCustomerCategory
        [Authorize]
        public HttpResponseMessage Post(ChainCustomerCategory chainCustomerCategory)
        {
            // Validation failures return before a database context is opened, so an invalid body
            // never reaches the table.
            if (!this.ModelState.IsValid)
            {
                return this.Request.CreateResponse(HttpStatusCode.BadRequest);
            }

            using (var db = new FENNENOREntities())
            {
                // Example: Id 7 updates row 7 if that row exists, while Id 0 or -3 falls through
                // to the insert branch, where the posted Id is not used.
                if (chainCustomerCategory.Id > 0) // Update existing ChainCustomerCategory
                {
                    var chainCustomerCategoryUpdate = db.kundkategorihk.Where(kh => kh.id == chainCustomerCategory.Id).FirstOrDefault();
                    if (chainCustomerCategoryUpdate == null)
                    {
                        // An unknown positive Id gives 404 and creates nothing, and the insert
                        // branch never copies the posted Id, so a client cannot choose the id of a
                        // new row.
                        return this.Request.CreateResponse(HttpStatusCode.NotFound);
                    }

                    // The same eleven fields are copied here and in the initializer below, so a
                    // new model property has to be added in both places or updates and inserts
                    // will store different data.
                    chainCustomerCategoryUpdate.namn = chainCustomerCategory.Name;
                    chainCustomerCategoryUpdate.anteckning = chainCustomerCategory.Note;
                    chainCustomerCategoryUpdate.forsakringsbolag = chainCustomerCategory.InsuranceCompany;
                    chainCustomerCategoryUpdate.expeditionsavgift = chainCustomerCategory.HandlingCharge;
                    chainCustomerCategoryUpdate.ejbonus = chainCustomerCategory.NoBonus;
                    chainCustomerCategoryUpdate.kravid = chainCustomerCategory.RequireIdentification;
                    chainCustomerCategoryUpdate.fakturerainkmoms = chainCustomerCategory.BillIncludingVat;
                    chainCustomerCategoryUpdate.spcskod = chainCustomerCategory.SPCSCode;
                    chainCustomerCategoryUpdate.spcsartikel = chainCustomerCategory.SPCSItem;
                    chainCustomerCategoryUpdate.spcstextrad = chainCustomerCategory.SPCSText;
                    chainCustomerCategoryUpdate.rabattkundnummer = chainCustomerCategory.DiscountCustomerNumber;
                    db.SaveChanges();
                    return this.Request.CreateResponse(HttpStatusCode.OK);
                }

                var chainCustomerKategory = new kundkategorihk
                {
                    namn = chainCustomerCategory.Name,
                    anteckning = chainCustomerCategory.Note,
                    forsakringsbolag = chainCustomerCategory.InsuranceCompany,
                    expeditionsavgift = chainCustomerCategory.HandlingCharge,
                    ejbonus = chainCustomerCategory.NoBonus,
                    kravid = chainCustomerCategory.RequireIdentification,
                    fakturerainkmoms = chainCustomerCategory.BillIncludingVat,
                    spcskod = chainCustomerCategory.SPCSCode,
                    spcsartikel = chainCustomerCategory.SPCSItem,
                    spcstextrad = chainCustomerCategory.SPCSText,
                    rabattkundnummer = chainCustomerCategory.DiscountCustomerNumber
                };

                db.kundkategorihk.Add(chainCustomerKategory);
                db.SaveChanges();
                // 201 marks a newly inserted row, but unlike the update branch no identifier of
                // the record is sent back.
                return this.Request.CreateResponse(HttpStatusCode.Created);
            }
        }
    }
}
