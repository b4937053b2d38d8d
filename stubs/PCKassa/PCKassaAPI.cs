// STAND-IN: the POS program's API (PCKassaAPI), not part of this code base; see the class below.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;

namespace PCKassaAPI
{
    /// <summary>
    /// Stand-in for the POS program's API: the members the till service calls, reading and
    /// writing the POS database named in the install folder's chaplin.ini.
    /// </summary>
    public class PCKassaAPI
    {
        private static readonly CultureInfo Sv = CultureInfo.GetCultureInfo("sv-SE");
        private readonly string _connectionString;

        public PCKassaAPI(string path) : this(path, DbConnectionType.CLIENT) { }

        public PCKassaAPI(string path, DbConnectionType connectionType)
        {
            string ini = Path.Combine(path, "chaplin.ini");
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var line in File.ReadAllLines(ini))
            {
                int eq = line.IndexOf('=');
                if (eq > 0 && !line.TrimStart().StartsWith(";"))
                    values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            string server, catalog, user, password;
            values.TryGetValue("Server", out server);
            values.TryGetValue("Databas", out catalog);
            values.TryGetValue("Anvandare", out user);
            values.TryGetValue("Losenord", out password);
            _connectionString = "Data Source=" + server + ";Initial Catalog=" + catalog + ";User ID=" + user + ";Password=" + password;
        }

        #region Connection and licence

        private SqlConnection Open()
        {
            var c = new SqlConnection(_connectionString);
            c.Open();
            return c;
        }

        private List<Dictionary<string, object>> Query(string sql, params object[] nameValues)
        {
            var rows = new List<Dictionary<string, object>>();
            using (var c = Open())
            using (var cmd = new SqlCommand(sql, c))
            {
                AddParameters(cmd, nameValues);
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        for (int i = 0; i < r.FieldCount; i++)
                            if (!row.ContainsKey(r.GetName(i)))
                                row[r.GetName(i)] = r.IsDBNull(i) ? null : r.GetValue(i);
                        rows.Add(row);
                    }
            }
            return rows;
        }

        private int Execute(string sql, params object[] nameValues)
        {
            using (var c = Open())
            using (var cmd = new SqlCommand(sql, c))
            {
                AddParameters(cmd, nameValues);
                return cmd.ExecuteNonQuery();
            }
        }

        private static void AddParameters(SqlCommand cmd, object[] nameValues)
        {
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
            {
                var typed = nameValues[i + 1] as SqlParameter;
                if (typed != null)
                {
                    typed.ParameterName = (string)nameValues[i];
                    cmd.Parameters.Add(typed);
                }
                else
                    cmd.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
            }
        }

        private int NextNumber(string table, string column)
        {
            int max = 0;
            foreach (var row in Query("select " + column + " from " + table))
            {
                int v;
                if (row[column] != null && int.TryParse(Convert.ToString(row[column]).Trim(), out v) && v > max)
                    max = v;
            }
            return max + 1;
        }

        private static string S(Dictionary<string, object> row, string column)
        {
            object v;
            return row.TryGetValue(column, out v) && v != null ? Convert.ToString(v).Trim() : "";
        }

        private static decimal D(Dictionary<string, object> row, string column)
        {
            object v;
            return row.TryGetValue(column, out v) && v != null ? Convert.ToDecimal(v) : 0m;
        }

        private static int I(Dictionary<string, object> row, string column)
        {
            object v;
            return row.TryGetValue(column, out v) && v != null ? Convert.ToInt32(v) : 0;
        }

        private static string JN(bool b) { return b ? "J" : "N"; }

        private static bool IsJ(Dictionary<string, object> row, string column)
        {
            return S(row, column).ToUpperInvariant() == "J";
        }

        private static DateTime SqlDate(DateTime d)
        {
            if (d > new DateTime(9999, 12, 31, 23, 59, 59)) return new DateTime(9999, 12, 31, 23, 59, 59);
            if (d < new DateTime(1753, 1, 1)) return new DateTime(1753, 1, 1);
            return d;
        }

        public bool CheckDatabaseConnection()
        {
            using (var c = Open())
                return c.State == ConnectionState.Open;
        }

        /// <summary>This stand-in never reports a licensed program.</summary>
        public LicenseType CheckLicenseType()
        {
            return LicenseType.Unlicensed;
        }

        #endregion

        #region Departments (vargrupp)

        private static Department ToDepartment(Dictionary<string, object> r)
        {
            int vat;
            int.TryParse(S(r, "Moms"), NumberStyles.Any, CultureInfo.InvariantCulture, out vat);
            return new Department
            {
                Id = I(r, "GruppID"),
                Name = S(r, "Text"),
                IncomeAccount = S(r, "IKonto"),
                VatAccount = S(r, "Konto"),
                Vat = vat,
                IsArchived = IsJ(r, "Arkiverad")
            };
        }

        public List<Department> GetDepartments()
        {
            return Query("select * from vargrupp where GruppID <> -1").Select(ToDepartment).ToList();
        }

        public Department GetDepartmentByName(string name)
        {
            return Query("select * from vargrupp where Text = @Text and GruppID <> -1", "@Text", name)
                .Select(ToDepartment).FirstOrDefault();
        }

        private Department GetDepartmentById(int id)
        {
            return Query("select * from vargrupp where GruppID = @Id", "@Id", id).Select(ToDepartment).FirstOrDefault();
        }

        public Department SaveDepartment(Department department)
        {
            if (department.Id == 0)
            {
                department.Id = NextNumber("vargrupp", "GruppID");
                Execute(@"insert into vargrupp (GruppID, Text, Konto, FKonto, IKonto, SPCSKonto, Moms, VMB, forsaljning, Arkiverad)
                          values (@GruppID, @Text, @Konto, '', @IKonto, '', @Moms, 'N', 1, @Arkiverad)",
                    "@GruppID", department.Id, "@Text", department.Name ?? "", "@Konto", department.VatAccount ?? "",
                    "@IKonto", department.IncomeAccount ?? "", "@Moms", department.Vat.ToString(CultureInfo.InvariantCulture),
                    "@Arkiverad", JN(department.IsArchived));
            }
            else
            {
                Execute(@"update vargrupp set Text = @Text, Konto = @Konto, IKonto = @IKonto, Moms = @Moms, Arkiverad = @Arkiverad
                          where GruppID = @GruppID",
                    "@GruppID", department.Id, "@Text", department.Name ?? "", "@Konto", department.VatAccount ?? "",
                    "@IKonto", department.IncomeAccount ?? "", "@Moms", department.Vat.ToString(CultureInfo.InvariantCulture),
                    "@Arkiverad", JN(department.IsArchived));
            }
            return department;
        }

        #endregion

        #region Suppliers (levreg)

        private static Supplier ToSupplier(Dictionary<string, object> r)
        {
            return new Supplier
            {
                Id = I(r, "LopNr"),
                Number = S(r, "Nr"),
                Name = S(r, "Namn"),
                Address1 = S(r, "Adress1"),
                Address2 = S(r, "Adress2"),
                PostNumber = S(r, "PostNr"),
                City = S(r, "Ort"),
                Contact = S(r, "Kontakt"),
                Telephone = S(r, "Telefon"),
                Fax = S(r, "Fax"),
                Email = S(r, "EPost"),
                Note = S(r, "Notering"),
                OrgNumber = S(r, "OrgNr"),
                Currency = S(r, "Valuta")
            };
        }

        public List<Supplier> GetSuppliers()
        {
            return Query("select * from levreg where LopNr <> -1").Select(ToSupplier).ToList();
        }

        private Supplier GetSupplierById(int id)
        {
            return Query("select * from levreg where LopNr = @Id and LopNr <> -1", "@Id", id).Select(ToSupplier).FirstOrDefault();
        }

        public Supplier SaveSupplier(Supplier supplier)
        {
            object[] values =
            {
                "@Nr", supplier.Number ?? "", "@Namn", supplier.Name ?? "", "@Adress1", supplier.Address1 ?? "",
                "@Adress2", supplier.Address2 ?? "", "@PostNr", supplier.PostNumber ?? "", "@Ort", supplier.City ?? "",
                "@Kontakt", supplier.Contact ?? "", "@Telefon", supplier.Telephone ?? "", "@Fax", supplier.Fax ?? "",
                "@EPost", supplier.Email ?? "", "@Notering", supplier.Note ?? "", "@OrgNr", supplier.OrgNumber ?? "",
                "@Valuta", supplier.Currency ?? "", "@LopNr", supplier.Id == 0 ? NextNumber("levreg", "LopNr") : supplier.Id
            };
            if (supplier.Id == 0)
            {
                supplier.Id = (int)values[values.Length - 1];
                Execute(@"insert into levreg (LopNr, Nr, Namn, Adress, Adress1, Adress2, PostNr, Ort, Kontakt, Telefon, Fax, EPost, Notering, OrgNr, Valuta, AnvandBestPunkt, BestPunktSumma)
                          values (@LopNr, @Nr, @Namn, '', @Adress1, @Adress2, @PostNr, @Ort, @Kontakt, @Telefon, @Fax, @EPost, @Notering, @OrgNr, @Valuta, 'N', 0)", values);
            }
            else
            {
                Execute(@"update levreg set Nr = @Nr, Namn = @Namn, Adress1 = @Adress1, Adress2 = @Adress2, PostNr = @PostNr, Ort = @Ort,
                          Kontakt = @Kontakt, Telefon = @Telefon, Fax = @Fax, EPost = @EPost, Notering = @Notering, OrgNr = @OrgNr, Valuta = @Valuta
                          where LopNr = @LopNr", values);
            }
            return supplier;
        }

        #endregion

        #region Items (konfektyr, KonfektyrExtra, AlternativStreckkod)

        private static readonly Dictionary<Unit, string> UnitTexts = new Dictionary<Unit, string>
        {
            { Unit.ST, "St" }, { Unit.KG, "Kg" }, { Unit.L, "L" }, { Unit.M, "M" }, { Unit.CM, "Cm" },
            { Unit.CYKEL, "Cykel" }, { Unit.G, "G" }, { Unit.HG, "Hg" }, { Unit.XST, "X St" }, { Unit.CL, "Cl" },
            { Unit.DL, "Dl" }, { Unit.TIMME, "Timme" }, { Unit.M2, "M2" }, { Unit.M3, "M3" }, { Unit.VAPEN, "Vapen" },
            { Unit.SERIENUMMER, "Serienr" }
        };

        private Item ToItem(Dictionary<string, object> r)
        {
            decimal discount;
            decimal.TryParse(S(r, "Lev").TrimEnd('%'), NumberStyles.Any, Sv, out discount);
            DateTime storageDate;
            DateTime.TryParse(S(r, "LagerDatum"), CultureInfo.InvariantCulture, DateTimeStyles.None, out storageDate);
            var item = new Item
            {
                Id = int.Parse(S(r, "VaruKod")),
                ItemNumber = S(r, "ArtikelNr"),
                Barcode = S(r, "Streckkod"),
                CatalogueNumber = S(r, "KatalogNr"),
                Description = S(r, "VaruBeskrivning"),
                DetailedDescription = S(r, "Beskrivning"),
                StaffInfo = S(r, "PersonalInfo"),
                Extra1 = S(r, "Frifalt1"), Extra2 = S(r, "Frifalt2"), Extra3 = S(r, "Frifalt3"),
                Extra4 = S(r, "Frifalt4"), Extra5 = S(r, "Frifalt5"), Extra6 = S(r, "Frifalt6"),
                Extra7 = S(r, "Frifalt7"), Extra8 = S(r, "Frifalt8"), Extra9 = S(r, "Frifalt9"),
                BuyPrice = D(r, "Inpris"),
                SellPrice = D(r, "Pris"),
                PercentDiscount = discount,
                StorageAmount = D(r, "Lagersaldo"),
                StorageDate = storageDate,
                WebItem = IsJ(r, "Webbartikel"),
                Unit = UnitTexts.Where(u => u.Value == S(r, "Enhet")).Select(u => u.Key).FirstOrDefault(),
                Department = GetDepartmentById(I(r, "Varugrupp")),
                Supplier = GetSupplierById(I(r, "LevID"))
            };
            item.AlternateBarcodes = Query("select Streckkod from AlternativStreckkod where VaruKod = @VaruKod", "@VaruKod", item.Id.ToString())
                .Select(x => new AlternateBarcode { Barcode = S(x, "Streckkod") }).ToList();
            return item;
        }

        /// <summary>The item with this item number, deleted items (MomsKod -1) left out; null when none.</summary>
        public Item GetItemByItemNumber(string itemNumber)
        {
            return Query(@"select k.*, ke.Beskrivning, ke.PersonalInfo, ke.LagerDatum, ke.Webbartikel
                           from konfektyr k left outer join KonfektyrExtra ke on k.VaruKod = ke.VaruKod
                           where k.ArtikelNr = @ArtikelNr and (k.MomsKod is null or k.MomsKod <> -1)", "@ArtikelNr", itemNumber ?? "")
                .Select(ToItem).FirstOrDefault();
        }

        /// <summary>Inserts the item, or updates it when Id is set.</summary>
        public void SaveItem(Item item)
        {
            bool isNew = item.Id == 0;
            if (isNew) item.Id = NextNumber("konfektyr", "VaruKod");
            object[] values =
            {
                "@VaruKod", item.Id.ToString(), "@ArtikelNr", item.ItemNumber ?? "", "@Streckkod", item.Barcode ?? "",
                "@KatalogNr", item.CatalogueNumber ?? "", "@VaruBeskrivning", item.Description ?? "",
                "@Frifalt1", item.Extra1 ?? "", "@Frifalt2", item.Extra2 ?? "", "@Frifalt3", item.Extra3 ?? "",
                "@Frifalt4", item.Extra4 ?? "", "@Frifalt5", item.Extra5 ?? "", "@Frifalt6", item.Extra6 ?? "",
                "@Frifalt7", item.Extra7 ?? "", "@Frifalt8", item.Extra8 ?? "", "@Frifalt9", item.Extra9 ?? "",
                "@Inpris", item.BuyPrice, "@Pris", item.SellPrice, "@Lev", item.PercentDiscount.ToString(Sv),
                "@Lagersaldo", item.StorageAmount, "@Enhet", UnitTexts[item.Unit],
                "@LevID", item.Supplier != null ? item.Supplier.Id : -1,
                "@Varugrupp", item.Department.Id,
                "@Beskrivning", item.DetailedDescription ?? "", "@PersonalInfo", item.StaffInfo ?? "",
                "@LagerDatum", item.StorageDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), "@Webbartikel", JN(item.WebItem)
            };
            if (isNew)
            {
                Execute(@"insert into konfektyr (VaruKod, ArtikelNr, Streckkod, KatalogNr, VaruBeskrivning, Frifalt1, Frifalt2, Frifalt3, Frifalt4, Frifalt5,
                              Frifalt6, Frifalt7, Frifalt8, Frifalt9, Frifalt10, Frifalt11, Inpris, Pris, Lev, Lagersaldo, Enhet, LevID, Varugrupp, MomsKod, TransSReg)
                          values (@VaruKod, @ArtikelNr, @Streckkod, @KatalogNr, @VaruBeskrivning, @Frifalt1, @Frifalt2, @Frifalt3, @Frifalt4, @Frifalt5,
                              @Frifalt6, @Frifalt7, @Frifalt8, @Frifalt9, '', '', @Inpris, @Pris, @Lev, @Lagersaldo, @Enhet, @LevID, @Varugrupp, 0, 'N')", values);
                Execute(@"insert into KonfektyrExtra (VaruKod, Beskrivning, PersonalInfo, LagerDatum, Webbartikel)
                          values (@VaruKod, @Beskrivning, @PersonalInfo, @LagerDatum, @Webbartikel)", values);
            }
            else
            {
                Execute(@"update konfektyr set ArtikelNr = @ArtikelNr, Streckkod = @Streckkod, KatalogNr = @KatalogNr, VaruBeskrivning = @VaruBeskrivning,
                              Frifalt1 = @Frifalt1, Frifalt2 = @Frifalt2, Frifalt3 = @Frifalt3, Frifalt4 = @Frifalt4, Frifalt5 = @Frifalt5, Frifalt6 = @Frifalt6,
                              Frifalt7 = @Frifalt7, Frifalt8 = @Frifalt8, Frifalt9 = @Frifalt9, Inpris = @Inpris, Pris = @Pris, Lev = @Lev,
                              Lagersaldo = @Lagersaldo, Enhet = @Enhet, LevID = @LevID, Varugrupp = @Varugrupp, MomsKod = 0
                          where VaruKod = @VaruKod", values);
                if (Execute(@"update KonfektyrExtra set Beskrivning = @Beskrivning, PersonalInfo = @PersonalInfo, LagerDatum = @LagerDatum, Webbartikel = @Webbartikel
                              where VaruKod = @VaruKod", values) == 0)
                    Execute(@"insert into KonfektyrExtra (VaruKod, Beskrivning, PersonalInfo, LagerDatum, Webbartikel)
                              values (@VaruKod, @Beskrivning, @PersonalInfo, @LagerDatum, @Webbartikel)", values);
            }
        }

        public void SaveAlternateBarcodes(Item item)
        {
            Execute("delete from AlternativStreckkod where VaruKod = @VaruKod", "@VaruKod", item.Id.ToString());
            foreach (var barcode in item.AlternateBarcodes)
                Execute("insert into AlternativStreckkod (VaruKod, Streckkod) values (@VaruKod, @Streckkod)",
                    "@VaruKod", item.Id.ToString(), "@Streckkod", barcode.Barcode ?? "");
        }

        /// <summary>Marks the item deleted (MomsKod -1), as the till does.</summary>
        public void DeleteItem(Item item)
        {
            if (item == null) throw new PCKassaAPIException("No such item");
            Execute("update konfektyr set MomsKod = -1 where VaruKod = @VaruKod", "@VaruKod", item.Id.ToString());
        }

        #endregion

        #region Temporary prices (TillfalligtPris)

        private TemporaryPrice ToTemporaryPrice(Dictionary<string, object> r)
        {
            var item = Query("select ArtikelNr from konfektyr where VaruKod = @VaruKod", "@VaruKod", S(r, "VaruKod"))
                .Select(x => GetItemByItemNumber(S(x, "ArtikelNr"))).FirstOrDefault();
            var category = Query("select * from KundKategori where LopNr = @LopNr", "@LopNr", I(r, "KundKatLopNr"))
                .Select(x => new CustomerCategory
                {
                    Id = I(x, "LopNr"), Category = S(x, "Kategori"), Note = S(x, "Anteckning"), SPCSCode = S(x, "Kod"),
                    DiscountCustomerNumber = S(x, "KundNr"), HandlingCharge = IsJ(x, "ExpAvgift"), InsuranceCompany = IsJ(x, "FBolag"),
                    NoBonus = IsJ(x, "EjBonus"), RequireIdentification = IsJ(x, "KravID")
                }).FirstOrDefault();
            return new TemporaryPrice
            {
                Id = I(r, "LopNr"),
                Item = item,
                CustomerCategory = category,
                DateAndTimeFrom = Convert.ToDateTime(r["FranDatum"]),
                DateAndTimeTo = Convert.ToDateTime(r["TillDatum"]),
                Description = S(r, "Beskrivning"),
                SellPrice = D(r, "Pris"),
                Monday = IsJ(r, "Mandag"), Tuesday = IsJ(r, "Tisdag"), Wednesday = IsJ(r, "Onsdag"), Thursday = IsJ(r, "Torsdag"),
                Friday = IsJ(r, "Fredag"), Saturday = IsJ(r, "Lordag"), Sunday = IsJ(r, "Sondag")
            };
        }

        public TemporaryPrice GetTemporaryPriceById(int id)
        {
            return Query("select * from TillfalligtPris where LopNr = @LopNr", "@LopNr", id).Select(ToTemporaryPrice).FirstOrDefault();
        }

        public IEnumerable<TemporaryPrice> GetTemporaryPricesByItem(Item item)
        {
            return Query("select * from TillfalligtPris where VaruKod = @VaruKod order by LopNr", "@VaruKod", item.Id.ToString())
                .Select(ToTemporaryPrice).ToList();
        }

        public void SaveTemporaryPrice(TemporaryPrice price)
        {
            bool isNew = price.Id == 0;
            if (isNew) price.Id = NextNumber("TillfalligtPris", "LopNr");
            object[] values =
            {
                "@LopNr", price.Id, "@VaruKod", price.Item.Id.ToString(),
                "@KundKatLopNr", new SqlParameter { SqlDbType = SqlDbType.Int, Value = price.CustomerCategory != null ? (object)price.CustomerCategory.Id : DBNull.Value },
                "@FranDatum", SqlDate(price.DateAndTimeFrom), "@TillDatum", SqlDate(price.DateAndTimeTo),
                "@Beskrivning", price.Description ?? "", "@Pris", price.SellPrice,
                "@Mandag", JN(price.Monday), "@Tisdag", JN(price.Tuesday), "@Onsdag", JN(price.Wednesday), "@Torsdag", JN(price.Thursday),
                "@Fredag", JN(price.Friday), "@Lordag", JN(price.Saturday), "@Sondag", JN(price.Sunday)
            };
            if (isNew)
                Execute(@"insert into TillfalligtPris (LopNr, VaruKod, KundKatLopNr, FranDatum, TillDatum, Beskrivning, Pris, Mandag, Tisdag, Onsdag, Torsdag, Fredag, Lordag, Sondag)
                          values (@LopNr, @VaruKod, @KundKatLopNr, @FranDatum, @TillDatum, @Beskrivning, @Pris, @Mandag, @Tisdag, @Onsdag, @Torsdag, @Fredag, @Lordag, @Sondag)", values);
            else
                Execute(@"update TillfalligtPris set VaruKod = @VaruKod, KundKatLopNr = @KundKatLopNr, FranDatum = @FranDatum, TillDatum = @TillDatum,
                              Beskrivning = @Beskrivning, Pris = @Pris, Mandag = @Mandag, Tisdag = @Tisdag, Onsdag = @Onsdag, Torsdag = @Torsdag,
                              Fredag = @Fredag, Lordag = @Lordag, Sondag = @Sondag
                          where LopNr = @LopNr", values);
        }

        #endregion

        #region Users (Anvandare)

        private static User ToUser(Dictionary<string, object> r)
        {
            return new User
            {
                Id = I(r, "ID"),
                UserName = S(r, "AnvNamn"),
                FullName = S(r, "FullNamn"),
                Password = S(r, "Losenord"),
                PersonalCard = S(r, "PersonalKort"),
                Signature = S(r, "Signatur"),
                Email = S(r, "EPost")
            };
        }

        public IEnumerable<User> GetUsers()
        {
            return Query("select * from Anvandare order by ID").Select(ToUser).ToList();
        }

        public User GetUserBySignature(string signature)
        {
            return Query("select * from Anvandare where Signatur = @Signatur", "@Signatur", signature ?? "").Select(ToUser).FirstOrDefault();
        }

        #endregion

        #region Supplier orders (LevBest, LevBestRad, LevBestRadUnik)

        public void SaveSupplierOrder(SupplierOrder order, Supplier supplier)
        {
            int orderNr = NextNumber("LevBest", "LopNr");
            Execute(@"insert into LevBest (LopNr, LevID, Datum, Notering, Betald) values (@LopNr, @LevID, @Datum, @Notering, @Betald)",
                "@LopNr", orderNr, "@LevID", supplier != null ? supplier.Id : -1, "@Datum", SqlDate(order.Orderdate),
                "@Notering", order.Note ?? "", "@Betald", JN(order.IsPayed));
            foreach (var row in order.SupplierOrderRows)
            {
                int rowNr = NextNumber("LevBestRad", "LopNr");
                Execute(@"insert into LevBestRad (LopNr, LopNrLevBest, VaruKod, Beskrivning, Streckkod, Antal, Inpris, Pris, Rabatt, Kommentar, Tillagd)
                          values (@LopNr, @LopNrLevBest, @VaruKod, @Beskrivning, @Streckkod, @Antal, @Inpris, @Pris, @Rabatt, @Kommentar, @Tillagd)",
                    "@LopNr", rowNr, "@LopNrLevBest", orderNr, "@VaruKod", row.Item.Id.ToString(),
                    "@Beskrivning", row.Item.Description ?? "", "@Streckkod", row.Item.Barcode ?? "",
                    "@Antal", row.Quantity, "@Inpris", row.Item.BuyPrice, "@Pris", row.Item.SellPrice,
                    "@Rabatt", row.Discount ?? "", "@Kommentar", JN(row.IsComment), "@Tillagd", SqlDate(row.AddedDateAndTime));
                foreach (var u in row.SupplierOrderRowsUnique)
                    Execute(@"insert into LevBestRadUnik (LopNrLevBestRad, Marke, Modell, Typ, Farg, Ramnummer, Nyckelnr, Nyckelbricka, Forsakringsnr)
                              values (@LopNrLevBestRad, @Marke, @Modell, @Typ, @Farg, @Ramnummer, @Nyckelnr, @Nyckelbricka, @Forsakringsnr)",
                        "@LopNrLevBestRad", rowNr, "@Marke", u.Make ?? "", "@Modell", u.Model ?? "", "@Typ", u.Type ?? "", "@Farg", u.Color ?? "",
                        "@Ramnummer", u.FrameNumber ?? "", "@Nyckelnr", u.KeyNumber ?? "", "@Nyckelbricka", u.KeyTag ?? "",
                        "@Forsakringsnr", u.InsuranceNumber ?? "");
            }
        }

        #endregion
    }
}
