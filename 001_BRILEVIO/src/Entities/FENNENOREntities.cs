/*
 * Exposes a database-first Entity Framework 6 context. The constructors choose a connection
 * string, and the model is read from mapping metadata instead of being built from the classes. One
 * DbSet per mapped entity type gives query and change-tracking access. The remaining methods wrap
 * stored procedures imported into the model. Each wrapper turns its C# arguments into
 * ObjectParameters, sending a typed null for any missing argument, and passes them with the import
 * name to the underlying ObjectContext. Wrappers with a _Result row type return ObjectResult rows;
 * the others return the int from the non-generic ExecuteFunction.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Core.Objects;

namespace BRILEVIO.Entities
{
    /// <summary>
    /// Inherits from DbContext, so an instance holds its own connection handling and change
    /// tracker, and every set and wrapper below works through them. Construct one context before
    /// using any member, and dispose it only after every result it produced has been read.
    /// </summary>
    public class FENNENOREntities : DbContext
    {
        /// <summary>
        /// Prefixing "name=" makes EF resolve the value only as a named entry in the application's
        /// connection-string configuration, and EF throws if no such entry exists. It is never read
        /// as a raw connection string or a database name. Example: passing Shop looks up the
        /// configuration entry called Shop.
        /// </summary>
        public FENNENOREntities(string connectionName)
            : base("name=" + connectionName)
        {
        }

        /// <summary>
        /// Passes the string to the base constructor unchanged, so EF decides whether it is a full
        /// connection string or a name. The boolean only selects this overload and is not passed
        /// on. Because OnModelCreating throws, the string must lead to an entity connection string
        /// that carries model metadata; a plain database connection string ends in that exception
        /// on first use.
        /// </summary>
        public FENNENOREntities(string connectionName, bool specificDatabase)
            : base(connectionName)
        {
        }

        /// <summary>
        /// Uses the config entry "FENNENOREntities", which must exist and carry model metadata.
        /// </summary>
        public FENNENOREntities()
            : base("name=FENNENOREntities")
        {
        }

        /// <summary>
        /// EF calls this only when it has to build the model from the classes, which happens when
        /// the connection carries no model metadata. Throwing here makes that misconfiguration fail
        /// at first use instead of EF quietly inferring a model from the entity classes.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // UnintentionalCodeFirstException is EF's dedicated signal for this case. Without the
            // throw, EF would fall back to code-first conventions, and a model built that way
            // would not contain the function imports called by the wrappers below.
            throw new UnintentionalCodeFirstException();
        }

        /// <summary>
        /// DbContext assigns every public DbSet property that has a setter while the context is
        /// being constructed, so these sets are non-null without explicit initialization. Each set
        /// queries and tracks one entity type from the mapped model.
        /// </summary>
        public DbSet<anvadarehkrattigheter> anvadarehkrattigheter { get; set; }
        public DbSet<anvandare> anvandare { get; set; }
        public DbSet<anvandarehk> anvandarehk { get; set; }
        public DbSet<anvandarehkbutik> anvandarehkbutik { get; set; }
        public DbSet<ArtikarRegionAlternativaStreckkoder> ArtikarRegionAlternativaStreckkoder { get; set; }
        public DbSet<artiklarbutik> artiklarbutik { get; set; }
        public DbSet<artiklarbutikalternativastreckkoder> artiklarbutikalternativastreckkoder { get; set; }
        public DbSet<artiklarbutikinleverans> artiklarbutikinleverans { get; set; }
        public DbSet<artiklarregion> artiklarregion { get; set; }
        public DbSet<artiklarregion_butikregister> artiklarregion_butikregister { get; set; }
        public DbSet<artiklarregion_ignoreraattribut> artiklarregion_ignoreraattribut { get; set; }
        public DbSet<artiklarregionuppdateringsschema> artiklarregionuppdateringsschema { get; set; }
        public DbSet<b24pricat> b24pricat { get; set; }
        public DbSet<benamningvarugrupperbutik> benamningvarugrupperbutik { get; set; }
        public DbSet<BenamningVarugrupperRegion> BenamningVarugrupperRegion { get; set; }
        public DbSet<betalningsmetod> betalningsmetod { get; set; }
        public DbSet<betalningstyp> betalningstyp { get; set; }
        public DbSet<betalningsvillkor> betalningsvillkor { get; set; }
        public DbSet<bilder> bilder { get; set; }
        public DbSet<bokningskalenderanvandare> bokningskalenderanvandare { get; set; }
        public DbSet<bokningskalenderbokningar> bokningskalenderbokningar { get; set; }
        public DbSet<bokningskalenderbutik> bokningskalenderbutik { get; set; }
        public DbSet<bokningskalenderresurser> bokningskalenderresurser { get; set; }
        public DbSet<bokningskalenderresurser_schema> bokningskalenderresurser_schema { get; set; }
        public DbSet<bokningskalendertaggar> bokningskalendertaggar { get; set; }
        public DbSet<bokningskalendertjanster> bokningskalendertjanster { get; set; }
        public DbSet<bonuskort> bonuskort { get; set; }
        public DbSet<budget> budget { get; set; }
        public DbSet<budgetmanad> budgetmanad { get; set; }
        public DbSet<butikclientsettings> butikclientsettings { get; set; }
        public DbSet<butikepostinstallningar> butikepostinstallningar { get; set; }
        public DbSet<butikleverantorsbestallning> butikleverantorsbestallning { get; set; }
        public DbSet<butikleverantorsbestallningrader> butikleverantorsbestallningrader { get; set; }
        public DbSet<butikleverantorsbestallningraderunik> butikleverantorsbestallningraderunik { get; set; }
        public DbSet<butikregister> butikregister { get; set; }
        public DbSet<butikskategorier> butikskategorier { get; set; }
        public DbSet<enheter> enheter { get; set; }
        public DbSet<errorlog> errorlog { get; set; }
        public DbSet<exportfiler> exportfiler { get; set; }
        public DbSet<forsaljning> forsaljning { get; set; }
        public DbSet<forsaljningartiklar> forsaljningartiklar { get; set; }
        public DbSet<forsaljningvarugrupper> forsaljningvarugrupper { get; set; }
        public DbSet<ignoreraattributkedjeartikelimport> ignoreraattributkedjeartikelimport { get; set; }
        public DbSet<importkalla> importkalla { get; set; }
        public DbSet<infomeddelanden> infomeddelanden { get; set; }
        public DbSet<installningarhk> installningarhk { get; set; }
        public DbSet<justeringnettobutik> justeringnettobutik { get; set; }
        public DbSet<kampanjer> kampanjer { get; set; }
        public DbSet<kedjeregister> kedjeregister { get; set; }
        public DbSet<kundkategori> kundkategori { get; set; }
        public DbSet<kundkategorihk> kundkategorihk { get; set; }
        public DbSet<kundkategorihk_butikregister> kundkategorihk_butikregister { get; set; }
        public DbSet<kundregister> kundregister { get; set; }
        public DbSet<lagerplatser> lagerplatser { get; set; }
        public DbSet<lagersaldoartiklarbutik> lagersaldoartiklarbutik { get; set; }
        public DbSet<land> land { get; set; }
        public DbSet<leveranssatt> leveranssatt { get; set; }
        public DbSet<leveransvillkor> leveransvillkor { get; set; }
        public DbSet<leverantorerbutik> leverantorerbutik { get; set; }
        public DbSet<leverantorerregion> leverantorerregion { get; set; }
        public DbSet<mallar> mallar { get; set; }
        public DbSet<MallarPlockListor> MallarPlockListor { get; set; }
        public DbSet<MallarPrisfiler> MallarPrisfiler { get; set; }
        public DbSet<MallarPrisfilerOld> MallarPrisfilerOld { get; set; }
        public DbSet<MallarPrisfilerRader> MallarPrisfilerRader { get; set; }
        public DbSet<moduler> moduler { get; set; }
        public DbSet<moms> moms { get; set; }
        public DbSet<PlockListorSchema> PlockListorSchema { get; set; }
        public DbSet<Prisfiler> Prisfiler { get; set; }
        public DbSet<prisfilerjobb> prisfilerjobb { get; set; }
        public DbSet<prisfilerjobb_butikregister> prisfilerjobb_butikregister { get; set; }
        public DbSet<prisfilerjobbfel> prisfilerjobbfel { get; set; }
        public DbSet<prislistaartiklarbutik> prislistaartiklarbutik { get; set; }
        public DbSet<prislistaartiklarregion> prislistaartiklarregion { get; set; }
        public DbSet<rabattgrupper> rabattgrupper { get; set; }
        public DbSet<rabattgrupper_butikregister> rabattgrupper_butikregister { get; set; }
        public DbSet<region> region { get; set; }
        public DbSet<saknadefakturor> saknadefakturor { get; set; }
        public DbSet<saknadekvitton> saknadekvitton { get; set; }
        public DbSet<sortiment> sortiment { get; set; }
        public DbSet<statistikForsaljning> statistikForsaljning { get; set; }
        public DbSet<statistikForsaljningArtiklar> statistikForsaljningArtiklar { get; set; }
        public DbSet<statistikForsaljningVarugrupper> statistikForsaljningVarugrupper { get; set; }
        public DbSet<statistikKvittoReferens> statistikKvittoReferens { get; set; }
        public DbSet<storleksuppsattningar> storleksuppsattningar { get; set; }
        public DbSet<storleksuppsattningarkolumner> storleksuppsattningarkolumner { get; set; }
        public DbSet<tillfalligtpris> tillfalligtpris { get; set; }
        public DbSet<tillfalligtpris_butikregister> tillfalligtpris_butikregister { get; set; }
        public DbSet<valutakurser> valutakurser { get; set; }
        public DbSet<valutor> valutor { get; set; }
        public DbSet<varubeskrivningartiklarbutik> varubeskrivningartiklarbutik { get; set; }
        public DbSet<varubeskrivningartiklarregion> varubeskrivningartiklarregion { get; set; }
        public DbSet<varugrupperbutik> varugrupperbutik { get; set; }
        public DbSet<varugrupperbutikmoms> varugrupperbutikmoms { get; set; }
        public DbSet<varugrupperregion> varugrupperregion { get; set; }
        public DbSet<varugrupperregionmoms> varugrupperregionmoms { get; set; }
        public DbSet<varugruppskategorier> varugruppskategorier { get; set; }
        /// <summary>
        /// Queries written against these sets are translated to SQL and run only when they are
        /// enumerated. The wrappers below differ: each one runs its procedure as soon as it is
        /// called.
        /// </summary>
        public DbSet<VersionsServices> VersionsServices { get; set; }

        /// <summary>
        /// Runs the imported function of the same name with six string filters. IDs, supplier names
        /// and both dates all travel as strings, so the procedure decides how each value is split
        /// or parsed. The caller must format them the way the procedure expects.
        /// </summary>
        public virtual ObjectResult<GetChartColumnSalesDepartment_Result> GetChartColumnSalesDepartment(string regionIDs, string storeIDs, string supplierNames, string salesDepartmentIDs, string startDate, string endDate)
        {
            // A null argument becomes a parameter declared only by its type, which EF sends as a
            // database NULL. A non-null value is sent as given, and that includes an empty string.
            // Declaring the string type in the null branch keeps the parameter typed, so it still
            // matches the import's signature.
            var regionIDsParameter = regionIDs != null ?
                new ObjectParameter("regionIDs", regionIDs) :
                new ObjectParameter("regionIDs", typeof(string));

            // This literal must equal the parameter name declared by the function import. Renaming
            // the C# argument is harmless, but changing this string breaks the binding when the
            // function executes.
            var storeIDsParameter = storeIDs != null ?
                new ObjectParameter("storeIDs", storeIDs) :
                new ObjectParameter("storeIDs", typeof(string));

            var supplierNamesParameter = supplierNames != null ?
                new ObjectParameter("supplierNames", supplierNames) :
                new ObjectParameter("supplierNames", typeof(string));

            var salesDepartmentIDsParameter = salesDepartmentIDs != null ?
                new ObjectParameter("salesDepartmentIDs", salesDepartmentIDs) :
                new ObjectParameter("salesDepartmentIDs", typeof(string));

            // Dates are plain strings here, so the client does no DateTime validation. A malformed
            // date only shows up once the procedure reads it.
            var startDateParameter = startDate != null ?
                new ObjectParameter("startDate", startDate) :
                new ObjectParameter("startDate", typeof(string));

            var endDateParameter = endDate != null ?
                new ObjectParameter("endDate", endDate) :
                new ObjectParameter("endDate", typeof(string));

            // The cast to IObjectContextAdapter reaches the ObjectContext that DbContext wraps,
            // because ExecuteFunction exists only there. The call runs the procedure immediately
            // and returns a forward-only ObjectResult. That result can be enumerated only once and
            // reads over the context's connection, so consume it before disposing the context. The
            // first string must match the import name in the model.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<GetChartColumnSalesDepartment_Result>("GetChartColumnSalesDepartment", regionIDsParameter, storeIDsParameter, supplierNamesParameter, salesDepartmentIDsParameter, startDateParameter, endDateParameter);
        }

        /// <summary>
        /// Same six-filter shape as GetChartColumnSalesDepartment, but the fourth filter is
        /// salesItemNos instead of salesDepartmentIDs. A caller switching between the two must pass
        /// item numbers here, not department IDs; both are strings, so the compiler will not catch
        /// a mix-up.
        /// </summary>
        public virtual ObjectResult<GetChartColumnSalesItem_Result> GetChartColumnSalesItem(string regionIDs, string storeIDs, string supplierNames, string salesItemNos, string startDate, string endDate)
        {
            var regionIDsParameter = regionIDs != null ?
                new ObjectParameter("regionIDs", regionIDs) :
                new ObjectParameter("regionIDs", typeof(string));

            var storeIDsParameter = storeIDs != null ?
                new ObjectParameter("storeIDs", storeIDs) :
                new ObjectParameter("storeIDs", typeof(string));

            var supplierNamesParameter = supplierNames != null ?
                new ObjectParameter("supplierNames", supplierNames) :
                new ObjectParameter("supplierNames", typeof(string));

            // The item-number filter follows the same null rule as the others. A null here sends
            // NULL to the procedure; it does not omit the parameter.
            var salesItemNosParameter = salesItemNos != null ?
                new ObjectParameter("salesItemNos", salesItemNos) :
                new ObjectParameter("salesItemNos", typeof(string));

            var startDateParameter = startDate != null ?
                new ObjectParameter("startDate", startDate) :
                new ObjectParameter("startDate", typeof(string));

            var endDateParameter = endDate != null ?
                new ObjectParameter("endDate", endDate) :
                new ObjectParameter("endDate", typeof(string));

            // Result rows are materialized into GetChartColumnSalesItem_Result. If the procedure's
            // result columns change, that type must change with them, or materialization fails
            // when the rows are read.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<GetChartColumnSalesItem_Result>("GetChartColumnSalesItem", regionIDsParameter, storeIDsParameter, supplierNamesParameter, salesItemNosParameter, startDateParameter, endDateParameter);
        }

        /// <summary>
        /// Takes the same arguments as GetChartColumnSalesDepartment, in the same order. Only the
        /// import name and the row type differ, so one set of filter values can feed both calls.
        /// </summary>
        public virtual ObjectResult<GetChartPieSalesDepartment_Result> GetChartPieSalesDepartment(string regionIDs, string storeIDs, string supplierNames, string salesDepartmentIDs, string startDate, string endDate)
        {
            var regionIDsParameter = regionIDs != null ?
                new ObjectParameter("regionIDs", regionIDs) :
                new ObjectParameter("regionIDs", typeof(string));

            var storeIDsParameter = storeIDs != null ?
                new ObjectParameter("storeIDs", storeIDs) :
                new ObjectParameter("storeIDs", typeof(string));

            var supplierNamesParameter = supplierNames != null ?
                new ObjectParameter("supplierNames", supplierNames) :
                new ObjectParameter("supplierNames", typeof(string));

            // Department IDs travel as one string, in whatever form the procedure expects. This
            // wrapper does not split, trim or check them.
            var salesDepartmentIDsParameter = salesDepartmentIDs != null ?
                new ObjectParameter("salesDepartmentIDs", salesDepartmentIDs) :
                new ObjectParameter("salesDepartmentIDs", typeof(string));

            var startDateParameter = startDate != null ?
                new ObjectParameter("startDate", startDate) :
                new ObjectParameter("startDate", typeof(string));

            var endDateParameter = endDate != null ?
                new ObjectParameter("endDate", endDate) :
                new ObjectParameter("endDate", typeof(string));

            // Runs at once, like the other wrappers. Enumerate the returned rows a single time,
            // and copy them into a list if they are needed twice.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<GetChartPieSalesDepartment_Result>("GetChartPieSalesDepartment", regionIDsParameter, storeIDsParameter, supplierNamesParameter, salesDepartmentIDsParameter, startDateParameter, endDateParameter);
        }

        /// <summary>
        /// Pie-chart counterpart of GetChartColumnSalesItem, with identical parameters and order.
        /// It differs only in the import it calls and the row type it returns.
        /// </summary>
        public virtual ObjectResult<GetChartPieSalesItem_Result> GetChartPieSalesItem(string regionIDs, string storeIDs, string supplierNames, string salesItemNos, string startDate, string endDate)
        {
            var regionIDsParameter = regionIDs != null ?
                new ObjectParameter("regionIDs", regionIDs) :
                new ObjectParameter("regionIDs", typeof(string));

            var storeIDsParameter = storeIDs != null ?
                new ObjectParameter("storeIDs", storeIDs) :
                new ObjectParameter("storeIDs", typeof(string));

            var supplierNamesParameter = supplierNames != null ?
                new ObjectParameter("supplierNames", supplierNames) :
                new ObjectParameter("supplierNames", typeof(string));

            // The item-number string is forwarded unchanged. A null sends a typed NULL, while an
            // empty string is sent as an empty value, and the procedure may treat those two
            // differently.
            var salesItemNosParameter = salesItemNos != null ?
                new ObjectParameter("salesItemNos", salesItemNos) :
                new ObjectParameter("salesItemNos", typeof(string));

            var startDateParameter = startDate != null ?
                new ObjectParameter("startDate", startDate) :
                new ObjectParameter("startDate", typeof(string));

            var endDateParameter = endDate != null ?
                new ObjectParameter("endDate", endDate) :
                new ObjectParameter("endDate", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<GetChartPieSalesItem_Result>("GetChartPieSalesItem", regionIDsParameter, storeIDsParameter, supplierNamesParameter, salesItemNosParameter, startDateParameter, endDateParameter);
        }

        /// <summary>
        /// Same six-filter signature as the department chart wrappers, returning
        /// GetSalesDepartment_Result rows from the import of the same name.
        /// </summary>
        public virtual ObjectResult<GetSalesDepartment_Result> GetSalesDepartment(string regionIDs, string storeIDs, string supplierNames, string salesDepartmentIDs, string startDate, string endDate)
        {
            var regionIDsParameter = regionIDs != null ?
                new ObjectParameter("regionIDs", regionIDs) :
                new ObjectParameter("regionIDs", typeof(string));

            var storeIDsParameter = storeIDs != null ?
                new ObjectParameter("storeIDs", storeIDs) :
                new ObjectParameter("storeIDs", typeof(string));

            var supplierNamesParameter = supplierNames != null ?
                new ObjectParameter("supplierNames", supplierNames) :
                new ObjectParameter("supplierNames", typeof(string));

            var salesDepartmentIDsParameter = salesDepartmentIDs != null ?
                new ObjectParameter("salesDepartmentIDs", salesDepartmentIDs) :
                new ObjectParameter("salesDepartmentIDs", typeof(string));

            var startDateParameter = startDate != null ?
                new ObjectParameter("startDate", startDate) :
                new ObjectParameter("startDate", typeof(string));

            var endDateParameter = endDate != null ?
                new ObjectParameter("endDate", endDate) :
                new ObjectParameter("endDate", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<GetSalesDepartment_Result>("GetSalesDepartment", regionIDsParameter, storeIDsParameter, supplierNamesParameter, salesDepartmentIDsParameter, startDateParameter, endDateParameter);
        }

        /// <summary>
        /// The only wrapper here with seven parameters. It takes both salesDepartmentIDs and
        /// salesItemNos, and all seven are strings, so swapping two arguments still compiles but
        /// sends the wrong filter. Named arguments at the call site guard against this.
        /// </summary>
        public virtual ObjectResult<GetSalesItem_Result> GetSalesItem(string regionIDs, string storeIDs, string supplierNames, string salesDepartmentIDs, string salesItemNos, string startDate, string endDate)
        {
            var regionIDsParameter = regionIDs != null ?
                new ObjectParameter("regionIDs", regionIDs) :
                new ObjectParameter("regionIDs", typeof(string));

            var storeIDsParameter = storeIDs != null ?
                new ObjectParameter("storeIDs", storeIDs) :
                new ObjectParameter("storeIDs", typeof(string));

            var supplierNamesParameter = supplierNames != null ?
                new ObjectParameter("supplierNames", supplierNames) :
                new ObjectParameter("supplierNames", typeof(string));

            var salesDepartmentIDsParameter = salesDepartmentIDs != null ?
                new ObjectParameter("salesDepartmentIDs", salesDepartmentIDs) :
                new ObjectParameter("salesDepartmentIDs", typeof(string));

            // The item-number filter sits between the department filter and the dates, both here
            // and in the ExecuteFunction call. The order in that call mirrors the signature.
            var salesItemNosParameter = salesItemNos != null ?
                new ObjectParameter("salesItemNos", salesItemNos) :
                new ObjectParameter("salesItemNos", typeof(string));

            var startDateParameter = startDate != null ?
                new ObjectParameter("startDate", startDate) :
                new ObjectParameter("startDate", typeof(string));

            var endDateParameter = endDate != null ?
                new ObjectParameter("endDate", endDate) :
                new ObjectParameter("endDate", typeof(string));

            // Seven parameters are passed. Each is matched by the name given in its
            // ObjectParameter, so every literal must correspond to a parameter of the GetSalesItem
            // import.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<GetSalesItem_Result>("GetSalesItem", regionIDsParameter, storeIDsParameter, supplierNamesParameter, salesDepartmentIDsParameter, salesItemNosParameter, startDateParameter, endDateParameter);
        }

        /// <summary>
        /// Calls the non-generic ExecuteFunction, so no rows come back. The int returned is the
        /// affected-row count the database reports for the procedure.
        /// </summary>
        public virtual int InsertStatistics(string date, Nullable<int> butiksid)
        {
            var dateParameter = date != null ?
                new ObjectParameter("date", date) :
                new ObjectParameter("date", typeof(string));

            // When butiksid has a value, boxing the Nullable yields a plain boxed int, and the
            // parameter is typed int from that value. Example: 7 is sent as int 7, while null is
            // sent as a NULL declared as int.
            var butiksidParameter = butiksid.HasValue ?
                new ObjectParameter("butiksid", butiksid) :
                new ObjectParameter("butiksid", typeof(int));

            // The procedure runs immediately. Any error raised by the database surfaces as an
            // exception from this call, not later.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("InsertStatistics", dateParameter, butiksidParameter);
        }

        /// <summary>
        /// Takes the same two values as InsertStatistics, but with butiksid first and the date
        /// second. The types differ (int? and string), so a call with the two swapped does not
        /// compile.
        /// </summary>
        public virtual int InsertStatisticSale(Nullable<int> butiksid, string date)
        {
            var butiksidParameter = butiksid.HasValue ?
                new ObjectParameter("butiksid", butiksid) :
                new ObjectParameter("butiksid", typeof(int));

            var dateParameter = date != null ?
                new ObjectParameter("date", date) :
                new ObjectParameter("date", typeof(string));

            // Returns the affected-row count as reported by the provider. It is not a count of
            // statistics rows in any table shown here.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("InsertStatisticSale", butiksidParameter, dateParameter);
        }

        /// <summary>
        /// The dates are typed DateTime? here, unlike the string dates of the chart wrappers.
        /// Conversion therefore happens on the client, and the procedure receives real date values.
        /// A missing date or store id becomes a typed NULL.
        /// </summary>
        public virtual ObjectResult<ShelfWarmer_Result> ShelfWarmer(Nullable<System.DateTime> salesDate, Nullable<System.DateTime> deliveryDate, Nullable<int> storeId)
        {
            // The null branch declares System.DateTime rather than Nullable<DateTime>. The
            // declared type describes the database value, and the null comes from supplying no
            // value.
            var salesDateParameter = salesDate.HasValue ?
                new ObjectParameter("salesDate", salesDate) :
                new ObjectParameter("salesDate", typeof(System.DateTime));

            var deliveryDateParameter = deliveryDate.HasValue ?
                new ObjectParameter("deliveryDate", deliveryDate) :
                new ObjectParameter("deliveryDate", typeof(System.DateTime));

            var storeIdParameter = storeId.HasValue ?
                new ObjectParameter("storeId", storeId) :
                new ObjectParameter("storeId", typeof(int));

            // Three parameters are passed in signature order. The rows are materialized as
            // ShelfWarmer_Result when the returned ObjectResult is enumerated.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<ShelfWarmer_Result>("ShelfWarmer", salesDateParameter, deliveryDateParameter, storeIdParameter);
        }

        /// <summary>
        /// First of the search wrappers. Each takes a search term, a nullable int named results,
        /// and a string of store ids, and what the procedure does with each is decided on the
        /// database side. A null int sends NULL, not zero.
        /// </summary>
        public virtual ObjectResult<spu_searchBarcodes_Result> spu_searchBarcodes(string searchString, Nullable<int> results, string storeIds)
        {
            var searchStringParameter = searchString != null ?
                new ObjectParameter("searchString", searchString) :
                new ObjectParameter("searchString", typeof(string));

            // results follows the same Nullable rule as butiksid: a value is sent as int, and no
            // value is sent as a NULL declared as int.
            var resultsParameter = results.HasValue ?
                new ObjectParameter("results", results) :
                new ObjectParameter("results", typeof(int));

            var storeIdsParameter = storeIds != null ?
                new ObjectParameter("storeIds", storeIds) :
                new ObjectParameter("storeIds", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spu_searchBarcodes_Result>("spu_searchBarcodes", searchStringParameter, resultsParameter, storeIdsParameter);
        }

        /// <summary>
        /// Same three parameters as spu_searchBarcodes, with only the import name and row type
        /// changing. A caller can dispatch among the search wrappers with identical arguments.
        /// </summary>
        public virtual ObjectResult<spu_searchCatalogueNumber_Result> spu_searchCatalogueNumber(string searchString, Nullable<int> results, string storeIds)
        {
            var searchStringParameter = searchString != null ?
                new ObjectParameter("searchString", searchString) :
                new ObjectParameter("searchString", typeof(string));

            var resultsParameter = results.HasValue ?
                new ObjectParameter("results", results) :
                new ObjectParameter("results", typeof(int));

            var storeIdsParameter = storeIds != null ?
                new ObjectParameter("storeIds", storeIds) :
                new ObjectParameter("storeIds", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spu_searchCatalogueNumber_Result>("spu_searchCatalogueNumber", searchStringParameter, resultsParameter, storeIdsParameter);
        }

        public virtual ObjectResult<spu_searchChainDepartmentDescription_Result> spu_searchChainDepartmentDescription(string searchString, Nullable<int> results, string storeIds)
        {
            var searchStringParameter = searchString != null ?
                new ObjectParameter("searchString", searchString) :
                new ObjectParameter("searchString", typeof(string));

            var resultsParameter = results.HasValue ?
                new ObjectParameter("results", results) :
                new ObjectParameter("results", typeof(int));

            var storeIdsParameter = storeIds != null ?
                new ObjectParameter("storeIds", storeIds) :
                new ObjectParameter("storeIds", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spu_searchChainDepartmentDescription_Result>("spu_searchChainDepartmentDescription", searchStringParameter, resultsParameter, storeIdsParameter);
        }

        /// <summary>
        /// Like the other search wrappers, this one runs the query at once and streams its rows. A
        /// search issued while an earlier ObjectResult from the same context is still open may need
        /// the connection to allow multiple active result sets.
        /// </summary>
        public virtual ObjectResult<spu_searchChainItemBarcode_Result> spu_searchChainItemBarcode(string searchString, Nullable<int> results, string storeIds)
        {
            var searchStringParameter = searchString != null ?
                new ObjectParameter("searchString", searchString) :
                new ObjectParameter("searchString", typeof(string));

            var resultsParameter = results.HasValue ?
                new ObjectParameter("results", results) :
                new ObjectParameter("results", typeof(int));

            var storeIdsParameter = storeIds != null ?
                new ObjectParameter("storeIds", storeIds) :
                new ObjectParameter("storeIds", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spu_searchChainItemBarcode_Result>("spu_searchChainItemBarcode", searchStringParameter, resultsParameter, storeIdsParameter);
        }

        public virtual ObjectResult<spu_searchChainItemCatalogueNumber_Result> spu_searchChainItemCatalogueNumber(string searchString, Nullable<int> results, string storeIds)
        {
            var searchStringParameter = searchString != null ?
                new ObjectParameter("searchString", searchString) :
                new ObjectParameter("searchString", typeof(string));

            var resultsParameter = results.HasValue ?
                new ObjectParameter("results", results) :
                new ObjectParameter("results", typeof(int));

            var storeIdsParameter = storeIds != null ?
                new ObjectParameter("storeIds", storeIds) :
                new ObjectParameter("storeIds", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spu_searchChainItemCatalogueNumber_Result>("spu_searchChainItemCatalogueNumber", searchStringParameter, resultsParameter, storeIdsParameter);
        }

        public virtual ObjectResult<spu_searchChainItemDescription_Result> spu_searchChainItemDescription(string searchString, Nullable<int> results, string storeIds)
        {
            var searchStringParameter = searchString != null ?
                new ObjectParameter("searchString", searchString) :
                new ObjectParameter("searchString", typeof(string));

            var resultsParameter = results.HasValue ?
                new ObjectParameter("results", results) :
                new ObjectParameter("results", typeof(int));

            var storeIdsParameter = storeIds != null ?
                new ObjectParameter("storeIds", storeIds) :
                new ObjectParameter("storeIds", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spu_searchChainItemDescription_Result>("spu_searchChainItemDescription", searchStringParameter, resultsParameter, storeIdsParameter);
        }

        /// <summary>
        /// Parameter names here are searchString, results and storeIds. They must match this
        /// import's declared names, so copying the wrapper for a new import means checking each
        /// literal against that import.
        /// </summary>
        public virtual ObjectResult<spu_searchChainItemNumber_Result> spu_searchChainItemNumber(string searchString, Nullable<int> results, string storeIds)
        {
            var searchStringParameter = searchString != null ?
                new ObjectParameter("searchString", searchString) :
                new ObjectParameter("searchString", typeof(string));

            var resultsParameter = results.HasValue ?
                new ObjectParameter("results", results) :
                new ObjectParameter("results", typeof(int));

            var storeIdsParameter = storeIds != null ?
                new ObjectParameter("storeIds", storeIds) :
                new ObjectParameter("storeIds", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spu_searchChainItemNumber_Result>("spu_searchChainItemNumber", searchStringParameter, resultsParameter, storeIdsParameter);
        }

        public virtual ObjectResult<spu_searchChainSupplierName_Result> spu_searchChainSupplierName(string searchString, Nullable<int> results, string storeIds)
        {
            var searchStringParameter = searchString != null ?
                new ObjectParameter("searchString", searchString) :
                new ObjectParameter("searchString", typeof(string));

            var resultsParameter = results.HasValue ?
                new ObjectParameter("results", results) :
                new ObjectParameter("results", typeof(int));

            var storeIdsParameter = storeIds != null ?
                new ObjectParameter("storeIds", storeIds) :
                new ObjectParameter("storeIds", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spu_searchChainSupplierName_Result>("spu_searchChainSupplierName", searchStringParameter, resultsParameter, storeIdsParameter);
        }

        /// <summary>
        /// The search term is passed through as given, with no trimming or wildcard added here. Any
        /// matching rules belong to the procedure.
        /// </summary>
        public virtual ObjectResult<spu_searchItemDescription_Result> spu_searchItemDescription(string searchString, Nullable<int> results, string storeIds)
        {
            var searchStringParameter = searchString != null ?
                new ObjectParameter("searchString", searchString) :
                new ObjectParameter("searchString", typeof(string));

            var resultsParameter = results.HasValue ?
                new ObjectParameter("results", results) :
                new ObjectParameter("results", typeof(int));

            var storeIdsParameter = storeIds != null ?
                new ObjectParameter("storeIds", storeIds) :
                new ObjectParameter("storeIds", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spu_searchItemDescription_Result>("spu_searchItemDescription", searchStringParameter, resultsParameter, storeIdsParameter);
        }

        /// <summary>
        /// Sends its term under the name searchText instead of the searchString used by the other
        /// search wrappers. The literal must stay as it is to match this import's parameter.
        /// </summary>
        public virtual ObjectResult<spu_searchItemNumber_Result> spu_searchItemNumber(string searchText, Nullable<int> results, string storeIds)
        {
            var searchTextParameter = searchText != null ?
                new ObjectParameter("searchText", searchText) :
                new ObjectParameter("searchText", typeof(string));

            var resultsParameter = results.HasValue ?
                new ObjectParameter("results", results) :
                new ObjectParameter("results", typeof(int));

            var storeIdsParameter = storeIds != null ?
                new ObjectParameter("storeIds", storeIds) :
                new ObjectParameter("storeIds", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spu_searchItemNumber_Result>("spu_searchItemNumber", searchTextParameter, resultsParameter, storeIdsParameter);
        }

        /// <summary>
        /// Same parameter shape and null handling as the other search wrappers. It returns
        /// spu_searchStoreName_Result rows from the import of the same name.
        /// </summary>
        public virtual ObjectResult<spu_searchStoreName_Result> spu_searchStoreName(string searchString, Nullable<int> results, string storeIds)
        {
            var searchStringParameter = searchString != null ?
                new ObjectParameter("searchString", searchString) :
                new ObjectParameter("searchString", typeof(string));

            var resultsParameter = results.HasValue ?
                new ObjectParameter("results", results) :
                new ObjectParameter("results", typeof(int));

            var storeIdsParameter = storeIds != null ?
                new ObjectParameter("storeIds", storeIds) :
                new ObjectParameter("storeIds", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spu_searchStoreName_Result>("spu_searchStoreName", searchStringParameter, resultsParameter, storeIdsParameter);
        }

        /// <summary>
        /// Last of the search wrappers. As with the others, a null storeIds string sends NULL
        /// rather than an empty list.
        /// </summary>
        public virtual ObjectResult<spu_searchStoreUser_Result> spu_searchStoreUser(string searchString, Nullable<int> results, string storeIds)
        {
            var searchStringParameter = searchString != null ?
                new ObjectParameter("searchString", searchString) :
                new ObjectParameter("searchString", typeof(string));

            var resultsParameter = results.HasValue ?
                new ObjectParameter("results", results) :
                new ObjectParameter("results", typeof(int));

            var storeIdsParameter = storeIds != null ?
                new ObjectParameter("storeIds", storeIds) :
                new ObjectParameter("storeIds", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spu_searchStoreUser_Result>("spu_searchStoreUser", searchStringParameter, resultsParameter, storeIdsParameter);
        }

        /// <summary>
        /// Takes no arguments, so ExecuteFunction receives only the import name and the procedure's
        /// scope is fixed entirely on the database side. The int is the affected-row count the
        /// provider reports.
        /// </summary>
        public virtual int statistikForsaljningArtiklarDag()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("statistikForsaljningArtiklarDag");
        }

        /// <summary>
        /// Independent of the other two parameterless statistics calls. This class does not order
        /// them, so any required sequence between them must be kept by the caller.
        /// </summary>
        public virtual int statistikForsaljningDag()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("statistikForsaljningDag");
        }

        /// <summary>
        /// Like its two siblings, it runs synchronously on the context's connection and returns as
        /// soon as the procedure finishes or throws.
        /// </summary>
        public virtual int statistikForsaljningVarugrupperDag()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("statistikForsaljningVarugrupperDag");
        }
    }
}
