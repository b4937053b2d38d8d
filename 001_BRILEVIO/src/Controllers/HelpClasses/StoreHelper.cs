/*
 * Turns rows of the butikregister table, with their region, country, currency, category and e-mail
 * settings rows, into API models. The three methods share no state, and each copies what it needs
 * into new model objects before its context closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers.HelpClasses
{
    /// <summary>
    /// Builds API store models from the head-office store register. Each method opens and
    /// disposes its own context.
    /// </summary>
    public class StoreHelper
    {
        /// <summary>
        /// Chooses the filter from RegionIDs: null selects every store, an empty array keeps stores
        /// whose id is in StoreIDs, and a non-empty one keeps stores in both lists. For RegionIDs
        /// [2] and StoreIDs [5, 7], store 5 in region 2 is kept and store 7 in region 3 is dropped.
        /// </summary>
        public static List<Store> GetStoresByRegionIDs(SalesStatisticsPost salesStatisticsPost)
        {
            var stores = new List<Store>();

            butikregister[] storeIDs = null;
            using (var hk = new FENNENOREntities())
            {
                if (salesStatisticsPost.RegionIDs != null)
                {
                    if (salesStatisticsPost.RegionIDs.Length > 0)
                    {
                        storeIDs =
                            hk.butikregister
                                .Where(
                                    b =>
                                        salesStatisticsPost.RegionIDs.Contains(b.regionid) &&
                                        salesStatisticsPost.StoreIDs.Contains(b.id)).ToArray();
                    }
                    else
                    {
                        storeIDs = hk.butikregister.Where(b => salesStatisticsPost.StoreIDs.Contains(b.id)).ToArray();
                    }
                }
                else
                {
                    storeIDs = hk.butikregister.Select(k => k).ToArray();
                }
            }

            // Only Id, Name and ShortName are copied here, and when no row matched the method
            // throws rather than returning an empty list.
            if (storeIDs != null && storeIDs.Any())
            {
                for (int i = 0; i < storeIDs.Count(); i++)
                {
                    var storeID = storeIDs[i];
                    stores.Add(new Store {Id = storeID.id, Name = storeID.namn, ShortName = storeID.kortnamn});
                }
                return stores;
            }

            throw new Exception("No stores found in database.");
        }

        /// <summary>
        /// Returns every store with its address, region, country, currency and active categories,
        /// or null rather than an empty list when the register has no rows.
        /// </summary>
        public static List<Store> GetStores()
        {
            using (var hk = new FENNENOREntities())
            {
                var stores = hk.butikregister.Select(k => k);
                if (stores.Any())
                {
                    var listOfStores = new List<Store>();
                    foreach (var store in stores)
                    {
                        var newStore = new Store();
                        newStore.Address = store.adress;
                        newStore.City = store.ort;
                        newStore.Id = store.id;
                        newStore.LicenseKey = store.licensnyckel;
                        newStore.Name = store.namn;
                        newStore.OrgNumber = store.orgnummer;
                        newStore.PostNumber = store.postnr;
                        newStore.ShortName = store.kortnamn;
                        // The nested Region, Country and Currency models are filled from the
                        // store's related rows while the context is still open.
                        newStore.Region = new BRILEVIO.Models.Region {Id = store.region.id, ChainId = store.region.kedjeid, Country = new BRILEVIO.Models.Country {CountryName = store.region.land1.Land1, Id = store.region.land, Currency = new BRILEVIO.Models.Currency {Id = store.region.land1.valutor.id, Type = store.region.land1.valutor.typ}}, Name = store.region.namn, RegionDescription = store.region.region1};
                        // A store with no stored offset gets 0.
                        newStore.TimeZoneOffset = store.TimeZoneOffset ?? 0;

                        // Categories flagged borttagen are skipped, so every returned
                        // StoreCategory has Removed set to false.
                        newStore.StoreCategories =
                            store.butikskategorier.Where(x => x.borttagen == false).Select(
                                x => new BRILEVIO.Models.StoreCategory {Id = x.id, Name = x.namn, Removed = x.borttagen})
                                .ToList();
                        listOfStores.Add(newStore);
                    }
                    return listOfStores;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the first settings row found for the store as a model, or null when the store
        /// has none.
        /// </summary>
        public static StoreEmailSettings GetStoreEmailSettings(int storeId)
        {
            using (var hk = new FENNENOREntities())
            {
                var storeEmailSettings = hk.butikepostinstallningar.Where(b => b.butikregisterid == storeId).FirstOrDefault();
                if (storeEmailSettings != null)
                {
                    StoreEmailSettings newStoreEmailSettings = new StoreEmailSettings();
                    newStoreEmailSettings.Id = storeEmailSettings.id;
                    newStoreEmailSettings.StoreId = storeEmailSettings.butikregisterid;
                    newStoreEmailSettings.Sender = storeEmailSettings.avsandare;
                    newStoreEmailSettings.Email = storeEmailSettings.epostadress;                    
                    newStoreEmailSettings.Smtp = storeEmailSettings.smtp;
                    newStoreEmailSettings.Port = storeEmailSettings.port;
                    newStoreEmailSettings.Username = storeEmailSettings.anvandarnamn;
                    // The stored password never leaves this method: a blank or whitespace one
                    // becomes an empty string and any other becomes ten asterisks, so callers can
                    // only tell whether one is set.
                    if (String.IsNullOrWhiteSpace(storeEmailSettings.losen))
                    {
                        newStoreEmailSettings.Password = "";
                    }
                    else
                    {
                        newStoreEmailSettings.Password = "**********";
                    }
                    // A null ssl flag is reported as false.
                    newStoreEmailSettings.SSL = storeEmailSettings.ssl ?? false;
                    newStoreEmailSettings.Signature = storeEmailSettings.signatur;
                    
                    return newStoreEmailSettings;
                }
                return null;
            }
        }
    }
}
