/*
 * Finds gaps in a store's invoice numbering and keeps a per-store register of those gaps in
 * saknadefakturor. Invoices are the forsaljning rows with a negative kvittonr. GetByStoreId
 * negates those numbers and uses FindMissing to list every number from 1 up to the highest one
 * that has no row, then drops numbers already registered. The other methods add, list, count and
 * delete register entries, each in its own FENNENOREntities context, so no state is shared between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers.HelpClasses
{
    public class MissingInvoicesHelper
    {
        public static List<int> GetByStoreId(int storeid)
        {
            using (FENNENOREntities fennenorEntities = new FENNENOREntities())
            {
                //Get invoice number of all invoices
                var invoiceNumbers =
                    fennenorEntities.forsaljning.Where(f => f.butiksid == storeid && f.kvittonr < 0).OrderBy(f => f.kvittonr)
                        .Select(f => f.kvittonr*-1).ToList();

                //Assign missing invoices to the number of last posted invoice
                int lastInvoice = invoiceNumbers.FirstOrDefault();

                //Get all registred missing invoices for the store
                var registredMissingInvoices =
                    fennenorEntities.saknadefakturor.Where(sf => sf.butiksid == storeid)
                        .Select(sf => sf.fakturanr)
                        .ToList<int>();

                // Example: kvittonr values -1, -2 and -5 sort ascending to -5, -2, -1 and negate
                // to 5, 2, 1, so the first element, 5, is the highest invoice number and the gaps
                // are 3 and 4. With no invoices lastInvoice is 0 and nothing is reported.
                List<int> missingInvoices = FindMissing(invoiceNumbers, lastInvoice).ToList();
                // Except also removes duplicates, and the result follows the hash set's
                // enumeration order, so it is not guaranteed sorted.
                List<int> missingInvoicesNotRecorded = missingInvoices.Except(registredMissingInvoices).ToList();

                return missingInvoicesNotRecorded;
            }
        }

        public static void SaveMissingInvoice(MissingInvoice missingInvoice)
        {
            using (FENNENOREntities fennenorEntities = new FENNENOREntities())
            {
                // Null input, or a non-positive store id or invoice number, is ignored without
                // saving anything or raising an error.
                if (missingInvoice == null || missingInvoice.StoreId <= 0 || missingInvoice.InvoiceNumber <= 0) return;

                List<saknadefakturor> registredMissingInvoices =
                    fennenorEntities.saknadefakturor.Where(
                        s => s.butiksid == missingInvoice.StoreId && s.fakturanr == missingInvoice.InvoiceNumber)
                        .ToList();

                // A row is only added when the store has none for this invoice number, so repeated
                // calls leave one entry; loggatdatum is stamped in UTC.
                if (!registredMissingInvoices.Any())
                {
                    fennenorEntities.saknadefakturor.Add(new saknadefakturor
                    {
                        butiksid = missingInvoice.StoreId,
                        fakturanr = missingInvoice.InvoiceNumber,
                        fakturadatum = missingInvoice.InvoiceDateTime,
                        loggatdatum = DateTime.UtcNow,
                        kommentar = missingInvoice.Comment
                    });

                    fennenorEntities.SaveChanges();
                }
            }
        }

        public static List<MissingInvoice> GetMissingInvoices(int storeid)
        {
            List<MissingInvoice> missingInvoices;
            using (FENNENOREntities fennenorEntities = new FENNENOREntities())
            {
                // ToList materialises the projected entries, in ascending invoice number order,
                // before the context is disposed.
                missingInvoices =
                    fennenorEntities.saknadefakturor.Where(sf => sf.butiksid == storeid).OrderBy(sf => sf.fakturanr)
                        .Select(
                            sf =>
                                new MissingInvoice
                                {
                                    Id = sf.id,
                                    StoreId = sf.butiksid,
                                    InvoiceNumber = sf.fakturanr,
                                    InvoiceDateTime = sf.fakturadatum,
                                    Comment = sf.kommentar
                                })
                        .ToList();
            }
            return missingInvoices;
        }

        public static int GetMissingInvoicesCount(int storeid)
        {
            using (FENNENOREntities fennenorEntities = new FENNENOREntities())
            {
                int missingInvoicesCount =
                    fennenorEntities.saknadefakturor.Where(sk => sk.butiksid == storeid).Count();
                return missingInvoicesCount;
            }
        }

        public static HttpStatusCode RemoveMissingInvoices(int storeid, List<int> missingInvoiceNumbers)
        {
            // An empty list saves nothing and still returns OK.
            if (missingInvoiceNumbers == null) return HttpStatusCode.BadRequest;

            using (FENNENOREntities fennenorEntities = new FENNENOREntities())
            {
                for (int i = 0; i < missingInvoiceNumbers.Count; i++)
                {
                    // Copied to a local so the query compares with a plain value rather than the
                    // list indexer.
                    int missingInvoiceNo = missingInvoiceNumbers[i];
                    var missingInvoice =
                        fennenorEntities.saknadefakturor.Where(sf => sf.butiksid == storeid && sf.fakturanr == missingInvoiceNo)
                            .FirstOrDefault();

                    fennenorEntities.saknadefakturor.Remove(missingInvoice);
                }

                // The removals from the loop are committed together by this single save.
                fennenorEntities.SaveChanges();
            }

            return HttpStatusCode.OK;
        }

        public static IEnumerable<int> FindMissing(IEnumerable<int> values, int maxInvoice)
        {
            // A maxInvoice of 0 gives an empty candidate set, and Enumerable.Range throws for a
            // negative count.
            var v = new HashSet<int>(Enumerable.Range(1, maxInvoice));

            v.ExceptWith(values);
            return v;
        }
    }
}
