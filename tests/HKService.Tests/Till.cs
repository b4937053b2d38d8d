using System;
using System.Collections.Generic;
using System.Net;
using BRILEVIO.Models;
using global::HKService.Classes;
using RestSharp;

namespace HKService.Tests
{
    /// <summary>
    /// One till as the service sees it after its demo check: a store at head office in Sweden
    /// (land 1; its region through Region/Post, the store and its default storage spot, which no
    /// action makes, directly in FENNENOR), its client settings at
    /// head office under a licence key of its own, the settings the service reads from its
    /// ServerSettings.xml, and the API login the service uses (HkLoginSettings: user ApiClient).
    /// The licence key is never one that StoreAuthentication accepts; the jobs start from the Store,
    /// as OnStart would after the check.
    /// </summary>
    public class Till
    {
        public Store Store;
        public ClientSettings Cs;
        public ServerSettings Ss;
        public HkLoginSettings Login = new HkLoginSettings();
        public int StoreId, RegionId, CurrencyId;
        public string Key;

        public static Till Create()
        {
            Pos.LogFolders();
            EnsureApiClient();
            int u = Pos.Unique;
            var t = new Till { Key = "till-" + u + "-" + Guid.NewGuid().ToString("N") };
            t.CurrencyId = 1;
            Pos.HkPost("Region/Post", new[] { new { Id = -1, RegionDescription = "Region " + u, Country = new { Id = 1 } } });
            t.RegionId = Pos.Hk("SELECT id FROM region WHERE land = 1 AND region = @d", "@d", "Region " + u).Value;
            t.StoreId = Pos.Hk("INSERT INTO butikregister (regionid, namn, orgnummer, adress, ort, postnr, licensnyckel, kortnamn, kundnummer, TimeZoneOffset, TimeZoneId, TimeZoneDSTEnabled) " +
                               "VALUES (@r, @n, @o, 'Storgatan 1', 'Lund', '22100', @k, 'B1', @kn, 0, 'UTC', 0); SELECT CAST(scope_identity() AS int)",
                "@r", t.RegionId, "@n", "Butik " + u, "@o", "556" + u, "@k", t.Key, "@kn", "K" + u).Value;
            int storageSpot = Pos.Hk("INSERT INTO lagerplatser ([benämning], kundregisterid, standard) VALUES ('Butiken', @s, 1); SELECT CAST(scope_identity() AS int)",
                "@s", t.StoreId).Value;
            t.Store = new Store
            {
                Id = t.StoreId,
                Name = "Butik " + u,
                LicenseKey = t.Key,
                Region = new Region
                {
                    Id = t.RegionId,
                    Country = new Country { Id = 1 },
                    StorageSpots = new List<StorageSpot> { new StorageSpot { Id = storageSpot, CustomerId = t.StoreId, IsDefault = true } }
                }
            };
            t.Ss = new ServerSettings { WebDir = Pos.WebDir, LicenseKey = t.Key };

            // Head office holds the till's settings; the service posts them as it does when none
            // exist yet.
            var client = HkLogin.CreateClient(t.Ss.WebDir, t.Login.UserName, t.Login.Password, t.Key);
            var post = new RestRequest(Method.POST) { Resource = "/clientsettings/post", RequestFormat = DataFormat.Json };
            post.AddBody(new ClientSettings
            {
                LicenseKey = t.Key, Server = Pos.Server, Catalog = Pos.Catalog, Password = Pos.Password, PcKassaDir = Pos.PcKassaDir,
                FistStart = true, LoggingEnabled = true, DetailedLoggingEnabled = true, FullSyncDayInterval = 14,
                LastFullItemSync = new DateTime(2000, 1, 1), LastPartialItemSync = new DateTime(2000, 1, 1),
                LastFullDepartmentSync = new DateTime(2000, 1, 1), LastPartialDepartmentSync = new DateTime(2000, 1, 1),
                LastFullCustomerSync = new DateTime(2000, 1, 1), LastPartialCustomerSync = new DateTime(2000, 1, 1),
                LastFullSupplierSync = new DateTime(2000, 1, 1), LastPartialSupplierSync = new DateTime(2000, 1, 1),
                LastFullChainItemSync = new DateTime(2000, 1, 1), LastPartialChainItemSync = new DateTime(2000, 1, 1),
                LastPartialBookingSync = new DateTime(2000, 1, 1), LastResourceScheduleSync = new DateTime(2000, 1, 1),
                LastStockHistorySync = new DateTime(2000, 1, 1), LastDiscountGroupSync = new DateTime(2000, 1, 1)
            });
            var created = client.Execute(post);
            if (created.StatusCode != HttpStatusCode.Created && created.StatusCode != HttpStatusCode.OK)
                throw new InvalidOperationException("clientsettings/post: " + created.StatusCode + " " + created.Content);
            t.Cs = t.Settings();
            return t;
        }

        /// <summary>
        /// The service's SyncHandler for this till, as OnStart makes it after the demo check
        /// (its timers are made but not started; Timers.Stop disposes them).
        /// </summary>
        public object Handler()
        {
            var client = HkLogin.CreateClient(Ss.WebDir, Login.UserName, Login.Password, Key);
            return Pos.New("HKService.Classes.SyncHandler", Pos.LogPath("PCKassaHKLog.txt"), Cs, client, Store, Pos.ZendeTra(), Ss, Login);
        }

        /// <summary>Runs one of the SyncHandler's jobs, as its timer would, then stops the timers.</summary>
        public void Run(string job, params object[] args)
        {
            var handler = Handler();
            try
            {
                Pos.Call(handler, job, args);
            }
            finally
            {
                Timers.Stop(handler);
            }
        }

        /// <summary>Runs one of the service's workers for this till (its Sync, or the method named).</summary>
        public void Sync(string worker, string method = "Sync") => Pos.Call(Pos.New("HKService.Classes." + worker, Store, Cs, Ss, Login), method);

        /// <summary>The till's client settings as head office holds them now.</summary>
        public ClientSettings Settings()
        {
            var client = HkLogin.CreateClient(Ss.WebDir, Login.UserName, Login.Password, Key);
            var get = new RestRequest(Method.GET) { Resource = "/clientsettings/GetByLicenseKey/?licensekey=" + WebUtility.UrlEncode(Key), RequestFormat = DataFormat.Json };
            var response = client.Execute<ClientSettings>(get);
            if (response.StatusCode != HttpStatusCode.OK) throw new InvalidOperationException("GetByLicenseKey: " + response.StatusCode + " " + response.Content);
            return response.Data;
        }

        /// <summary>The head-office API user that the service's HkLoginSettings names.</summary>
        public static void EnsureApiClient()
        {
            var login = new HkLoginSettings();
            if (Pos.Hk("SELECT id FROM anvandarehk WHERE anvandarnamn = @n AND losenord = @p AND borttagen = 0", "@n", login.UserName, "@p", login.Password) != null)
                return;
            int user = Pos.Hk("INSERT INTO anvandarehk (valutorid, kedjeid, anvandarnamn, losenord, borttagen) VALUES (1, 1, @n, @p, 0); SELECT CAST(scope_identity() AS int)",
                "@n", login.UserName, "@p", login.Password).Value;
            Pos.Hk("INSERT INTO anvadarehkrattigheter (anvandarid, modulid) VALUES (@u, 100); SELECT 0", "@u", user);
        }

        /// <summary>The POS database without the till's own data: only the rows its script seeds.</summary>
        public static void ClearTill()
        {
            foreach (var table in new[]
            {
                "konfektyr", "KonfektyrExtra", "AlternativStreckkod", "konfektyr_andrad", "LagerHistorik", "Valuta", "Faktura", "FakturaRader",
                "varuforsalj", "varuaterkop", "VaruForsRab", "KundStat", "KB_Korttrans", "Forsalj", "KassaBilj", "kundregister", "BetVillkor",
                "LevSatt", "LevVillkor", "KundKategori", "rabattgrupp", "rabattgruppchild", "LopNr", "TillfalligtPris", "htmlsida", "BokKalAnv",
                "Bemanning", "bokkal", "bokkal_borttagen", "LevBest", "LevBestRad", "LevBestRadUnik"
            })
                Pos.Till("DELETE FROM " + table);
            Pos.Till("DELETE FROM vargrupp WHERE GruppID <> -1");
            Pos.Till("DELETE FROM levreg WHERE LopNr <> -1");
            Pos.Till("DELETE FROM Anvandare WHERE ID <> 1");
            global::ZendeTra.IZendeTra z = Pos.ZendeTra();
            z.CreateMissingTables();
            foreach (var table in new[] { "kundregister_andrad", "levreg_andrad", "vargrupp_andrad", "Bemanning_andrad" })
                Pos.Till("DELETE FROM " + table);
        }
    }
}
