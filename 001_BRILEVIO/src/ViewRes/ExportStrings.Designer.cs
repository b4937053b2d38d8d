namespace ViewRes {
    /// <summary>
    ///   En klass med strikt typning för att slå upp lokaliserade strängar osv.
    /// </summary>
    // Den här klassen har genererats automatiskt av StronglyTypedResourceBuilder
    // klass via ett verktyg som t.ex. ResGen eller Visual Studio.
    // För att lägga till eller ta bort ett medlem ska du redigera .ResX-filen och sedan använda /str för att köra
    // om ResGen med alternativet /str eller skapa igen ditt VS-projekt.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ExportStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ExportStrings() {
        }
        
        /// <summary>
        ///   Returnerar cachelagrad ResourceManager-instans som används av den här klassen.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BRILEVIO.Resources.Export.ExportStrings", typeof(ExportStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Åsidosätter aktuell trådss CurrentUICulture-egenskap för alla
        ///   resurs-Lookups som använder denna strikt typade resurs.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Letar upp en lokaliserad sträng som liknar Inköpspris.
        /// </summary>
        public static string ColumnBuyPrice {
            get {
                return ResourceManager.GetString("ColumnBuyPrice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Letar upp en lokaliserad sträng som liknar Täckningsbidrag.
        /// </summary>
        public static string ColumnContributionMargin {
            get {
                return ResourceManager.GetString("ColumnContributionMargin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Letar upp en lokaliserad sträng som liknar Täckningsbidragsgrad.
        /// </summary>
        public static string ColumnContributionMarginRatio {
            get {
                return ResourceManager.GetString("ColumnContributionMarginRatio", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Letar upp en lokaliserad sträng som liknar Datum.
        /// </summary>
        public static string ColumnDate {
            get {
                return ResourceManager.GetString("ColumnDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Letar upp en lokaliserad sträng som liknar Första leveransdatum.
        /// </summary>
        public static string ColumnDateFirstDelivered {
            get {
                return ResourceManager.GetString("ColumnDateFirstDelivered", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Letar upp en lokaliserad sträng som liknar Varugrupp.
        /// </summary>
        public static string ColumnDepartment {
            get {
                return ResourceManager.GetString("ColumnDepartment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Letar upp en lokaliserad sträng som liknar ID.
        /// </summary>
        public static string ColumnID {
            get {
                return ResourceManager.GetString("ColumnID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Letar upp en lokaliserad sträng som liknar Artikelnummer.
        /// </summary>
        public static string ColumnItemNumber {
            get {
                return ResourceManager.GetString("ColumnItemNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Letar upp en lokaliserad sträng som liknar Namn.
        /// </summary>
        public static string ColumnName {
            get {
                return ResourceManager.GetString("ColumnName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Letar upp en lokaliserad sträng som liknar Netto.
        /// </summary>
        public static string ColumnNet {
            get {
                return ResourceManager.GetString("ColumnNet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Letar upp en lokaliserad sträng som liknar Antal.
        /// </summary>
        public static string ColumnQuantity {
            get {
                return ResourceManager.GetString("ColumnQuantity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Letar upp en lokaliserad sträng som liknar Levererat antal.
        /// </summary>
        public static string ColumnQuantityDelivered {
            get {
                return ResourceManager.GetString("ColumnQuantityDelivered", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Letar upp en lokaliserad sträng som liknar Försäljningspris.
        /// </summary>
        public static string ColumnSellPrice {
            get {
                return ResourceManager.GetString("ColumnSellPrice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Letar upp en lokaliserad sträng som liknar Butik.
        /// </summary>
        public static string ColumnStore {
            get {
                return ResourceManager.GetString("ColumnStore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Letar upp en lokaliserad sträng som liknar Leverantör.
        /// </summary>
        public static string ColumnSupplier {
            get {
                return ResourceManager.GetString("ColumnSupplier", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Letar upp en lokaliserad sträng som liknar Totalt netto.
        /// </summary>
        public static string ColumnTotalNet {
            get {
                return ResourceManager.GetString("ColumnTotalNet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Letar upp en lokaliserad sträng som liknar Försäljningsrapport.
        /// </summary>
        public static string FileSalesReport {
            get {
                return ResourceManager.GetString("FileSalesReport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Letar upp en lokaliserad sträng som liknar Sålda varugrupper.
        /// </summary>
        public static string SheetLabelSalesDepartment {
            get {
                return ResourceManager.GetString("SheetLabelSalesDepartment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Letar upp en lokaliserad sträng som liknar Varugrupper.
        /// </summary>
        public static string SheetLabelSalesDepartmentShort {
            get {
                return ResourceManager.GetString("SheetLabelSalesDepartmentShort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Letar upp en lokaliserad sträng som liknar Sålda artiklar.
        /// </summary>
        public static string SheetLabelSalesItem {
            get {
                return ResourceManager.GetString("SheetLabelSalesItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Letar upp en lokaliserad sträng som liknar Artiklar.
        /// </summary>
        public static string SheetLabelSalesItemShort {
            get {
                return ResourceManager.GetString("SheetLabelSalesItemShort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Letar upp en lokaliserad sträng som liknar Dag per Dag.
        /// </summary>
        public static string SheetLabelSalesPerDay {
            get {
                return ResourceManager.GetString("SheetLabelSalesPerDay", resourceCulture);
            }
        }
    }
}
