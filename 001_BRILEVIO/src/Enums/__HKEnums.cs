namespace BRILEVIO.Enums{
    /// <summary>
    /// Numbering starts at 1, so 0 is not a defined type.
    /// </summary>
    public enum BookingEmailType{
        Booking = 1,
        Confirm,
        Rejecct,
        Delete
    }

    /// <summary>
    /// Numbers are explicit, so the order can change without changing the values.
    /// </summary>
    public enum ChainItemAttribute
    {
        Description = 0,
        Barcode = 1,
        CatalogueNo = 2,
        Supplier = 3,
        BuyPrice = 4,
        ExtraFields = 5
    }

    public enum ControllerAction
	{
		GetStoresByRegionIDs = 0,
		GetSuppliersByStoreIDs = 1,
		PostSuppliers = 2
	}

	/// <summary>
	/// Starts at 1, so an unset value of 0 is not a defined country.
	/// </summary>
	public enum CountryEnum
	{
		Sweden = 1,
		Norway = 2,
		Denmark = 3,
		Finland = 4,
	}

    /// <summary>
    /// Starts at 1, so 0 is not a defined currency.
    /// </summary>
    public enum Currency
	{
		SwedishKrona = 1,
		NorwegianKrone = 2,
		DanishKrone = 3,
		Euro = 4,
		UsDollar = 5,
		HkDollar = 6,
		PoundSterling = 7,

		// The till service's names for the same currencies.
		SEK = SwedishKrona,
		NOK = NorwegianKrone,
		DKK = DanishKrone,
		EUR = Euro,
		USD = UsDollar,
		HKD = HkDollar,
		GBP = PoundSterling
	}

    /// <summary>
    /// Implicit numbering from 1. Inserting a member in the middle shifts every later value.
    /// </summary>
    public enum HkType
    {
        StoreItemNumber = 1,
        StoreItemName,
        StoreItemBarcode,
        StoreItemCatalogueNumber,
        ChainDepartment,
        Store,
        Cashier,
        ChainSupplier,
        ChainItemItemNumber,
        ChainItemBarcode,
        ChainItemCatalogueNumber,
        ChainItemDescription,
        /// <summary>
        /// Any kind: a search asked for with this type alone runs the store-level and chain-level
        /// kinds.
        /// </summary>
        AnyHkTargetHitType,
    }
	public enum ImportSource
	{
		Cycleurope = 1,
		B24 = 2,
		MEYPOSIFLEX = 3
	}

	/// <summary>
	/// The 1 to 8 range is for cash register rights, 100 for office rights, 1000 for super admin
	/// and 1337 for development. UserPrivileges.ModuleId stores these numbers, so keep them stable.
	/// </summary>
	public enum ModuleEnum
	{

        // We gör en klar skillnad på Kassa och Kontorsrättigheter
        // Kassa
		Basic = 1,
		Inventory = 2,
		Statistics = 3,
		Logistics = 4,
        GiftCard = 5,
        BookingCalendar = 6,
        // Kontor
        Api = 100,
        // Kontor Suepr admin
        SuperUser = 1000,
        // Utveckling
		Development = 1337
	}

    /// <summary>
    /// Starts at 1, so 0 is not a defined payment method.
    /// </summary>
    public enum PaymentMethods
    {
        Cash = 1,
        CreditCard = 2,
        GiftCard = 3,

        // The till service's names: card payments and vouchers (checks).
        Debit = CreditCard,
        Check = GiftCard
    }

    /// <summary>
    /// The numbers are stored on PriceFileTemplateRow, and the gaps are part of that scheme. Ignore
    /// (-1) skips a column. Sizes use 100 to 109. Each language uses a block of 1000: +0 is
    /// description, +1 buy price, +2 sell price. For example, 2001 is the Norwegian buy price.
    /// </summary>
    public enum TemplateColumnType
    {
        Ignore = -1,
        ItemNumber = 1,
        Barcode = 3,
        CatalogNumber = 4,
        Supplier = 5,
        Extra1 = 6,
        Extra2 = 7,
        Extra3 = 8,
        Extra4 = 9,
        Extra5 = 10,
        Extra6 = 11,
        Extra7 = 12,
        Extra8 = 13,
        Extra9 = 14,
        Extra10 = 15,
        Extra11 = 16,
        Extra12 = 17,
        Deleted = 18,
        Unit = 19,
        Department = 23,
        UpdateTime = 24,
        ItemCode = 26,
        Colour = 28,
        OneSize = 100,
        SizeXS = 101,
        SizeS = 102,
        SizeM = 103,
        SizeL = 104,
        SizeXL = 105,
        SizeXXL = 106,
        Size3XL = 107,
        Size4XL = 108,
        Size5XL = 109,
        DescriptionSwedish = 1000,
        BuyPriceSwedish = 1001,
        SellPriceSwedish = 1002,
        DescriptionNorwegian = 2000,
        BuypriceNorwegian = 2001,
        SellPriceNorwegian = 2002,
        DescriptionFinnish = 3000,
        BuypriceFinnish = 3001,
        SellPriceFinnish = 3002,
        DescriptionDanish = 4000,
        BuypriceDanish = 4001,
        SellPriceDanish = 4002
    }


    /// <summary>
    /// Implicit numbering from 1, so St is 1, Kg is 2 and so on. Adding a member anywhere but the
    /// end renumbers the later units.
    /// </summary>
    public enum UnitEnum
	{
		/// <summary>
		/// Styck
		/// </summary>
		St = 1,
		/// <summary>
		/// Kilogram
		/// </summary>
		Kg,
		/// <summary>
		/// Liter
		/// </summary>
		Liter,
		/// <summary>
		/// Meter
		/// </summary>
		Meter,
		/// <summary>
		/// Centimeter
		/// </summary>
		Centimeter,
		/// <summary>
		/// Cykel
		/// </summary>
		Cykel,
		/// <summary>
		/// Gram
		/// </summary>
		Gram,
		/// <summary>
		/// Hektogram
		/// </summary>
		Hektogram,
		/// <summary>
		/// XStyck
		/// </summary>
		XSt,
		/// <summary>
		/// Centiliter
		/// </summary>
		Centiliter,
		/// <summary>
		/// Deciliter
		/// </summary>
		Deciliter,
		/// <summary>
		/// Timme
		/// </summary>
		Timme,
		/// <summary>
		/// Kvadratmeter
		/// </summary>
		M2,
		/// <summary>
		/// Kubikmeter
		/// </summary>
		M3,
		/// <summary>
		/// Vapen
		/// </summary>
		Vapen,
		/// <summary>
		/// Serienummer
		/// </summary>
		Serienummer
	}

	/// <summary>
	/// Implicit numbering from 1, so Sweden25 is 1 and Denmark0 is 13. The member order fixes these
	/// numbers, and the rate is encoded only in the name.
	/// </summary>
	public enum VatEnum
	{
		Sweden25 = 1,
		Sweden12,
		Sweden6,
		Sweden0,
		Norway25,
		Norway14,
		Norway8,
		Nowray0,
		Finland24,
		Finland14,
		Finland10,
		Denmark25,
		Denmark0,
	}
}
