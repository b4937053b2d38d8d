/*
 * Maps article rows from the entity model (artiklarregion and its related rows) to the ChainItem
 * model, and writes ChainItem data back into that model. The read methods build a ChainItem in one
 * of two ways: with every region's descriptions and prices, or, for a given store, with only the
 * rows for that store's region. One read overload also drops the fields flagged in an
 * artiklarregion_ignoreraattribut row. The write methods either create a new artiklarregion with
 * child descriptions, prices, alternate barcodes and schedules, or copy an incoming ChainItem onto
 * an existing row while honouring IgnoreAttributeChainItemImport flags. Some write methods take a
 * FENNENOREntities context from the caller and leave saving to them, while others create their own
 * context and call SaveChanges themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRILEVIO.Controllers.IgnoreAttribute;
using BRILEVIO.Entities;
using BRILEVIO.Enums.Helpers;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers.HelpClasses
{
    /// <summary>
    /// Static helper with no fields, so each method works only on the entities and the context
    /// passed in or created inside it.
    /// </summary>
    public class ChainItemHelper
    {
        /// <summary>
        /// Null-safe: a missing supplier row gives a null ChainSupplier, which lets GetChainItem
        /// map items that have no supplier.
        /// </summary>
        public static ChainSupplier GetChainSupplier(leverantorerregion chainSupplier)
        {
            return chainSupplier == null ? null : new ChainSupplier
            {
                Id = chainSupplier.id,
                Name = chainSupplier.namn,
                Number = chainSupplier.nummer,
                OrgNumber = chainSupplier.orgnummer,
                Address1 = chainSupplier.adress1,
                Address2 = chainSupplier.adress2,
                City = chainSupplier.ort,
                PostNumber = chainSupplier.postnr,
                Contact = chainSupplier.kontakt,
                Currency = chainSupplier.valuta,
                EMail = chainSupplier.epost,
                Fax = chainSupplier.fax,
                Note = chainSupplier.notering,
                Telephone = chainSupplier.telefon
            };
        }

        public static ChainSupplier GetChainSupplier(artiklarregion chainItem)
        {
            // Reads the navigation property without a null check, so the article must have a
            // supplier row loaded; the result carries the same fields as the overload above.
            var item = chainItem.leverantorerregion;
            return new ChainSupplier
            {
                Id = item.id,
                Name = item.namn,
                OrgNumber = item.orgnummer,
                City = item.ort,
                PostNumber = item.postnr,
                Currency = item.valuta,
                Address1 = item.adress1,
                Address2 = item.adress2,
                Contact = item.kontakt,
                EMail = item.epost,
                Fax = item.fax,
                Note = item.notering,
                Number = item.nummer,
                Telephone = item.telefon
            };
        }

        /// <summary>
        /// Builds the full, region-independent view: descriptions and prices for every region, plus
        /// the stored update schedules. ItemNumber is trimmed, so artikelnr must not be null.
        /// AlternateBarcodes is null rather than empty when the article has none. Deleted is true
        /// for any nonzero borttagen, for example 1 or 2.
        /// </summary>
        public static ChainItem GetChainItem(artiklarregion chainItem)
        {
            return new ChainItem
            {
                Id = chainItem.id,
                ChainItemDescriptions = GetChainItemDescriptions(chainItem),
                ItemNumber = chainItem.artikelnr.Trim(),
                BarCode = chainItem.streckkod,
                CatalogNumber = chainItem.katalognr,
                Extra1 = chainItem.frifalt1,
                Extra2 = chainItem.frifalt2,
                Extra3 = chainItem.frifalt3,
                Extra4 = chainItem.frifalt4,
                Extra5 = chainItem.frifalt5,
                Extra6 = chainItem.frifalt6,
                Extra7 = chainItem.frifalt7,
                Extra8 = chainItem.frifalt8,
                Extra9 = chainItem.frifalt9,
                Extra10 = chainItem.frifalt10,
                Extra11 = chainItem.frifalt11,
                Extra12 = chainItem.frifalt12,
                ChainItemPrices = GetChainItemPrices(chainItem),
                ChainDepartment = ChainDepartmentHelper.GetChainDepartment(chainItem.varugrupperregion),
                StoreDepartment = GetStoreDepartment(chainItem.varugrupperbutik),
                ChainSupplier = GetChainSupplier(chainItem.leverantorerregion),
                ChainItemUpdateSchedules = GetChainItemSchedules(chainItem),
                AlternateBarcodes = GetChainItemAlternateBarcodes(chainItem),
                Unit = GetUnit(chainItem),
                Deleted = chainItem.borttagen != 0,
                ImportSource = EnumHelper.GetImportSourceEnumById(chainItem.importkallaid),
            };
        }

        /// <summary>
        /// Returns null when the article has no store department. Only the first name row becomes a
        /// StoreDepartmentName; with no name rows the fixed fallback text is used, so the list
        /// always holds exactly one entry.
        /// </summary>
        private static StoreDepartment GetStoreDepartment(varugrupperbutik varugrupperbutik)
        {
            if (varugrupperbutik == null)
                return null;
            return new StoreDepartment
            {
                Id = varugrupperbutik.id,
                StoreDepartmentNames = new List<StoreDepartmentName>
                {
                    new StoreDepartmentName
                    {
                        Name = varugrupperbutik.benamningvarugrupperbutik.FirstOrDefault() == null
                            ? "Inget namn"
                            : varugrupperbutik.benamningvarugrupperbutik.First().benamning
                    }
                }
            };
        }

        /// <summary>
        /// Store-specific view: descriptions and prices are narrowed to the single row whose
        /// regionid equals butik.regionid, and the chain department is built for that store.
        /// ChainItemUpdateSchedules is not filled here and keeps whatever value ChainItem starts
        /// with.
        /// </summary>
        public static ChainItem GetChainItemForStore(artiklarregion artiklarregion, butikregister butik)
        {
            return new ChainItem
            {
                Id = artiklarregion.id,
                ChainItemDescriptions = GetChainItemStoreDescription(artiklarregion, butik),
                ItemNumber = artiklarregion.artikelnr.Trim(),
                BarCode = artiklarregion.streckkod,
                CatalogNumber = artiklarregion.katalognr,
                Extra1 = artiklarregion.frifalt1,
                Extra2 = artiklarregion.frifalt2,
                Extra3 = artiklarregion.frifalt3,
                Extra4 = artiklarregion.frifalt4,
                Extra5 = artiklarregion.frifalt5,
                Extra6 = artiklarregion.frifalt6,
                Extra7 = artiklarregion.frifalt7,
                Extra8 = artiklarregion.frifalt8,
                Extra9 = artiklarregion.frifalt9,
                Extra10 = artiklarregion.frifalt10,
                Extra11 = artiklarregion.frifalt11,
                Extra12 = artiklarregion.frifalt12,
                ChainItemPrices = GetChainItemStorePrice(artiklarregion, butik),
                ChainDepartment = ChainDepartmentHelper.GetChainDepartmentForStore(artiklarregion.varugrupperregion, butik),
                StoreDepartment = GetStoreDepartment(artiklarregion.varugrupperbutik),
                ChainSupplier = GetChainSupplier(artiklarregion.leverantorerregion),
                AlternateBarcodes = GetChainItemAlternateBarcodes(artiklarregion),
                Unit = GetUnit(artiklarregion),
                Deleted = artiklarregion.borttagen != 0,
                ImportSource = EnumHelper.GetImportSourceEnumById(artiklarregion.importkallaid),
            };
        }

        /// <summary>
        /// Same store view, but each field whose flag is true in ignoreraattribut is left unset. A
        /// null flag counts as false, so that field is copied. A null ignoreraattribut means
        /// nothing is ignored, and the call goes to the overload above. Id, item number, both
        /// departments, alternate barcodes, unit, deleted state and import source are set whatever
        /// the flags say.
        /// </summary>
        public static ChainItem GetChainItemForStore(artiklarregion artiklarregion, butikregister butik, artiklarregion_ignoreraattribut ignoreraattribut)
        {
            try
            {
                if (ignoreraattribut == null)
                    return GetChainItemForStore(artiklarregion, butik);

                var chainItem = new ChainItem
                {
                    Id = artiklarregion.id,
                    ItemNumber = artiklarregion.artikelnr.Trim(),
                    ChainDepartment = ChainDepartmentHelper.GetChainDepartmentForStore(artiklarregion.varugrupperregion, butik),
                    StoreDepartment = GetStoreDepartment(artiklarregion.varugrupperbutik),
                    AlternateBarcodes = GetChainItemAlternateBarcodes(artiklarregion),
                    Unit = GetUnit(artiklarregion),
                    Deleted = artiklarregion.borttagen != 0
                };
                // When the description flag is set, the store gets the name of the article's chain
                // department for its region instead of the article's own description. First throws
                // if that department has no name row for butik.regionid; the catch below then logs
                // the error and returns null. A blank name also returns null, so for regionid 3
                // with a department name of " " the item is dropped.
                if (ignoreraattribut.varubeskrivning ?? false)
                {
                    var storeDescriptionFromHk =
                        artiklarregion.varugrupperregion.BenamningVarugrupperRegion.First(x => x.RegionId == butik.regionid).Benamning;
                    if (string.IsNullOrWhiteSpace(storeDescriptionFromHk))
                        return null;
                    chainItem.ChainItemDescriptions = new List<ChainItemDescription>
                    {
                        new ChainItemDescription
                        {
                            Description = storeDescriptionFromHk
                        }
                    };
                }
                else
                {
                    chainItem.ChainItemDescriptions = GetChainItemStoreDescription(artiklarregion, butik);
                }
                // Barcode, catalog number, the twelve extra fields and the supplier each stay null
                // on the result when their flag is true.
                if (!(ignoreraattribut.streckkod ?? false))
                {
                    chainItem.BarCode = artiklarregion.streckkod;
                }

                if (!(ignoreraattribut.katalognr ?? false))
                {
                    chainItem.CatalogNumber = artiklarregion.katalognr;
                }
                if (!(ignoreraattribut.frifalt ?? false))
                {
                    chainItem.Extra1 = artiklarregion.frifalt1;
                    chainItem.Extra2 = artiklarregion.frifalt2;
                    chainItem.Extra3 = artiklarregion.frifalt3;
                    chainItem.Extra4 = artiklarregion.frifalt4;
                    chainItem.Extra5 = artiklarregion.frifalt5;
                    chainItem.Extra6 = artiklarregion.frifalt6;
                    chainItem.Extra7 = artiklarregion.frifalt7;
                    chainItem.Extra8 = artiklarregion.frifalt8;
                    chainItem.Extra9 = artiklarregion.frifalt9;
                    chainItem.Extra10 = artiklarregion.frifalt10;
                    chainItem.Extra11 = artiklarregion.frifalt11;
                    chainItem.Extra12 = artiklarregion.frifalt12;
                }
                if (!(ignoreraattribut.leverantor ?? false))
                {
                    chainItem.ChainSupplier = GetChainSupplier(artiklarregion.leverantorerregion);
                }
                
                // The inpris flag does not drop the price row. It only leaves BuyPrice unset,
                // while the sell price, id and region are still copied.
                chainItem.ChainItemPrices = GetChainItemStorePrice(artiklarregion, butik, ignoreraattribut.inpris ?? false);

                
                chainItem.ImportSource = EnumHelper.GetImportSourceEnumById(artiklarregion.importkallaid);
                return chainItem;
            }
            catch (Exception e)
            {
                // Any failure while mapping is logged with the store id and turned into a null
                // result, so callers must treat null as "skip this item". butik must be non-null
                // here as well, since its id is read.
                ErrorHelper.SaveExceptionToServer("ChainItemHelper.GetChainItemForStore()", e, butik.id);
                return null;
            }
        }

        private static List<AlternateBarcode> GetChainItemAlternateBarcodes(artiklarregion chainItem)
        {
            var results = new List<AlternateBarcode>();

            // Returns null, not an empty list, when there are no alternate barcodes.
            // UpdateChainItemAlternateBarcodes leaves stored barcodes untouched for null but
            // removes them all for an empty list, so the two cases behave differently when such a
            // ChainItem is written back.
            if (chainItem.ArtikarRegionAlternativaStreckkoder.Any())
            {
                foreach (var barcodes in chainItem.ArtikarRegionAlternativaStreckkoder)
                    results.Add(new AlternateBarcode
                    {
                        Barcode = barcodes.Streckkod,
                        Id = barcodes.id,
                        ItemId = barcodes.ArtiklarRegionId
                    });
                return results;
            }
            return null;
        }

        private static List<ChainItemPrice> GetChainItemPrices(artiklarregion chainItem)
        {
            var results = new List<ChainItemPrice>();
            // Produces one price per stored row, for all regions. A null inpris becomes 0 here,
            // while the store-specific builders below copy inpris as it is.
            foreach (var p in chainItem.prislistaartiklarregion)
                results.Add(new ChainItemPrice
                {
                    BuyPrice = p.inpris == null ? Convert.ToDecimal(0) : Convert.ToDecimal(p.inpris),
                    Sellprice = p.utpris,
                    Id = p.id,
                    RegionId = p.regionid
                });
            
                
            return results;
        }

        private static List<ChainItemPrice> GetChainItemStorePrice(artiklarregion chainItem, butikregister butik)
        {
            var results = new List<ChainItemPrice>();
            
                // Takes the first price row for the store's region. If the article has none for
                // that region, the list comes back empty rather than null.
                var price = chainItem.prislistaartiklarregion.Where(p => p.regionid == butik.regionid).FirstOrDefault();
                if(price != null ) results.Add(new ChainItemPrice{
                BuyPrice = price.inpris,
                Sellprice = price.utpris,
                Id = price.id,
                RegionId = price.regionid
            });
            
            return results;
        }        
        
        private static List<ChainItemPrice> GetChainItemStorePrice(artiklarregion chainItem, butikregister butik,bool ignoreBuyPrice)
        {
            var results = new List<ChainItemPrice>();
            var price = chainItem.prislistaartiklarregion.Where(p => p.regionid == butik.regionid).FirstOrDefault();
            // The else pairs with the inner if, so with no matching price row the list stays
            // empty. With ignoreBuyPrice true, the entry is built without BuyPrice.
            if (price != null)
                if (ignoreBuyPrice)
                {
                    results.Add(new ChainItemPrice
                    {
                        Sellprice = price.utpris,
                        Id = price.id,
                        RegionId = price.regionid
                    });
                }
                else
                {
                    results.Add(new ChainItemPrice
                    {
                        BuyPrice = price.inpris,
                        Sellprice = price.utpris,
                        Id = price.id,
                        RegionId = price.regionid
                    });
                }
            return results;
        }

        /// <summary>
        /// Copies every description row, one entry per region, including id and regionid so later
        /// updates can match them again.
        /// </summary>
        private static List<ChainItemDescription> GetChainItemDescriptions(artiklarregion chainItem)
        {
            var results = new List<ChainItemDescription>();
            foreach (
                var description in
                    chainItem.varubeskrivningartiklarregion)
                results.Add(new ChainItemDescription
                {
                    Description = description.varubeskrivning,
                    Id = description.id,
                    RegionId = description.regionid
                });
            return results;
        }

        /// <summary>
        /// Works like the store price lookup: at most one description, for butik.regionid, and an
        /// empty list when that region has none.
        /// </summary>
        private static List<ChainItemDescription> GetChainItemStoreDescription(artiklarregion chainItem, butikregister butik)
        {
            var results = new List<ChainItemDescription>();
            var description = chainItem.varubeskrivningartiklarregion.Where(d => d.regionid == butik.regionid).FirstOrDefault();
            if(description != null) results.Add(new ChainItemDescription
            {
                Description = description.varubeskrivning,
                Id = description.id,
                RegionId = description.regionid
            });
            return results;
        }

        private static Unit GetUnit(artiklarregion chainItem)
        {
            // Reads chainItem.enheter directly, so the article must have its unit row loaded.
            return new Unit
            {
                Id = chainItem.enheter.id,
                Type = chainItem.enheter.typ
            };
        }

        /// <summary>
        /// Public overload for mapping a unit row on its own.
        /// </summary>
        public static Unit GetUnit(enheter enhet)
        {
            return new Unit
            {
                Id = enhet.id,
                Type = enhet.typ
            };
        }


        private static List<ChainItemUpdateSchedule> GetChainItemSchedules(artiklarregion chainItem)
        {
            var results = new List<ChainItemUpdateSchedule>();

            // Schedules are ordered by their scheduled time. A row with no schemalagd is reported
            // with DateTime.MaxValue as its UpdateTime.
            var sorted = chainItem.artiklarregion_butikregister.OrderBy(s => s.schemalagd);
            var sortedList = sorted.ToList();

            if (sortedList.Any())
                foreach (var schedule in sortedList)
                    results.Add(new ChainItemUpdateSchedule
                    {
                        Id = schedule.id,
                        ItemId = schedule.artiklarregionid,
                        UpdateTime = schedule.schemalagd ?? DateTime.MaxValue,
                        Fetched = schedule.hamtad,
                        StoreId = schedule.butikregisterid
                    });
            return results;
        }

        /// <summary>
        /// Copies an incoming ChainItem onto an already loaded row. For the text fields, the
        /// supplier and the unit, a null or empty incoming value keeps the stored value, and each
        /// ignore flag keeps it in every case. A null flag object means nothing is ignored.
        /// UpdateChainItemDescription and UpdateChainItemPrices each call SaveChanges, so every
        /// field change made before them is saved there. The alternate barcode and schedule changes
        /// made after them stay pending until the caller saves hk.
        /// </summary>
        public static void UpdateChainItem(artiklarregion exists, ChainItem chainItem, FENNENOREntities hk, IgnoreAttributeChainItemImport ignoreAttributeChainItemImport)
        {
            if (ignoreAttributeChainItemImport == null)
                ignoreAttributeChainItemImport = new IgnoreAttributeChainItemImport();
            EnumHelper.CreateMissingImportSource(hk);
            exists.artikelnr = chainItem.ItemNumber;
            // The chain department is written in every case, so ChainDepartment must be non-null;
            // a null StoreDepartment clears varugrupperbutikid.
            exists.varugrupperregionid = chainItem.ChainDepartment.Id;
            exists.varugrupperbutikid = chainItem.StoreDepartment?.Id;
            if (!ignoreAttributeChainItemImport.Supplier)
                exists.levid = chainItem.ChainSupplier != null
                    ? chainItem.ChainSupplier.Id
                    : exists.levid;

            if (!ignoreAttributeChainItemImport.Barcode)
                exists.streckkod = string.IsNullOrEmpty(chainItem.BarCode)
                    ? exists.streckkod
                    : chainItem.BarCode;
            if (!ignoreAttributeChainItemImport.CatalogNumber)
                exists.katalognr = string.IsNullOrEmpty(chainItem.CatalogNumber)
                    ? exists.katalognr
                    : chainItem.CatalogNumber;
            if (!ignoreAttributeChainItemImport.Unit)
                exists.enhet = chainItem.Unit != null
                    ? chainItem.Unit.Id
                    : exists.enhet;
            // These three fields are always overwritten: Deleted maps to 1 or 0, and a null
            // B24PricatId or ImportSource writes null.
            exists.borttagen = !chainItem.Deleted ? 0 : 1;
            exists.b24pricatid = chainItem.B24PricatId;
            exists.importkallaid = chainItem.ImportSource == null ? null : (int?) chainItem.ImportSource;
            if (!ignoreAttributeChainItemImport.Extra1)
                exists.frifalt1 = string.IsNullOrEmpty(chainItem.Extra1)
                    ? exists.frifalt1
                    : chainItem.Extra1;
            if (!ignoreAttributeChainItemImport.Extra2)
                exists.frifalt2 = string.IsNullOrEmpty(chainItem.Extra2)
                    ? exists.frifalt2
                    : chainItem.Extra2;
            if (!ignoreAttributeChainItemImport.Extra3)
                exists.frifalt3 = string.IsNullOrEmpty(chainItem.Extra3)
                    ? exists.frifalt3
                    : chainItem.Extra3;
            if (!ignoreAttributeChainItemImport.Extra4)
                exists.frifalt4 = string.IsNullOrEmpty(chainItem.Extra4)
                    ? exists.frifalt4
                    : chainItem.Extra4;
            if (!ignoreAttributeChainItemImport.Extra5)
                exists.frifalt5 = string.IsNullOrEmpty(chainItem.Extra5)
                    ? exists.frifalt5
                    : chainItem.Extra5;
            if (!ignoreAttributeChainItemImport.Extra6)
                exists.frifalt6 = string.IsNullOrEmpty(chainItem.Extra6)
                    ? exists.frifalt6
                    : chainItem.Extra6;
            if (!ignoreAttributeChainItemImport.Extra7)
                exists.frifalt7 = string.IsNullOrEmpty(chainItem.Extra7)
                    ? exists.frifalt7
                    : chainItem.Extra7;
            if (!ignoreAttributeChainItemImport.Extra8)
                exists.frifalt8 = string.IsNullOrEmpty(chainItem.Extra8)
                    ? exists.frifalt8
                    : chainItem.Extra8;
            if (!ignoreAttributeChainItemImport.Extra9)
                exists.frifalt9 = string.IsNullOrEmpty(chainItem.Extra9)
                    ? exists.frifalt9
                    : chainItem.Extra9;
            if (!ignoreAttributeChainItemImport.Extra10)
                exists.frifalt10 = string.IsNullOrEmpty(chainItem.Extra10)
                    ? exists.frifalt10
                    : chainItem.Extra10;
            if (!ignoreAttributeChainItemImport.Extra11)
                exists.frifalt11 = string.IsNullOrEmpty(chainItem.Extra11)
                    ? exists.frifalt11
                    : chainItem.Extra11;
            if (!ignoreAttributeChainItemImport.Extra12)
                exists.frifalt12 = string.IsNullOrEmpty(chainItem.Extra12)
                    ? exists.frifalt12
                    : chainItem.Extra12;

            // Barcodes are synced by set difference, and AddSchedules removes every schedule row
            // the article holds before adding the incoming ones.
            UpdateChainItemDescription(exists, chainItem, hk, ignoreAttributeChainItemImport);
            UpdateChainItemPrices(exists, chainItem, hk, ignoreAttributeChainItemImport);
            UpdateChainItemAlternateBarcodes(exists, chainItem, hk);
            AddSchedules(exists, chainItem, hk);
        }

        /// <summary>
        /// Looks the article up by exact item number and returns null when no row matches, so
        /// nothing is created here. With IgnoreExisting set, the stored row is returned unchanged.
        /// Otherwise the incoming ChainItem's schedules are replaced with a single entry for now
        /// and storeId. This change is made on the caller's object.
        /// </summary>
        public static artiklarregion UpdateChainItem(ChainItem chainItem, int storeId, FENNENOREntities hk, IgnoreAttributeChainItemImport ignoreAttributeChainItemImport)
        {
            var current =
                hk.artiklarregion.FirstOrDefault(x => x.artikelnr == chainItem.ItemNumber);
            if (current == null)
                return null;

            if (ignoreAttributeChainItemImport == null)
                ignoreAttributeChainItemImport = new IgnoreAttributeChainItemImport();

            if (ignoreAttributeChainItemImport.IgnoreExisting) return current;
            chainItem.ChainItemUpdateSchedules =
                new List<ChainItemUpdateSchedule>
                {
                    new ChainItemUpdateSchedule
                    {
                        UpdateTime = DateTime.UtcNow,
                        ItemId = chainItem.Id,
                        StoreId = storeId
                    }
                };

            // Unlike the overload above, these copy the incoming value even when it is null or
            // empty, so an empty barcode clears the stored one. The department here also has its
            // own ignore flag. Unit must be non-null whenever Unit is not ignored.
            if (!ignoreAttributeChainItemImport.Barcode)
                current.streckkod = chainItem.BarCode;
            if (!ignoreAttributeChainItemImport.Supplier)
                current.levid = chainItem.ChainSupplier?.Id;
            if (!ignoreAttributeChainItemImport.Department)
                current.varugrupperregionid = chainItem.ChainDepartment.Id;
            if (!ignoreAttributeChainItemImport.Unit)
                current.enhet = chainItem.Unit.Id;
            // importkallaid is set to the fixed value 1 here instead of being taken from
            // chainItem.ImportSource.
            current.importkallaid = 1;

            UpdateChainItemDescription(current, chainItem, hk, ignoreAttributeChainItemImport);
            UpdateChainItemPrices(current, chainItem, hk, ignoreAttributeChainItemImport);
            // UpdateSchedules only stages removals and additions; the SaveChanges below persists
            // them together with the field changes.
            UpdateSchedules(current, chainItem, hk, storeId);

            hk.SaveChanges();

            return current;

        }

        /// <summary>
        /// Upserts descriptions by region. A region with no stored row gets a new one even when
        /// Description is ignored; the flag only protects existing text. ChainItemDescriptions must
        /// be non-null or the foreach throws, and that failure is wrapped like any other. The
        /// SaveChanges call saves the whole context, not just the descriptions.
        /// </summary>
        private static void UpdateChainItemDescription(artiklarregion regionartikel, ChainItem chainItem, FENNENOREntities hk,
            IgnoreAttributeChainItemImport ignoreAttributeChainItemImport)
        {
            if (ignoreAttributeChainItemImport == null)
                ignoreAttributeChainItemImport = new IgnoreAttributeChainItemImport();
            try
            {
                foreach (var chainItemDescription in chainItem.ChainItemDescriptions)
                {
                    // Matches on the stored article's id as well as region, so an existing
                    // description for that region is updated rather than added again.
                    var desc =
                        regionartikel.varubeskrivningartiklarregion.Where(
                            b => b.artiklarregionid == regionartikel.id && b.regionid == chainItemDescription.RegionId)
                            .FirstOrDefault();

                    if (desc == null)
                    {
                        var nydesc = new varubeskrivningartiklarregion
                        {
                            artiklarregion = regionartikel,
                            varubeskrivning = chainItemDescription.Description,
                            regionid = chainItemDescription.RegionId
                        };
                        hk.varubeskrivningartiklarregion.Add(nydesc);
                    }
                    else if (!ignoreAttributeChainItemImport.Description)
                    {
                        desc.varubeskrivning =
                            chainItemDescription.Description;
                    }
                }

                hk.SaveChanges();
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                // Both catches wrap the failure and keep the original as InnerException, so
                // validation details stay reachable; the message marks the validation case apart
                // from other failures.
                throw new Exception("UpdateChainItemDescription DbEntityValidationException - Error when updating description.",ex);
            }
            catch (Exception e)
            {
                throw new Exception("UpdateChainItemDescription Exception - Error when updating description.", e);
            }
        }

        /// <summary>
        /// Upserts prices by region in the same way. New rows take both BuyPrice and Sellprice
        /// whatever the flags say. For an existing row, the BuyPrice and SellPrice flags each keep
        /// their stored value. Example: a stored row for region 2 with prices 10/20 and incoming
        /// 12/25 with BuyPrice ignored gives 10/25.
        /// </summary>
        private static void UpdateChainItemPrices(artiklarregion regionartikel, ChainItem chainItem, FENNENOREntities hk,
            IgnoreAttributeChainItemImport ignoreAttributeChainItemImport)
        {
            if (ignoreAttributeChainItemImport == null)
                ignoreAttributeChainItemImport = new IgnoreAttributeChainItemImport();

            try
            {
                foreach (var chainItemPrice in chainItem.ChainItemPrices)
                {
                    var price =
                        regionartikel.prislistaartiklarregion.Where(
                            p => p.artikarregionid == regionartikel.id && p.regionid == chainItemPrice.RegionId)
                            .FirstOrDefault();

                    if (price == null)
                    {
                        var newprice = new prislistaartiklarregion
                        {
                            artiklarregion = regionartikel,
                            regionid = chainItemPrice.RegionId,
                            inpris = chainItemPrice.BuyPrice,
                            utpris = chainItemPrice.Sellprice
                        };
                        hk.prislistaartiklarregion.Add(newprice);
                    }
                    else
                    {
                        if (!ignoreAttributeChainItemImport.BuyPrice)
                            price.inpris = chainItemPrice.BuyPrice;
                        if (!ignoreAttributeChainItemImport.SellPrice)
                            price.utpris = chainItemPrice.Sellprice;
                    }
                }

                hk.SaveChanges();
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                throw new Exception(
                    "UpdateChainItemPrices DbEntityValidationException - Error when updating price.",ex);
            }
            catch (Exception e)
            {
                throw new Exception("UpdateChainItemPrices Exception - Error when updating price.", e);
            }
        }

        /// <summary>
        /// Syncs alternate barcodes by value through set difference. Example: stored {A, B} and
        /// incoming {B, C} adds C and removes A. A null list leaves everything as is, and an empty
        /// list removes all stored barcodes. Duplicates in the incoming list are added once,
        /// because Except returns distinct values. Nothing is saved here.
        /// </summary>
        private static void UpdateChainItemAlternateBarcodes(artiklarregion regionartikel, ChainItem chainItem, FENNENOREntities hk)
        {
            // This is a query against the context, not a list. It runs again each time it is
            // enumerated below, so it reads saved rows and not rows added in this call.
            var currentBarcodes =
                hk.ArtikarRegionAlternativaStreckkoder.Where(s => s.ArtiklarRegionId == regionartikel.id);
            if (chainItem.AlternateBarcodes != null)
            {
                var currentBarcodesIncoming =
                    chainItem.AlternateBarcodes.Select(x => x.Barcode).ToList(); //Incoming alternate barcodes

                if (currentBarcodesIncoming.Any())
                {
                    // toAdd and toRemove are lazy; toAdd is evaluated in the first loop, before
                    // any removal is staged.
                    var toAdd = currentBarcodesIncoming.Except(currentBarcodes.Select(x => x.Streckkod));
                    var toRemove = currentBarcodes.Select(x => x.Streckkod)
                        .Except(currentBarcodesIncoming);

                    foreach (var add in toAdd)
                        regionartikel.ArtikarRegionAlternativaStreckkoder.Add(new ArtikarRegionAlternativaStreckkoder
                        {
                            artiklarregion = regionartikel,
                            Streckkod = add
                        });
                    // Removal goes through the DbSet, so those rows are marked deleted, while
                    // additions go through the navigation collection with the article as parent.
                    foreach (var remove in currentBarcodes.Where(x => toRemove.Contains(x.Streckkod)))
                        hk.ArtikarRegionAlternativaStreckkoder.Remove(remove);
                }
                else
                {
                    foreach (var barcode in currentBarcodes)
                        hk.ArtikarRegionAlternativaStreckkoder.Remove(barcode);
                }
            }
        }

        /// <summary>
        /// Builds a new article from the ChainItem and adds it to hk without saving, so the caller
        /// must call SaveChanges. A null Unit falls back to unit id 1, and null extra fields become
        /// empty strings. The row starts not deleted, with lagersaldo 0. ChainDepartment must be
        /// non-null.
        /// </summary>
        public static void AddChainItem(ChainItem chainItem, FENNENOREntities hk)
        {
            EnumHelper.CreateMissingImportSource(hk);
            var newItem = new artiklarregion
            {
                levid = chainItem.ChainSupplier?.Id,
                varugrupperregionid = chainItem.ChainDepartment.Id,
                varugrupperbutikid = chainItem.StoreDepartment?.Id,
                katalognr = chainItem.CatalogNumber,
                streckkod = chainItem.BarCode,
                enhet = chainItem.Unit == null ? 1 : chainItem.Unit.Id,
                artikelnr = chainItem.ItemNumber,
                borttagen = 0,
                lagersaldo = 0,
                b24pricatid = chainItem.B24PricatId,
                importkallaid = chainItem.ImportSource == null ? null : (int?) chainItem.ImportSource,
                frifalt1 = chainItem.Extra1 ?? "",
                frifalt2 = chainItem.Extra2 ?? "",
                frifalt3 = chainItem.Extra3 ?? "",
                frifalt4 = chainItem.Extra4 ?? "",
                frifalt5 = chainItem.Extra5 ?? "",
                frifalt6 = chainItem.Extra6 ?? "",
                frifalt7 = chainItem.Extra7 ?? "",
                frifalt8 = chainItem.Extra8 ?? "",
                frifalt9 = chainItem.Extra9 ?? "",
                frifalt10 = chainItem.Extra10 ?? "",
                frifalt11 = chainItem.Extra11 ?? "",
                frifalt12 = chainItem.Extra12 ?? ""
            };

            AddChainItemDescriptions(newItem, chainItem);
            AddChainItemPrices(newItem, chainItem);
            AddChainItemAlternateBarcodes(newItem, chainItem);
            // On a new entity the schedule collection is empty, so AddSchedules removes nothing
            // and only adds the incoming schedules, each with its own StoreId.
            AddSchedules(newItem, chainItem, hk);

            hk.artiklarregion.Add(newItem);
        }

        /// <summary>
        /// Creates its own context and saves twice. The first SaveChanges inserts the article so
        /// the database assigns newItem.id, which the schedule row below needs as artiklarregionid.
        /// Unlike the overload above, Unit must be non-null and importkallaid is fixed at 1. The
        /// incoming schedules are not used; instead one row is added for storeId, scheduled now.
        /// </summary>
        public static artiklarregion AddChainItem(ChainItem chainItem, int storeId)
        {
            var hk = new FENNENOREntities();
            var igAttr = IgnoreAttributeChainItemImportHelper.Get();

            var exists = hk.artiklarregion.FirstOrDefault(a => a.artikelnr == chainItem.ItemNumber);

            EnumHelper.CreateMissingImportSource(hk);

            var newItem = new artiklarregion
            {
                levid = chainItem.ChainSupplier?.Id,
                varugrupperregionid = chainItem.ChainDepartment.Id,
                varugrupperbutikid = chainItem.StoreDepartment?.Id,
                katalognr = chainItem.CatalogNumber,
                streckkod = chainItem.BarCode,
                enhet = chainItem.Unit.Id,
                artikelnr = chainItem.ItemNumber,
                borttagen = 0,
                lagersaldo = 0,
                b24pricatid = chainItem.B24PricatId,
                importkallaid = 1,
                frifalt1 = chainItem.Extra1 ?? "",
                frifalt2 = chainItem.Extra2 ?? "",
                frifalt3 = chainItem.Extra3 ?? "",
                frifalt4 = chainItem.Extra4 ?? "",
                frifalt5 = chainItem.Extra5 ?? "",
                frifalt6 = chainItem.Extra6 ?? "",
                frifalt7 = chainItem.Extra7 ?? "",
                frifalt8 = chainItem.Extra8 ?? "",
                frifalt9 = chainItem.Extra9 ?? "",
                frifalt10 = chainItem.Extra10 ?? "",
                frifalt11 = chainItem.Extra11 ?? "",
                frifalt12 = chainItem.Extra12 ?? ""
            };
            AddChainItemDescriptions(newItem, chainItem);
            AddChainItemPrices(newItem, chainItem);
            AddChainItemAlternateBarcodes(newItem, chainItem);

            hk.artiklarregion.Add(newItem);
            hk.SaveChanges();
            hk.artiklarregion_butikregister.Add(new artiklarregion_butikregister
                        {
                            artiklarregionid = newItem.id,
                            butikregisterid = storeId,
                            schemalagd = DateTime.UtcNow
                        });

            hk.SaveChanges();

            return newItem;
        }

        /// <summary>
        /// Marks an article as due now for a store. Every existing schedule row for that article
        /// and store gets the current UTC time and a cleared hamtad; if there is none, a new row is
        /// added. Uses its own context and saves at once.
        /// </summary>
        public static void UpdateSchedule(int chainItemId, int storeId)
        {
            var hk = new FENNENOREntities();
            var schedule =
                hk.artiklarregion_butikregister.Where(s => s.artiklarregionid == chainItemId && s.butikregisterid == storeId);
            if (schedule != null && schedule.Any())
            {
                foreach (var s in schedule)
                {
                    s.schemalagd = DateTime.UtcNow;
                    s.hamtad = null;
                }
            }
            else
            {
                hk.artiklarregion_butikregister.Add(new artiklarregion_butikregister
                {
                    artiklarregionid = chainItemId,
                    butikregisterid = storeId,
                    schemalagd = DateTime.UtcNow,
                    hamtad = null
                });
            }
            hk.SaveChanges();
        }

        /// <summary>
        /// Replaces this store's schedules for the article only. Rows for other stores are kept.
        /// Removal and the new rows both use artRegion.id.
        /// </summary>
        private static void UpdateSchedules(artiklarregion artRegion, ChainItem chainItem, FENNENOREntities hk, int storeId)
        {
            var currentSchedules =
                hk.artiklarregion_butikregister.Where(s => s.artiklarregionid == artRegion.id && s.butikregisterid == storeId);
            foreach (var s in currentSchedules)
                hk.artiklarregion_butikregister.Remove(s);


            // A null schedule list leaves the store with no schedule rows for this article after
            // the removal above.
            if (chainItem.ChainItemUpdateSchedules != null)
                foreach (var schedule in chainItem.ChainItemUpdateSchedules)
                    hk.artiklarregion_butikregister.Add(new artiklarregion_butikregister
                    {
                        artiklarregionid = artRegion.id,
                        butikregisterid = storeId,
                        schemalagd = schedule.UpdateTime,
                        hamtad = schedule.Fetched
                    });
        }

        /// <summary>
        /// Removes every schedule row the article currently holds, for all stores, then adds the
        /// incoming schedules through the navigation collection. The ids come from
        /// artRegion.artiklarregion_butikregister, so only rows loaded into that collection are
        /// removed. Nothing is saved here.
        /// </summary>
        private static void AddSchedules(artiklarregion artRegion, ChainItem chainItem, FENNENOREntities hk)
        {
            var idArray = artRegion.artiklarregion_butikregister.Select(x => x.id).ToArray();
            var currentSchedules =
                hk.artiklarregion_butikregister.Where(s => idArray.Contains(s.id));
            foreach (var s in currentSchedules)
                hk.artiklarregion_butikregister.Remove(s);


            if (chainItem.ChainItemUpdateSchedules != null)
                foreach (var schedule in chainItem.ChainItemUpdateSchedules)
                    artRegion.artiklarregion_butikregister.Add(new artiklarregion_butikregister
                    {
                        artiklarregion = artRegion,
                        butikregisterid = schedule.StoreId,
                        schemalagd = schedule.UpdateTime,
                        hamtad = schedule.Fetched
                    });
        }

        /// <summary>
        /// Clears the article's alternate barcode collection and refills it from chainItem; a null
        /// list leaves the collection empty. The list copy is taken first because removing from a
        /// collection while iterating it throws.
        /// </summary>
        private static void AddChainItemAlternateBarcodes(artiklarregion artRegion, ChainItem chainItem)
        {
            List<ArtikarRegionAlternativaStreckkoder> oldRow =
                artRegion.ArtikarRegionAlternativaStreckkoder.Select(barcodes => barcodes).ToList();
            foreach (var o in oldRow)
                artRegion.ArtikarRegionAlternativaStreckkoder.Remove(o);
            
            if (chainItem.AlternateBarcodes != null)
            {
                foreach (var barcodes in chainItem.AlternateBarcodes)
                    artRegion.ArtikarRegionAlternativaStreckkoder.Add(new ArtikarRegionAlternativaStreckkoder
                    {
                        Streckkod = barcodes.Barcode,
                    });
                
            }
        }

        /// <summary>
        /// Adds one description row per incoming description without checking for existing rows, so
        /// it suits new articles. ChainItemDescriptions must be non-null.
        /// </summary>
        private static void AddChainItemDescriptions(artiklarregion regionartikel, ChainItem chainItem)
        {
            foreach (var b in chainItem.ChainItemDescriptions)
                regionartikel.varubeskrivningartiklarregion.Add(new varubeskrivningartiklarregion
                {
                    varubeskrivning = b.Description,
                    regionid = b.RegionId
                });
        }

        /// <summary>
        /// Works like the description step but for prices; each row keeps the incoming BuyPrice and
        /// Sellprice as given.
        /// </summary>
        private static void AddChainItemPrices(artiklarregion regionartikel, ChainItem chainItem)
        {
            foreach (var p in chainItem.ChainItemPrices)
                regionartikel.prislistaartiklarregion.Add(new prislistaartiklarregion
                {
                    inpris = p.BuyPrice,
                    regionid = p.RegionId,
                    utpris = p.Sellprice
                });
        }

        /// <summary>
        /// Uses its own context and returns the full mapped item, with every region's rows, or null
        /// when no article has exactly that item number.
        /// </summary>
        public static ChainItem ChainItemExists(string itemNumber)
        {
            var hk = new FENNENOREntities();
            var queryAll = hk.artiklarregion.Where(item => item.artikelnr == itemNumber).FirstOrDefault();
            return queryAll == null ? null : GetChainItem(queryAll);
        }
    }
}
