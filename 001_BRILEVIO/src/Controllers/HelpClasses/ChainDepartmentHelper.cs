/*
 * Converts a chain-department entity (varugrupperregion), with its per-region names, VAT rows and
 * linked regions, into a ChainDepartment model, and writes such a model back as new or updated
 * entity rows. There are two read paths. GetChainDepartment copies every name and VAT row, while
 * GetChainDepartmentForStore keeps only the rows for the store's region. Both build fresh lists
 * through the private helpers. The write methods only add or modify entities on the hk context and
 * never save it. The stored flags forsaljning and vmb are ints that map to bools as 1 for true and
 * 0 for false.
 */
using System.Linq;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers.HelpClasses
{
    public class ChainDepartmentHelper
    {
        /// <summary>
        /// Sales and Vmb are true only when the stored value is exactly 1, so a stored 2 or -1
        /// reads as false. Names and VATs are copied for every region, and Regions lists every
        /// region linked to the department.
        /// </summary>
        public static ChainDepartment GetChainDepartment(varugrupperregion chainDepartment)
        {
            var department = new ChainDepartment()
                {
                    Account = chainDepartment.konto,
                    Id = chainDepartment.id,
                    IncomeAccount = chainDepartment.ikonto,
                    Sales = chainDepartment.forsaljning == 1,
                    SalesAccount = chainDepartment.fkonto,
                    SpcsAccount = chainDepartment.spcskonto,
                    Vmb = chainDepartment.vmb == 1,
                    ChainDepartmentNames = GetChainDepartmentNames(chainDepartment),
                    ChainDepartmentVats = GetChainDepartmentVats(chainDepartment),
                    Regions = GetChainDepartmentRegions(chainDepartment)
                };
            return department;
        }

        /// <summary>
        /// Scalar fields map exactly as in GetChainDepartment. Names and VATs are narrowed to the
        /// store's regionid, but Regions still holds every linked region and is not filtered by the
        /// store.
        /// </summary>
        public static ChainDepartment GetChainDepartmentForStore(varugrupperregion chainDepartment, butikregister butik)
        {
            var department = new ChainDepartment()
                {
                    Account = chainDepartment.konto,
                    Id = chainDepartment.id,
                    IncomeAccount = chainDepartment.ikonto,
                    Sales = chainDepartment.forsaljning == 1,
                    SalesAccount = chainDepartment.fkonto,
                    SpcsAccount = chainDepartment.spcskonto,
                    Vmb = chainDepartment.vmb == 1,
                    ChainDepartmentNames = GetChainDepartmentNamesForStore(chainDepartment, butik),
                    ChainDepartmentVats = GetChainDepartmentVatsForStore(chainDepartment, butik),
                    Regions = GetChainDepartmentRegions(chainDepartment)
                };
            return department;
        }

        /// <summary>
        /// Adds one model entry per name row, in the order the navigation collection enumerates
        /// them. A department without name rows gives an empty list.
        /// </summary>
        private static System.Collections.Generic.List<ChainDepartmentName> GetChainDepartmentNames(varugrupperregion chainDepartment)
        {
            var names = new System.Collections.Generic.List<ChainDepartmentName>();
            foreach (var departmentName in chainDepartment.BenamningVarugrupperRegion)
            {
                names.Add(new ChainDepartmentName
                    {
                        Id = departmentName.Id,
                        RegionId = departmentName.RegionId,
                        Name = departmentName.Benamning
                    });
            }
            return names;
        }

        private static System.Collections.Generic.List<ChainDepartmentName> GetChainDepartmentNamesForStore(varugrupperregion chainDepartment, butikregister butik)
        {
            var names = new System.Collections.Generic.List<ChainDepartmentName>();
            // Only the first name whose RegionId equals the store's regionid is kept. If the
            // department has two names for region 3 and the store is in region 3, the list holds
            // just the first. With no match, the list is empty rather than null.
            var name = chainDepartment.BenamningVarugrupperRegion.Where(n => n.RegionId == butik.regionid).FirstOrDefault();
            if (name != null)
            {
                names.Add(new ChainDepartmentName
                    {
                        Id = name.Id,
                        RegionId = name.RegionId,
                        Name = name.Benamning
                    });
            }
            return names;
        }

        /// <summary>
        /// Each VAT row carries its rate through the moms navigation property. Id, landid and moms1
        /// are copied into a new Vat object.
        /// </summary>
        private static System.Collections.Generic.List<ChainDepartmentVat> GetChainDepartmentVats(varugrupperregion chainDepartment)
        {
            var vats = new System.Collections.Generic.List<ChainDepartmentVat>();
            foreach (var vat in chainDepartment.varugrupperregionmoms)
            {
                vats.Add(new ChainDepartmentVat
                    {
                        Id = vat.id,
                        Vat = new Vat()
                            {
                                Id = vat.moms.id,
                                LandId = vat.moms.landid,
                                VatValue = vat.moms.moms1
                            },
                        RegionId = vat.RegionId
                    });
            }
            return vats;
        }

        private static System.Collections.Generic.List<ChainDepartmentVat> GetChainDepartmentVatsForStore(varugrupperregion chainDepartment, butikregister butik)
        {
            var vats = new System.Collections.Generic.List<ChainDepartmentVat>();
            // As with names, the first VAT row for the store's region wins, and the result holds
            // zero or one entry.
            var vat = chainDepartment.varugrupperregionmoms.Where(v => v.RegionId == butik.regionid).FirstOrDefault();
            if (vat != null)
            {
                vats.Add(new ChainDepartmentVat
                    {
                        Id = vat.id,
                        RegionId = vat.RegionId,
                        Vat = new Vat()
                            {
                                Id = vat.moms.id,
                                LandId = vat.moms.landid,
                                VatValue = vat.moms.moms1
                            },
                    });
            }
            return vats;
        }

        private static System.Collections.Generic.List<Region> GetChainDepartmentRegions(varugrupperregion chainDepartment)
        {
            var regions = new System.Collections.Generic.List<Region>();
            // Each linked region is mapped by RegionHelper.GetRegion, one model per entity.
            foreach (var region in chainDepartment.region) regions.Add(RegionHelper.GetRegion(region));
            return regions;
        }

        public static void CreateNewChainDepartment(FENNENOREntities hk, ChainDepartment chainDepartment)
        {
            // The model's Id is not copied, so the new row's id comes from the store when saved.
            var newChainDepartment = new varugrupperregion()
                {
                    ikonto = chainDepartment.IncomeAccount,
                    forsaljning = chainDepartment.Sales ? 1 : 0,
                    vmb = chainDepartment.Vmb ? 1 : 0,
                    konto = chainDepartment.Account,
                    spcskonto = chainDepartment.SpcsAccount,
                    fkonto = chainDepartment.SalesAccount
                };
            hk.varugrupperregion.Add(newChainDepartment);
            // Child name rows point to the new department through the navigation property, not an
            // id, so they are tied to it before it has a key.
            foreach (var departmentName in chainDepartment.ChainDepartmentNames)
            {
                var name = new BenamningVarugrupperRegion()
                    {
                        RegionId =  departmentName.RegionId,
                        Benamning = departmentName.Name,
                        varugrupperregion = newChainDepartment
                    };
                hk.BenamningVarugrupperRegion.Add(name);
            }
            foreach (var vat in chainDepartment.ChainDepartmentVats)
            {
                var vatD = new varugrupperregionmoms
                    {
                        varugrupperregion = newChainDepartment,
                        momsid = vat.Vat.Id,
                        RegionId = vat.RegionId
                    };
                hk.varugrupperregionmoms.Add(vatD);
            }
            // Each model region is matched by id against hk.region, and the first match is
            // attached to the new department's region collection.
            foreach (var departmentRegion in chainDepartment.Regions) newChainDepartment.region.Add(hk.region.Where(x => x.id == departmentRegion.Id).FirstOrDefault());
        }

        /// <summary>
        /// Scalar fields are overwritten, but names and VAT rows are only ever added. A region that
        /// already has a name or VAT row keeps its stored text or momsid even when the model
        /// differs, and rows missing from the model are not removed.
        /// </summary>
        public static void UpdateChainDepartment(FENNENOREntities hk, varugrupperregion exists, ChainDepartment chainDepartment)
        {
            exists.fkonto = chainDepartment.SalesAccount;
            exists.forsaljning = chainDepartment.Sales ? 1 : 0;
            exists.ikonto = chainDepartment.IncomeAccount;
            exists.konto = chainDepartment.Account;
            exists.spcskonto = chainDepartment.SpcsAccount;
            exists.vmb = chainDepartment.Vmb ? 1 : 0;
            // Collects the region ids of names added in this call, and only these get region links
            // below. For example, suppose the model has names for regions 1 and 2 and region 1
            // already has one. Then cNames is [2], and only region 2 is linked. The model's
            // Regions list is not read here.
            var cNames = new System.Collections.Generic.List<int>();
            // Existence is checked with a query per model name, matching the name's RegionId and
            // this department's id.
            foreach (var departmentName in chainDepartment.ChainDepartmentNames.Where(departmentName => hk.BenamningVarugrupperRegion.
                                                                                                             Where(b => b.RegionId == departmentName.RegionId &&
                                                                                                                        b.VarugruppRegionId == exists.id).FirstOrDefault() ==
                                                                                                         null))
            {
                cNames.Add(departmentName.RegionId);
                var name =
                    new BenamningVarugrupperRegion
                        {
                            RegionId = departmentName.RegionId,
                            Benamning = departmentName.Name,
                            varugrupperregion = exists
                        };
                hk.BenamningVarugrupperRegion.Add(name);
            }
            // VAT rows are added only for regions with no existing VAT row for this department,
            // using the same per-item query pattern as names.
            foreach (var vat in chainDepartment.ChainDepartmentVats.Where(vat => hk.varugrupperregionmoms.Where(m => m.RegionId == vat.RegionId &&
                                                                                                                     m.varugruppregionid == exists.id).FirstOrDefault() ==
                                                                                 null))
            {
                var vatD = new varugrupperregionmoms
                    {
                        varugrupperregion = exists,
                        momsid = vat.Vat.Id,
                        RegionId = vat.RegionId
                    };
                hk.varugrupperregionmoms.Add(vatD);
            }
            // Links each region that received a new name, looked up by id with the first match
            // taken.
            foreach (var departmentRegion in cNames)
            {
                exists.region.Add(hk.region.Where(x => x.id == departmentRegion).FirstOrDefault());
            }
        }

    }
}
