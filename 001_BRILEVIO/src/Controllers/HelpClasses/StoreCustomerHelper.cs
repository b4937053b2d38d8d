/*
 * Converts customer rows (kundregister) to and from the StoreCustomer model, and issues bonus
 * cards. GetCustomer maps a row outward, replacing null strings with empty ones and null flags
 * with false. CreateStoreCustomer and UpdateCustomer map a model back onto a row and resolve the
 * payment terms, delivery terms, delivery method and category through four lookup helpers. Each
 * helper reuses an existing row of the same store whose name matches after trimming and
 * lowercasing, or adds a new row to the context it was given. No method here calls SaveChanges, so
 * the rows that are added or edited persist only when the caller saves that context.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers.HelpClasses
{
	public static class StoreCustomerHelper
	{
		/// <summary>
		/// Returns null for a null row. Each nested object is built only when its foreign-key id is
		/// set, and then it reads the navigation property, so that related row must be loadable.
		/// Category and bonus card are tested on the navigation itself. The card's CustomerNumber
		/// is copied from the customer row, not from the card.
		/// </summary>
		public static StoreCustomer GetCustomer(kundregister kund)
		{
			if (kund != null)
			{
				return new StoreCustomer
				{
					Id = kund.id,
					CustomerNumber = kund.kundnr ?? "",
					DeliveryMethod = kund.leveranssattid == null ? null : new DeliveryMethod {Id = kund.leveranssatt.id, Code = kund.leveranssatt.kod ?? "", Name = kund.leveranssatt.namn ?? ""},
					DeliveryTerms = kund.leveransvillkorid == null ? null : new DeliveryTerms {Id = kund.leveransvillkor.id, Code = kund.leveransvillkor.kod ?? "", Name = kund.leveransvillkor.namn ?? ""},
					PaymentTerms = kund.betalningsvillkorid == null ? null : new PaymentTerms {Id = kund.betalningsvillkor.id, Code = kund.betalningsvillkor.kod ?? "", Name = kund.betalningsvillkor.namn ?? "", Days = kund.betalningsvillkor.dagar},
					CustomerCategory = kund.kundkategori == null ? null : new StoreCustomerCategory
					{
						Id = kund.kundkategori.id,
						Category = kund.kundkategori.kategori,
						Note = kund.kundkategori.anteckning,
						InsuranceCompany = kund.kundkategori.fbolag ?? false,
						SPCSCode = kund.kundkategori.spcskod ?? "",
						RequireIdentification = kund.kundkategori.kravid ?? false,
						NoBonus = kund.kundkategori.ejbonus ?? false,
						SPCSArticle = kund.kundkategori.spcsartikel,
						SPCSText = kund.kundkategori.spcstextrad,
						HandlingCharge = kund.kundkategori.expavgift ?? false,
						DiscountCustomerNumber = kund.kundkategori.rabattkundnr,
						BillIncludingVAT = kund.kundkategori.faktinkm ?? false
					},
					OrgNumber = kund.OrgNr ?? "",
					FirstName = kund.Fornamn ?? "",
					LastName = kund.Efternamn ?? "",
					Address = kund.Adress ?? "",
					PostalCode = kund.PostNr ?? "",
					City = kund.Ort ?? "",
					DeliveryAddress = kund.LevAdress ?? "",
					DeliveryPostNumber = kund.LevPostnr ?? "",
					DeliveryCity = kund.LevOrt ?? "",
					Telephone = kund.Telefon ?? "",
					Fax = kund.Fax ?? "",
					CellPhone = kund.Mobil ?? "",
					Reference = kund.Referens ?? "",
					Creditlimit = kund.KreditGrans ?? 0,
					CreditOk = kund.KreditOk.HasValue && kund.KreditOk.Value,
					Company = kund.Foretag ?? "",
					Email = kund.EpostAdr ?? "",
					Newsletter = kund.Nyhetsbrev.HasValue && kund.Nyhetsbrev.Value,
					BonusCard = kund.bonuskort == null ? null : new BonusCard {Id = kund.bonuskort.id, CustomerNumber = kund.kundnr ?? "", CardNumber = kund.bonuskort.kortnr ?? "", Points = kund.bonuskort.poang},
					Note = kund.Notering ?? "",
					Points = kund.Poang ?? 0,
					StoreId = kund.butiksid
				};
			}
			return null;
		}

		/// <summary>
		/// Builds a new row that is not attached to any context; the caller has to add it. The
		/// lookup helpers may still add terms, method or category rows to hk as a side effect.
		/// CustomerNumber is copied as is, while the other strings fall back to empty.
		/// </summary>
		public static kundregister CreateStoreCustomer(FENNENOREntities hk, StoreCustomer customer)
		{
			return new kundregister
			{
				kundnr = customer.CustomerNumber,
				butiksid = customer.StoreId,
				Foretag = customer.Company ?? "",
				OrgNr = customer.OrgNumber ?? "",
				Fornamn = customer.FirstName ?? "",
				Efternamn = customer.LastName ?? "",
				Adress = customer.Address ?? "",
				PostNr = customer.PostalCode ?? "",
				Ort = customer.City ?? "",
				Telefon = customer.Telephone ?? "",
				Mobil = customer.CellPhone ?? "",
				Fax = customer.Fax ?? "",
				Referens = customer.Reference ?? "",
				EpostAdr = customer.Email ?? "",
				KreditOk = customer.CreditOk = customer.CreditOk,
				KreditGrans = customer.Creditlimit = customer.Creditlimit,
				Poang = customer.Points = customer.Points,
				Notering = customer.Note ?? "",
				Nyhetsbrev = customer.Newsletter = customer.Newsletter,
				LevAdress = customer.DeliveryAddress ?? "",
				LevPostnr = customer.DeliveryPostNumber ?? "",
				LevOrt = customer.DeliveryCity ?? "",
				betalningsvillkor = GetPaymentTerms(hk, customer),
				leveransvillkor = GetDeliveryTerms(hk, customer),
				leveranssatt = GetDeliveryMethod(hk, customer),
				kundkategori = GetCustomerCategory(hk, customer)
			};
		}

		private static betalningsvillkor GetPaymentTerms(FENNENOREntities hk, StoreCustomer customer)
		{
			if (customer.PaymentTerms != null)
			{
				// Matches on store and on the name trimmed and lowercased on both sides, so an
				// existing " Net 30" matches a model name of "net 30 ". If several rows match, the
				// first one returned by the query wins.
				var terms = hk.betalningsvillkor.Where(v => v.butiksid == customer.StoreId && v.namn.Trim().ToLower() == customer.PaymentTerms.Name.Trim().ToLower()).FirstOrDefault();
				if (terms != null)
				{
					return terms;
				}
				// This path runs only when no row matches. The new row takes its days, code and
				// name from the model and is only queued in hk.
				var newTerms = new betalningsvillkor
				{
					butiksid = customer.StoreId,
					dagar = customer.PaymentTerms.Days,
					kod = customer.PaymentTerms.Code,
					namn = customer.PaymentTerms.Name
				};
				hk.betalningsvillkor.Add(newTerms);
				return newTerms;
			}
			return null;
		}

		private static leveransvillkor GetDeliveryTerms(FENNENOREntities hk, StoreCustomer customer)
		{
			if (customer.DeliveryTerms != null)
			{
				// Uses the same store and normalized-name matching as GetPaymentTerms. Delivery
				// terms have no days value to copy.
				var terms = hk.leveransvillkor.Where(v => v.butiksid == customer.StoreId && v.namn.Trim().ToLower() == customer.DeliveryTerms.Name.Trim().ToLower()).FirstOrDefault();
				if (terms != null)
				{
					return terms;
				}
				var newTerms = new leveransvillkor
				{
					butiksid = customer.StoreId,
					kod = customer.DeliveryTerms.Code,
					namn = customer.DeliveryTerms.Name
				};
				hk.leveransvillkor.Add(newTerms);
				return newTerms;
			}
			return null;
		}

		private static leveranssatt GetDeliveryMethod(FENNENOREntities hk, StoreCustomer customer)
		{
			if (customer.DeliveryMethod != null)
			{
				// Finds or creates the delivery method with the same store and name matching as
				// the terms lookups.
				var dm = hk.leveranssatt.Where(m => m.butiksid == customer.StoreId && m.namn.Trim().ToLower() == customer.DeliveryMethod.Name.Trim().ToLower()).FirstOrDefault();
				if (dm != null)
				{
					return dm;
				}
				var newDm = new leveranssatt
				{
					butiksid = customer.StoreId,
					kod = customer.DeliveryMethod.Code,
					namn = customer.DeliveryMethod.Name
				};
				hk.leveranssatt.Add(newDm);
				return newDm;
			}
			return null;
		}

		private static kundkategori GetCustomerCategory(FENNENOREntities hk, StoreCustomer customer)
		{
			if (customer.CustomerCategory != null)
			{
				// Categories match on the kategori text rather than a name. A newly created
				// category copies every flag and SPCS field from the model.
				var cat = hk.kundkategori.Where(c => c.butiksid == customer.StoreId && c.kategori.Trim().ToLower() == customer.CustomerCategory.Category.Trim().ToLower()).FirstOrDefault();
				if (cat != null)
				{
					return cat;
				}
				var newCat = new kundkategori
				{
					anteckning = customer.CustomerCategory.Note,
					butiksid = customer.StoreId,
					ejbonus = customer.CustomerCategory.NoBonus,
					expavgift = customer.CustomerCategory.HandlingCharge,
					faktinkm = customer.CustomerCategory.BillIncludingVAT,
					fbolag = customer.CustomerCategory.InsuranceCompany,
					kategori = customer.CustomerCategory.Category,
					spcskod = customer.CustomerCategory.SPCSCode,
					kravid = customer.CustomerCategory.RequireIdentification,
					rabattkundnr = customer.CustomerCategory.DiscountCustomerNumber,
					spcsartikel = customer.CustomerCategory.SPCSArticle,
					spcstextrad = customer.CustomerCategory.SPCSText
				};
				hk.kundkategori.Add(newCat);
				return newCat;
			}
			return null;
		}

		public static bonuskort CreateNewBonusCard(FENNENOREntities hk, kundregister kund)
		{
			// The query returns the id of a card that already has the candidate number, or 0 when
			// none does. The loop therefore keeps drawing numbers until it finds one that no
			// stored card uses.
			int alreadyExist;
			string newCardNumber;
			using (var rng = new RNGCryptoServiceProvider())
			{
				do
				{
					newCardNumber = NextCardNumber(rng).ToString();
					alreadyExist = hk.bonuskort.Where(b => b.kortnr == newCardNumber).Select(b => b.id).FirstOrDefault();
				}
				while (alreadyExist != 0);
			}

			// The card is linked to the customer only through the navigation property. It is
			// returned without being added to hk here.
			var newBonusCard = new bonuskort
			{
				kundregister = kund,
				kortnr = newCardNumber,
				poang = 0M
			};
			return newBonusCard;
		}

		private static int NextCardNumber(RandomNumberGenerator rng)
		{
			// range is 899,999,999. limit is the largest multiple of range not above
			// uint.MaxValue: 4 × 899,999,999 = 3,599,999,996.
			const uint range = 999999999 - 100000000;
			uint limit = uint.MaxValue - (uint.MaxValue % range);
			var bytes = new byte[4];
			uint value;
			// Raw values at or above limit are drawn again, so each remainder modulo range is
			// equally likely. A plain modulo over the full uint range would make the lower
			// remainders slightly more common.
			do
			{
				rng.GetBytes(bytes);
				value = BitConverter.ToUInt32(bytes, 0);
			}
			while (value >= limit);
			// The result runs from 100,000,000 to 999,999,998, always nine digits, and fits in an
			// int.
			return (int)(100000000 + value % range);
		}

		public static void CreateBonusCard(FENNENOREntities hk, BonusCard card)
		{
			// Looks the customer up by number and takes the first match. If no customer matches,
			// nothing is added and no error is raised.
			var cust = hk.kundregister.Where(k => k.kundnr == card.CustomerNumber).FirstOrDefault();
			if (cust != null)
			{
				// Uses the card number and points exactly as supplied. The card links to the
				// customer by id and is queued in hk.
				var newCard = new bonuskort
				{
					kundid = cust.id,
					kortnr = card.CardNumber,
					poang = card.Points
				};
				hk.bonuskort.Add(newCard);
			}
		}

		public static void CreateNewBonusCard(FENNENOREntities hk, string customerNumber)
		{
			// First throws if no customer matches.
			var cust = hk.kundregister.Where(k => k.kundnr == customerNumber);
			// Builds the card through the set's Create method. Only the customer id and zero
			// points are assigned, and, unlike the kundregister overload, no card number is
			// generated.
			var newCard = hk.bonuskort.Create();
			newCard.kundid = cust.First().id;
			newCard.poang = 0;

			hk.bonuskort.Add(newCard);
		}

		/// <summary>
		/// Overwrites every mapped field on an existing row. A null terms, method or category on
		/// the model sets the matching navigation to null. Null strings become empty, and the
		/// customer's bonus card is left unchanged.
		/// </summary>
		public static void UpdateCustomer(FENNENOREntities hk, kundregister existingCustomer, StoreCustomer newCustomer)
		{
			existingCustomer.kundnr = newCustomer.CustomerNumber;
			existingCustomer.butiksid = newCustomer.StoreId;
			existingCustomer.betalningsvillkor = GetPaymentTerms(hk, newCustomer);
			existingCustomer.leveransvillkor = GetDeliveryTerms(hk, newCustomer);
			existingCustomer.leveranssatt = GetDeliveryMethod(hk, newCustomer);
			existingCustomer.kundkategori = GetCustomerCategory(hk, newCustomer);
			existingCustomer.Foretag = newCustomer.Company ?? "";
			existingCustomer.OrgNr = newCustomer.OrgNumber ?? "";
			existingCustomer.Fornamn = newCustomer.FirstName ?? "";
			existingCustomer.Efternamn = newCustomer.LastName ?? "";
			existingCustomer.Adress = newCustomer.Address ?? "";
			existingCustomer.PostNr = newCustomer.PostalCode ?? "";
			existingCustomer.Ort = newCustomer.City ?? "";
			existingCustomer.Telefon = newCustomer.Telephone ?? "";
			existingCustomer.Mobil = newCustomer.CellPhone ?? "";
			existingCustomer.Fax = newCustomer.Fax ?? "";
			existingCustomer.Referens = newCustomer.Reference ?? "";
			existingCustomer.EpostAdr = newCustomer.Email ?? "";
			existingCustomer.KreditOk = newCustomer.CreditOk = newCustomer.CreditOk;
			existingCustomer.KreditGrans = newCustomer.Creditlimit = newCustomer.Creditlimit;
			existingCustomer.Poang = newCustomer.Points = newCustomer.Points;
			existingCustomer.Notering = newCustomer.Note ?? "";
			existingCustomer.Nyhetsbrev = newCustomer.Newsletter = newCustomer.Newsletter;
			existingCustomer.LevAdress = newCustomer.DeliveryAddress ?? "";
			existingCustomer.LevPostnr = newCustomer.DeliveryPostNumber ?? "";
			existingCustomer.LevOrt = newCustomer.DeliveryCity ?? "";
		}
	}
}
