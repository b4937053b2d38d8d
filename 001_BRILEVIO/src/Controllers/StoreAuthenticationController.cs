/*
 * Issues and redeems store license keys over Web API. Post serializes a StoreLicenseInfo to JSON
 * and encrypts it with cTripleDES, and the resulting string is the license key. Each Get overload
 * decrypts such a key, deserializes it back, and looks up the butikregister row whose org number
 * equals the decoded one and whose stored key equals the given string. On a match it builds a
 * Store with region, country, currency and default storage spot, stamps login details on the row
 * and saves; otherwise the response body is null. The Get overloads differ only in which client
 * details they also record.
 */
using BRILEVIO.Entities;
using BRILEVIO.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.Addons;
using BRILEVIO.Controllers.HelpClasses;
using System.Web.Script.Serialization;
using System.Text;

namespace BRILEVIO.Controllers
{
	/// <summary>
	/// Web API chooses among the Get overloads by the query parameters a request carries, so a
	/// client sending more parameters reaches a longer overload; every action requires an
	/// authenticated caller.
	/// </summary>
	public class StoreAuthenticationController : ApiController
	{
        /// <summary>
        /// Encoding, key, IV, cipher and serializer are reassigned at the start of every action
        /// before use, so no action depends on values left behind by another.
        /// </summary>
        UTF8Encoding _enc;
        byte[] _key;
        byte[] _iv;
        cTripleDES _des;
        JavaScriptSerializer _serializer;

        [Authorize]
        public HttpResponseMessage Get(String licensekey)
        {
            using (var db = new FENNENOREntities())
            {
                _enc = new UTF8Encoding();
                _key = _enc.GetBytes("<TRIPLE-DES-KEY-24BYTES>");
                _iv = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };
                _des = new cTripleDES(_key, _iv);
                _serializer = new JavaScriptSerializer();

                // Reverses Post: the key is decrypted back to JSON and deserialized, and the org
                // number it carries is then used in the lookup below.
                StoreLicenseInfo cli = _serializer.Deserialize<StoreLicenseInfo>(_des.Decrypt(licensekey));

                // Both conditions must hold. For example, a key issued by Post for org number 556
                // matches only a row with orgnummer 556 whose licensnyckel is that exact key
                // string; another org's row or a different key string yields null.
                butikregister customer = db.butikregister.FirstOrDefault(cu => cu.orgnummer == cli.OrgNumber && cu.licensnyckel == licensekey);

                Store store = null;

                // With no match, store stays null, nothing is saved, and the action still answers
                // 200 OK with a null body.
                if (customer != null)
                {
                    // Reads through region, region.land1 and land1.valutor; a row missing any of
                    // these navigations throws NullReferenceException here, before any login data
                    // is written.
                    store = new Store
                    {
                        Address = customer.adress,
                        Id = customer.id,
                        City = customer.ort,
                        LicenseKey = customer.licensnyckel,
                        Name = customer.namn,
                        OrgNumber = customer.orgnummer,
                        PostNumber = customer.postnr,
                        Region = new Region
                        {
                            Id = customer.region.id,
                            ChainId = customer.region.kedjeid,
                            Country = new BRILEVIO.Models.Country
                            {
                                CountryName = customer.region.land1.Land1,
                                Id = customer.region.land,
						        Currency = new Currency
						        {
							        Id = customer.region.land1.valutor.id,
							        Type = customer.region.land1.valutor.typ,
						        }
                            },
                            Name = customer.region.namn,
                            RegionDescription = customer.region.region1
                        }
                    };

                    store.Region.StorageSpots = new List<StorageSpot>();

					// Takes the first storage spot flagged standard == 1; if several are flagged,
					// the first in collection order wins.
					var STDStorageSpot = customer.lagerplatser.Where(lagerplats => lagerplats.standard == 1).FirstOrDefault();
					StorageSpot storageSpot = STDStorageSpot != null ? new StorageSpot
					{
						CustomerId = store.Id,
						IsDefault = STDStorageSpot.standard == 1, 
						Description = STDStorageSpot.benämning, 
						Id = STDStorageSpot.id
					} : null;

					// The list always gets exactly one entry, which is null when the store has no
					// default spot, so consumers must check the element and not only the count.
					store.Region.StorageSpots.Add(storageSpot);

					// Login time is overwritten on every successful lookup, while
					// installationsdatum below is set only while empty, so it keeps the time of
					// the first login.
					customer.inloggad = DateTime.UtcNow;

					if (customer.installationsdatum == null)
                      	customer.installationsdatum = DateTime.UtcNow;
                    // This overload receives no client version, so whatever version an earlier
                    // login stored is overwritten rather than kept.
                    customer.version = "";
                    // All row changes above are persisted in one SaveChanges call, only on the
                    // matched path.
                    db.SaveChanges();
                }

                return Request.CreateResponse(HttpStatusCode.OK, store);
            }
        }

        /// <summary>
        /// Adds the client version and time-zone offset to what the first overload records;
        /// otherwise the lookup and Store building are the same.
        /// </summary>
        [Authorize]
        public HttpResponseMessage Get(String licensekey, String version, decimal timeZoneOffset)
        {
            _enc = new UTF8Encoding();
            _key = _enc.GetBytes("<TRIPLE-DES-KEY-24BYTES>");
            _iv = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };
            _des = new cTripleDES(_key, _iv);
            _serializer = new JavaScriptSerializer();

            using (var db = new FENNENOREntities())
            {
                // Same decrypt-then-deserialize step as the first overload; cli is also used in
                // the failure log below.
                StoreLicenseInfo cli = _serializer.Deserialize<StoreLicenseInfo>(_des.Decrypt(licensekey));

                butikregister customer = db.butikregister.FirstOrDefault(cu => cu.orgnummer == cli.OrgNumber && cu.licensnyckel == licensekey);

                Store store = null;

                if (customer != null)
                {
                    store = new Store
                    {
                        Address = customer.adress,
                        Id = customer.id,
                        City = customer.ort,
                        LicenseKey = customer.licensnyckel,
                        Name = customer.namn,
                        OrgNumber = customer.orgnummer,
                        PostNumber = customer.postnr,
                        Region = new Region
                        {
                            Id = customer.region.id,
                            ChainId = customer.region.kedjeid,
                            Country = new BRILEVIO.Models.Country
                            {
                                CountryName = customer.region.land1.Land1,
                                Id = customer.region.land,
                                Currency = new Currency
                                {
                                    Id = customer.region.land1.valutor.id,
                                    Type = customer.region.land1.valutor.typ,
                                }
                            },
                            Name = customer.region.namn,
                            RegionDescription = customer.region.region1
                        }
                    };

                    store.Region.StorageSpots = new List<StorageSpot>();

                    var STDStorageSpot = customer.lagerplatser.Where(lagerplats => lagerplats.standard == 1).FirstOrDefault();
                    StorageSpot storageSpot = STDStorageSpot != null ? new StorageSpot
                    {
                        CustomerId = store.Id,
                        IsDefault = STDStorageSpot.standard == 1,
                        Description = STDStorageSpot.benämning,
                        Id = STDStorageSpot.id
                    } : null;

                    store.Region.StorageSpots.Add(storageSpot);

                    // This overload stamps login and installation times with DateTime.Now, the
                    // server's local clock, whereas the other Get overloads use DateTime.UtcNow.
                    customer.inloggad = DateTime.Now;

                    if (customer.installationsdatum == null)
                        customer.installationsdatum = DateTime.Now;

                    // Version and offset overwrite the stored values on each login, even when the
                    // client sends the same ones again.
                    customer.version = version;
                    customer.TimeZoneOffset = timeZoneOffset;
                    db.SaveChanges();
                }
                else
                {
                    // A failed lookup is written through ErrorHelper with the version, decoded org
                    // number and key, and the action then still returns 200 OK with a null body.
                    ErrorHelper.SaveExceptionToServer(String.Format("Customer was NULL. Version: {0}, OrgNumber: {1}, LicenseKey: {2}", version, cli.OrgNumber, licensekey), null, 0);
                }

                return Request.CreateResponse(HttpStatusCode.OK, store);
            }
        }

        /// <summary>
        /// Also records the client's time-zone id and whether daylight saving is enabled, on top of
        /// version and offset.
        /// </summary>
        [Authorize]
        public HttpResponseMessage Get(String licensekey, String version, decimal timeZoneOffset, String timeZoneId, bool timeZoneDSTEnabled)
        {
            _enc = new UTF8Encoding();
            _key = _enc.GetBytes("<TRIPLE-DES-KEY-24BYTES>");
            _iv = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };
            _des = new cTripleDES(_key, _iv);
            _serializer = new JavaScriptSerializer();

            using (var db = new FENNENOREntities())
            {
                StoreLicenseInfo cli = _serializer.Deserialize<StoreLicenseInfo>(_des.Decrypt(licensekey));

                butikregister customer = db.butikregister.FirstOrDefault(cu => cu.orgnummer == cli.OrgNumber && cu.licensnyckel == licensekey);

                Store store = null;

                if (customer != null)
                {
                    store = new Store
                    {
                        Address = customer.adress,
                        Id = customer.id,
                        City = customer.ort,
                        LicenseKey = customer.licensnyckel,
                        Name = customer.namn,
                        OrgNumber = customer.orgnummer,
                        PostNumber = customer.postnr,
                        Region = new Region
                        {
                            Id = customer.region.id,
                            ChainId = customer.region.kedjeid,
                            Country = new BRILEVIO.Models.Country
                            {
                                CountryName = customer.region.land1.Land1,
                                Id = customer.region.land,
                                Currency = new Currency
                                {
                                    Id = customer.region.land1.valutor.id,
                                    Type = customer.region.land1.valutor.typ,
                                }
                            },
                            Name = customer.region.namn,
                            RegionDescription = customer.region.region1
                        }
                    };

                    store.Region.StorageSpots = new List<StorageSpot>();

                    var STDStorageSpot = customer.lagerplatser.Where(lagerplats => lagerplats.standard == 1).FirstOrDefault();
                    StorageSpot storageSpot = STDStorageSpot != null ? new StorageSpot
                    {
                        CustomerId = store.Id,
                        IsDefault = STDStorageSpot.standard == 1,
                        Description = STDStorageSpot.benämning,
                        Id = STDStorageSpot.id
                    } : null;

                    store.Region.StorageSpots.Add(storageSpot);

                    // Timestamps here are UTC again, as in the first overload.
                    customer.inloggad = DateTime.UtcNow;

                    if (customer.installationsdatum == null)
                        customer.installationsdatum = DateTime.UtcNow;

                    customer.version = version;
                    customer.TimeZoneOffset = timeZoneOffset;
                    // Id and DST flag are stored as sent, with no check against known zones.
                    customer.TimeZoneId = timeZoneId;
                    customer.TimeZoneDSTEnabled = timeZoneDSTEnabled;
                    db.SaveChanges();
                }
                else
                {
                    ErrorHelper.SaveExceptionToServer(String.Format("Customer was NULL. Version: {0}, OrgNumber: {1}, LicenseKey: {2}", version, cli.OrgNumber, licensekey), null, 0);
                }

                return Request.CreateResponse(HttpStatusCode.OK, store);
            }
        }

        /// <summary>
        /// Records everything the previous overload does plus an external IP address.
        /// </summary>
        [Authorize]
        public HttpResponseMessage Get(String licensekey, String version, decimal timeZoneOffset, String timeZoneId, bool timeZoneDSTEnabled, String externalIPAddress)
        {
            _enc = new UTF8Encoding();
            _key = _enc.GetBytes("<TRIPLE-DES-KEY-24BYTES>");
            _iv = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };
            _des = new cTripleDES(_key, _iv);
            _serializer = new JavaScriptSerializer();

            using (var db = new FENNENOREntities())
            {
                StoreLicenseInfo cli = _serializer.Deserialize<StoreLicenseInfo>(_des.Decrypt(licensekey));

                butikregister customer = db.butikregister.FirstOrDefault(cu => cu.orgnummer == cli.OrgNumber && cu.licensnyckel == licensekey);

                Store store = null;

                if (customer != null)
                {
                    store = new Store
                    {
                        Address = customer.adress,
                        Id = customer.id,
                        City = customer.ort,
                        LicenseKey = customer.licensnyckel,
                        Name = customer.namn,
                        OrgNumber = customer.orgnummer,
                        PostNumber = customer.postnr,
                        Region = new Region
                        {
                            Id = customer.region.id,
                            ChainId = customer.region.kedjeid,
                            Country = new BRILEVIO.Models.Country
                            {
                                CountryName = customer.region.land1.Land1,
                                Id = customer.region.land,
                                Currency = new Currency
                                {
                                    Id = customer.region.land1.valutor.id,
                                    Type = customer.region.land1.valutor.typ,
                                }
                            },
                            Name = customer.region.namn,
                            RegionDescription = customer.region.region1
                        }
                    };

                    store.Region.StorageSpots = new List<StorageSpot>();

                    var STDStorageSpot = customer.lagerplatser.Where(lagerplats => lagerplats.standard == 1).FirstOrDefault();
                    StorageSpot storageSpot = STDStorageSpot != null ? new StorageSpot
                    {
                        CustomerId = store.Id,
                        IsDefault = STDStorageSpot.standard == 1,
                        Description = STDStorageSpot.benämning,
                        Id = STDStorageSpot.id
                    } : null;

                    // As in the other overloads, this single entry may be null when no spot is
                    // flagged standard.
                    store.Region.StorageSpots.Add(storageSpot);

                    customer.inloggad = DateTime.UtcNow;

                    if (customer.installationsdatum == null)
                        customer.installationsdatum = DateTime.UtcNow;

                    customer.version = version;
                    customer.TimeZoneOffset = timeZoneOffset;
                    customer.TimeZoneId = timeZoneId;
                    customer.TimeZoneDSTEnabled = timeZoneDSTEnabled;
                    // The address is the one the client reports in the query string, not the
                    // remote address of the connection.
                    customer.ExternalIPAddress = externalIPAddress;
                    db.SaveChanges();
                }
                else
                {
                    ErrorHelper.SaveExceptionToServer(String.Format("Customer was NULL. Version: {0}, OrgNumber: {1}, LicenseKey: {2}", version, cli.OrgNumber, licensekey), null, 0);
                }

                return Request.CreateResponse(HttpStatusCode.OK, store);
            }
        }


        /// <summary>
        /// Issues a license key: the info is serialized to JSON and encrypted with the same key and
        /// IV that the Get actions decrypt with, so the returned string is what they later expect
        /// as licensekey. Nothing is stored here; a row's licensnyckel must hold this exact string
        /// before a Get can match it.
        /// </summary>
        [Authorize]
        public HttpResponseMessage Post(StoreLicenseInfo storeLicenseInfo)
        {
            _enc = new UTF8Encoding();
            _key = _enc.GetBytes("<TRIPLE-DES-KEY-24BYTES>");
            _iv = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };
            _des = new cTripleDES(_key, _iv);
            _serializer = new JavaScriptSerializer();

            // Property names in this JSON are what Get reads back with the same serializer type,
            // so renaming OrgNumber on StoreLicenseInfo stops older keys from matching their rows.
            String storeLicenseInfoJson = _serializer.Serialize(storeLicenseInfo);

            // The encrypted string is returned as the response body with 200 OK; no database row
            // is touched by this action.
            return Request.CreateResponse(HttpStatusCode.OK, _des.Encrypt(storeLicenseInfoJson));
        }
	}
}
