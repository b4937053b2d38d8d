/*
 * Reads and writes supplier rows of leverantorerregion and converts them to and from the
 * ChainSupplier model. Every method opens and disposes its own FENNENOREntities context, so
 * results are plain model objects and nothing stays tracked between calls. Lookups return null
 * instead of an empty result when nothing matches. The two save methods update an existing row,
 * found by name or by id, or insert a new one, and write the row's id back into the model they
 * return.
 */
using System.Collections.Generic;
using System.Linq;

using BRILEVIO.Entities;
using model = BRILEVIO.Models;
namespace BRILEVIO.Controllers.HelpClasses
{
    public class ChainSupplierHelper
    {
        /// <summary>
        /// Returns null, not an empty list, when no row other than id -1 exists; Any and the later
        /// ToList each send their own query.
        /// </summary>
        public static List<model.ChainSupplier> GetChainSuppliers()
        {
            using (FENNENOREntities context = new FENNENOREntities())
            {
                // Only this list leaves out the row with id -1; the id, name and store lookups can
                // still return it.
                var supplierRegions = context.leverantorerregion.Where(l => l.id != -1);
                if (!supplierRegions.Any())
                {
                    return null;
                }
                return ConvertFromEntities(supplierRegions);
            }
        }

        public static model.ChainSupplier GetChainSupplierById(int id)
        {
            using (FENNENOREntities context = new FENNENOREntities())
            {
                var supplierRegion = context.leverantorerregion.Where(l => l.id == id).FirstOrDefault();
                if (supplierRegion == null)
                {
                    return null;
                }
                return ConvertFromEntity(supplierRegion);
            }
        }

        public static model.ChainSupplier GetChainSupplierByName(string supplierName)
        {
            using (FENNENOREntities context = new FENNENOREntities())
            {
                // The comparison runs in the database, so the database's case rules apply; when
                // several rows share the name, FirstOrDefault without an ordering returns any one
                // of them.
                var supplierRegion = context.leverantorerregion.Where(l => l.namn == supplierName).FirstOrDefault();
                if (supplierRegion == null)
                {
                    return null;
                }
                return ConvertFromEntity(supplierRegion);
            }
        }

        /// <summary>
        /// Returns null rather than an empty list when no supplier links to any of the ids, which
        /// is also the result for an empty storeIds.
        /// </summary>
        public static List<model.ChainSupplier> GetByStoreId(IEnumerable<int?> storeIds) 
        {

            using (FENNENOREntities context = new FENNENOREntities())
            {
                // A supplier matches when any of its leverantorerbutik rows has a butiksid in
                // storeIds: with storeIds 3 and 7, a supplier linked to stores 7 and 9 is kept and
                // one linked only to 9 is not.
                var supplierRegions = context.leverantorerregion.Where(p => p.leverantorerbutik.Select(x => x.butiksid).Intersect(storeIds).Any());
                if (!supplierRegions.Any())
                {
                    return null;
                }
                return ConvertFromEntities(supplierRegions);
            }
        }

        /// <summary>
        /// Upsert keyed by Name: a row with the same namn is overwritten and its id is copied into
        /// the model, and any Id the caller set is ignored.
        /// </summary>
        public static model.ChainSupplier SaveChainSupplierByName(model.ChainSupplier chainSupplier)
        {
            using (FENNENOREntities context = new FENNENOREntities())
            {
                var supplierRegion = context.leverantorerregion.Where(l => l.namn == chainSupplier.Name).FirstOrDefault();
                if (supplierRegion != null)
                {
                    // levarantorsnummer and bestpunktsumma, which the read side returns, are not
                    // set by either save method, so an update keeps their stored values and the
                    // model's SupplierNumber and StockBalanceBeforeAutomaticOrder are dropped.
                    supplierRegion.adress1 = chainSupplier.Address1;
                    supplierRegion.adress2 = chainSupplier.Address2;
                    // Both save methods force "N" here, so after any save ConvertFromEntity
                    // reports UseAutomaticOrder as false whatever the model held.
                    supplierRegion.anvandbestpunkt = "N";
                    supplierRegion.epost = chainSupplier.EMail;
                    supplierRegion.fax = chainSupplier.Fax;
                    supplierRegion.kontakt = chainSupplier.Contact;
                    supplierRegion.namn = chainSupplier.Name;
                    supplierRegion.notering = chainSupplier.Note;
                    supplierRegion.nummer = chainSupplier.Number;
                    supplierRegion.orgnummer = chainSupplier.OrgNumber;
                    supplierRegion.ort = chainSupplier.City;
                    supplierRegion.postnr = chainSupplier.PostNumber;
                    supplierRegion.telefon = chainSupplier.Telephone;
                    supplierRegion.valuta = chainSupplier.Currency;
                    // The existing row already has its key, so the id is copied before saving; the
                    // insert branch can read it only after SaveChanges.
                    chainSupplier.Id = supplierRegion.id;
                    context.SaveChanges();
                }
                else 
                {
                    var newSupplierRegion = new Entities.leverantorerregion()
                    {
                        adress1 = chainSupplier.Address1,
                        adress2 = chainSupplier.Address2,
                        anvandbestpunkt = "N",
                        epost = chainSupplier.EMail,
                        fax = chainSupplier.Fax,
                        kontakt = chainSupplier.Contact,
                        namn = chainSupplier.Name,
                        notering = chainSupplier.Note,
                        nummer = chainSupplier.Number,
                        orgnummer = chainSupplier.OrgNumber,
                        ort = chainSupplier.City,
                        postnr = chainSupplier.PostNumber,
                        telefon = chainSupplier.Telephone,
                        valuta = chainSupplier.Currency
                    };
                    context.leverantorerregion.Add(newSupplierRegion);
                    context.SaveChanges();
                    chainSupplier.Id = newSupplierRegion.id;
                }
            }
            // Returns the same model object it was given, now carrying the row id.
            return chainSupplier;
        }

        /// <summary>
        /// Upsert keyed by Id: an Id above zero updates that row or returns null when the row does
        /// not exist, and an Id of zero or less inserts; names are not checked, so this path can
        /// add a second row with a name already in use.
        /// </summary>
        public static model.ChainSupplier SaveChainSupplier(Models.ChainSupplier chainSupplier)
        {
            using (FENNENOREntities context = new FENNENOREntities())
            {
                if (chainSupplier.Id > 0)
                {
                    var supplierRegion = context.leverantorerregion.Where(l => l.id == chainSupplier.Id).FirstOrDefault();
                    if (supplierRegion == null)
                    {
                        return null;
                    }
                    supplierRegion.adress1 = chainSupplier.Address1;
                    supplierRegion.adress2 = chainSupplier.Address2;
                    supplierRegion.anvandbestpunkt = "N";
                    supplierRegion.epost = chainSupplier.EMail;
                    supplierRegion.fax = chainSupplier.Fax;
                    supplierRegion.kontakt = chainSupplier.Contact;
                    supplierRegion.namn = chainSupplier.Name;
                    supplierRegion.notering = chainSupplier.Note;
                    supplierRegion.nummer = chainSupplier.Number;
                    supplierRegion.orgnummer = chainSupplier.OrgNumber;
                    supplierRegion.ort = chainSupplier.City;
                    supplierRegion.postnr = chainSupplier.PostNumber;
                    supplierRegion.telefon = chainSupplier.Telephone;
                    supplierRegion.valuta = chainSupplier.Currency;
                    // The model already carries this row's id, so nothing is written back on
                    // update.
                    context.SaveChanges();
                }
                else
                {
                    var newSupplierRegion = new Entities.leverantorerregion()
                    {
                        adress1 = chainSupplier.Address1,
                        adress2 = chainSupplier.Address2,
                        anvandbestpunkt = "N",
                        epost = chainSupplier.EMail,
                        fax = chainSupplier.Fax,
                        kontakt = chainSupplier.Contact,
                        namn = chainSupplier.Name,
                        notering = chainSupplier.Note,
                        nummer = chainSupplier.Number,
                        orgnummer = chainSupplier.OrgNumber,
                        ort = chainSupplier.City,
                        postnr = chainSupplier.PostNumber,
                        telefon = chainSupplier.Telephone,
                        valuta = chainSupplier.Currency
                    };
                    context.leverantorerregion.Add(newSupplierRegion);
                    context.SaveChanges();
                    // Reads the key that SaveChanges assigned to the new entity.
                    chainSupplier.Id = newSupplierRegion.id;
                }
            }
            return chainSupplier;
        }

        /// <summary>
        /// UseAutomaticOrder is true only for exactly "J"; "N", null or any other value maps to
        /// false.
        /// </summary>
        private static model.ChainSupplier ConvertFromEntity(leverantorerregion leverantorerregion)
        {
            return new model.ChainSupplier()
            {
                Id = leverantorerregion.id,
                Number = leverantorerregion.nummer,
                Name = leverantorerregion.namn,
                Address1 = leverantorerregion.adress1,
                Address2 = leverantorerregion.adress2,
                PostNumber = leverantorerregion.postnr,
                City = leverantorerregion.ort,
                SupplierNumber = leverantorerregion.levarantorsnummer,
                Telephone = leverantorerregion.telefon,
                Fax = leverantorerregion.fax,
                EMail = leverantorerregion.epost,
                Contact = leverantorerregion.kontakt,
                Note = leverantorerregion.notering,
                Currency = leverantorerregion.valuta,
                UseAutomaticOrder = leverantorerregion.anvandbestpunkt == "J",
                StockBalanceBeforeAutomaticOrder = leverantorerregion.bestpunktsumma,
                OrgNumber = leverantorerregion.orgnummer
            };
        }

        /// <summary>
        /// Repeats the ConvertFromEntity mapping as an inline projection so LINQ to Entities can
        /// translate it into the query, which a call to ConvertFromEntity would not allow; a field
        /// change must be made in both places.
        /// </summary>
        private static List<model.ChainSupplier> ConvertFromEntities(IQueryable<leverantorerregion> leverantorerregion)
        {
            // ToList runs the query now, while the caller's context is still open inside its using
            // block.
            return leverantorerregion.Select(supplier => new model.ChainSupplier()
            {
                Id = supplier.id,
                Number = supplier.nummer,
                Name = supplier.namn,
                Address1 = supplier.adress1,
                Address2 = supplier.adress2,
                PostNumber = supplier.postnr,
                City = supplier.ort,
                SupplierNumber = supplier.levarantorsnummer,
                Telephone = supplier.telefon,
                Fax = supplier.fax,
                EMail = supplier.epost,
                Contact = supplier.kontakt,
                Note = supplier.notering,
                Currency = supplier.valuta,
                UseAutomaticOrder = supplier.anvandbestpunkt == "J",
                StockBalanceBeforeAutomaticOrder = supplier.bestpunktsumma,
                OrgNumber = supplier.orgnummer
            }).ToList<model.ChainSupplier>();
        }

    }
}
