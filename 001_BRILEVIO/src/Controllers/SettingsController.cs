/*
 * Reads and saves three decimal budget highlight thresholds, kept as string values in the
 * installningarhk key/value table under the keys highlight1, highlight2 and highlight3. The read
 * path looks up each key with GetSetting. When a row is missing, it first stores a default (120,
 * 90, 50) with AddSetting, so the first read creates the rows. The save path edits the rows it
 * finds and commits them with one SaveChanges at the end.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers
{
    public class SettingsController : ApiController
    {
        /// <summary>
        /// Each threshold is either the stored value or its default. For example, an empty table
        /// returns 120, 90 and 50 and leaves three new rows behind.
        /// </summary>
        public HttpResponseMessage GetBudgetHighlighting()
        {
            using (var hk = new Entities.FENNENOREntities())
            {

                decimal hl1;
                var hl1s = GetSetting(hk, "highlight1");
                if (hl1s == null)
                {
                    AddSetting(hk, "highlight1", 120);
                    hl1 = 120;
                }
                else
                {
                    // Convert.ToDecimal parses with the current culture, the same culture
                    // decimal.ToString uses when AddBudgetHighlighting writes the value.
                    hl1 = Convert.ToDecimal(hl1s.varde);
                }

                decimal hl2;
                var hl2s = GetSetting(hk, "highlight2");
                if (hl2s == null)
                {
                    AddSetting(hk, "highlight2", 90);
                    hl2 = 90;
                }
                else
                {
                    hl2 = Convert.ToDecimal(hl2s.varde);
                }

                decimal hl3;
                var hl3s = GetSetting(hk, "highlight3");
                if (hl3s == null)
                {
                    AddSetting(hk, "highlight3", 50);
                    hl3 = 50;
                }
                else
                {
                    hl3 = Convert.ToDecimal(hl3s.varde);
                }

                return Request.CreateResponse(HttpStatusCode.OK, new BudgetHighlighting
                {
                    Highlight1 = hl1,
                    Highlight2 = hl2,
                    Highlight3 = hl3
                });
            }
        }

        public HttpResponseMessage AddBudgetHighlighting(BudgetHighlighting budgetHighlighting)
        {
            if (!ModelState.IsValid)
            {
                return Request.CreateResponse(HttpStatusCode.BadRequest);
            }
            using (var hk = new Entities.FENNENOREntities())
            {
                // A missing key is seeded with its default rather than the posted value, so on an
                // empty table the posted Highlight1 is not stored by this call.
                var hl1 = GetSetting(hk, "highlight1");
                if (hl1 != null)
                {
                    hl1.varde = budgetHighlighting.Highlight1.ToString();
                }
                else
                {
                    AddSetting(hk, "highlight1", 120);
                }

                var hl2 = GetSetting(hk, "highlight2");
                if (hl2 != null)
                {
                    hl2.varde = budgetHighlighting.Highlight2.ToString();
                }
                else
                {
                    AddSetting(hk, "highlight2", 90);
                }

                var hl3 = GetSetting(hk, "highlight3");
                if (hl3 != null)
                {
                    hl3.varde = budgetHighlighting.Highlight3.ToString();
                }
                else
                {
                    AddSetting(hk, "highlight3", 50);
                }

                // Commits the edited varde values. Rows added through AddSetting were already
                // saved inside that method.
                hk.SaveChanges();
                return Request.CreateResponse(HttpStatusCode.OK);
            }

        }

        /// <summary>
        /// Matches on nyckel and returns one matching row, or null when none exists. Rows that
        /// share a key are not rejected.
        /// </summary>
        private installningarhk GetSetting(FENNENOREntities hk, string key)
        {
            var setting = hk.installningarhk.Where(s => s.nyckel == key).FirstOrDefault();
            if (setting == null)
            {
                return null;
            }
            return setting;
        }

        /// <summary>
        /// The value is stored through ToString and saved at once, so each seeded key is committed
        /// separately from any later SaveChanges.
        /// </summary>
        private void AddSetting(FENNENOREntities hk, string key, object value)
        {
            hk.installningarhk.Add(new installningarhk { nyckel = key, varde = value.ToString() });
            hk.SaveChanges();
        }
    }
}
