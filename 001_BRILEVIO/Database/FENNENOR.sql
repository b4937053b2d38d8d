-- FENNENOR tables, generated together with Model/FENNENOR.csdl|ssdl|msl from 001_BRILEVIO/src/Entities
-- (one table per entity class, link tables <a>_<b> for many-to-many navigations).
-- Order: CREATE DATABASE [FENNENOR]; this script in FENNENOR; then FENNENOR.Procedures.sql.
CREATE TABLE [dbo].[b24pricat] (
  [id] int IDENTITY(1,1) NOT NULL,
  [namn] nvarchar(max) NULL,
  [skapad] datetime NOT NULL,
  [antalartiklar] int NOT NULL,
  [kontaktnamn] nvarchar(max) NULL,
  [kontaktmail] nvarchar(max) NULL,
  [payload] nvarchar(max) NULL,
  PRIMARY KEY ([id])
)
GO
CREATE TABLE [dbo].[valutor] (
  [id] int IDENTITY(1,1) NOT NULL,
  [typ] nvarchar(max) NULL,
  PRIMARY KEY ([id])
)
GO
CREATE TABLE [dbo].[land] (
  [id] int IDENTITY(1,1) NOT NULL,
  [land] nvarchar(max) NULL,
  [valuta] int NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([valuta]) REFERENCES [valutor] ([id])
)
GO
CREATE TABLE [dbo].[region] (
  [id] int IDENTITY(1,1) NOT NULL,
  [kedjeid] int NOT NULL,
  [namn] nvarchar(max) NULL,
  [region] nvarchar(max) NULL,
  [land] int NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([land]) REFERENCES [land] ([id])
)
GO
CREATE TABLE [dbo].[butikregister] (
  [id] int IDENTITY(1,1) NOT NULL,
  [regionid] int NOT NULL,
  [namn] nvarchar(max) NULL,
  [orgnummer] nvarchar(max) NULL,
  [adress] nvarchar(max) NULL,
  [ort] nvarchar(max) NULL,
  [postnr] nvarchar(max) NULL,
  [licensnyckel] nvarchar(max) NULL,
  [kortnamn] nvarchar(max) NULL,
  [inloggad] datetime NULL,
  [version] nvarchar(max) NULL,
  [TimeZoneOffset] decimal(18,4) NULL,
  [TimeZoneId] nvarchar(max) NULL,
  [TimeZoneDSTEnabled] bit NULL,
  [ExternalIPAddress] nvarchar(max) NULL,
  [installationsdatum] datetime NULL,
  [kundnummer] nvarchar(max) NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([regionid]) REFERENCES [region] ([id])
)
GO
CREATE TABLE [dbo].[varugrupperregion] (
  [id] int IDENTITY(1,1) NOT NULL,
  [regionid] int NOT NULL,
  [konto] nvarchar(max) NULL,
  [ikonto] nvarchar(max) NULL,
  [fkonto] nvarchar(max) NULL,
  [vmb] int NULL,
  [spcskonto] nvarchar(max) NULL,
  [forsaljning] int NULL,
  [moms] int NOT NULL,
  PRIMARY KEY ([id])
)
GO
CREATE TABLE [dbo].[varugrupperbutik] (
  [id] int IDENTITY(1,1) NOT NULL,
  [gruppid] int NOT NULL,
  [kundid] int NOT NULL,
  [forsaljning] int NOT NULL,
  [konto] nvarchar(max) NULL,
  [ikonto] nvarchar(max) NULL,
  [fkonto] nvarchar(max) NULL,
  [vmb] int NULL,
  [spcskonto] nvarchar(max) NULL,
  [varugrupperregionid] int NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([kundid]) REFERENCES [butikregister] ([id]),
  FOREIGN KEY ([varugrupperregionid]) REFERENCES [varugrupperregion] ([id])
)
GO
CREATE TABLE [dbo].[enheter] (
  [id] int IDENTITY(1,1) NOT NULL,
  [typ] nvarchar(max) NULL,
  PRIMARY KEY ([id])
)
GO
CREATE TABLE [dbo].[leverantorerregion] (
  [id] int IDENTITY(1,1) NOT NULL,
  [nummer] nvarchar(max) NULL,
  [namn] nvarchar(max) NULL,
  [orgnummer] nvarchar(max) NULL,
  [adress1] nvarchar(max) NULL,
  [adress2] nvarchar(max) NULL,
  [postnr] nvarchar(max) NULL,
  [ort] nvarchar(max) NULL,
  [levarantorsnummer] nvarchar(max) NULL,
  [telefon] nvarchar(max) NULL,
  [fax] nvarchar(max) NULL,
  [epost] nvarchar(max) NULL,
  [kontakt] nvarchar(max) NULL,
  [notering] nvarchar(max) NULL,
  [valuta] int NOT NULL,
  [anvandbestpunkt] nvarchar(max) NULL,
  [bestpunktsumma] decimal(18,4) NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([valuta]) REFERENCES [valutor] ([id])
)
GO
CREATE TABLE [dbo].[importkalla] (
  [id] int NOT NULL,
  [importkalla] nvarchar(max) NULL,
  PRIMARY KEY ([id])
)
GO
CREATE TABLE [dbo].[artiklarregion] (
  [id] int IDENTITY(1,1) NOT NULL,
  [varugrupperregionid] int NOT NULL,
  [varugrupperbutikid] int NULL,
  [streckkod] nvarchar(max) NULL,
  [lagersaldo] decimal(18,4) NOT NULL,
  [levid] int NULL,
  [artikelnr] nvarchar(max) NULL,
  [katalognr] nvarchar(max) NULL,
  [frifalt1] nvarchar(max) NULL,
  [frifalt2] nvarchar(max) NULL,
  [frifalt3] nvarchar(max) NULL,
  [frifalt4] nvarchar(max) NULL,
  [enhet] int NOT NULL,
  [borttagen] int NOT NULL,
  [frifalt5] nvarchar(max) NULL,
  [frifalt6] nvarchar(max) NULL,
  [frifalt7] nvarchar(max) NULL,
  [frifalt8] nvarchar(max) NULL,
  [frifalt9] nvarchar(max) NULL,
  [frifalt10] nvarchar(max) NULL,
  [frifalt11] nvarchar(max) NULL,
  [frifalt12] nvarchar(max) NULL,
  [b24pricatid] int NULL,
  [importkallaid] int NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([b24pricatid]) REFERENCES [b24pricat] ([id]),
  FOREIGN KEY ([varugrupperbutikid]) REFERENCES [varugrupperbutik] ([id]),
  FOREIGN KEY ([enhet]) REFERENCES [enheter] ([id]),
  FOREIGN KEY ([levid]) REFERENCES [leverantorerregion] ([id]),
  FOREIGN KEY ([varugrupperregionid]) REFERENCES [varugrupperregion] ([id]),
  FOREIGN KEY ([importkallaid]) REFERENCES [importkalla] ([id])
)
GO
CREATE TABLE [dbo].[ArtikarRegionAlternativaStreckkoder] (
  [id] int IDENTITY(1,1) NOT NULL,
  [ArtiklarRegionId] int NOT NULL,
  [Streckkod] nvarchar(max) NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([ArtiklarRegionId]) REFERENCES [artiklarregion] ([id])
)
GO
CREATE TABLE [dbo].[BenamningVarugrupperRegion] (
  [Id] int IDENTITY(1,1) NOT NULL,
  [VarugruppRegionId] int NOT NULL,
  [RegionId] int NOT NULL,
  [Benamning] nvarchar(max) NULL,
  PRIMARY KEY ([Id]),
  FOREIGN KEY ([RegionId]) REFERENCES [region] ([id]),
  FOREIGN KEY ([VarugruppRegionId]) REFERENCES [varugrupperregion] ([id])
)
GO
CREATE TABLE [dbo].[MallarPlockListor] (
  [id] int IDENTITY(1,1) NOT NULL,
  [mallnamn] nvarchar(max) NULL,
  [mandag] int NOT NULL,
  [tisdag] int NOT NULL,
  [onsdag] int NOT NULL,
  [torsdag] int NOT NULL,
  [fredag] int NOT NULL,
  [lordag] int NOT NULL,
  [sondag] int NOT NULL,
  [mandagdagartillbaka] int NOT NULL,
  [tisdagdagartillbaka] int NOT NULL,
  [onsdagdagattillbaka] int NOT NULL,
  [torsdagdagartillbaka] int NOT NULL,
  [fredagdagartillbaka] int NOT NULL,
  [lordagdagartillbaka] int NOT NULL,
  [sondagdagartillbaka] int NOT NULL,
  [mandageftermiddag] int NOT NULL,
  [tidageftermiddag] int NOT NULL,
  [onsdageftermiddag] int NOT NULL,
  [torsdaageftermiddag] int NOT NULL,
  [fredageftermiddag] int NOT NULL,
  [lordageftermiddag] int NOT NULL,
  [sondageftermiddag] int NOT NULL,
  PRIMARY KEY ([id])
)
GO
CREATE TABLE [dbo].[MallarPrisfiler] (
  [id] int IDENTITY(1,1) NOT NULL,
  [MallNamn] nvarchar(max) NULL,
  [Borttagen] bit NOT NULL,
  PRIMARY KEY ([id])
)
GO
CREATE TABLE [dbo].[MallarPrisfilerOld] (
  [id] int IDENTITY(1,1) NOT NULL,
  [MallNamn] nvarchar(max) NULL,
  PRIMARY KEY ([id])
)
GO
CREATE TABLE [dbo].[MallarPrisfilerRader] (
  [id] int IDENTITY(1,1) NOT NULL,
  [mallid] int NOT NULL,
  [Kolumn] int NULL,
  [KolumnTyp] int NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([mallid]) REFERENCES [MallarPrisfiler] ([id])
)
GO
CREATE TABLE [dbo].[PlockListorSchema] (
  [id] int IDENTITY(1,1) NOT NULL,
  [ButikId] int NOT NULL,
  [MallId] int NOT NULL,
  [StartDatum] datetime NOT NULL,
  [SlutDatum] datetime NOT NULL,
  [StandardMall] int NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([ButikId]) REFERENCES [butikregister] ([id]),
  FOREIGN KEY ([MallId]) REFERENCES [MallarPlockListor] ([id])
)
GO
CREATE TABLE [dbo].[Prisfiler] (
  [id] int IDENTITY(1,1) NOT NULL,
  [FilBeskrivning] nvarchar(max) NULL,
  [Filen] varbinary(max) NULL,
  PRIMARY KEY ([id])
)
GO
CREATE TABLE [dbo].[VersionsServices] (
  [ID] int IDENTITY(1,1) NOT NULL,
  [Version] nvarchar(max) NULL,
  [DateCreated] datetime NULL,
  PRIMARY KEY ([ID])
)
GO
CREATE TABLE [dbo].[anvandarehk] (
  [id] int IDENTITY(1,1) NOT NULL,
  [valutorid] int NOT NULL,
  [kedjeid] int NOT NULL,
  [skapadav] int NULL,
  [anvandarnamn] nvarchar(max) NULL,
  [losenord] nvarchar(max) NULL,
  [fornamn] nvarchar(max) NULL,
  [efternamn] nvarchar(max) NULL,
  [epost] nvarchar(max) NULL,
  [borttagen] int NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([skapadav]) REFERENCES [anvandarehk] ([id]),
  FOREIGN KEY ([valutorid]) REFERENCES [valutor] ([id])
)
GO
CREATE TABLE [dbo].[moduler] (
  [id] int NOT NULL,
  [namn] nvarchar(max) NULL,
  PRIMARY KEY ([id])
)
GO
CREATE TABLE [dbo].[anvadarehkrattigheter] (
  [id] int IDENTITY(1,1) NOT NULL,
  [anvandarid] int NOT NULL,
  [modulid] int NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([anvandarid]) REFERENCES [anvandarehk] ([id]),
  FOREIGN KEY ([modulid]) REFERENCES [moduler] ([id])
)
GO
CREATE TABLE [dbo].[anvandare] (
  [id] int IDENTITY(1,1) NOT NULL,
  [butikregisterid] int NOT NULL,
  [pckassaid] int NOT NULL,
  [epost] nvarchar(max) NULL,
  [namn] nvarchar(max) NULL,
  [losenord] nvarchar(max) NULL,
  [kort] nvarchar(max) NULL,
  [signatur] nvarchar(max) NULL,
  [anvandarnamn] nvarchar(max) NULL,
  PRIMARY KEY ([id])
)
GO
CREATE TABLE [dbo].[anvandarehkbutik] (
  [id] int IDENTITY(1,1) NOT NULL,
  [anvandarid] int NOT NULL,
  [kundid] int NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([anvandarid]) REFERENCES [anvandarehk] ([id]),
  FOREIGN KEY ([kundid]) REFERENCES [butikregister] ([id])
)
GO
CREATE TABLE [dbo].[leverantorerbutik] (
  [id] int IDENTITY(1,1) NOT NULL,
  [wellavexlopnr] int NOT NULL,
  [leverantorsnr] nvarchar(max) NULL,
  [kundnr] nvarchar(max) NULL,
  [orgnr] nvarchar(max) NULL,
  [butiksid] int NULL,
  [namn] nvarchar(max) NULL,
  [adress1] nvarchar(max) NULL,
  [adress2] nvarchar(max) NULL,
  [telefon] nvarchar(max) NULL,
  [fax] nvarchar(max) NULL,
  [epost] nvarchar(max) NULL,
  [postnr] nvarchar(max) NULL,
  [ort] nvarchar(max) NULL,
  [kontakt] nvarchar(max) NULL,
  [notering] nvarchar(max) NULL,
  [valuta] int NOT NULL,
  [stoldskyddsreg] int NULL,
  [anvandbestpunkt] bit NULL,
  [bestpunktsumma] decimal(18,4) NULL,
  [leverantorerregionid] int NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([butiksid]) REFERENCES [butikregister] ([id]),
  FOREIGN KEY ([leverantorerregionid]) REFERENCES [leverantorerregion] ([id]),
  FOREIGN KEY ([valuta]) REFERENCES [valutor] ([id])
)
GO
CREATE TABLE [dbo].[artiklarbutik] (
  [id] int IDENTITY(1,1) NOT NULL,
  [varukod] int NOT NULL,
  [varugrupp] int NOT NULL,
  [streckkod] nvarchar(max) NULL,
  [levid] int NULL,
  [artikelnr] nvarchar(max) NULL,
  [katalognr] nvarchar(max) NULL,
  [frifalt1] nvarchar(max) NULL,
  [frifalt2] nvarchar(max) NULL,
  [frifalt3] nvarchar(max) NULL,
  [frifalt4] nvarchar(max) NULL,
  [enhet] int NOT NULL,
  [borttagen] int NOT NULL,
  [frifalt5] nvarchar(max) NULL,
  [frifalt6] nvarchar(max) NULL,
  [frifalt7] nvarchar(max) NULL,
  [frifalt8] nvarchar(max) NULL,
  [frifalt9] nvarchar(max) NULL,
  [frifalt10] nvarchar(max) NULL,
  [frifalt11] nvarchar(max) NULL,
  [frifalt12] nvarchar(max) NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([levid]) REFERENCES [leverantorerbutik] ([id]),
  FOREIGN KEY ([enhet]) REFERENCES [enheter] ([id]),
  FOREIGN KEY ([varugrupp]) REFERENCES [varugrupperbutik] ([id])
)
GO
CREATE TABLE [dbo].[artiklarbutikalternativastreckkoder] (
  [id] int IDENTITY(1,1) NOT NULL,
  [artiklarbutikid] int NOT NULL,
  [streckkod] nvarchar(max) NULL,
  [huvudstreckkod] int NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([artiklarbutikid]) REFERENCES [artiklarbutik] ([id])
)
GO
CREATE TABLE [dbo].[artiklarbutikinleverans] (
  [id] int IDENTITY(1,1) NOT NULL,
  [pckassaid] int NOT NULL,
  [artiklarbutikid] int NOT NULL,
  [datum] datetime NOT NULL,
  [antal] decimal(18,4) NOT NULL,
  [inpris] decimal(18,4) NOT NULL,
  [sign] nvarchar(max) NULL,
  [frifalt1] nvarchar(max) NULL,
  [frifalt2] nvarchar(max) NULL,
  [frifalt3] nvarchar(max) NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([artiklarbutikid]) REFERENCES [artiklarbutik] ([id])
)
GO
CREATE TABLE [dbo].[artiklarregion_butikregister] (
  [id] int IDENTITY(1,1) NOT NULL,
  [artiklarregionid] int NOT NULL,
  [butikregisterid] int NOT NULL,
  [schemalagd] datetime NULL,
  [hamtad] datetime NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([artiklarregionid]) REFERENCES [artiklarregion] ([id]),
  FOREIGN KEY ([butikregisterid]) REFERENCES [butikregister] ([id])
)
GO
CREATE TABLE [dbo].[artiklarregion_ignoreraattribut] (
  [id] int IDENTITY(1,1) NOT NULL,
  [varubeskrivning] bit NULL,
  [streckkod] bit NULL,
  [katalognr] bit NULL,
  [leverantor] bit NULL,
  [inpris] bit NULL,
  [frifalt] bit NULL,
  [ignorerabefintlig] bit NULL,
  PRIMARY KEY ([id])
)
GO
CREATE TABLE [dbo].[kampanjer] (
  [id] int IDENTITY(1,1) NOT NULL,
  [namn] nvarchar(max) NULL,
  [datumfran] datetime NOT NULL,
  [datumtill] datetime NOT NULL,
  PRIMARY KEY ([id])
)
GO
CREATE TABLE [dbo].[artiklarregion_kampanjer] (
  [artiklarregionid] int NOT NULL,
  [kampanjerid] int NOT NULL,
  PRIMARY KEY ([artiklarregionid],[kampanjerid]),
  FOREIGN KEY ([artiklarregionid]) REFERENCES [artiklarregion] ([id]) ON DELETE CASCADE,
  FOREIGN KEY ([kampanjerid]) REFERENCES [kampanjer] ([id]) ON DELETE CASCADE
)
GO
CREATE TABLE [dbo].[rabattgrupper] (
  [id] int IDENTITY(1,1) NOT NULL,
  [benamning] nvarchar(max) NULL,
  [antalfran] int NOT NULL,
  [antaltill] int NOT NULL,
  [billigastegratis] bit NOT NULL,
  [rabatt] decimal(18,4) NULL,
  [rabatttyp] bit NULL,
  [endastallaartiklar] bit NOT NULL,
  [datumfran] datetime NOT NULL,
  [datumtill] datetime NULL,
  [absolutrabatt] bit NULL,
  [gallervarjeartikel] bit NOT NULL,
  [varugrupperregionid] int NULL,
  [borttagen] bit NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([varugrupperregionid]) REFERENCES [varugrupperregion] ([id])
)
GO
CREATE TABLE [dbo].[artiklarregion_rabattgrupper] (
  [artiklarregionid] int NOT NULL,
  [rabattgrupperid] int NOT NULL,
  PRIMARY KEY ([artiklarregionid],[rabattgrupperid]),
  FOREIGN KEY ([artiklarregionid]) REFERENCES [artiklarregion] ([id]) ON DELETE CASCADE,
  FOREIGN KEY ([rabattgrupperid]) REFERENCES [rabattgrupper] ([id]) ON DELETE CASCADE
)
GO
CREATE TABLE [dbo].[artiklarregionuppdateringsschema] (
  [id] int IDENTITY(1,1) NOT NULL,
  [artiklarregionid] int NOT NULL,
  [tid] datetime NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([artiklarregionid]) REFERENCES [artiklarregion] ([id])
)
GO
CREATE TABLE [dbo].[benamningvarugrupperbutik] (
  [id] int IDENTITY(1,1) NOT NULL,
  [varugrupperkundid] int NOT NULL,
  [benamning] nvarchar(max) NULL,
  [land] int NOT NULL,
  [skrivskyddad] int NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([land]) REFERENCES [land] ([id]),
  FOREIGN KEY ([varugrupperkundid]) REFERENCES [varugrupperbutik] ([id])
)
GO
CREATE TABLE [dbo].[betalningsmetod] (
  [id] int IDENTITY(1,1) NOT NULL,
  [namn] nvarchar(max) NULL,
  [notering] nvarchar(max) NULL,
  PRIMARY KEY ([id])
)
GO
CREATE TABLE [dbo].[betalningsvillkor] (
  [id] int IDENTITY(1,1) NOT NULL,
  [butiksid] int NOT NULL,
  [kod] nvarchar(max) NULL,
  [namn] nvarchar(max) NULL,
  [dagar] int NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([butiksid]) REFERENCES [butikregister] ([id])
)
GO
CREATE TABLE [dbo].[kundkategori] (
  [id] int IDENTITY(1,1) NOT NULL,
  [kategori] nvarchar(max) NULL,
  [anteckning] nvarchar(max) NULL,
  [fbolag] bit NULL,
  [spcskod] nvarchar(max) NULL,
  [kravid] bit NULL,
  [ejbonus] bit NULL,
  [spcsartikel] nvarchar(max) NULL,
  [spcstextrad] nvarchar(max) NULL,
  [expavgift] bit NULL,
  [rabattkundnr] nvarchar(max) NULL,
  [faktinkm] bit NULL,
  [butiksid] int NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([butiksid]) REFERENCES [butikregister] ([id])
)
GO
CREATE TABLE [dbo].[leveranssatt] (
  [id] int IDENTITY(1,1) NOT NULL,
  [butiksid] int NOT NULL,
  [kod] nvarchar(max) NULL,
  [namn] nvarchar(max) NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([butiksid]) REFERENCES [butikregister] ([id])
)
GO
CREATE TABLE [dbo].[leveransvillkor] (
  [id] int IDENTITY(1,1) NOT NULL,
  [butiksid] int NOT NULL,
  [kod] nvarchar(max) NULL,
  [namn] nvarchar(max) NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([butiksid]) REFERENCES [butikregister] ([id])
)
GO
CREATE TABLE [dbo].[kundregister] (
  [id] int IDENTITY(1,1) NOT NULL,
  [kundnr] nvarchar(max) NULL,
  [butiksid] int NOT NULL,
  [betalningsvillkorid] int NULL,
  [leveransvillkorid] int NULL,
  [leveranssattid] int NULL,
  [KategoriId] int NULL,
  [Foretag] nvarchar(max) NULL,
  [OrgNr] nvarchar(max) NULL,
  [Fornamn] nvarchar(max) NULL,
  [Efternamn] nvarchar(max) NULL,
  [Adress] nvarchar(max) NULL,
  [PostNr] nvarchar(max) NULL,
  [Ort] nvarchar(max) NULL,
  [Telefon] nvarchar(max) NULL,
  [Mobil] nvarchar(max) NULL,
  [Fax] nvarchar(max) NULL,
  [Referens] nvarchar(max) NULL,
  [EpostAdr] nvarchar(max) NULL,
  [KreditOk] bit NULL,
  [KreditGrans] decimal(18,4) NULL,
  [Poang] int NULL,
  [Notering] nvarchar(max) NULL,
  [Nyhetsbrev] bit NULL,
  [LevAdress] nvarchar(max) NULL,
  [LevPostnr] nvarchar(max) NULL,
  [LevOrt] nvarchar(max) NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([betalningsvillkorid]) REFERENCES [betalningsvillkor] ([id]),
  FOREIGN KEY ([butiksid]) REFERENCES [butikregister] ([id]),
  FOREIGN KEY ([KategoriId]) REFERENCES [kundkategori] ([id]),
  FOREIGN KEY ([leveranssattid]) REFERENCES [leveranssatt] ([id]),
  FOREIGN KEY ([leveransvillkorid]) REFERENCES [leveransvillkor] ([id])
)
GO
CREATE TABLE [dbo].[forsaljning] (
  [id] int IDENTITY(1,1) NOT NULL,
  [butiksid] int NOT NULL,
  [salddatum] datetime NOT NULL,
  [kassadatum] datetime NOT NULL,
  [sign] nvarchar(max) NULL,
  [terminalid] nvarchar(max) NULL,
  [kvittonr] int NOT NULL,
  [kundid] int NULL,
  [inkommen] datetime NULL,
  [anvandareid] int NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([anvandareid]) REFERENCES [anvandare] ([id]),
  FOREIGN KEY ([butiksid]) REFERENCES [butikregister] ([id]),
  FOREIGN KEY ([kundid]) REFERENCES [kundregister] ([id])
)
GO
CREATE TABLE [dbo].[betalningstyp] (
  [id] int IDENTITY(1,1) NOT NULL,
  [forsaljningid] int NOT NULL,
  [betalningsmetodid] int NOT NULL,
  [summa] decimal(18,4) NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([betalningsmetodid]) REFERENCES [betalningsmetod] ([id]),
  FOREIGN KEY ([forsaljningid]) REFERENCES [forsaljning] ([id])
)
GO
CREATE TABLE [dbo].[bokningskalenderresurser] (
  [id] int IDENTITY(1,1) NOT NULL,
  [anvandarehkid] int NULL,
  [pckassaid] int NOT NULL,
  [butiksid] int NOT NULL,
  [namn] nvarchar(max) NULL,
  [visningsnamn] nvarchar(max) NULL,
  [beskrivning] nvarchar(max) NULL,
  [avbokasenasttimmar] int NULL,
  [avbokasenastmeddelande] nvarchar(max) NULL,
  [emailadress] nvarchar(max) NULL,
  [emailsmtpserver] nvarchar(max) NULL,
  [emailsmtpport] int NULL,
  [emailsmtpanvnamn] nvarchar(max) NULL,
  [emailsmtplosen] nvarchar(max) NULL,
  [emailsmtpSSL] bit NULL,
  [emailamnebokning] nvarchar(max) NULL,
  [emailtextbokning] nvarchar(max) NULL,
  [emailamnebekrafta] nvarchar(max) NULL,
  [emailtextbekrafta] nvarchar(max) NULL,
  [emailamneavvisa] nvarchar(max) NULL,
  [emailtextavvisa] nvarchar(max) NULL,
  [emailamneavboka] nvarchar(max) NULL,
  [emailtextavboka] nvarchar(max) NULL,
  [borttagen] bit NULL,
  [bokasenasttimmar] int NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([anvandarehkid]) REFERENCES [anvandarehk] ([id]),
  FOREIGN KEY ([butiksid]) REFERENCES [butikregister] ([id])
)
GO
CREATE TABLE [dbo].[bilder] (
  [id] int IDENTITY(1,1) NOT NULL,
  [filnamn] nvarchar(max) NULL,
  [bild] varbinary(max) NULL,
  [typ] nvarchar(max) NULL,
  [butiksid] int NULL,
  [bokningskalenderresursid] int NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([bokningskalenderresursid]) REFERENCES [bokningskalenderresurser] ([id]),
  FOREIGN KEY ([butiksid]) REFERENCES [butikregister] ([id])
)
GO
CREATE TABLE [dbo].[bokningskalenderanvandare] (
  [id] int IDENTITY(1,1) NOT NULL,
  [kundnr] nvarchar(max) NULL,
  [fornamn] nvarchar(max) NULL,
  [efternamn] nvarchar(max) NULL,
  [telefonnummer] nvarchar(max) NULL,
  [epost] nvarchar(max) NULL,
  [anvandarnamn] nvarchar(max) NULL,
  [losenord] nvarchar(max) NULL,
  PRIMARY KEY ([id])
)
GO
CREATE TABLE [dbo].[bokningskalenderbokningar] (
  [id] int IDENTITY(1,1) NOT NULL,
  [pckassaid] int NOT NULL,
  [anvandareid] int NULL,
  [resursid] int NOT NULL,
  [kundnr] nvarchar(max) NULL,
  [start] datetime NOT NULL,
  [slut] datetime NOT NULL,
  [kontakt] nvarchar(max) NULL,
  [notering] nvarchar(max) NULL,
  [skapadiweboffice] bit NULL,
  [borttagen] bit NOT NULL,
  [skapadDatumUTC] datetime NULL,
  [borttagenDatumUTC] datetime NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([anvandareid]) REFERENCES [bokningskalenderanvandare] ([id]),
  FOREIGN KEY ([resursid]) REFERENCES [bokningskalenderresurser] ([id])
)
GO
CREATE TABLE [dbo].[bokningskalendertjanster] (
  [id] int IDENTITY(1,1) NOT NULL,
  [butiksid] int NOT NULL,
  [namn] nvarchar(max) NULL,
  [pris] decimal(18,4) NOT NULL,
  [tid] int NOT NULL,
  [beskrivning] nvarchar(max) NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([butiksid]) REFERENCES [butikregister] ([id])
)
GO
CREATE TABLE [dbo].[bokningskalenderbokningar_bokningskalendertjanster] (
  [bokningskalenderbokningarid] int NOT NULL,
  [bokningskalendertjansterid] int NOT NULL,
  PRIMARY KEY ([bokningskalenderbokningarid],[bokningskalendertjansterid]),
  FOREIGN KEY ([bokningskalenderbokningarid]) REFERENCES [bokningskalenderbokningar] ([id]) ON DELETE CASCADE,
  FOREIGN KEY ([bokningskalendertjansterid]) REFERENCES [bokningskalendertjanster] ([id]) ON DELETE CASCADE
)
GO
CREATE TABLE [dbo].[bokningskalenderbutik] (
  [id] int IDENTITY(1,1) NOT NULL,
  [butiksid] int NOT NULL,
  [automatiskDatumTid] bit NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([butiksid]) REFERENCES [butikregister] ([id])
)
GO
CREATE TABLE [dbo].[bokningskalenderresurser_bokningskalendertjanster] (
  [bokningskalenderresurserid] int NOT NULL,
  [bokningskalendertjansterid] int NOT NULL,
  PRIMARY KEY ([bokningskalenderresurserid],[bokningskalendertjansterid]),
  FOREIGN KEY ([bokningskalenderresurserid]) REFERENCES [bokningskalenderresurser] ([id]) ON DELETE CASCADE,
  FOREIGN KEY ([bokningskalendertjansterid]) REFERENCES [bokningskalendertjanster] ([id]) ON DELETE CASCADE
)
GO
CREATE TABLE [dbo].[bokningskalenderresurser_schema] (
  [id] int IDENTITY(1,1) NOT NULL,
  [pckassaid] int NOT NULL,
  [resursid] int NOT NULL,
  [startdatum] datetime NOT NULL,
  [slutdatum] datetime NOT NULL,
  [starttid] nvarchar(max) NULL,
  [sluttid] nvarchar(max) NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([resursid]) REFERENCES [bokningskalenderresurser] ([id])
)
GO
CREATE TABLE [dbo].[bokningskalendertaggar] (
  [id] int IDENTITY(1,1) NOT NULL,
  [butiksid] int NOT NULL,
  [tagg] nvarchar(max) NULL,
  [sorteringsordning] int NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([butiksid]) REFERENCES [butikregister] ([id])
)
GO
CREATE TABLE [dbo].[bokningskalendertaggar_bokningskalendertjanster] (
  [bokningskalendertaggarid] int NOT NULL,
  [bokningskalendertjansterid] int NOT NULL,
  PRIMARY KEY ([bokningskalendertaggarid],[bokningskalendertjansterid]),
  FOREIGN KEY ([bokningskalendertaggarid]) REFERENCES [bokningskalendertaggar] ([id]) ON DELETE CASCADE,
  FOREIGN KEY ([bokningskalendertjansterid]) REFERENCES [bokningskalendertjanster] ([id]) ON DELETE CASCADE
)
GO
CREATE TABLE [dbo].[bonuskort] (
  [id] int IDENTITY(1,1) NOT NULL,
  [kundid] int NOT NULL,
  [kortnr] nvarchar(max) NULL,
  [poang] decimal(18,4) NOT NULL,
  PRIMARY KEY ([kundid]),
  FOREIGN KEY ([kundid]) REFERENCES [kundregister] ([id])
)
GO
CREATE TABLE [dbo].[varugruppskategorier] (
  [id] bigint IDENTITY(1,1) NOT NULL,
  [benamning] nvarchar(max) NULL,
  PRIMARY KEY ([id])
)
GO
CREATE TABLE [dbo].[budget] (
  [id] bigint IDENTITY(1,1) NOT NULL,
  [artal] smallint NOT NULL,
  [total] decimal(18,4) NOT NULL,
  [butiksid] int NOT NULL,
  [procent] bit NOT NULL,
  [varugrupperkategoriid] bigint NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([butiksid]) REFERENCES [butikregister] ([id]),
  FOREIGN KEY ([varugrupperkategoriid]) REFERENCES [varugruppskategorier] ([id])
)
GO
CREATE TABLE [dbo].[budgetmanad] (
  [id] bigint IDENTITY(1,1) NOT NULL,
  [budgetid] bigint NOT NULL,
  [month] smallint NOT NULL,
  [value] decimal(18,4) NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([budgetid]) REFERENCES [budget] ([id]) ON DELETE CASCADE
)
GO
CREATE TABLE [dbo].[butikclientsettings] (
  [id] int IDENTITY(1,1) NOT NULL,
  [PcKassaDir] nvarchar(max) NULL,
  [FistStart] bit NOT NULL,
  [Server] nvarchar(max) NULL,
  [Catalog] nvarchar(max) NULL,
  [Password] nvarchar(max) NULL,
  [LoggingEnabled] bit NOT NULL,
  [DetailedLoggingEnabled] bit NOT NULL,
  [FullSyncDayInterval] int NOT NULL,
  [LastFullItemSync] datetime NOT NULL,
  [LastPartialItemSync] datetime NOT NULL,
  [LastFullDepartmentSync] datetime NOT NULL,
  [LastPartialDepartmentSync] datetime NOT NULL,
  [LastFullCustomerSync] datetime NOT NULL,
  [LastPartialCustomerSync] datetime NOT NULL,
  [LastFullSupplierSync] datetime NOT NULL,
  [LastPartialSupplierSync] datetime NOT NULL,
  [LastFullChainItemSync] datetime NOT NULL,
  [LastPartialChainItemSync] datetime NOT NULL,
  [LastPartialBookingSync] datetime NOT NULL,
  [LastResourceScheduleSync] datetime NOT NULL,
  [LastStockHistorySync] datetime NOT NULL,
  [LastDiscountGroupSync] datetime NOT NULL,
  [heartBeatTimer] int NOT NULL,
  [invoiceSalesLoggingTimer] int NOT NULL,
  [checkRecieptsTimer] int NOT NULL,
  [checkMissingInvoicesTimer] int NOT NULL,
  [updateServiceTimer] int NOT NULL,
  [checkSession] int NOT NULL,
  [departmentsTimer] int NOT NULL,
  [customersTimer] int NOT NULL,
  [suppliersTimer] int NOT NULL,
  [chainItemsTimer] int NOT NULL,
  [checkMissingItemsTimer] int NOT NULL,
  [bookingsTimer] int NOT NULL,
  [bookingCalendarResourceTimer] int NOT NULL,
  [bookingCalendarResourceScheduleTimer] int NOT NULL,
  [deliveryNotesTimer] int NOT NULL,
  [discountGroupsTimer] int NOT NULL,
  [temporaryPricesTimer] int NOT NULL,
  [storeUsersTimer] int NOT NULL,
  [LicenseKey] nvarchar(max) NULL,
  [LastFullItemSyncIsChanged] bit NOT NULL,
  [LastPartialItemSyncIsChanged] bit NOT NULL,
  [LastFullDepartmentSyncIsChanged] bit NOT NULL,
  [LastPartialDepartmentSyncIsChanged] bit NOT NULL,
  [LastFullCustomerSyncIsChanged] bit NOT NULL,
  [LastPartialCustomerSyncIsChanged] bit NOT NULL,
  [LastFullSupplierSyncIsChanged] bit NOT NULL,
  [LastPartialSupplierSyncIsChanged] bit NOT NULL,
  [LastFullChainItemSyncIsChanged] bit NOT NULL,
  [LastPartialChainItemSyncIsChanged] bit NOT NULL,
  [LastPartialBookingSyncIsChanged] bit NOT NULL,
  [LastResourceScheduleSyncIsChanged] bit NOT NULL,
  [LastStockHistorySyncIsChanged] bit NOT NULL,
  [LastDiscountGroupSyncIsChanged] bit NOT NULL,
  PRIMARY KEY ([id])
)
GO
CREATE TABLE [dbo].[butikepostinstallningar] (
  [id] int IDENTITY(1,1) NOT NULL,
  [butikregisterid] int NOT NULL,
  [avsandare] nvarchar(max) NULL,
  [epostadress] nvarchar(max) NULL,
  [smtp] nvarchar(max) NULL,
  [port] int NULL,
  [anvandarnamn] nvarchar(max) NULL,
  [losen] nvarchar(max) NULL,
  [ssl] bit NULL,
  [signatur] nvarchar(max) NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([butikregisterid]) REFERENCES [butikregister] ([id])
)
GO
CREATE TABLE [dbo].[butikleverantorsbestallning] (
  [id] int IDENTITY(1,1) NOT NULL,
  [butiksid] int NOT NULL,
  [leveransnummer] nvarchar(max) NULL,
  [hamtadtid] datetime NULL,
  [skapadtid] datetime NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([butiksid]) REFERENCES [butikregister] ([id])
)
GO
CREATE TABLE [dbo].[butikleverantorsbestallningrader] (
  [id] int IDENTITY(1,1) NOT NULL,
  [butikleverantorsbestallningid] int NOT NULL,
  [varugrupperregionid] int NOT NULL,
  [leverantorerregionid] int NOT NULL,
  [enheterid] int NOT NULL,
  [artikelnummer] nvarchar(max) NULL,
  [benamning] nvarchar(max) NULL,
  [inpris] decimal(18,4) NULL,
  [utpris] decimal(18,4) NULL,
  [streckkod] nvarchar(max) NULL,
  [antal] decimal(18,4) NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([butikleverantorsbestallningid]) REFERENCES [butikleverantorsbestallning] ([id]),
  FOREIGN KEY ([enheterid]) REFERENCES [enheter] ([id]),
  FOREIGN KEY ([leverantorerregionid]) REFERENCES [leverantorerregion] ([id]),
  FOREIGN KEY ([varugrupperregionid]) REFERENCES [varugrupperregion] ([id])
)
GO
CREATE TABLE [dbo].[butikleverantorsbestallningraderunik] (
  [id] int IDENTITY(1,1) NOT NULL,
  [butikleverantorsbestallningarraderid] int NOT NULL,
  [ramnummer] nvarchar(max) NULL,
  [forsakringsnummer] nvarchar(max) NULL,
  [serienummer] nvarchar(max) NULL,
  [nyckelnummer] nvarchar(max) NULL,
  [farg] nvarchar(max) NULL,
  [marke] nvarchar(max) NULL,
  [model] nvarchar(max) NULL,
  [typ] nvarchar(max) NULL,
  [nyckelbricka] nvarchar(max) NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([butikleverantorsbestallningarraderid]) REFERENCES [butikleverantorsbestallningrader] ([id])
)
GO
CREATE TABLE [dbo].[butikskategorier] (
  [id] int IDENTITY(1,1) NOT NULL,
  [namn] nvarchar(max) NULL,
  [borttagen] bit NOT NULL,
  PRIMARY KEY ([id])
)
GO
CREATE TABLE [dbo].[butikregister_butikskategorier] (
  [butikregisterid] int NOT NULL,
  [butikskategorierid] int NOT NULL,
  PRIMARY KEY ([butikregisterid],[butikskategorierid]),
  FOREIGN KEY ([butikregisterid]) REFERENCES [butikregister] ([id]) ON DELETE CASCADE,
  FOREIGN KEY ([butikskategorierid]) REFERENCES [butikskategorier] ([id]) ON DELETE CASCADE
)
GO
CREATE TABLE [dbo].[mallar] (
  [id] int IDENTITY(1,1) NOT NULL,
  [namn] nvarchar(max) NULL,
  [rullande] bit NOT NULL,
  [vecka] bit NOT NULL,
  [manad] bit NOT NULL,
  [kvartal] bit NOT NULL,
  [ar] bit NOT NULL,
  PRIMARY KEY ([id])
)
GO
CREATE TABLE [dbo].[butikregister_mallar] (
  [butikregisterid] int NOT NULL,
  [mallarid] int NOT NULL,
  PRIMARY KEY ([butikregisterid],[mallarid]),
  FOREIGN KEY ([butikregisterid]) REFERENCES [butikregister] ([id]) ON DELETE CASCADE,
  FOREIGN KEY ([mallarid]) REFERENCES [mallar] ([id]) ON DELETE CASCADE
)
GO
CREATE TABLE [dbo].[sortiment] (
  [id] int IDENTITY(1,1) NOT NULL,
  [sortimentkod] nvarchar(max) NULL,
  [sortimentid] int NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([sortimentid]) REFERENCES [sortiment] ([id])
)
GO
CREATE TABLE [dbo].[butikregister_sortiment] (
  [butikregisterid] int NOT NULL,
  [sortimentid] int NOT NULL,
  PRIMARY KEY ([butikregisterid],[sortimentid]),
  FOREIGN KEY ([butikregisterid]) REFERENCES [butikregister] ([id]) ON DELETE CASCADE,
  FOREIGN KEY ([sortimentid]) REFERENCES [sortiment] ([id]) ON DELETE CASCADE
)
GO
CREATE TABLE [dbo].[butikskategorier_mallar] (
  [butikskategorierid] int NOT NULL,
  [mallarid] int NOT NULL,
  PRIMARY KEY ([butikskategorierid],[mallarid]),
  FOREIGN KEY ([butikskategorierid]) REFERENCES [butikskategorier] ([id]) ON DELETE CASCADE,
  FOREIGN KEY ([mallarid]) REFERENCES [mallar] ([id]) ON DELETE CASCADE
)
GO
CREATE TABLE [dbo].[errorlog] (
  [id] int IDENTITY(1,1) NOT NULL,
  [storeid] int NOT NULL,
  [message] nvarchar(max) NULL,
  [exception] nvarchar(max) NULL,
  [innerexception] nvarchar(max) NULL,
  [stacktrace] nvarchar(max) NULL,
  [datelogged] datetime NULL,
  PRIMARY KEY ([id])
)
GO
CREATE TABLE [dbo].[exportfiler] (
  [id] int IDENTITY(1,1) NOT NULL,
  [fil] varbinary(max) NULL,
  [beskrivning] nvarchar(max) NULL,
  PRIMARY KEY ([id])
)
GO
CREATE TABLE [dbo].[forsaljningvarugrupper] (
  [id] int IDENTITY(1,1) NOT NULL,
  [forsaljningid] int NOT NULL,
  [varugruppid] int NOT NULL,
  [artikelid] int NOT NULL,
  [nettobelopp] decimal(18,4) NOT NULL,
  [momsbelopp] decimal(18,4) NOT NULL,
  [rabatt] decimal(18,4) NOT NULL,
  [antal] decimal(18,4) NOT NULL,
  [inpris] decimal(18,4) NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([forsaljningid]) REFERENCES [forsaljning] ([id]),
  FOREIGN KEY ([varugruppid]) REFERENCES [varugrupperbutik] ([id])
)
GO
CREATE TABLE [dbo].[forsaljningartiklar] (
  [id] int IDENTITY(1,1) NOT NULL,
  [artiklarbutikid] int NOT NULL,
  [forsaljningvarugruppid] int NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([artiklarbutikid]) REFERENCES [artiklarbutik] ([id]),
  FOREIGN KEY ([forsaljningvarugruppid]) REFERENCES [forsaljningvarugrupper] ([id])
)
GO
CREATE TABLE [dbo].[ignoreraattributkedjeartikelimport] (
  [id] int IDENTITY(1,1) NOT NULL,
  [nyckel] nvarchar(max) NULL,
  [varde] nvarchar(max) NULL,
  PRIMARY KEY ([id])
)
GO
CREATE TABLE [dbo].[infomeddelanden] (
  [id] int IDENTITY(1,1) NOT NULL,
  [meddelande] nvarchar(max) NULL,
  [giltigtFrån] datetime NULL,
  [giltigtTill] datetime NULL,
  [sprak] nvarchar(max) NULL,
  PRIMARY KEY ([id])
)
GO
CREATE TABLE [dbo].[installningarhk] (
  [id] int IDENTITY(1,1) NOT NULL,
  [nyckel] nvarchar(max) NULL,
  [varde] nvarchar(max) NULL,
  PRIMARY KEY ([id])
)
GO
CREATE TABLE [dbo].[justeringnettobutik] (
  [id] int IDENTITY(1,1) NOT NULL,
  [butikregisterid] int NOT NULL,
  [ar] int NOT NULL,
  [januari] decimal(18,4) NOT NULL,
  [februari] decimal(18,4) NOT NULL,
  [mars] decimal(18,4) NOT NULL,
  [april] decimal(18,4) NOT NULL,
  [maj] decimal(18,4) NOT NULL,
  [juni] decimal(18,4) NOT NULL,
  [juli] decimal(18,4) NOT NULL,
  [augusti] decimal(18,4) NOT NULL,
  [september] decimal(18,4) NOT NULL,
  [oktober] decimal(18,4) NOT NULL,
  [november] decimal(18,4) NOT NULL,
  [december] decimal(18,4) NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([butikregisterid]) REFERENCES [butikregister] ([id])
)
GO
CREATE TABLE [dbo].[kedjeregister] (
  [id] int IDENTITY(1,1) NOT NULL,
  [kundnr] int NOT NULL,
  [namn] nvarchar(max) NULL,
  [orgnummer] nvarchar(max) NULL,
  [adress] nvarchar(max) NULL,
  [ort] nvarchar(max) NULL,
  [postnr] nvarchar(max) NULL,
  [licensnyckel] nvarchar(max) NULL,
  PRIMARY KEY ([id])
)
GO
CREATE TABLE [dbo].[kundkategorihk] (
  [id] int IDENTITY(1,1) NOT NULL,
  [namn] nvarchar(max) NULL,
  [anteckning] nvarchar(max) NULL,
  [forsakringsbolag] bit NULL,
  [expeditionsavgift] bit NULL,
  [ejbonus] bit NULL,
  [kravid] bit NULL,
  [fakturerainkmoms] bit NULL,
  [spcskod] nvarchar(max) NULL,
  [spcsartikel] nvarchar(max) NULL,
  [spcstextrad] nvarchar(max) NULL,
  [rabattkundnummer] nvarchar(max) NULL,
  PRIMARY KEY ([id])
)
GO
CREATE TABLE [dbo].[kundkategorihk_butikregister] (
  [id] int IDENTITY(1,1) NOT NULL,
  [kundkategorihkid] int NOT NULL,
  [butikregisterid] int NOT NULL,
  [hamtad] datetime NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([butikregisterid]) REFERENCES [butikregister] ([id]),
  FOREIGN KEY ([kundkategorihkid]) REFERENCES [kundkategorihk] ([id])
)
GO
CREATE TABLE [dbo].[lagerplatser] (
  [id] int IDENTITY(1,1) NOT NULL,
  [benämning] nvarchar(max) NULL,
  [kundregisterid] int NOT NULL,
  [standard] int NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([kundregisterid]) REFERENCES [butikregister] ([id])
)
GO
CREATE TABLE [dbo].[lagersaldoartiklarbutik] (
  [id] int IDENTITY(1,1) NOT NULL,
  [lagerplatsid] int NOT NULL,
  [artiklarkunderid] int NOT NULL,
  [lagersaldo] decimal(18,4) NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([artiklarkunderid]) REFERENCES [artiklarbutik] ([id]),
  FOREIGN KEY ([lagerplatsid]) REFERENCES [lagerplatser] ([id])
)
GO
CREATE TABLE [dbo].[leverantorerregion_mallar] (
  [leverantorerregionid] int NOT NULL,
  [mallarid] int NOT NULL,
  PRIMARY KEY ([leverantorerregionid],[mallarid]),
  FOREIGN KEY ([leverantorerregionid]) REFERENCES [leverantorerregion] ([id]) ON DELETE CASCADE,
  FOREIGN KEY ([mallarid]) REFERENCES [mallar] ([id]) ON DELETE CASCADE
)
GO
CREATE TABLE [dbo].[mallar_region] (
  [mallarid] int NOT NULL,
  [regionid] int NOT NULL,
  PRIMARY KEY ([mallarid],[regionid]),
  FOREIGN KEY ([mallarid]) REFERENCES [mallar] ([id]) ON DELETE CASCADE,
  FOREIGN KEY ([regionid]) REFERENCES [region] ([id]) ON DELETE CASCADE
)
GO
CREATE TABLE [dbo].[mallar_varugrupperregion] (
  [mallarid] int NOT NULL,
  [varugrupperregionid] int NOT NULL,
  PRIMARY KEY ([mallarid],[varugrupperregionid]),
  FOREIGN KEY ([mallarid]) REFERENCES [mallar] ([id]) ON DELETE CASCADE,
  FOREIGN KEY ([varugrupperregionid]) REFERENCES [varugrupperregion] ([id]) ON DELETE CASCADE
)
GO
CREATE TABLE [dbo].[moms] (
  [id] int IDENTITY(1,1) NOT NULL,
  [landid] int NOT NULL,
  [moms] decimal(18,4) NOT NULL,
  PRIMARY KEY ([id])
)
GO
CREATE TABLE [dbo].[prisfilerjobb] (
  [id] int IDENTITY(1,1) NOT NULL,
  [prisfilerid] int NOT NULL,
  [mallarprisfilerid] int NOT NULL,
  [raderklara] int NOT NULL,
  [radertotalt] int NOT NULL,
  [start] datetime NOT NULL,
  [fardig] bit NOT NULL,
  [artiklarklara] int NULL,
  [artiklartotalt] int NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([prisfilerid]) REFERENCES [Prisfiler] ([id])
)
GO
CREATE TABLE [dbo].[prisfilerjobb_butikregister] (
  [id] int IDENTITY(1,1) NOT NULL,
  [prisfilerjobbid] int NOT NULL,
  [butikregisterid] int NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([butikregisterid]) REFERENCES [butikregister] ([id]),
  FOREIGN KEY ([prisfilerjobbid]) REFERENCES [prisfilerjobb] ([id])
)
GO
CREATE TABLE [dbo].[prisfilerjobbfel] (
  [id] int IDENTITY(1,1) NOT NULL,
  [prisfilerjobbid] int NOT NULL,
  [rad] int NOT NULL,
  [kolumn] int NOT NULL,
  [meddelande] nvarchar(max) NULL,
  [exception] nvarchar(max) NULL,
  [tidpunkt] datetime NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([prisfilerjobbid]) REFERENCES [prisfilerjobb] ([id])
)
GO
CREATE TABLE [dbo].[prislistaartiklarbutik] (
  [id] int IDENTITY(1,1) NOT NULL,
  [landid] int NOT NULL,
  [artiklarkunderid] int NOT NULL,
  [inpris] decimal(18,4) NULL,
  [utpris] decimal(18,4) NOT NULL,
  [faststallare] int NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([artiklarkunderid]) REFERENCES [artiklarbutik] ([id]),
  FOREIGN KEY ([landid]) REFERENCES [land] ([id])
)
GO
CREATE TABLE [dbo].[prislistaartiklarregion] (
  [id] int IDENTITY(1,1) NOT NULL,
  [artikarregionid] int NOT NULL,
  [inpris] decimal(18,4) NULL,
  [utpris] decimal(18,4) NOT NULL,
  [regionid] int NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([artikarregionid]) REFERENCES [artiklarregion] ([id]),
  FOREIGN KEY ([regionid]) REFERENCES [region] ([id])
)
GO
CREATE TABLE [dbo].[rabattgrupper_butikregister] (
  [id] int IDENTITY(1,1) NOT NULL,
  [rabattgrupperid] int NOT NULL,
  [butikregisterid] int NOT NULL,
  [hamtad] datetime NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([butikregisterid]) REFERENCES [butikregister] ([id]),
  FOREIGN KEY ([rabattgrupperid]) REFERENCES [rabattgrupper] ([id])
)
GO
CREATE TABLE [dbo].[region_varugrupperregion] (
  [regionid] int NOT NULL,
  [varugrupperregionid] int NOT NULL,
  PRIMARY KEY ([regionid],[varugrupperregionid]),
  FOREIGN KEY ([regionid]) REFERENCES [region] ([id]) ON DELETE CASCADE,
  FOREIGN KEY ([varugrupperregionid]) REFERENCES [varugrupperregion] ([id]) ON DELETE CASCADE
)
GO
CREATE TABLE [dbo].[saknadefakturor] (
  [id] int IDENTITY(1,1) NOT NULL,
  [butiksid] int NOT NULL,
  [fakturanr] int NOT NULL,
  [fakturadatum] datetime NULL,
  [loggatdatum] datetime NOT NULL,
  [kommentar] nvarchar(max) NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([butiksid]) REFERENCES [butikregister] ([id])
)
GO
CREATE TABLE [dbo].[saknadekvitton] (
  [id] int IDENTITY(1,1) NOT NULL,
  [butiksid] int NOT NULL,
  [kvittonr] int NOT NULL,
  [datum] datetime NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([butiksid]) REFERENCES [butikregister] ([id])
)
GO
CREATE TABLE [dbo].[statistikForsaljning] (
  [id] int IDENTITY(1,1) NOT NULL,
  [kvitton] int NOT NULL,
  [antal] decimal(18,4) NOT NULL,
  [aterkop] decimal(18,4) NOT NULL,
  [netto] decimal(18,4) NOT NULL,
  [rabatt] decimal(18,4) NOT NULL,
  [inpris] decimal(18,4) NOT NULL,
  [vinst] decimal(18,4) NOT NULL,
  [tg] decimal(18,4) NOT NULL,
  [kassadatum] datetime NOT NULL,
  [butikregisterid] int NOT NULL,
  [regionid] int NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([butikregisterid]) REFERENCES [butikregister] ([id]),
  FOREIGN KEY ([regionid]) REFERENCES [region] ([id])
)
GO
CREATE TABLE [dbo].[statistikForsaljningVarugrupper] (
  [id] int IDENTITY(1,1) NOT NULL,
  [statistikForsaljningid] int NOT NULL,
  [varugrupperbutikid] int NOT NULL,
  [kvitton] int NOT NULL,
  [antal] decimal(18,4) NOT NULL,
  [aterkop] decimal(18,4) NOT NULL,
  [netto] decimal(18,4) NOT NULL,
  [rabatt] decimal(18,4) NOT NULL,
  [inpris] decimal(18,4) NOT NULL,
  [vinst] decimal(18,4) NOT NULL,
  [tg] decimal(18,4) NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([statistikForsaljningid]) REFERENCES [statistikForsaljning] ([id]),
  FOREIGN KEY ([varugrupperbutikid]) REFERENCES [varugrupperbutik] ([id])
)
GO
CREATE TABLE [dbo].[statistikForsaljningArtiklar] (
  [id] int IDENTITY(1,1) NOT NULL,
  [statistikForsaljningVarugrupperid] int NOT NULL,
  [artiklarbutikid] int NOT NULL,
  [artikelnummer] nvarchar(max) NULL,
  [katalognummer] nvarchar(max) NULL,
  [varubeskrivning] nvarchar(max) NULL,
  [kvitton] int NOT NULL,
  [antal] decimal(18,4) NOT NULL,
  [aterkop] decimal(18,4) NOT NULL,
  [netto] decimal(18,4) NOT NULL,
  [rabatt] decimal(18,4) NOT NULL,
  [inpris] decimal(18,4) NOT NULL,
  [vinst] decimal(18,4) NOT NULL,
  [tg] decimal(18,4) NOT NULL,
  [lagersaldo] decimal(18,4) NOT NULL,
  [inleverans] decimal(18,4) NOT NULL,
  [leverantorerbutikid] int NULL,
  [leverantorsnamn] nvarchar(max) NULL,
  [kassadatum] datetime NOT NULL,
  [butikregisterid] int NOT NULL,
  [regionid] int NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([artiklarbutikid]) REFERENCES [artiklarbutik] ([id]),
  FOREIGN KEY ([leverantorerbutikid]) REFERENCES [leverantorerbutik] ([id]),
  FOREIGN KEY ([statistikForsaljningVarugrupperid]) REFERENCES [statistikForsaljningVarugrupper] ([id])
)
GO
CREATE TABLE [dbo].[statistikKvittoReferens] (
  [id] int IDENTITY(1,1) NOT NULL,
  [statistikForsaljningVarugrupperid] int NOT NULL,
  [kvittonr] int NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([statistikForsaljningVarugrupperid]) REFERENCES [statistikForsaljningVarugrupper] ([id])
)
GO
CREATE TABLE [dbo].[storleksuppsattningar] (
  [id] int IDENTITY(1,1) NOT NULL,
  [namn] nvarchar(max) NULL,
  PRIMARY KEY ([id])
)
GO
CREATE TABLE [dbo].[storleksuppsattningarkolumner] (
  [id] int IDENTITY(1,1) NOT NULL,
  [storleksuppsattningid] int NOT NULL,
  [namn] nvarchar(max) NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([storleksuppsattningid]) REFERENCES [storleksuppsattningar] ([id]) ON DELETE CASCADE
)
GO
CREATE TABLE [dbo].[tillfalligtpris] (
  [id] int IDENTITY(1,1) NOT NULL,
  [artiklarregionid] int NOT NULL,
  [datumfran] datetime NOT NULL,
  [datumtill] datetime NULL,
  [tidfran] time NULL,
  [tidtill] time NULL,
  [pris] decimal(18,4) NOT NULL,
  [textrad] nvarchar(max) NULL,
  [mandag] bit NOT NULL,
  [tisdag] bit NOT NULL,
  [onsdag] bit NOT NULL,
  [torsdag] bit NOT NULL,
  [fredag] bit NOT NULL,
  [lordag] bit NOT NULL,
  [sondag] bit NOT NULL,
  [borttagen] bit NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([artiklarregionid]) REFERENCES [artiklarregion] ([id])
)
GO
CREATE TABLE [dbo].[tillfalligtpris_butikregister] (
  [id] int IDENTITY(1,1) NOT NULL,
  [tillfalligtprisid] int NOT NULL,
  [butikregisterid] int NOT NULL,
  [hamtad] datetime NULL,
  [wellavexid] int NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([butikregisterid]) REFERENCES [butikregister] ([id]),
  FOREIGN KEY ([tillfalligtprisid]) REFERENCES [tillfalligtpris] ([id])
)
GO
CREATE TABLE [dbo].[valutakurser] (
  [id] int IDENTITY(1,1) NOT NULL,
  [valutorid] int NOT NULL,
  [datumfran] datetime NOT NULL,
  [datumtill] datetime NOT NULL,
  [kurs] decimal(18,4) NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([valutorid]) REFERENCES [valutor] ([id])
)
GO
CREATE TABLE [dbo].[varubeskrivningartiklarbutik] (
  [id] int IDENTITY(1,1) NOT NULL,
  [land] int NOT NULL,
  [varubeskrivning] nvarchar(max) NULL,
  [artiklarkunderid] int NOT NULL,
  [Überskriven] int NOT NULL,
  [upplysning] nvarchar(max) NULL,
  [andradatum] datetime NULL,
  [burword] int NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([artiklarkunderid]) REFERENCES [artiklarbutik] ([id]),
  FOREIGN KEY ([land]) REFERENCES [land] ([id])
)
GO
CREATE TABLE [dbo].[varubeskrivningartiklarregion] (
  [id] int IDENTITY(1,1) NOT NULL,
  [regionid] int NOT NULL,
  [varubeskrivning] nvarchar(max) NULL,
  [artiklarregionid] int NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([artiklarregionid]) REFERENCES [artiklarregion] ([id])
)
GO
CREATE TABLE [dbo].[varugrupperbutikmoms] (
  [id] int IDENTITY(1,1) NOT NULL,
  [varugruppkunderid] int NOT NULL,
  [momsid] int NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([momsid]) REFERENCES [moms] ([id]),
  FOREIGN KEY ([varugruppkunderid]) REFERENCES [varugrupperbutik] ([id])
)
GO
CREATE TABLE [dbo].[varugrupperregion_varugruppskategorier] (
  [varugrupperregionid] int NOT NULL,
  [varugruppskategorierid] bigint NOT NULL,
  PRIMARY KEY ([varugrupperregionid],[varugruppskategorierid]),
  FOREIGN KEY ([varugrupperregionid]) REFERENCES [varugrupperregion] ([id]) ON DELETE CASCADE,
  FOREIGN KEY ([varugruppskategorierid]) REFERENCES [varugruppskategorier] ([id]) ON DELETE CASCADE
)
GO
CREATE TABLE [dbo].[varugrupperregionmoms] (
  [id] int IDENTITY(1,1) NOT NULL,
  [varugruppregionid] int NOT NULL,
  [momsid] int NOT NULL,
  [RegionId] int NOT NULL,
  PRIMARY KEY ([id]),
  FOREIGN KEY ([momsid]) REFERENCES [moms] ([id]),
  FOREIGN KEY ([RegionId]) REFERENCES [region] ([id]),
  FOREIGN KEY ([varugruppregionid]) REFERENCES [varugrupperregion] ([id])
)
GO
