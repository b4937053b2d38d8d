/*
 * Finds gaps in a store's receipt numbering and keeps a per-store register of them in
 * saknadekvitton. Receipts are the forsaljning rows with a positive kvittonr. GetByStoreId passes
 * them and the highest number to FindMissing and returns the gaps not yet registered. The
 * remaining methods save, list, count and remove register entries, each through its own
 * short-lived FENNENOREntities context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers.HelpClasses
{
    public class MissingRecieptsHelper
    {
        public static List<int> GetByStoreId(int storeid)
        {
            using (FENNENOREntities fennenorEntities = new FENNENOREntities())
            {
                //Get reciept number of all reciepts
                var recieptNumbers =
                    fennenorEntities.forsaljning.Where(f => f.butiksid == storeid && f.kvittonr > 0).Select(f => f.kvittonr).ToList();

                //Order the list and assing missing recieptnumbers to the number of last posted reciept
                int lastReciept = recieptNumbers.OrderByDescending(i => i).FirstOrDefault();

                //Get all registred missing recieptnumbers for the store
                var registredMissingKvitton =
                    fennenorEntities.saknadekvitton.Where(sk => sk.butiksid == storeid)
                        .Select(sk => sk.kvittonr)
                        .ToList<int>();

                // Example: receipts 1, 2, 4 and 7 give lastReciept 7, so the gaps are 3, 5 and 6.
                // With no receipts lastReciept is 0 and nothing is missing.
                List<int> missingReciepts = FindMissing(recieptNumbers, lastReciept).ToList();
                
                //Only return missing reciepts that are not registred
                var missingRecietpsNotRecorded = missingReciepts.Except(registredMissingKvitton).ToList();
                return missingRecietpsNotRecorded;
            }
        }

        public static void SaveMissingReciept(int storeid, int recieptNo)
        {
            using (FENNENOREntities fennenorEntities = new FENNENOREntities())
            {
                List<saknadekvitton> registredMissingKvitton =
                    fennenorEntities.saknadekvitton.Where(s => s.butiksid == storeid && s.kvittonr == recieptNo)
                        .ToList();

                // Unlike the invoice variant, the arguments are not checked here. A row is added
                // only if the store has none for this receipt number, and it is stamped with local
                // time from DateTime.Now.
                if (!registredMissingKvitton.Any())
                {
                    fennenorEntities.saknadekvitton.Add(new saknadekvitton
                    {
                        butiksid = storeid,
                        kvittonr = recieptNo,
                        datum = DateTime.Now
                    });

                    fennenorEntities.SaveChanges();
                }
            }
        }

        public static List<MissingReciepts> GetMissingReciepts(int storeid)
        {
            List<MissingReciepts> missingReciepts;
            using (FENNENOREntities fennenorEntities = new FENNENOREntities())
            {
                // Entries are ordered by receipt number and materialised before the context
                // closes.
                missingReciepts =
                    fennenorEntities.saknadekvitton.Where(sk => sk.butiksid == storeid).OrderBy(sk => sk.kvittonr)
                        .Select(
                            sk =>
                                new MissingReciepts
                                {
                                    Id = sk.id,
                                    StoreId = sk.butiksid,
                                    RecieptNumber = sk.kvittonr,
                                    DateTime = sk.datum
                                })
                        .ToList();
            }
            return missingReciepts;
        }

        /// <summary>
        /// Counts registered entries, not the gaps that GetByStoreId would still find.
        /// </summary>
        public static int GetMissingRecieptsCount(int storeid)
        {
            using (FENNENOREntities fennenorEntities = new FENNENOREntities())
            {
                int missingCleaningCount =
                    fennenorEntities.saknadekvitton.Where(sk => sk.butiksid == storeid).Count();
                return missingCleaningCount;
            }
        }

        public static HttpStatusCode RemoveMissingReciepts(int storeid, List<int> missingRecieptIds)
        {
            // A null list gives BadRequest; otherwise OK is returned after one save for the whole
            // batch.
            if (missingRecieptIds == null) return HttpStatusCode.BadRequest;

            using (FENNENOREntities fennenorEntities = new FENNENOREntities())
            {
                for (int i = 0; i < missingRecieptIds.Count; i++)
                {
                    // The values are matched against kvittonr, so they are receipt numbers, not
                    // row ids. The local copy keeps the list indexer out of the query.
                    int missingRecieptId = missingRecieptIds[i];
                    var missingCleaning =
                        fennenorEntities.saknadekvitton.Where(sk => sk.butiksid == storeid && sk.kvittonr == missingRecieptId)
                            .FirstOrDefault();

                    fennenorEntities.saknadekvitton.Remove(missingCleaning);
                }

                fennenorEntities.SaveChanges();
            }

            return HttpStatusCode.OK;
        }


        public static IEnumerable<int> FindMissing(IEnumerable<int> values, int maxReciept)
        {
            // Builds the set 1..maxReciept and removes every seen number; a maxReciept of 0 gives
            // an empty set.
            var v = new HashSet<int>(Enumerable.Range(1, maxReciept));
            v.ExceptWith(values);
            return v;
        }
    }
}
