/*
 * Turns price-catalogue items into ChainItem objects. GetChainItems loads every region row from
 * the context once, maps each through RegionHelper, and passes that list to the private helpers.
 * For each catalogue item, those helpers build its prices, barcodes, item number, descriptions,
 * unit and department. Descriptions go to every region, while prices go only to regions whose
 * country id matches a currency. Each result has Id -1 and carries the given pricat id.
 */
namespace BRILEVIO.Controllers.HelpClasses
{
    using BRILEVIO.Controllers.B24.Models;
    using BRILEVIO.Entities;
    using BRILEVIO.Models;
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;

    public static class PricatItemsToChainItemsHelper
    {
        public static IEnumerable<ChainItem> GetChainItems(int pricatId, IEnumerable<pricatItem> pricatItems, FENNENOREntities hk)
        {
            List<ChainItem> created = new List<ChainItem>();
            List<Region> regions = new List<Region>();
            // Regions are loaded before the item loop, so every item reuses the same list instead
            // of querying per item.
            foreach (region region in from r in hk.region select r)
            {
                regions.Add(RegionHelper.GetRegion(region));
            }
            foreach (pricatItem item in pricatItems)
            {
                List<ChainItemPrice> chainItemPrices = B24PricatDetailToPrices(item.priceBase.ToList<pricatItemPrice>(), regions);
                List<string> barcodes = B24ItemToBarcodes(item.itemReference.ToList<pricatItemItemReference>()).ToList<string>();
                string itemNumber = B24ItemToItemNumber(item.itemReference.ToList<pricatItemItemReference>());
                List<ChainItemDescription> descriptions = B24DescriptionToDescriptions(item, regions);
                // With no unitOfMeasure property the unit defaults to "St". BarCode is the first
                // EAN13 value, and every EAN13 value, including that first one, also becomes an
                // AlternateBarcode: codes A and B give BarCode A and alternates A and B.
                // ItemNumber falls back to the first barcode, so an item with neither an itemId
                // reference nor an EAN13 code makes First throw InvalidOperationException.
                created.Add(new ChainItem { 
                    Id = -1,
                    Unit = (item.property.FirstOrDefault<pricatItemProperty>(x => x.name == "unitOfMeasure") == null) ? new Unit { Id = 1, Type = "St" } : B24UnitToUnit(item.property.First<pricatItemProperty>(x => x.name == "unitOfMeasure").Value),
                    ChainItemDescriptions = descriptions,
                    ChainItemPrices = chainItemPrices,
                    BarCode = barcodes.FirstOrDefault<string>(),
                    AlternateBarcodes = barcodes.Select<string, AlternateBarcode>(x => new AlternateBarcode { Barcode = x }).ToList<AlternateBarcode>(),
                    ItemNumber = itemNumber ?? barcodes.First<string>(),
                    ChainDepartment = B24ItemToDepartment(item.goodsClass),
                    B24PricatId = new int?(pricatId)
                 });
            }
            return created;
        }

        /// <summary>
        /// Returns the Value of the first reference named "itemId", or null so the caller can fall
        /// back to a barcode.
        /// </summary>
        private static string B24ItemToItemNumber(IEnumerable<pricatItemItemReference> itemReferences)
        {
            pricatItemItemReference firstOrDefault = itemReferences.FirstOrDefault<pricatItemItemReference>(x => x.name == "itemId");
            if (firstOrDefault != null)
            {
                return firstOrDefault.Value;
            }
            return null;
        }

        private static IEnumerable<string> B24ItemToBarcodes(IEnumerable<pricatItemItemReference> itemReferences)
        {
            // Only references coded "EAN13" count, kept in their original order.
            List<string> source = (from x in itemReferences where x.coding == "EAN13" select x.Value).ToList<string>();
            return source;
        }

        /// <summary>
        /// Every path, including "ST", "Par", any other text and null, yields Id 1 with Type "St".
        /// </summary>
        private static Unit B24UnitToUnit(string unit)
        {
            string str;
            if ((str = unit) != null)
            {
                if (str == "ST")
                {
                    return new Unit { Id = 1, Type = "St" };
                }
                if (str == "Par")
                {
                    return new Unit { Id = 1, Type = "St" };
                }
            }
            return new Unit { Id = 1, Type = "St" };
        }

        private static List<ChainItemDescription> B24DescriptionToDescriptions(pricatItem pricatItem, IEnumerable<Region> regions)
        {
            pricatItemProperty itemProperty = pricatItem.property.FirstOrDefault<pricatItemProperty>(x => x.name == "description");
            List<ChainItemDescription> descriptions = new List<ChainItemDescription>();
            // Without a description property the list stays empty; otherwise each region gets the
            // same text.
            if (itemProperty != null)
            {
                foreach (Region region in regions)
                {
                    descriptions.Add(new ChainItemDescription { Description = itemProperty.Value, RegionId = region.Id });
                }
            }
            return descriptions;
        }

        private static List<ChainItemPrice> B24PricatDetailToPrices(List<pricatItemPrice> pricatPrices, List<Region> regions)
        {
            List<ChainItemPrice> prices = new List<ChainItemPrice>();
            // SEK recommended retail prices go to regions whose country id is 1, and NOK prices to
            // country id 2. If several prices match, only the first is used. For example, a SEK
            // amount of 199 with two country-1 regions yields two ChainItemPrice entries of 199.
            // An item with no matching price gets an empty list.
            if (pricatPrices.Any<pricatItemPrice>(x => (x.type == "recRetailPrice") && (x.currency == "SEK")))
            {
                decimal SEKPrice = (from x in pricatPrices where (x.type == "recRetailPrice") && (x.currency == "SEK") select x).First<pricatItemPrice>().amount;
                IEnumerable<Region> enumerable = from x in regions where x.Country.Id == 1 select x;
                foreach (Region region in enumerable)
                {
                    prices.Add(new ChainItemPrice { RegionId = region.Id, Sellprice = SEKPrice });
                }
            }
            if (pricatPrices.Any<pricatItemPrice>(x => (x.type == "recRetailPrice") && (x.currency == "NOK")))
            {
                decimal NOKPrice = (from x in pricatPrices where (x.type == "recRetailPrice") && (x.currency == "NOK") select x).First<pricatItemPrice>().amount;
                IEnumerable<Region> enumerable = from x in regions where x.Country.Id == 2 select x;
                foreach (Region region in enumerable)
                {
                    prices.Add(new ChainItemPrice { RegionId = region.Id, Sellprice = NOKPrice });
                }
            }
            return prices;
        }

        private static ChainDepartment B24ItemToDepartment(IEnumerable<pricatItemGoodsClass> goodsClasses)
        {
            // Only the first goods class from the "Customer" registry is used, and its Value is
            // parsed as the department id. A missing class or a non-numeric value gives null, but
            // a number outside the int range throws OverflowException, which is not caught.
            pricatItemGoodsClass itemClass = goodsClasses.FirstOrDefault<pricatItemGoodsClass>(x => x.registry == "Customer");
            try
            {
                if (itemClass != null)
                {
                    return new ChainDepartment { Id = int.Parse(itemClass.Value.ToString()) };
                }
            }
            catch (FormatException)
            {
            }
            return null;
        }
    }
}
