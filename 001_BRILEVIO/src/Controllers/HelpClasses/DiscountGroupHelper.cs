/*
 * Converts discount groups between the rabattgrupper database entity and the DiscountGroup model,
 * in both directions. GetDiscountGroup and GetDiscountGroupForStore read an entity into a new
 * model. GetRabattgrupper builds a new entity from a model, and UpdateRabattgrupper writes a model
 * onto an existing entity. The two writing methods take the FENNENOREntities context so that
 * linked articles are the context's own rows. Neither method saves, so changes reach the database
 * only when the caller saves the context.
 */
using BRILEVIO.Entities;
using BRILEVIO.Models;
using System.Collections.Generic;
using System.Linq;

namespace BRILEVIO.Controllers.HelpClasses
{
    public static class DiscountGroupHelper
    {
        /// <summary>
        /// A null rabatt becomes 0 and a null rabatttyp becomes false. PercentDiscount negates
        /// absolutrabatt before the ?? is applied, so true gives false, false gives true, and null
        /// stays null and then becomes false. Both artiklarregion and rabattgrupper_butikregister
        /// must be non-null for the Select calls.
        /// </summary>
        public static DiscountGroup GetDiscountGroup(rabattgrupper rabattgrupp)
        {
            return new DiscountGroup
            {
                Id = rabattgrupp.id,
                Name = rabattgrupp.benamning,
                AmountFrom = rabattgrupp.antalfran,
                AmountTo = rabattgrupp.antaltill,
                CheapestForFree = rabattgrupp.billigastegratis,
                Discount = rabattgrupp.rabatt ?? 0,
                NewPrice = rabattgrupp.rabatttyp ?? false,
                AllArticlesOnly = rabattgrupp.endastallaartiklar,
                ValidFrom = rabattgrupp.datumfran,
                ValidTo = rabattgrupp.datumtill,
                PercentDiscount = !rabattgrupp.absolutrabatt ?? false, // Percent discount if the checkbox shouldn't been checked
                DiscountIndividualItems = rabattgrupp.gallervarjeartikel,
                ChainDepartmentId = rabattgrupp.varugrupperregionid,
                ChainItemIds = rabattgrupp.artiklarregion.Select(x => x.id).ToList(),
                StoreIds = rabattgrupp.rabattgrupper_butikregister.Select(x => x.butikregisterid).ToList(),
                Deleted = rabattgrupp.borttagen
            };
        }

        /// <summary>
        /// Maps the same fields as GetDiscountGroup, except that StoreIds is not filled and
        /// ItemNumbers is. A linked department's name comes from the BenamningVarugrupperRegion row
        /// whose RegionId equals regionId. First throws if there is no such row, so every linked
        /// department needs a name for the region asked for.
        /// </summary>
        public static DiscountGroup GetDiscountGroupForStore(rabattgrupper rabattgrupp, int regionId)
        {
            return new DiscountGroup
            {
                Id = rabattgrupp.id,
                Name = rabattgrupp.benamning,
                AmountFrom = rabattgrupp.antalfran,
                AmountTo = rabattgrupp.antaltill,
                CheapestForFree = rabattgrupp.billigastegratis,
                Discount = rabattgrupp.rabatt ?? 0,
                NewPrice = rabattgrupp.rabatttyp ?? false,
                AllArticlesOnly = rabattgrupp.endastallaartiklar,
                ValidFrom = rabattgrupp.datumfran,
                ValidTo = rabattgrupp.datumtill,
                PercentDiscount = !rabattgrupp.absolutrabatt ?? false, // Percent discount if the checkbox shouldn't been checked
                DiscountIndividualItems = rabattgrupp.gallervarjeartikel,
                ChainDepartmentId = rabattgrupp.varugrupperregionid,
                DepartmentName = rabattgrupp.varugrupperregion != null ? rabattgrupp.varugrupperregion.BenamningVarugrupperRegion.First(x => x.RegionId == regionId).Benamning : null,
                ChainItemIds = rabattgrupp.artiklarregion.Select(x => x.id).ToList(),
                ItemNumbers = rabattgrupp.artiklarregion.Select(x => x.artikelnr).ToList(),
                Deleted = rabattgrupp.borttagen
            };
        }

        /// <summary>
        /// A null AmountTo falls back to AmountFrom, so AmountFrom 3 with no AmountTo stores the
        /// range 3 to 3. Here absolutrabatt is the plain negation of PercentDiscount, whatever
        /// CheapestForFree is.
        /// </summary>
        public static rabattgrupper GetRabattgrupper(FENNENOREntities hk, DiscountGroup discountGroup)
        {
            var discGroup = new rabattgrupper
            {
                benamning = discountGroup.Name,
                antalfran = discountGroup.AmountFrom,
                antaltill = discountGroup.AmountTo ?? discountGroup.AmountFrom,
                billigastegratis = discountGroup.CheapestForFree,
                rabatt = discountGroup.Discount,
                rabatttyp = discountGroup.NewPrice,
                endastallaartiklar = discountGroup.AllArticlesOnly,
                datumfran = discountGroup.ValidFrom,
                datumtill = discountGroup.ValidTo,
                absolutrabatt = !discountGroup.PercentDiscount,
                gallervarjeartikel = discountGroup.DiscountIndividualItems ?? false,
                varugrupperregionid = discountGroup.ChainDepartmentId,
                borttagen = discountGroup.Deleted
            };

            // Get all linked stores
            discGroup.rabattgrupper_butikregister = discountGroup.StoreIds.Select(x => new rabattgrupper_butikregister { rabattgrupperid = discountGroup.Id, butikregisterid = x }).ToList();

            // Get all articles
            if (discountGroup.ChainItemIds.Any())
            {
                if (!discountGroup.ChainDepartmentId.HasValue) // If chain group shouldn't be used add articles connected to table rabattgrupper
                {
                    // Articles are fetched from the context rather than created, so the group
                    // links to existing artiklarregion rows. When ChainDepartmentId is set or the
                    // id list is empty, the collection is left as the new entity has it.
                    discGroup.artiklarregion = hk.artiklarregion.Where(x => discountGroup.ChainItemIds.Contains(x.id)).ToList();
                }
            }
            return discGroup;
        }

        /// <summary>
        /// Overwrites each scalar field and replaces the article links. Store links are changed
        /// only by difference, so a store that stays keeps its row.
        /// </summary>
        public static void UpdateRabattgrupper(FENNENOREntities hk, rabattgrupper existing, DiscountGroup discountGroup)
        {
            existing.benamning = discountGroup.Name;
            existing.antalfran = discountGroup.AmountFrom;
            existing.antaltill = discountGroup.AmountTo ?? discountGroup.AmountFrom;
            existing.billigastegratis = discountGroup.CheapestForFree;
            existing.rabatt = discountGroup.Discount;
            existing.rabatttyp = discountGroup.NewPrice;
            existing.endastallaartiklar = discountGroup.AllArticlesOnly;
            existing.datumfran = discountGroup.ValidFrom;
            existing.datumtill = discountGroup.ValidTo;
            // A cheapest-for-free group is always stored as absolute. Otherwise the value is the
            // negation of PercentDiscount.
            existing.absolutrabatt = discountGroup.CheapestForFree || !discountGroup.PercentDiscount;
            existing.gallervarjeartikel = discountGroup.DiscountIndividualItems ?? false;
            existing.varugrupperregionid = discountGroup.ChainDepartmentId;
            // The stored items are loaded first, so that the new list is compared with them and an
            // item that stays is not linked twice.
            hk.Entry(existing).Collection(x => x.artiklarregion).Load();
            // Articles are replaced even when ChainDepartmentId is set. An empty ChainItemIds
            // clears every article link.
            existing.artiklarregion = hk.artiklarregion.Where(x => discountGroup.ChainItemIds.Contains(x.id)).ToList();
            existing.borttagen = discountGroup.Deleted;

            // Both lists are built before the loops below change the collection. With stored
            // stores {1, 2, 3} and StoreIds {2, 4}, removedStores is {1, 3}, addedStores is {4},
            // and store 2 is left alone.
            var removedStores = existing.rabattgrupper_butikregister.Select(x => x.butikregisterid).ToList().Except( discountGroup.StoreIds).ToList();
            var addedStores = discountGroup.StoreIds.Except(existing.rabattgrupper_butikregister.Select(x => x.butikregisterid).ToList()).ToList();

            foreach (var removedStoreId in removedStores)
            {
                // Removing through the DbSet deletes the link row rather than only dropping it
                // from the collection.
                hk.rabattgrupper_butikregister.Remove(existing.rabattgrupper_butikregister.First(x => x.butikregisterid == removedStoreId));
            }

            foreach (var addedStoreId in addedStores)
            {
                // The new row is tied to the group by its navigation property, so its group key is
                // filled in when the context saves.
                existing.rabattgrupper_butikregister.Add(new rabattgrupper_butikregister { butikregisterid = addedStoreId, rabattgrupper = existing });
            }
        }
    }
}
