/*
 * Exposes store departments, the varugrupperbutik rows of a store, over an authorized Web API:
 * listing them, reading them and writing them in bulk. The read actions open a FENNENOREntities
 * context, filter varugrupperbutik by store, and project each row with its name rows
 * (benamningvarugrupperbutik), VAT rows (varugrupperbutikmoms) and flags into StoreDepartment or
 * LinkedUnlinkedDepartments models. A row counts as linked when varugrupperregionid is set and as
 * unlinked when it is null; GetByChainDepartmentId reads the stores tied to one
 * varugrupperregionid. Post does the reverse: it matches each posted department by store and
 * GroupId, then updates or creates it, keeping only the first posted name and the first posted VAT
 * entry. Every action uses its own context, disposed before the response is returned.
 */
using BRILEVIO.Controllers.HelpClasses;
using BRILEVIO.Entities;
using BRILEVIO.Enums;
using BRILEVIO.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace BRILEVIO.Controllers
{
    public class StoreDepartmentsController : ApiController
    {
        // Used to get list of Unlinked StoreDepartmentsfor the stores the user has rights to.
        [Authorize]
        public HttpResponseMessage PostUnlinked(UserRightsPost userRightsPost)
        {
            // Filled inside the using block so that no query runs after the context is disposed.
            var result = new List<LinkedUnlinkedDepartments>();
            using (var db = new FENNENOREntities())
            {
                // Keeps only rows with no varugrupperregionid whose kundid is in the caller's
                // StoreRights. Rows are sorted by their first name row, then by store short name;
                // a department with no name row sorts on a null name.
                var list = from v in db.varugrupperbutik.Where(v => v.varugrupperregionid == null && userRightsPost.StoreRights.Contains(v.kundid)).OrderBy(v => v.benamningvarugrupperbutik.FirstOrDefault()
                                   .benamning).ThenBy(v => v.butikregister
                                   .kortnamn)
                           select new
                           {
                               // The whole name collection is projected so the loop below can tell
                               // "no names" apart from "first name".
                               v.benamningvarugrupperbutik,
                               v.id,
                               v.butikregister.kortnamn
                           };

                // Any() sends its own query, and the foreach below runs the projection again.
                if (list.Any())
                {
                    foreach (var d in list)
                    {   
                        // A department with no name rows gets the fixed placeholder text instead
                        // of a null name.
                        result.Add(new LinkedUnlinkedDepartments()
                        {
                            StoreDepartmentId = d.id,
                            StoreDepartmentName = d.benamningvarugrupperbutik.Count == 0 ? "(Inget namn)" : d.benamningvarugrupperbutik.FirstOrDefault().benamning,
                            StoreName = d.kortnamn
                        });
                    }
                }
            }
            // StoreName comes from butikregister.kortnamn, so each entry carries the store it
            // belongs to.
            return Request.CreateResponse(HttpStatusCode.OK, result);

        }

        // Used to get list of Linked StoreDepartments for the stores the user has rights to.
        [Authorize]
        public HttpResponseMessage PostLinked(UserRightsPost userRightsPost)
        {
            var result = new List<LinkedUnlinkedDepartments>();
            using (var db = new FENNENOREntities())
            {
                // Only rows that have a varugrupperregionid are included, so the varugrupperregion
                // navigation read in the projection is expected to exist.
                var list = from v in db.varugrupperbutik.Where(v => v.varugrupperregionid != null && userRightsPost.StoreRights.Contains(v.kundid)).OrderBy(v => v.benamningvarugrupperbutik.FirstOrDefault()
                                   .benamning).ThenBy(v => v.butikregister
                                   .kortnamn)
                           select new
                           {
                               // Both name collections, the store's and the region's, are
                               // projected whole so the empty check can be done per entry.
                               v.benamningvarugrupperbutik,
                               v.id,
                               v.butikregister.kortnamn,
                               v.varugrupperregion.BenamningVarugrupperRegion
                           };

                // This existence check is a separate round trip; an empty result still returns 200
                // with an empty list.
                if (list.Any())
                {
                    foreach (var d in list)
                    {
                        // The two names fall back independently. A department may show its own
                        // name beside the placeholder for a region with no name rows, or the
                        // reverse.
                        result.Add(new LinkedUnlinkedDepartments()
                        {
                            StoreDepartmentId = d.id,
                            StoreDepartmentName = d.benamningvarugrupperbutik.Count == 0 ? "(Inget namn)" : d.benamningvarugrupperbutik.FirstOrDefault().benamning,
                            ChainDepartmentName = d.BenamningVarugrupperRegion.Count == 0 ? "(Inget namn)" : d.BenamningVarugrupperRegion.FirstOrDefault().Benamning,
                            StoreName = d.kortnamn
                        });
                    }
                }   
            }
            // The list keeps the query's order: first department name, then store short name.
            return Request.CreateResponse(HttpStatusCode.OK, result);

        }

        // Used to get the StoreDepartments of a store.
        [Authorize]
        public HttpResponseMessage Get(int storeid)
        {
            var retList = new List<StoreDepartment>();
            using (FENNENOREntities db = new FENNENOREntities())
            {
                // Filters only on kundid, so every department of the store is returned whether
                // linked or not.
                var varugrupperbutik = db.varugrupperbutik.Where(d => d.kundid == storeid);
                if (varugrupperbutik.Any())
                {
                    // Navigation collections are read inside the loop while the context is still
                    // open; moving the loop after the using block would break those reads.
                    foreach (var dept in varugrupperbutik)
                    {
                        StoreDepartment retData = new StoreDepartment
                            {
                                StoreId = dept.kundid,
                                Id = dept.id,
                                IncomeAccount = dept.ikonto,
                                GroupId = dept.gruppid
                            };
                        // When there are no VAT rows StoreDepartmentVats is never assigned and
                        // keeps the model's default value.
                        if (dept.varugrupperbutikmoms.Any())
                        {
                            retData.StoreDepartmentVats = new List<StoreDepartmentVat>();
                            foreach (var moms in dept.varugrupperbutikmoms)
                            {
                                // Each VAT entry carries the id of its link row plus the
                                // referenced moms row's id, country and value (moms1).
                                StoreDepartmentVat vats = new StoreDepartmentVat
                                    {
                                        Id = moms.id,
                                        Vat = new Vat
                                            {
                                                Id = moms.moms.id,
                                                LandId = moms.moms.landid,
                                                VatValue = moms.moms.moms1
                                            }
                                    };
                                retData.StoreDepartmentVats.Add(vats);
                            }
                        }
                        // Account is assigned after the VAT block, but assignment order does not
                        // affect the result.
                        retData.Account = dept.konto;
                        // An empty name collection is sent as null rather than as an empty list,
                        // so clients must check for null.
                        if (dept.benamningvarugrupperbutik.Any())
                        {
                            List<StoreDepartmentName> names = new List<StoreDepartmentName>();
                            foreach (benamningvarugrupperbutik benamning in dept.benamningvarugrupperbutik)
                            {
                                StoreDepartmentName name = new StoreDepartmentName
                                    {
                                        Id = benamning.id,
                                        LandId = benamning.land,
                                        Name = benamning.benamning
                                    };
                                names.Add(name);
                            }
                            retData.StoreDepartmentNames = names;
                        }
                        else
                        {
                            retData.StoreDepartmentNames = null;
                        }
                        // Only the stored value 1 maps to true; 0 and any other integer become
                        // false. Post writes 1 or 0 back.
                        if (dept.forsaljning == 1)
                        {
                            retData.Sales = true;
                        }
                        else
                        {
                            retData.Sales = false;
                        }
                        retData.SalesAccount = dept.fkonto;
                        retData.SpcsAccount = dept.spcskonto;
                        // Uses the same 1-means-true rule as Sales for vmb.
                        if (dept.vmb == 1)
                        {
                            retData.Vmb = true;
                        }
                        else
                        {
                            retData.Vmb = false;
                        }
                        // Rows are added in whatever order the database returns them, since this
                        // query has no OrderBy.
                        retList.Add(retData);
                    }
                    return Request.CreateResponse(HttpStatusCode.OK, retList);
                }
                else
                {
                    // string.Format gets no arguments here, so the text is returned unchanged.
                    var message = string.Format("No StoreDepartments exists in database.");
                    var errorMessage = new HttpError(message);
                    return Request.CreateResponse(HttpStatusCode.NotFound, errorMessage);
                }
            }
        }

        // Used to get a single StoreDepartment of a store.
        [Authorize]
        public HttpResponseMessage Get(int storeid, int departmentid)
        {
            using (FENNENOREntities db = new FENNENOREntities())
            {
                // Both ids must match, so a department id that belongs to another store gives 404,
                // as an unknown id does.
                var varugrupperbutik = db.varugrupperbutik.Where(de => de.id == departmentid && de.kundid == storeid).FirstOrDefault();
                if (varugrupperbutik != null)
                {
                    StoreDepartment retData = new StoreDepartment
                    {
                        StoreId = varugrupperbutik.kundid,
                        Id = varugrupperbutik.id,
                        IncomeAccount = varugrupperbutik.ikonto,
                        GroupId = varugrupperbutik.gruppid
                    };
                    // As in the list version, StoreDepartmentVats stays unassigned when the
                    // department has no VAT rows.
                    if (varugrupperbutik.varugrupperbutikmoms.Any())
                    {
                        retData.StoreDepartmentVats = new List<StoreDepartmentVat>();
                        foreach (var moms in varugrupperbutik.varugrupperbutikmoms)
                        {
                            StoreDepartmentVat vats = new StoreDepartmentVat
                            {
                                Id = moms.id,
                                Vat = new Vat
                                {
                                    Id = moms.moms.id,
                                    LandId = moms.moms.landid,
                                    VatValue = moms.moms.moms1
                                }
                            };
                            retData.StoreDepartmentVats.Add(vats);
                        }
                    }
                    retData.Account = varugrupperbutik.konto;
                    // No name rows gives a null StoreDepartmentNames, not an empty list.
                    if (varugrupperbutik.benamningvarugrupperbutik.Any())
                    {
                        List<StoreDepartmentName> names = new List<StoreDepartmentName>();
                        foreach (benamningvarugrupperbutik benamning in varugrupperbutik.benamningvarugrupperbutik)
                        {
                            StoreDepartmentName name = new StoreDepartmentName
                            {
                                Id = benamning.id,
                                LandId = benamning.land,
                                Name = benamning.benamning
                            };
                            names.Add(name);
                        }
                        retData.StoreDepartmentNames = names;
                    }
                    else
                    {
                        retData.StoreDepartmentNames = null;
                    }
                    // Integer flags are turned into booleans with the rule Post uses in reverse: 1
                    // is true, anything else is false.
                    if (varugrupperbutik.forsaljning == 1)
                    {
                        retData.Sales = true;
                    }
                    else
                    {
                        retData.Sales = false;
                    }
                    retData.SalesAccount = varugrupperbutik.fkonto;
                    retData.SpcsAccount = varugrupperbutik.spcskonto;
                    if (varugrupperbutik.vmb == 1)
                    {
                        retData.Vmb = true;
                    }
                    else
                    {
                        retData.Vmb = false;
                    }
                    return Request.CreateResponse(HttpStatusCode.OK, retData);
                }
                else
                {
                    // The message names only departmentid, even though storeid is part of the
                    // lookup.
                    var message = string.Format("StoreDepartment with id = {0} not found", departmentid);
                    var errorMessage = new HttpError(message);
                    return Request.CreateResponse(HttpStatusCode.NotFound, errorMessage);
                }
            }
        }

        // Used to add StoreDepartments, or overwrite those with the same GroupId in the same store.
        [Authorize]
        public HttpResponseMessage Post(IEnumerable<StoreDepartment> departments)
        {
            // Holds the StoreId of the department currently being processed so the catch block can
            // log against it; it stays 0 if the failure comes before the first department.
            var storeId = 0;
            var retData = "";
            // Incremented once per posted department, so overwritten plus created equals the
            // number of departments handled before any exception.
            var overwritten = 0;
            var created = 0;
            try
            {
                using (FENNENOREntities db = new FENNENOREntities())     // Initialize new context
                {
                    foreach (StoreDepartment department in departments)  // Loop through List with StoreDepartment
                    {
                        // A local copy captured by the query lambda below, so each iteration
                        // filters on its own department.
                        StoreDepartment dept = department;
                        storeId = dept.StoreId;
                        // Matches on GroupId within the store reached through butikregister.id.
                        // For example, posting GroupIds 5 and 7 for store 3 when only 5 exists
                        // gives "1 overwritten, 1 created".
                        var exists = db.varugrupperbutik.Where
                            (d => d.gruppid == dept.GroupId && d.butikregister.id == dept.StoreId).FirstOrDefault();    // For each StoreDepartment, check if it already exists in DB
                        if (exists != null)      // If StoreDepartment already exists
                        {
                            exists.fkonto = dept.SalesAccount;
                            exists.forsaljning = dept.Sales ? 1 : 0;
                            exists.ikonto = dept.IncomeAccount;
                            exists.konto = dept.Account;
                            exists.spcskonto = dept.SpcsAccount;
                            // Rewriting kundid and gruppid sets them to the values that were just
                            // matched on, so the row stays under the same key.
                            exists.kundid = dept.StoreId;
                            exists.vmb = dept.Vmb ? 1 : 0;
                            exists.gruppid = dept.GroupId;
                            // Only the first posted name is used and any later entries are
                            // ignored; a null or empty list gives null, and the existing names are
                            // left alone.
                            StoreDepartmentName sdn = (dept.StoreDepartmentNames ?? new List<StoreDepartmentName>()).Select(lid => lid).FirstOrDefault();
                            // Looks for an existing name row for this department in the same
                            // country (land). If one exists it is renamed; otherwise a new one is
                            // added.
                            var deptName = sdn == null ? null : db.benamningvarugrupperbutik.Where(dn => dn.varugrupperkundid == exists.id && dn.land == sdn.LandId).FirstOrDefault();    // Check if the name exists
                            if (deptName != null)
                            {
                                deptName.benamning = sdn.Name;
                                // Renaming saves at once, whereas a newly added name is saved by
                                // the SaveChanges after the VAT block.
                                db.SaveChanges();
                            }
                            else if (sdn != null)
                            {
                                // Linked through the navigation property, so the name row is tied
                                // to the tracked department row without setting its key column.
                                benamningvarugrupperbutik newDeptName = new benamningvarugrupperbutik
                                {
                                    varugrupperbutik = exists,
                                    benamning = sdn.Name,
                                    land = sdn.LandId
                                };
                                db.benamningvarugrupperbutik.Add(newDeptName);
                            }

                            // Only the first VAT row of the department is looked at, and it is
                            // reused when present, so a department keeps at most the one row this
                            // method updates.
                            varugrupperbutikmoms vats = db.varugrupperbutikmoms.Where(v => v.varugruppkunderid == exists.id).FirstOrDefault();  // Check if StoreDepartmentVat exists for StoreDepartment
                            StoreDepartmentVat momset = (department.StoreDepartmentVats ?? new List<StoreDepartmentVat>()).Select(lid => lid).FirstOrDefault();
                            // Recorded before vats is possibly replaced below, so that only a
                            // newly built row is added to the set.
                            bool newVats = vats == null;
                            // When no VAT entry is posted, the existing VAT row is left unchanged.
                            if (momset != null)    // If a StoreDepartmentVat is posted
                            {
                                // Either updates the existing VAT row in place or builds a new one
                                // tied to this department.
                                vats = vats ?? new varugrupperbutikmoms { varugrupperbutik = exists };
                                // Maps country and VAT value to a moms id. For example, Sweden
                                // with VatValue 1.12m selects Sweden12, and any Swedish value that
                                // is not listed falls to Sweden0. Decimal equality is exact, so
                                // 1.120m also matches, but 1.1201m does not.
                                if (momset.Vat.LandId == (int)CountryEnum.Sweden)
                                {
                                    if (momset.Vat.VatValue == 1.25m)
                                    {
                                        vats.momsid = (int)VatEnum.Sweden25;
                                    }
                                    else if (momset.Vat.VatValue == 1.12m)
                                    {
                                        vats.momsid = (int)VatEnum.Sweden12;
                                    }
                                    else if (momset.Vat.VatValue == 1.06m)
                                    {
                                        vats.momsid = (int)VatEnum.Sweden6;
                                    }
                                    else
                                    {
                                        vats.momsid = (int)VatEnum.Sweden0;
                                    }
                                }
                                else if (momset.Vat.LandId == (int)CountryEnum.Norway)
                                {
                                    if (momset.Vat.VatValue == 1.25m)
                                    {
                                        vats.momsid = (int)VatEnum.Norway25;
                                    }
                                    else if (momset.Vat.VatValue == 1.14m)
                                    {
                                        vats.momsid = (int)VatEnum.Norway14;
                                    }
                                    else if (momset.Vat.VatValue == 1.08m)
                                    {
                                        vats.momsid = (int)VatEnum.Norway8;
                                    }
                                    else
                                    {
                                        vats.momsid = (int)VatEnum.Nowray0;
                                    }
                                }
                                else if (momset.Vat.LandId == (int)CountryEnum.Denmark)
                                {
                                    if (momset.Vat.VatValue == 1.25m)
                                    {
                                        vats.momsid = (int)VatEnum.Denmark25;
                                    }
                                    else
                                    {
                                        vats.momsid = (int)VatEnum.Denmark0;
                                    }
                                }
                                else if (momset.Vat.LandId == (int)CountryEnum.Finland)
                                {
                                    if (momset.Vat.VatValue == 1.24m)
                                    {
                                        vats.momsid = (int)VatEnum.Finland24;
                                    }
                                    else if (momset.Vat.VatValue == 1.14m)
                                    {
                                        vats.momsid = (int)VatEnum.Finland14;
                                    }
                                    else
                                    {
                                        vats.momsid = (int)VatEnum.Finland10;
                                    }
                                }
                                // A country outside the four listed leaves momsid unchanged: the
                                // old id for an existing row, the default for a new one. The row
                                // is still saved.
                                if (newVats) db.varugrupperbutikmoms.Add(vats);    // Add the StoreDepartmentVat to the DB
                                db.SaveChanges();
                            }
                            // Saves the department fields and any name row added above. Each
                            // department is committed on its own, so departments processed before
                            // an exception remain saved.
                            db.SaveChanges();
                            overwritten++;
                        }
                        else
                        {
                            // A new department starts with the posted values; flags are stored as
                            // 1 or 0, and there is no varugrupperregionid, so it appears as
                            // unlinked.
                            var varugrupp = new varugrupperbutik
                            {
                                fkonto = dept.SalesAccount,
                                forsaljning = dept.Sales ? 1 : 0,
                                ikonto = dept.IncomeAccount,
                                gruppid = dept.GroupId,
                                konto = dept.Account,
                                spcskonto = dept.SpcsAccount,
                                kundid = dept.StoreId,
                                vmb = dept.Vmb ? 1 : 0
                            };
                            db.varugrupperbutik.Add(varugrupp);
                            // Saved before the name row is built, because that row refers to the
                            // department through varugrupp.id rather than through the navigation
                            // property.
                            db.SaveChanges();
                            // As in the update path, only the first posted name is stored.
                            StoreDepartmentName sdn = (dept.StoreDepartmentNames ?? new List<StoreDepartmentName>()).Select(lid => lid).FirstOrDefault();
                            if (sdn != null)
                            {
                                var deptName = new benamningvarugrupperbutik
                                {
                                    benamning = sdn.Name,
                                    land = sdn.LandId,
                                    varugrupperkundid = varugrupp.id
                                };
                                db.benamningvarugrupperbutik.Add(deptName);
                            }
                            db.SaveChanges();
                            // Queries for a VAT row of the department that was just created. The
                            // block below runs only if none is found and the request includes at
                            // least one VAT entry.
                            varugrupperbutikmoms vats = db.varugrupperbutikmoms.Where(v => v.varugruppkunderid == varugrupp.id).FirstOrDefault();  // Check if StoreDepartmentVat exists for StoreDepartment
                            if (vats == null && dept.StoreDepartmentVats != null && dept.StoreDepartmentVats.Any())    // If the StoreDepartmentVat does not exist and one is posted
                            {
                                // Indexes the posted list directly, so only its first entry is
                                // used.
                                StoreDepartmentVat momset = dept.StoreDepartmentVats[0]; // Get the StoreDepartmentVat
                                vats = new varugrupperbutikmoms { varugrupperbutik = varugrupp };
                                // Uses the same country and value mapping as the update path,
                                // including the Finland10 fallback and an unchanged momsid for
                                // unlisted countries.
                                if (momset.Vat.LandId == (int)CountryEnum.Sweden)
                                {
                                    if (momset.Vat.VatValue == 1.25m)
                                    {
                                        vats.momsid = (int)VatEnum.Sweden25;
                                    }
                                    else if (momset.Vat.VatValue == 1.12m)
                                    {
                                        vats.momsid = (int)VatEnum.Sweden12;
                                    }
                                    else if (momset.Vat.VatValue == 1.06m)
                                    {
                                        vats.momsid = (int)VatEnum.Sweden6;
                                    }
                                    else
                                    {
                                        vats.momsid = (int)VatEnum.Sweden0;
                                    }
                                }
                                else if (momset.Vat.LandId == (int)CountryEnum.Norway)
                                {
                                    if (momset.Vat.VatValue == 1.25m)
                                    {
                                        vats.momsid = (int)VatEnum.Norway25;
                                    }
                                    else if (momset.Vat.VatValue == 1.14m)
                                    {
                                        vats.momsid = (int)VatEnum.Norway14;
                                    }
                                    else if (momset.Vat.VatValue == 1.08m)
                                    {
                                        vats.momsid = (int)VatEnum.Norway8;
                                    }
                                    else
                                    {
                                        vats.momsid = (int)VatEnum.Nowray0;
                                    }
                                }
                                else if (momset.Vat.LandId == (int)CountryEnum.Denmark)
                                {
                                    if (momset.Vat.VatValue == 1.25m)
                                    {
                                        vats.momsid = (int)VatEnum.Denmark25;
                                    }
                                    else
                                    {
                                        vats.momsid = (int)VatEnum.Denmark0;
                                    }
                                }
                                else if (momset.Vat.LandId == (int)CountryEnum.Finland)
                                {
                                    if (momset.Vat.VatValue == 1.24m)
                                    {
                                        vats.momsid = (int)VatEnum.Finland24;
                                    }
                                    else if (momset.Vat.VatValue == 1.14m)
                                    {
                                        vats.momsid = (int)VatEnum.Finland14;
                                    }
                                    else
                                    {
                                        vats.momsid = (int)VatEnum.Finland10;
                                    }
                                }
                                // Always added, because this branch only runs when the department
                                // had no VAT row.
                                db.varugrupperbutikmoms.Add(vats);    // Add the StoreDepartmentVat to the DB
                                db.SaveChanges();   
                            }
                            db.SaveChanges();
                            created++;
                        }
                    }
                }
                // The format string is built by concatenation, so any braces in it would be read
                // as format items; it produces, for example, "StoreDepartments syncronized, 1
                // overwritten, 1 created.".
                retData += string.Format("StoreDepartments syncronized, " + overwritten + " overwritten, " + created + " created.");
                return Request.CreateResponse(HttpStatusCode.OK, retData);
            }
            catch (Exception e)
            {
                // Logs against the StoreId of the department being processed when the exception
                // occurred, or 0 if none was reached.
                ErrorHelper.SaveExceptionToServer(e, storeId);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(e));
            }
        }

        /// <summary>
        /// Returns one department per distinct name among the given stores' departments linked to
        /// chain department id; only Id and a single name are filled in.
        /// </summary>
        [Authorize]
        [HttpPost]
        public HttpResponseMessage GetByChainDepartmentId(int id, List<int> storeIds)
        {
            // A missing storeIds body becomes an empty list, so Contains matches nothing and the
            // result is an empty 200 response.
            storeIds = storeIds ?? new List<int>();
            using (FENNENOREntities db = new FENNENOREntities())
            {
                // Name rows are loaded together with the departments because only the first name
                // is read for each row.
                var list = db.varugrupperbutik.Include(x => x.benamningvarugrupperbutik).Where(d => d.varugrupperregionid == id && storeIds.Contains(d.kundid));

                var retData = new List<StoreDepartment>();

                if (list.Any())
                {
                    foreach (var d in list)
                    {
                        // Built with only Name set; its Id and LandId keep their defaults.
                        var departmentName = new StoreDepartmentName();

                        // The first name row is used whatever its country, so which language ends
                        // up in the result depends on row order.
                        if (d.benamningvarugrupperbutik.Any())
                        {
                            departmentName.Name = d.benamningvarugrupperbutik.First().benamning;
                        }
                        else
                        {
                            departmentName.Name = "Inget namn";
                        }

                        // Each entry added below holds exactly one name, so First() cannot fail.
                        // The first department seen with a given name wins, and later departments
                        // with the same name are skipped; for example, two stores that both name
                        // the department the same way produce one entry with the first store's
                        // department id.
                        if (retData.All(x => x.StoreDepartmentNames.First().Name != departmentName.Name))
                        {
                            retData.Add(new StoreDepartment
                            {
                                Id = d.id,
                                StoreDepartmentNames = new List<StoreDepartmentName>
                            {
                                departmentName
                            }
                            });
                        }
                    }
                }

                // Entries follow the query order, which has no OrderBy.
                return Request.CreateResponse(HttpStatusCode.OK, retData);
            }
        }
    }
}
