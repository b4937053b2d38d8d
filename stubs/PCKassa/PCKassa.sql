-- The till's POS database (catalog PCKassa) as far as the till service (ZendeTra) and the POS
-- program's API stand-in (stubs/PCKassa/PCKassaAPI.cs) read and write it. The POS program is
-- outside code: these are the tables and columns their SQL implies. Dates and times that the
-- code compares or splits as text are text (yyyy-MM-dd, HH:mm); J/N flags are one character.
-- Batches are separated by GO lines.
-- foretag.DLR is 'N': the till program is not registered, so the till service stays in demo mode.

CREATE TABLE foretag (
    momsland varchar(20) NULL,
    StdMarg decimal(18, 2) NULL,
    PKortMaxFri int NULL,
    DLR char(1) NULL
)

CREATE TABLE vargrupp (
    GruppID int NOT NULL PRIMARY KEY,
    Text varchar(40) NULL,
    Konto varchar(10) NULL,
    FKonto varchar(10) NULL,
    IKonto varchar(10) NULL,
    SPCSKonto varchar(10) NULL,
    Moms varchar(5) NULL,          -- the VAT rate in percent, e.g. '25'
    VMB char(1) NULL,
    forsaljning int NULL,
    Marginal decimal(18, 2) NULL,
    Arkiverad char(1) NULL
)

CREATE TABLE konfektyr (
    VaruKod varchar(13) NOT NULL PRIMARY KEY,
    ArtikelNr varchar(30) NULL,
    Streckkod varchar(30) NULL,
    KatalogNr varchar(30) NULL,
    VaruBeskrivning varchar(60) NULL,
    Frifalt1 varchar(40) NULL,
    Frifalt2 varchar(40) NULL,
    Frifalt3 varchar(40) NULL,
    Frifalt4 varchar(40) NULL,
    Frifalt5 varchar(40) NULL,
    Frifalt6 varchar(40) NULL,
    Frifalt7 varchar(40) NULL,
    Frifalt8 varchar(40) NULL,
    Frifalt9 varchar(40) NULL,
    Frifalt10 varchar(40) NULL,
    Frifalt11 varchar(40) NULL,
    Inpris money NULL,
    Pris money NULL,
    Lev varchar(10) NULL,          -- discount in percent as text, sv-SE ('12,5')
    Lagersaldo decimal(18, 3) NULL,
    Enhet varchar(10) NULL,
    LevID int NULL,
    Varugrupp int NULL,
    MomsKod int NULL,              -- -1: the item is deleted
    TransSReg char(1) NULL
)

CREATE TABLE KonfektyrExtra (
    VaruKod varchar(13) NOT NULL,
    Beskrivning varchar(255) NULL,
    PersonalInfo varchar(255) NULL,
    LagerDatum varchar(10) NULL,
    Webbartikel char(1) NULL
)

CREATE TABLE AlternativStreckkod (
    VaruKod varchar(13) NOT NULL,
    Streckkod varchar(30) NOT NULL
)

-- The POS program notes each item it adds or changes here (see the triggers below).
CREATE TABLE konfektyr_andrad (
    varukod varchar(13) NOT NULL,
    datum_andrad datetime NOT NULL
)

CREATE TABLE LagerHistorik (
    LopNr int NOT NULL,
    VaruKod varchar(13) NULL,
    Antal int NULL,
    InPris money NULL,
    Sign varchar(10) NULL,
    Extra1 varchar(40) NULL,
    Extra2 varchar(40) NULL,
    Extra3 varchar(40) NULL,
    Datum varchar(10) NULL
)

CREATE TABLE levreg (
    LopNr int NOT NULL PRIMARY KEY,
    Nr varchar(20) NULL,
    Namn varchar(40) NULL,
    Adress varchar(40) NULL,       -- our customer number at the supplier
    Adress1 varchar(40) NULL,
    Adress2 varchar(40) NULL,
    Telefon varchar(20) NULL,
    Fax varchar(20) NULL,
    EPost varchar(60) NULL,
    PostNr varchar(10) NULL,
    Ort varchar(40) NULL,
    Kontakt varchar(40) NULL,
    Notering varchar(255) NULL,
    OrgNr varchar(20) NULL,
    Valuta varchar(20) NULL,       -- 'Svenska Kr', 'Norska Kr', 'Danska Kr', 'Euro', ...
    ValutaKurs decimal(18, 4) NULL,
    AnvandBestPunkt char(1) NULL,
    BestPunktSumma money NULL
)

CREATE TABLE Valuta (
    Valuta varchar(20) NOT NULL,
    KURS decimal(18, 4) NULL,
    DatumFrom varchar(10) NULL,
    DatumTom varchar(10) NULL
)

CREATE TABLE Faktura (
    LopNr int NOT NULL PRIMARY KEY,
    Nr int NULL,
    Datum varchar(10) NULL,
    FDatum varchar(10) NULL,
    Sign varchar(10) NULL,
    TerminalID varchar(10) NULL,
    LopNrKund int NULL,
    Utskriven char(1) NULL,
    Fakturerad char(1) NULL,
    Status varchar(2) NULL
)

CREATE TABLE FakturaRader (
    LopNrFaktura int NOT NULL,
    Klockslag varchar(5) NULL,
    VaruKod varchar(13) NULL,      -- item code, 'grupp--', 'PRES', 'DEPO' or '$$T'
    Artikelnr varchar(30) NULL,    -- '##$$T$$##' on text rows
    Rabatt varchar(10) NULL,       -- e.g. '10%'
    Varugrupp int NULL,
    Netto money NULL,
    Moms money NULL,
    Antal decimal(18, 3) NULL
)

CREATE TABLE varuforsalj (
    LopNr int NOT NULL PRIMARY KEY,
    ForsNr int NOT NULL,
    SaldDatum varchar(10) NULL,
    Datum varchar(10) NULL,
    Klockslag varchar(5) NULL,
    Sign varchar(10) NULL,
    TerminalId varchar(10) NULL,
    Varukod varchar(13) NULL,      -- item code, 'grupp--' or 'P<amount>' (gift card)
    NettoBelopp money NULL,
    MomsBelopp money NULL,
    Qty decimal(18, 3) NULL,
    Varugrupp int NULL
)

CREATE TABLE varuaterkop (
    LopNr int NOT NULL PRIMARY KEY,
    ForsNr int NOT NULL,
    SaldDatum varchar(10) NULL,
    Datum varchar(10) NULL,
    Klockslag varchar(5) NULL,
    Sign varchar(10) NULL,
    TerminalId varchar(10) NULL,
    Varukod varchar(13) NULL,
    NettoBelopp money NULL,
    MomsBelopp money NULL,
    Qty decimal(18, 3) NULL,
    Varugrupp int NULL
)

CREATE TABLE VaruForsRab (
    LopNrVF int NOT NULL,
    ForsNr int NOT NULL,
    Rabatt money NULL
)

CREATE TABLE KundStat (
    LopNrKund int NULL,
    LopNrVF int NULL,
    LopNrVA int NULL
)

CREATE TABLE KB_Korttrans (
    forsnr int NOT NULL,
    Belopp money NULL
)

CREATE TABLE Forsalj (
    SalongNr int NOT NULL,
    Status char(1) NULL,
    BioCheck money NULL
)

CREATE TABLE KassaBilj (
    SalongNr int NOT NULL,
    Status char(1) NULL,
    BioCheck money NULL
)

CREATE TABLE kundregister (
    LopNr int NOT NULL PRIMARY KEY,
    KundNr varchar(20) NULL,
    BetVLopNr int NULL,
    LevSLopNr int NULL,
    LevVLopNr int NULL,
    KategoriLopNr int NULL,
    Foretag varchar(40) NULL,
    OrgNr varchar(20) NULL,
    Fornamn varchar(40) NULL,
    Efternamn varchar(40) NULL,
    Adress varchar(40) NULL,
    PostNr varchar(10) NULL,
    Ort varchar(40) NULL,
    Telefon varchar(20) NULL,
    Mobil varchar(20) NULL,
    Fax varchar(20) NULL,
    Referens varchar(40) NULL,
    EpostAdr varchar(60) NULL,
    Notering varchar(255) NULL,
    KreditOK char(1) NULL,
    Nyhetsbrev char(1) NULL,
    LevAdress varchar(40) NULL,
    LevPostnr varchar(10) NULL,
    LevOrt varchar(40) NULL,
    SamFakt char(1) NULL,
    Saldo money NULL,
    VisaPrisFL char(1) NULL,
    VisaRabFL char(1) NULL
)

CREATE TABLE BetVillkor (
    LopNr int NOT NULL,
    Kod varchar(10) NULL,
    Benamning varchar(40) NULL,
    Dagar int NULL
)

CREATE TABLE LevSatt (
    LopNr int NOT NULL,
    Kod varchar(10) NULL,
    Benamning varchar(40) NULL
)

CREATE TABLE LevVillkor (
    LopNr int NOT NULL,
    Kod varchar(10) NULL,
    Benamning varchar(40) NULL
)

-- Column order matters: ZendeTra inserts by position.
CREATE TABLE KundKategori (
    LopNr int IDENTITY(1, 1) NOT NULL,
    Kategori varchar(40) NULL,
    Anteckning varchar(255) NULL,
    FBolag char(1) NULL,
    Kod varchar(10) NULL,
    SPCSArtikel char(1) NULL,
    SPCSTextrad char(1) NULL,
    ExpAvgift char(1) NULL,
    KravID char(1) NULL,
    EjBonus char(1) NULL,
    KundNr varchar(20) NULL,
    FaktInkM char(1) NULL
)

-- Column order matters: ZendeTra inserts by position.
CREATE TABLE rabattgrupp (
    LopNr int NOT NULL,
    Benamning varchar(40) NULL,
    Antal int NULL,
    Rabatt money NULL,             -- -1: the cheapest item is free
    RabattTyp char(1) NULL,
    Kombi char(1) NULL,
    FranDatum varchar(10) NULL,
    TillDatum varchar(10) NULL,
    Enhet varchar(2) NULL,
    AntalTill int NULL,
    RabArtikel char(1) NULL,
    Varugrupp int NULL
)

CREATE TABLE rabattgruppchild (
    lopnrgrupp int NOT NULL,
    LopNr int NOT NULL,
    Varukod varchar(13) NULL
)

-- Counters per kind ('rgrupp', 'rgruppc'); ZendeTra inserts by position.
CREATE TABLE LopNr (
    Typ varchar(10) NOT NULL,
    Tal int NULL,
    Anm varchar(10) NULL
)

CREATE TABLE TillfalligtPris (
    LopNr int NOT NULL,
    VaruKod varchar(13) NULL,
    KundKatLopNr int NULL,
    FranDatum datetime NULL,
    TillDatum datetime NULL,
    Beskrivning varchar(60) NULL,
    Pris money NULL,
    Mandag char(1) NULL,
    Tisdag char(1) NULL,
    Onsdag char(1) NULL,
    Torsdag char(1) NULL,
    Fredag char(1) NULL,
    Lordag char(1) NULL,
    Sondag char(1) NULL
)

CREATE TABLE htmlsida (
    id int NOT NULL,
    html nvarchar(4000) NULL
)

CREATE TABLE Anvandare (
    ID int NOT NULL PRIMARY KEY,
    AnvNamn varchar(20) NULL,
    FullNamn varchar(40) NULL,
    Losenord varchar(20) NULL,
    PersonalKort varchar(20) NULL,
    Signatur varchar(10) NULL,
    EPost varchar(60) NULL
)

CREATE TABLE BokKalAnv (
    AnvID int NOT NULL,
    BokFlik int NULL
)

CREATE TABLE Bemanning (
    LopNr int NOT NULL PRIMARY KEY,
    AnvID int NULL,
    Ar int NULL,
    Manad int NULL,
    Start int NULL,                -- first day - 1
    Slut int NULL,                 -- last day
    StartTid varchar(5) NULL,
    SlutTid varchar(5) NULL
)

CREATE TABLE bokkal (
    LopNr int NOT NULL PRIMARY KEY,
    anvid int NULL,
    Datum varchar(10) NULL,        -- yyyy-MM-dd, or dd/MM/yyyy where the country's own date is used
    StartTid varchar(5) NULL,
    SlutTid varchar(5) NULL,
    bokflik int NULL,
    LopNrKund int NULL,
    MobilNamn varchar(60) NULL,
    Notering varchar(255) NULL
)

-- The POS program notes each booking deleted in the till here (see the trigger below).
CREATE TABLE bokkal_borttagen (
    LopNr int NOT NULL,
    Datum datetime NOT NULL
)

CREATE TABLE SMSInst (
    Aktiv char(1) NULL,
    Avsandare varchar(11) NULL,
    Meddelande varchar(160) NULL
)

CREATE TABLE LevBest (
    LopNr int NOT NULL PRIMARY KEY,
    LevID int NULL,
    Datum datetime NULL,
    Notering varchar(60) NULL,
    Betald char(1) NULL
)

CREATE TABLE LevBestRad (
    LopNr int NOT NULL PRIMARY KEY,
    LopNrLevBest int NOT NULL,
    VaruKod varchar(13) NULL,
    Beskrivning varchar(60) NULL,
    Streckkod varchar(30) NULL,
    Antal decimal(18, 3) NULL,
    Inpris money NULL,
    Pris money NULL,
    Rabatt varchar(10) NULL,
    Kommentar char(1) NULL,
    Tillagd datetime NULL
)

CREATE TABLE LevBestRadUnik (
    LopNrLevBestRad int NOT NULL,
    Marke varchar(40) NULL,
    Modell varchar(40) NULL,
    Typ varchar(40) NULL,
    Farg varchar(40) NULL,
    Ramnummer varchar(40) NULL,
    Nyckelnr varchar(40) NULL,
    Nyckelbricka varchar(40) NULL,
    Forsakringsnr varchar(40) NULL
)

INSERT INTO foretag (momsland, StdMarg, PKortMaxFri, DLR) VALUES ('Sverige', 0, 0, 'N')
INSERT INTO vargrupp (GruppID, Text, Konto, FKonto, IKonto, SPCSKonto, Moms, VMB, forsaljning, Arkiverad)
    VALUES (-1, 'Ingen grupp', '', '', '', '', '0', 'N', 0, 'N')
INSERT INTO levreg (LopNr, Nr, Namn, Adress, Adress1, Adress2, Telefon, Fax, EPost, PostNr, Ort, Kontakt, Notering, OrgNr, Valuta, AnvandBestPunkt, BestPunktSumma)
    VALUES (-1, '', 'Ingen leverantör', '', '', '', '', '', '', '', '', '', '', '', 'Svenska Kr', 'N', 0)
INSERT INTO Anvandare (ID, AnvNamn, FullNamn, Losenord, PersonalKort, Signatur, EPost)
    VALUES (1, 'Admin', 'Administratör', '', '', 'ADM', '')
GO

-- Customer categories as the POS program shows them, with its flags as bits.
CREATE VIEW kundkat AS
    SELECT LopNr, Kategori, KundNr, Anteckning, Kod,
           CAST(CASE WHEN ExpAvgift = 'J' THEN 1 ELSE 0 END AS bit) AS ExpAvgift,
           CAST(CASE WHEN FBolag = 'J' THEN 1 ELSE 0 END AS bit) AS FBolag,
           CAST(CASE WHEN EjBonus = 'J' THEN 1 ELSE 0 END AS bit) AS EjBonus,
           CAST(CASE WHEN KravID = 'J' THEN 1 ELSE 0 END AS bit) AS KravID
    FROM KundKategori
GO

-- The POS program's own change log of items.
CREATE TRIGGER tr_konfektyr_andrad_ins ON konfektyr AFTER INSERT
AS
    INSERT INTO konfektyr_andrad (varukod, datum_andrad)
    SELECT VaruKod, GETDATE() FROM inserted
GO

CREATE TRIGGER tr_konfektyr_andrad_upd ON konfektyr AFTER UPDATE
AS
    INSERT INTO konfektyr_andrad (varukod, datum_andrad)
    SELECT VaruKod, GETDATE() FROM inserted
GO

-- The POS program's note of bookings deleted in the till.
CREATE TRIGGER tr_bokkal_borttagen ON bokkal AFTER DELETE
AS
    INSERT INTO bokkal_borttagen (LopNr, Datum)
    SELECT LopNr, GETDATE() FROM deleted
GO
