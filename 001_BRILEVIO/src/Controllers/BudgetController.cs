/*
 * Deletes one budget row by id for authorized callers, answering 404 when no row has that id and
 * 200 once the removal is saved.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Web.Http;

using BRILEVIO.Controllers.HelpClasses;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers {
    public class BudgetController : ApiController
    {
        #region Public methods

        // DELETE api/budget/5
        [Authorize]
        public HttpResponseMessage Delete(int id)
        {
            using (var context = new FENNENOREntities())
            {
                // FirstOrDefault yields null for an unknown id, so deleting the same id twice
                // gives 200 and then 404.
                var budgetToDelete = context.budget.FirstOrDefault(b => b.id == id);

                if (budgetToDelete == null)
                    return Request.CreateResponse(HttpStatusCode.NotFound);

                context.budget.Remove(budgetToDelete);
                context.SaveChanges();

                return Request.CreateResponse(HttpStatusCode.OK);
            }
        }

        #endregion
    }
}
