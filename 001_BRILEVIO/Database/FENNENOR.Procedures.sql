-- FENNENOR stored procedures called by 001_BRILEVIO. Run after FENNENOR.sql.
-- Parameter names are those of the wrappers in Entities/FENNENOREntities.cs (EF function imports).
-- The spu_search* procedures: @storeIds is a comma-separated list of store ids ("3,7"); empty or
-- NULL means every store. Chain-level searches keep to the regions of those stores.

CREATE PROCEDURE [dbo].[spu_searchItemNumber] @searchText nvarchar(400), @results int, @storeIds nvarchar(max)
AS
BEGIN
  SELECT TOP (@results) a.id AS id, a.artikelnr AS itemnumber
  FROM artiklarbutik a INNER JOIN varugrupperbutik v ON v.id = a.varugrupp
  WHERE a.borttagen = 0 AND a.artikelnr LIKE '%' + @searchText + '%'
    AND (ISNULL(@storeIds, '') = '' OR ',' + @storeIds + ',' LIKE '%,' + CAST(v.kundid AS nvarchar(12)) + ',%')
  ORDER BY a.artikelnr
END
GO
CREATE PROCEDURE [dbo].[spu_searchBarcodes] @searchString nvarchar(400), @results int, @storeIds nvarchar(max)
AS
BEGIN
  SELECT TOP (@results) x.id AS id, x.barcode AS barcode
  FROM (SELECT a.id AS id, a.streckkod AS barcode, v.kundid AS kundid
        FROM artiklarbutik a INNER JOIN varugrupperbutik v ON v.id = a.varugrupp
        WHERE a.borttagen = 0
        UNION
        SELECT a.id, s.streckkod, v.kundid
        FROM artiklarbutikalternativastreckkoder s INNER JOIN artiklarbutik a ON a.id = s.artiklarbutikid
          INNER JOIN varugrupperbutik v ON v.id = a.varugrupp
        WHERE a.borttagen = 0) AS x
  WHERE x.barcode LIKE '%' + @searchString + '%'
    AND (ISNULL(@storeIds, '') = '' OR ',' + @storeIds + ',' LIKE '%,' + CAST(x.kundid AS nvarchar(12)) + ',%')
  ORDER BY x.barcode
END
GO
CREATE PROCEDURE [dbo].[spu_searchCatalogueNumber] @searchString nvarchar(400), @results int, @storeIds nvarchar(max)
AS
BEGIN
  SELECT TOP (@results) a.id AS id, a.katalognr AS cataloguenumber
  FROM artiklarbutik a INNER JOIN varugrupperbutik v ON v.id = a.varugrupp
  WHERE a.borttagen = 0 AND a.katalognr LIKE '%' + @searchString + '%'
    AND (ISNULL(@storeIds, '') = '' OR ',' + @storeIds + ',' LIKE '%,' + CAST(v.kundid AS nvarchar(12)) + ',%')
  ORDER BY a.katalognr
END
GO
CREATE PROCEDURE [dbo].[spu_searchItemDescription] @searchString nvarchar(400), @results int, @storeIds nvarchar(max)
AS
BEGIN
  SELECT TOP (@results) a.id AS id, d.varubeskrivning AS description
  FROM varubeskrivningartiklarbutik d INNER JOIN artiklarbutik a ON a.id = d.artiklarkunderid
    INNER JOIN varugrupperbutik v ON v.id = a.varugrupp
  WHERE a.borttagen = 0 AND d.varubeskrivning LIKE '%' + @searchString + '%'
    AND (ISNULL(@storeIds, '') = '' OR ',' + @storeIds + ',' LIKE '%,' + CAST(v.kundid AS nvarchar(12)) + ',%')
  ORDER BY d.varubeskrivning
END
GO
CREATE PROCEDURE [dbo].[spu_searchStoreName] @searchString nvarchar(400), @results int, @storeIds nvarchar(max)
AS
BEGIN
  SELECT TOP (@results) b.id AS id, b.namn AS description
  FROM butikregister b
  WHERE (b.namn LIKE '%' + @searchString + '%' OR b.kortnamn LIKE '%' + @searchString + '%')
    AND (ISNULL(@storeIds, '') = '' OR ',' + @storeIds + ',' LIKE '%,' + CAST(b.id AS nvarchar(12)) + ',%')
  ORDER BY b.namn
END
GO
CREATE PROCEDURE [dbo].[spu_searchStoreUser] @searchString nvarchar(400), @results int, @storeIds nvarchar(max)
AS
BEGIN
  SELECT TOP (@results) u.id AS id, u.namn AS description
  FROM anvandare u
  WHERE (u.namn LIKE '%' + @searchString + '%' OR u.signatur LIKE '%' + @searchString + '%')
    AND (ISNULL(@storeIds, '') = '' OR ',' + @storeIds + ',' LIKE '%,' + CAST(u.butikregisterid AS nvarchar(12)) + ',%')
  ORDER BY u.namn
END
GO
CREATE PROCEDURE [dbo].[spu_searchChainSupplierName] @searchString nvarchar(400), @results int, @storeIds nvarchar(max)
AS
BEGIN
  SELECT TOP (@results) l.id AS id, l.namn AS description
  FROM leverantorerregion l
  WHERE l.id <> -1 AND l.namn LIKE '%' + @searchString + '%'
  ORDER BY l.namn
END
GO
CREATE PROCEDURE [dbo].[spu_searchChainDepartmentDescription] @searchString nvarchar(400), @results int, @storeIds nvarchar(max)
AS
BEGIN
  SELECT TOP (@results) n.VarugruppRegionId AS id, n.Benamning AS description
  FROM BenamningVarugrupperRegion n
  WHERE n.Benamning LIKE '%' + @searchString + '%'
    AND (ISNULL(@storeIds, '') = '' OR EXISTS (SELECT 1 FROM butikregister b WHERE b.regionid = n.RegionId
      AND ',' + @storeIds + ',' LIKE '%,' + CAST(b.id AS nvarchar(12)) + ',%'))
  ORDER BY n.Benamning
END
GO
CREATE PROCEDURE [dbo].[spu_searchChainItemNumber] @searchString nvarchar(400), @results int, @storeIds nvarchar(max)
AS
BEGIN
  SELECT TOP (@results) a.id AS id, a.artikelnr AS itemnumber
  FROM artiklarregion a INNER JOIN varugrupperregion g ON g.id = a.varugrupperregionid
  WHERE a.borttagen = 0 AND a.artikelnr LIKE '%' + @searchString + '%'
    AND (ISNULL(@storeIds, '') = '' OR EXISTS (SELECT 1 FROM butikregister b WHERE b.regionid = g.regionid
      AND ',' + @storeIds + ',' LIKE '%,' + CAST(b.id AS nvarchar(12)) + ',%'))
  ORDER BY a.artikelnr
END
GO
CREATE PROCEDURE [dbo].[spu_searchChainItemBarcode] @searchString nvarchar(400), @results int, @storeIds nvarchar(max)
AS
BEGIN
  SELECT TOP (@results) x.id AS id, x.barcode AS barcode
  FROM (SELECT a.id AS id, a.streckkod AS barcode, g.regionid AS regionid
        FROM artiklarregion a INNER JOIN varugrupperregion g ON g.id = a.varugrupperregionid
        WHERE a.borttagen = 0
        UNION
        SELECT a.id, s.Streckkod, g.regionid
        FROM ArtikarRegionAlternativaStreckkoder s INNER JOIN artiklarregion a ON a.id = s.ArtiklarRegionId
          INNER JOIN varugrupperregion g ON g.id = a.varugrupperregionid
        WHERE a.borttagen = 0) AS x
  WHERE x.barcode LIKE '%' + @searchString + '%'
    AND (ISNULL(@storeIds, '') = '' OR EXISTS (SELECT 1 FROM butikregister b WHERE b.regionid = x.regionid
      AND ',' + @storeIds + ',' LIKE '%,' + CAST(b.id AS nvarchar(12)) + ',%'))
  ORDER BY x.barcode
END
GO
CREATE PROCEDURE [dbo].[spu_searchChainItemCatalogueNumber] @searchString nvarchar(400), @results int, @storeIds nvarchar(max)
AS
BEGIN
  SELECT TOP (@results) a.id AS id, a.katalognr AS catalogueNumber
  FROM artiklarregion a INNER JOIN varugrupperregion g ON g.id = a.varugrupperregionid
  WHERE a.borttagen = 0 AND a.katalognr LIKE '%' + @searchString + '%'
    AND (ISNULL(@storeIds, '') = '' OR EXISTS (SELECT 1 FROM butikregister b WHERE b.regionid = g.regionid
      AND ',' + @storeIds + ',' LIKE '%,' + CAST(b.id AS nvarchar(12)) + ',%'))
  ORDER BY a.katalognr
END
GO
CREATE PROCEDURE [dbo].[spu_searchChainItemDescription] @searchString nvarchar(400), @results int, @storeIds nvarchar(max)
AS
BEGIN
  SELECT TOP (@results) a.id AS id, d.varubeskrivning AS description
  FROM varubeskrivningartiklarregion d INNER JOIN artiklarregion a ON a.id = d.artiklarregionid
    INNER JOIN varugrupperregion g ON g.id = a.varugrupperregionid
  WHERE a.borttagen = 0 AND d.varubeskrivning LIKE '%' + @searchString + '%'
    AND (ISNULL(@storeIds, '') = '' OR EXISTS (SELECT 1 FROM butikregister b WHERE b.regionid = g.regionid
      AND ',' + @storeIds + ',' LIKE '%,' + CAST(b.id AS nvarchar(12)) + ',%'))
  ORDER BY d.varubeskrivning
END
GO
-- Slow movers of one store: articles in stock that have not been sold since @salesDate and not
-- delivered since @deliveryDate. A missing date comes back as 1900-01-01.
CREATE PROCEDURE [dbo].[ShelfWarmer] @salesDate datetime, @deliveryDate datetime, @storeId int
AS
BEGIN
  SELECT x.ItemNo AS ItemNo, x.Description AS Description, x.StockCount AS StockCount,
    x.StockCount * ISNULL(x.InPrice, 0) AS StockValue,
    ISNULL(x.LastDeliveryDate, CAST('19000101' AS datetime)) AS LastDeliveryDate,
    ISNULL(x.LastSaleDate, CAST('19000101' AS datetime)) AS LastSaleDate,
    DATEDIFF(day, CASE WHEN ISNULL(x.LastSaleDate, CAST('19000101' AS datetime)) > ISNULL(x.LastDeliveryDate, CAST('19000101' AS datetime))
      THEN x.LastSaleDate ELSE ISNULL(x.LastDeliveryDate, CAST('19000101' AS datetime)) END, GETDATE()) AS DaysLastActivity
  FROM (SELECT a.artikelnr AS ItemNo,
          (SELECT MAX(d.varubeskrivning) FROM varubeskrivningartiklarbutik d WHERE d.artiklarkunderid = a.id) AS Description,
          (SELECT SUM(l.lagersaldo) FROM lagersaldoartiklarbutik l WHERE l.artiklarkunderid = a.id) AS StockCount,
          (SELECT MAX(p.inpris) FROM prislistaartiklarbutik p WHERE p.artiklarkunderid = a.id) AS InPrice,
          (SELECT MAX(i.datum) FROM artiklarbutikinleverans i WHERE i.artiklarbutikid = a.id) AS LastDeliveryDate,
          (SELECT MAX(f.kassadatum) FROM forsaljningartiklar fa
             INNER JOIN forsaljningvarugrupper fv ON fv.id = fa.forsaljningvarugruppid
             INNER JOIN forsaljning f ON f.id = fv.forsaljningid
           WHERE fa.artiklarbutikid = a.id) AS LastSaleDate
        FROM artiklarbutik a INNER JOIN varugrupperbutik v ON v.id = a.varugrupp
        WHERE v.kundid = @storeId AND a.borttagen = 0) AS x
  WHERE x.StockCount > 0
    AND (x.LastSaleDate IS NULL OR x.LastSaleDate < @salesDate)
    AND (x.LastDeliveryDate IS NULL OR x.LastDeliveryDate < @deliveryDate)
  ORDER BY x.ItemNo
END
GO
-- Rebuilds the sales statistics of one store and one till date (@date as yyyy-MM-dd) from
-- forsaljning: the day row, one row per store department, its receipt numbers, one row per article.
-- antal counts sold units, aterkop returned units; inpris is buy price times units (a return's buy
-- price is negative, as in DetailedStatisticsSQL); tg in percent.
CREATE PROCEDURE [dbo].[InsertStatisticSale] @butiksid int, @date nvarchar(30)
AS
BEGIN
  DECLARE @from datetime
  DECLARE @to datetime
  DECLARE @regionid int
  DECLARE @sid int
  SET @from = CAST(@date AS datetime)
  SET @to = DATEADD(day, 1, @from)
  SELECT @regionid = regionid FROM butikregister WHERE id = @butiksid

  DELETE FROM statistikKvittoReferens WHERE statistikForsaljningVarugrupperid IN
    (SELECT g.id FROM statistikForsaljningVarugrupper g INNER JOIN statistikForsaljning s ON s.id = g.statistikForsaljningid
     WHERE s.butikregisterid = @butiksid AND s.kassadatum = @from)
  DELETE FROM statistikForsaljningArtiklar WHERE butikregisterid = @butiksid AND kassadatum = @from
  DELETE FROM statistikForsaljningVarugrupper WHERE statistikForsaljningid IN
    (SELECT s.id FROM statistikForsaljning s WHERE s.butikregisterid = @butiksid AND s.kassadatum = @from)
  DELETE FROM statistikForsaljning WHERE butikregisterid = @butiksid AND kassadatum = @from

  IF NOT EXISTS (SELECT 1 FROM forsaljning f INNER JOIN forsaljningvarugrupper v ON v.forsaljningid = f.id
                 WHERE f.butiksid = @butiksid AND f.kassadatum >= @from AND f.kassadatum < @to)
    RETURN

  INSERT INTO statistikForsaljning (kvitton, antal, aterkop, netto, rabatt, inpris, vinst, tg, kassadatum, butikregisterid, regionid)
  SELECT COUNT(DISTINCT f.id),
    SUM(CASE WHEN v.antal > 0 THEN v.antal ELSE 0 END),
    SUM(CASE WHEN v.antal < 0 THEN 0 - v.antal ELSE 0 END),
    SUM(v.nettobelopp), SUM(v.rabatt), SUM(ISNULL(v.inpris, 0) * ABS(v.antal)),
    SUM(v.nettobelopp) - SUM(ISNULL(v.inpris, 0) * ABS(v.antal)),
    CASE WHEN SUM(v.nettobelopp) <> 0 THEN (SUM(v.nettobelopp) - SUM(ISNULL(v.inpris, 0) * ABS(v.antal))) * 100 / SUM(v.nettobelopp) ELSE 0 END,
    @from, @butiksid, @regionid
  FROM forsaljning f INNER JOIN forsaljningvarugrupper v ON v.forsaljningid = f.id
  WHERE f.butiksid = @butiksid AND f.kassadatum >= @from AND f.kassadatum < @to

  SELECT @sid = id FROM statistikForsaljning WHERE butikregisterid = @butiksid AND kassadatum = @from

  INSERT INTO statistikForsaljningVarugrupper (statistikForsaljningid, varugrupperbutikid, kvitton, antal, aterkop, netto, rabatt, inpris, vinst, tg)
  SELECT @sid, v.varugruppid, COUNT(DISTINCT f.id),
    SUM(CASE WHEN v.antal > 0 THEN v.antal ELSE 0 END),
    SUM(CASE WHEN v.antal < 0 THEN 0 - v.antal ELSE 0 END),
    SUM(v.nettobelopp), SUM(v.rabatt), SUM(ISNULL(v.inpris, 0) * ABS(v.antal)),
    SUM(v.nettobelopp) - SUM(ISNULL(v.inpris, 0) * ABS(v.antal)),
    CASE WHEN SUM(v.nettobelopp) <> 0 THEN (SUM(v.nettobelopp) - SUM(ISNULL(v.inpris, 0) * ABS(v.antal))) * 100 / SUM(v.nettobelopp) ELSE 0 END
  FROM forsaljning f INNER JOIN forsaljningvarugrupper v ON v.forsaljningid = f.id
  WHERE f.butiksid = @butiksid AND f.kassadatum >= @from AND f.kassadatum < @to
  GROUP BY v.varugruppid

  INSERT INTO statistikKvittoReferens (statistikForsaljningVarugrupperid, kvittonr)
  SELECT DISTINCT g.id, f.kvittonr
  FROM statistikForsaljningVarugrupper g
    INNER JOIN forsaljningvarugrupper v ON v.varugruppid = g.varugrupperbutikid
    INNER JOIN forsaljning f ON f.id = v.forsaljningid
  WHERE g.statistikForsaljningid = @sid AND f.butiksid = @butiksid AND f.kassadatum >= @from AND f.kassadatum < @to

  INSERT INTO statistikForsaljningArtiklar (statistikForsaljningVarugrupperid, artiklarbutikid, artikelnummer, katalognummer,
    varubeskrivning, kvitton, antal, aterkop, netto, rabatt, inpris, vinst, tg, lagersaldo, inleverans,
    leverantorerbutikid, leverantorsnamn, kassadatum, butikregisterid, regionid)
  SELECT g.id, a.id, MAX(a.artikelnr), MAX(a.katalognr),
    (SELECT MAX(d.varubeskrivning) FROM varubeskrivningartiklarbutik d WHERE d.artiklarkunderid = a.id),
    COUNT(DISTINCT f.id),
    SUM(CASE WHEN v.antal > 0 THEN v.antal ELSE 0 END),
    SUM(CASE WHEN v.antal < 0 THEN 0 - v.antal ELSE 0 END),
    SUM(v.nettobelopp), SUM(v.rabatt), SUM(ISNULL(v.inpris, 0) * ABS(v.antal)),
    SUM(v.nettobelopp) - SUM(ISNULL(v.inpris, 0) * ABS(v.antal)),
    CASE WHEN SUM(v.nettobelopp) <> 0 THEN (SUM(v.nettobelopp) - SUM(ISNULL(v.inpris, 0) * ABS(v.antal))) * 100 / SUM(v.nettobelopp) ELSE 0 END,
    ISNULL((SELECT SUM(l.lagersaldo) FROM lagersaldoartiklarbutik l WHERE l.artiklarkunderid = a.id), 0),
    ISNULL((SELECT SUM(i.antal) FROM artiklarbutikinleverans i WHERE i.artiklarbutikid = a.id AND i.datum >= @from AND i.datum < @to), 0),
    a.levid,
    (SELECT MAX(lb.namn) FROM leverantorerbutik lb WHERE lb.id = a.levid),
    @from, @butiksid, @regionid
  FROM forsaljning f
    INNER JOIN forsaljningvarugrupper v ON v.forsaljningid = f.id
    INNER JOIN forsaljningartiklar fa ON fa.forsaljningvarugruppid = v.id
    INNER JOIN artiklarbutik a ON a.id = fa.artiklarbutikid
    INNER JOIN statistikForsaljningVarugrupper g ON g.statistikForsaljningid = @sid AND g.varugrupperbutikid = v.varugruppid
  WHERE f.butiksid = @butiksid AND f.kassadatum >= @from AND f.kassadatum < @to
  GROUP BY g.id, a.id, a.levid
END
GO
-- Net sales per sale for the sales-per-hour chart, in the period and in the second (extra) period,
-- whole days inclusive. @typ: 0 all sales, 1 receipts only (no customer), 2 invoices only
-- (customer sales). @regionid 0 or NULL: every region.
CREATE PROCEDURE [dbo].[SalesPerHour] @kassadatumfran datetime, @kassadatumtill datetime, @typ int, @regionid int,
  @kassadatumfran2 datetime, @kassadatumtill2 datetime
AS
BEGIN
  SELECT SUM(v.nettobelopp) AS nettobelopp, f.kassadatum AS kassadatum, b.regionid AS regionid
  FROM forsaljning f
    INNER JOIN forsaljningvarugrupper v ON v.forsaljningid = f.id
    INNER JOIN butikregister b ON b.id = f.butiksid
  WHERE ((f.kassadatum >= @kassadatumfran AND f.kassadatum < DATEADD(day, 1, @kassadatumtill))
      OR (f.kassadatum >= @kassadatumfran2 AND f.kassadatum < DATEADD(day, 1, @kassadatumtill2)))
    AND (ISNULL(@regionid, 0) = 0 OR b.regionid = @regionid)
    AND (ISNULL(@typ, 0) = 0 OR (@typ = 1 AND f.kundid IS NULL) OR (@typ = 2 AND f.kundid IS NOT NULL))
  GROUP BY f.id, f.kassadatum, b.regionid
  ORDER BY f.kassadatum
END
GO
