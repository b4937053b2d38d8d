using System;
using System.Collections.Generic;
using System.Linq;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers.HelpClasses
{
    public static class SupplierHelper
    {
        /// <summary>
        /// Saves every supplier: new ones as they are added, the changes to found ones in one
        /// SaveChanges call at the end, whose failure is logged and rethrown. A null list saves
        /// nothing but still returns the success text.
        /// </summary>
        public static string SaveSuppliers(FENNENOREntities hk, IEnumerable<Supplier> suppliers)
        {
            if (suppliers != null)
            {
                foreach (var supplier in suppliers)
                {
                    SaveSupplier(hk, supplier);
                }
                try
                {
                    hk.SaveChanges();
                }
                catch (Exception ex)
                {
                    ErrorHelper.SaveExceptionToServer(ex, 0);
                    throw;
                }
            }
            return ("Suppliers synchronized.");
        }

        /// <summary>
        /// Upserts one supplier by the pair of its till number (OldID) and store ID and returns its
        /// id. Returns -1 for a null supplier, a negative OldID or a missing store ID. A new
        /// supplier is saved at once, so that its id exists; changes to a found one are written
        /// when the caller calls SaveChanges.
        /// </summary>
        public static int SaveSupplier(FENNENOREntities hk, Supplier supplier)
        {
            if (supplier != null)
            {
                if (supplier.OldID < 0) return -1;
                if (supplier.StoreID != null)
                {
                    leverantorerbutik newSupplier = hk.leverantorerbutik.Where(l => l.wellavexlopnr == supplier.OldID && l.butiksid == supplier.StoreID).FirstOrDefault();
                    if (newSupplier != null)
                    {
                        // Found by OldID and store ID, so rewriting these two keeps them the same.
                        newSupplier.wellavexlopnr = supplier.OldID;
                        // Null text fields are stored as empty strings. Currency and the order
                        // settings are copied as they are.
                        newSupplier.leverantorsnr = supplier.SupplierNo ?? "";
                        newSupplier.kundnr = supplier.CustomerNo ?? "";
                        newSupplier.orgnr = supplier.OrgNumber ?? "";
                        newSupplier.butiksid = supplier.StoreID;
                        newSupplier.namn = supplier.Name ?? "";
                        newSupplier.adress1 = supplier.Address1 ?? "";
                        newSupplier.adress2 = supplier.Address2 ?? "";
                        newSupplier.telefon = supplier.Phone ?? "";
                        newSupplier.fax = supplier.Fax ?? "";
                        newSupplier.epost = supplier.Email ?? "";
                        newSupplier.postnr = supplier.PostalCode ?? "";
                        newSupplier.ort = supplier.City ?? "";
                        newSupplier.kontakt = supplier.Contact ?? "";
                        newSupplier.notering = supplier.Note ?? "";
                        newSupplier.valuta = supplier.CurrencyId;
                        newSupplier.stoldskyddsreg = supplier.AntiTheftRegistration;
                        newSupplier.anvandbestpunkt = supplier.UseAutomaticOrder;
                        newSupplier.bestpunktsumma = supplier.StockBalanceBeforeAutomaticOrder;
                        return newSupplier.id;
                    }

                    leverantorerbutik newLeverantorerButik = new leverantorerbutik
                    {
                        wellavexlopnr = supplier.OldID,
                        leverantorsnr = supplier.SupplierNo ?? "",
                        kundnr = supplier.CustomerNo ?? "",
                        orgnr = supplier.OrgNumber ?? "",
                        butiksid = supplier.StoreID,
                        namn = supplier.Name ?? "",
                        adress1 = supplier.Address1 ?? "",
                        adress2 = supplier.Address2 ?? "",
                        telefon = supplier.Phone ?? "",
                        fax = supplier.Fax ?? "",
                        epost = supplier.Email ?? "",
                        postnr = supplier.PostalCode ?? "",
                        ort = supplier.City ?? "",
                        kontakt = supplier.Contact ?? "",
                        notering = supplier.Note ?? "",
                        valuta = supplier.CurrencyId,
                        stoldskyddsreg = supplier.AntiTheftRegistration,
                        anvandbestpunkt = supplier.UseAutomaticOrder,
                        bestpunktsumma = supplier.StockBalanceBeforeAutomaticOrder
                    };
                    hk.leverantorerbutik.Add(newLeverantorerButik);
                    hk.SaveChanges();

                    return newLeverantorerButik.id;
                }
            }
            return -1;
        }
    }
}
