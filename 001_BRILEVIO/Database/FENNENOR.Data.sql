-- FENNENOR reference rows that the code numbers itself (src/Enums/__HKEnums.cs): currencies
-- (Currency), countries (CountryEnum), VAT rates (VatEnum, the rates StoreDepartmentsController.Post
-- maps), payment methods (PaymentMethods), units (UnitEnum) and modules (ModuleEnum).
-- Run after FENNENOR.sql.
SET IDENTITY_INSERT valutor ON
INSERT INTO valutor (id, typ) VALUES (1, 'SEK'), (2, 'NOK'), (3, 'DKK'), (4, 'EUR'), (5, 'USD'), (6, 'HKD'), (7, 'GBP')
SET IDENTITY_INSERT valutor OFF
GO
SET IDENTITY_INSERT land ON
INSERT INTO land (id, land, valuta) VALUES (1, 'Sverige', 1), (2, 'Norge', 2), (3, 'Danmark', 3), (4, 'Finland', 4)
SET IDENTITY_INSERT land OFF
GO
SET IDENTITY_INSERT moms ON
INSERT INTO moms (id, landid, moms) VALUES (1, 1, 1.25), (2, 1, 1.12), (3, 1, 1.06), (4, 1, 1.00),
  (5, 2, 1.25), (6, 2, 1.14), (7, 2, 1.08), (8, 2, 1.00),
  (9, 4, 1.24), (10, 4, 1.14), (11, 4, 1.10),
  (12, 3, 1.25), (13, 3, 1.00)
SET IDENTITY_INSERT moms OFF
GO
SET IDENTITY_INSERT betalningsmetod ON
INSERT INTO betalningsmetod (id, namn) VALUES (1, 'Cash'), (2, 'CreditCard'), (3, 'GiftCard')
SET IDENTITY_INSERT betalningsmetod OFF
GO
SET IDENTITY_INSERT enheter ON
INSERT INTO enheter (id, typ) VALUES (1, 'St'), (2, 'Kg'), (3, 'Liter'), (4, 'Meter'), (5, 'Centimeter'), (6, 'Cykel'),
  (7, 'Gram'), (8, 'Hektogram'), (9, 'XSt'), (10, 'Centiliter'), (11, 'Deciliter'), (12, 'Timme'), (13, 'M2'), (14, 'M3'),
  (15, 'Vapen'), (16, 'Serienummer')
SET IDENTITY_INSERT enheter OFF
GO
INSERT INTO moduler (id, namn) VALUES (1, 'Basic'), (2, 'Inventory'), (3, 'Statistics'), (4, 'Logistics'), (5, 'GiftCard'),
  (6, 'BookingCalendar'), (100, 'Api'), (1000, 'SuperUser'), (1337, 'Development')
GO
