/*
 * Converts stored price file templates and their rows into PriceFileTemplate models, and saves a
 * new template with its rows. GetPriceFileTemplates maps each template through
 * GetPriceFileTemplate, which builds the rows through GetTemplateRows. SetPriceFileTemplate works
 * the other way: it adds a MallarPrisfiler with its MallarPrisfilerRader to the context passed in
 * and commits them with SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using BRILEVIO.Entities;
using BRILEVIO.Models;
using BRILEVIO.Enums;
using System.Data.Entity;
using BRILEVIO.Controllers.HelpClasses;

namespace BRILEVIO.Controllers.HelpClasses
{
    public class PriceFileTemplateHelper
    {
        public static List<PriceFileTemplate> GetPriceFileTemplates(IQueryable<MallarPrisfiler> templates)
        {
            var priceFileTemplates = new List<PriceFileTemplate>();
            // Any() runs its own existence query before the foreach enumerates the templates. An
            // empty source gives an empty list, never null.
            if (templates.Any())
            {
                foreach (var template in templates)
                {
                    priceFileTemplates.Add(GetPriceFileTemplate(template));
                }
            }
            return priceFileTemplates;
        }

        public static PriceFileTemplate GetPriceFileTemplate(MallarPrisfiler templates)
        {
            var priceFileTemplate = new PriceFileTemplate()
            {
                Id = templates.id,
                Name = templates.MallNamn,
                PriceFileTemplateRows = GetTemplateRows(templates.MallarPrisfilerRader.ToList()),
            };
            return priceFileTemplate;
        }

        private static List<PriceFileTemplateRow> GetTemplateRows(List<MallarPrisfilerRader> mallaPrisfilerTestRader)
        {
            if (mallaPrisfilerTestRader.Any())
            {
                var priceFileTemplateRows = new List<PriceFileTemplateRow>();
                foreach (var templeteRow in mallaPrisfilerTestRader)
                {
                    // KolumnTyp is cast straight to the TemplateColumnType enum. A null Kolumn is
                    // stored as -1, so a row with no column reads as Column -1 rather than 0.
                    priceFileTemplateRows.Add(new PriceFileTemplateRow()
                    {
                        Id = templeteRow.id,
                        TemplateColumnType = (TemplateColumnType)templeteRow.KolumnTyp,
                        Column = templeteRow.Kolumn == null ? -1 : Convert.ToInt32(templeteRow.Kolumn)
                    });
                }
                return priceFileTemplateRows;
            }
            else
            {
                // A template with no rows gets a PriceFileTemplateRows of null, not an empty list,
                // so callers must check for null before iterating.
                return null;
            }
        }

        public static int SetPriceFileTemplate(FENNENOREntities hk, PriceFileTemplate template)
        {
            MallarPrisfiler priceFileTemplate = new MallarPrisfiler() { MallNamn = template.Name };
            hk.MallarPrisfiler.Add(priceFileTemplate);
            List<MallarPrisfilerRader> templateTestRows = new List<MallarPrisfilerRader>();
            for (int index = 0; index < template.PriceFileTemplateRows.Count; index++)
            {
                templateTestRows.Add(new MallarPrisfilerRader() { mallid = priceFileTemplate.id, Kolumn = template.PriceFileTemplateRows[index].Column, KolumnTyp = (int)template.PriceFileTemplateRows[index].TemplateColumnType });
            }
            priceFileTemplate.MallarPrisfilerRader = templateTestRows;
            // One SaveChanges inserts the template and all of its rows together, and the id that
            // is returned is read only after this save.
            hk.SaveChanges();
            return priceFileTemplate.id;
        }
    }
}
