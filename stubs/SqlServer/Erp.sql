-- The ERP data of the SQL Server stand-in: company database FINSAT601 (version 6, company 01) and the
-- company list of the default database. Only the columns that the project's SQL and DataRow
-- assignments name, and a few rows each. Day numbers count from 2005-09-05 = 38600 (Common.DateToInt):
-- 46310 = 2026-10-15, 46327 = 2026-11-01, 46346 = 2026-11-20, 46361 = 2026-12-05.
CREATE DATABASE FINSAT601;
GO
-- Companies (Common.GetDBInfo)
CREATE TABLE dbo.SIR (Kod VARCHAR(10), KisaAdi VARCHAR(50));
CREATE TABLE dbo.SDK (Kod VARCHAR(10), SirketKod VARCHAR(10));
CREATE TABLE dbo.KTK (Kod VARCHAR(20), GrupKod VARCHAR(20), SayKod DECIMAL(18,2), Tip INT, Aciklama VARCHAR(50));
INSERT INTO dbo.SIR VALUES ('S1', 'NOKTA');
INSERT INTO dbo.SDK VALUES ('01', 'S1'), ('ZZ', 'S1');
INSERT INTO dbo.KTK VALUES ('G01', '01 ', 111.0, 15, 'Merkez'), ('GZZ', 'ZZ', 111.0, 15, 'Deneme');

-- Items, barcodes and stock per warehouse
CREATE TABLE FINSAT601.FINSAT601.STK (MalKodu VARCHAR(30) PRIMARY KEY, MalAdi VARCHAR(50), Kod2 VARCHAR(20), Kod3 VARCHAR(20), Kod4 VARCHAR(20), Kod9 VARCHAR(20),
    Birim1 VARCHAR(10), Birim2 VARCHAR(10), Katsayi2 DECIMAL(18,4) DEFAULT 1, KdvOran DECIMAL(18,4) DEFAULT 0,
    SatisFiyat1 DECIMAL(18,4) DEFAULT 0, SatisFiyat2 DECIMAL(18,4) DEFAULT 0, SatisFiyat6 DECIMAL(18,4) DEFAULT 0, DovizSatisFiyat1 DECIMAL(18,4) DEFAULT 0,
    TahminiStok DECIMAL(18,4) DEFAULT 0, CikRezervasyon DECIMAL(18,4) DEFAULT 0, CikMiktar DECIMAL(18,4) DEFAULT 0, SatisSiparis DECIMAL(18,4) DEFAULT 0);
INSERT INTO FINSAT601.FINSAT601.STK (MalKodu, MalAdi, Kod2, Kod3, Kod4, Kod9, Birim1, Birim2, Katsayi2, KdvOran, SatisFiyat1, SatisFiyat2, SatisFiyat6, DovizSatisFiyat1, TahminiStok, SatisSiparis) VALUES
    ('M001', 'Vida 5mm', 'MET', 'C', 'V', 'A', 'AD', 'KT', 10, 18, 2.5, 2.3, 2.0, 0.1, 500, 150),
    ('M002', 'Somun 5mm', 'MET', 'C', 'S', 'A', 'AD', 'KT', 12, 18, 1.5, 1.4, 1.2, 0.06, 300, 48),
    ('M003', 'Pul 5mm', 'MET', 'B', 'P', 'B', 'AD', 'PK', 100, 8, 0.2, 0.2, 0.1, 0.01, 1000, 0);
CREATE TABLE FINSAT601.FINSAT601.BKD (BarkodeNo VARCHAR(30), MalKodu VARCHAR(30), Birimi VARCHAR(10), Katsayi DECIMAL(18,4) DEFAULT 1);
INSERT INTO FINSAT601.FINSAT601.BKD VALUES ('8690000000012', 'M001', 'AD', 1), ('8690000000111', 'M001', 'KT', 10),
    ('8690000000029', 'M002', 'AD', 1), ('8690000000036', 'M003', 'AD', 1);
CREATE TABLE FINSAT601.FINSAT601.DST (MalKodu VARCHAR(30), Depo VARCHAR(10), DvrMiktar DECIMAL(18,4) DEFAULT 0, GirMiktar DECIMAL(18,4) DEFAULT 0, CikMiktar DECIMAL(18,4) DEFAULT 0);
INSERT INTO FINSAT601.FINSAT601.DST VALUES ('M001', '00', 50, 30, 8), ('M001', '01', 100, 20, 10), ('M002', '00', 40, 0, 0), ('M002', '01', 60, 12, 2);
CREATE TABLE FINSAT601.FINSAT601.DEP (Depo VARCHAR(10), DepoAdi VARCHAR(50));
INSERT INTO FINSAT601.FINSAT601.DEP VALUES ('00', 'Merkez Depo'), ('01', 'Sevkiyat Depo'), ('02', 'Uretim Depo');

-- Customers and suppliers
CREATE TABLE FINSAT601.FINSAT601.CHK (HesapKodu VARCHAR(30) PRIMARY KEY, Unvan1 VARCHAR(60), Unvan2 VARCHAR(60), FaturaAdres1 VARCHAR(60), FaturaAdres2 VARCHAR(60), FaturaAdres3 VARCHAR(60),
    TeslimAdres1 VARCHAR(60), TeslimAdres2 VARCHAR(60), TeslimAdres3 VARCHAR(60), Kod1 VARCHAR(20), Kod8 VARCHAR(20), IskontoOran DECIMAL(18,4) DEFAULT 0,
    KulSatisFiyat INT DEFAULT 0, FaturaChk VARCHAR(30), DovizCinsi VARCHAR(5), MasrafMerkezi VARCHAR(20));
INSERT INTO FINSAT601.FINSAT601.CHK VALUES
    ('120.01', 'Anadolu Yapi Ltd', 'Anadolu', 'Ataturk Cad. 1', 'Kadikoy', 'Istanbul', 'Depo Sok. 3', 'Tuzla', 'Istanbul', 'A', '1', 5, 0, '120.01', '', 'MM1'),
    ('120.02', 'Bogazici Hirdavat AS', 'Bogazici', 'Liman Yolu 7', 'Konak', 'Izmir', 'Liman Yolu 7', 'Konak', 'Izmir', 'B', '2', 0, 1, '120.02', 'USD', 'MM2'),
    ('320.01', 'Celik Tedarik', 'Celik', 'Sanayi Sit. 4', 'Gebze', 'Kocaeli', 'Sanayi Sit. 4', 'Gebze', 'Kocaeli', 'T', '', 0, 0, '320.01', '', 'MM1');

-- Salespeople (Tip 116)
CREATE TABLE FINSAT601.FINSAT601.KTK (Kod VARCHAR(20), Aciklama VARCHAR(50), Tip INT);
INSERT INTO FINSAT601.FINSAT601.KTK VALUES ('P01', 'Ahmet Yilmaz', 116), ('P02', 'Ayse Demir', 116), ('B01', 'Bolge Istanbul', 115);

-- Sales order lines (KynkEvrakTip 62); SiparisDurumu 0 open, 1 closed
CREATE TABLE FINSAT601.FINSAT601.SPI (EvrakNo VARCHAR(20), Tarih INT, SiraNo INT, Chk VARCHAR(30), TeslimChk VARCHAR(30), MalKodu VARCHAR(30), KynkEvrakTip INT, SiparisDurumu INT DEFAULT 0,
    Miktar DECIMAL(18,4) DEFAULT 0, TeslimMiktar DECIMAL(18,4) DEFAULT 0, KapatilanMiktar DECIMAL(18,4) DEFAULT 0, BirimMiktar DECIMAL(18,4) DEFAULT 0, Kod13 DECIMAL(18,4) DEFAULT 0, Katsayi DECIMAL(18,4) DEFAULT 1,
    Kod1 VARCHAR(20), Kod2 VARCHAR(20), Kod3 VARCHAR(20), Kod4 VARCHAR(20), Kod5 VARCHAR(20), Kod6 VARCHAR(20), Kod7 VARCHAR(20), Kod8 VARCHAR(20), Kod9 VARCHAR(20), Kod10 VARCHAR(20),
    Miktar2 DECIMAL(18,4) DEFAULT 0, Depo VARCHAR(10), Fiyat DECIMAL(18,4) DEFAULT 0, Tutar DECIMAL(18,4) DEFAULT 0, Birim VARCHAR(10), BirimFiyat DECIMAL(18,4) DEFAULT 0,
    DovizCinsi VARCHAR(5), DovizKuru DECIMAL(18,4) DEFAULT 0, DvzBirimFiyat DECIMAL(18,4) DEFAULT 0, DvzTL INT DEFAULT 0,
    Iskonto DECIMAL(18,4) DEFAULT 0, IskontoOran DECIMAL(18,4) DEFAULT 0, ToplamIskonto DECIMAL(18,4) DEFAULT 0, KDV DECIMAL(18,4) DEFAULT 0, KDVOran DECIMAL(18,4) DEFAULT 0, KDVDahilHaric INT DEFAULT 0,
    Aciklama VARCHAR(100), IskontoOran1 DECIMAL(18,4) DEFAULT 0, IskOran1Net DECIMAL(18,4) DEFAULT 0, IskontoOran2 DECIMAL(18,4) DEFAULT 0, IskOran2Net DECIMAL(18,4) DEFAULT 0,
    IskontoOran3 DECIMAL(18,4) DEFAULT 0, IskOran3Net DECIMAL(18,4) DEFAULT 0, IskontoOran4 DECIMAL(18,4) DEFAULT 0, IskOran4Net DECIMAL(18,4) DEFAULT 0, IskontoOran5 DECIMAL(18,4) DEFAULT 0, IskOran5Net DECIMAL(18,4) DEFAULT 0,
    KlmTutarIskNet DECIMAL(18,4) DEFAULT 0, FytListeNo INT DEFAULT 0, TesTemMalKod VARCHAR(30), BarkodNo VARCHAR(30), Operator INT DEFAULT 0, ValorGun INT DEFAULT 0, MasrafMerkez VARCHAR(20),
    RezervasyonEvrakNo VARCHAR(20), RezervasyonTarihi INT DEFAULT 0);
INSERT INTO FINSAT601.FINSAT601.SPI (EvrakNo, Tarih, SiraNo, Chk, TeslimChk, MalKodu, KynkEvrakTip, SiparisDurumu, Miktar, TeslimMiktar, BirimMiktar, Katsayi, Kod5, Kod8, Depo, Fiyat, Tutar, Birim, BirimFiyat, ToplamIskonto, KDVOran, Aciklama, MasrafMerkez, RezervasyonEvrakNo, RezervasyonTarihi) VALUES
    ('SP0001', 46346, 0, '120.01', '120.01', 'M001', 62, 0, 100, 0, 10, 10, '5', 'P01', '01', 2.5, 250, 'KT', 25, 10, 18, 'Acil', 'MM1', 'RZ0001', 46346),
    ('SP0001', 46346, 1, '120.01', '120.01', 'M002', 62, 0, 48, 12, 4, 12, '5', 'P01', '01', 1.5, 72, 'KT', 18, 0, 18, '', 'MM1', 'RZ0001', 46346),
    ('SP0002', 46361, 0, '120.02', '120.02', 'M001', 62, 0, 50, 0, 50, 1, '6', 'P02', '00', 2.3, 115, 'AD', 2.3, 0, 18, '', 'MM2', '', 0),
    ('SP0003', 46329, 0, '120.01', '120.01', 'M003', 62, 1, 20, 20, 20, 1, '5', 'P01', '01', 0.2, 4, 'AD', 0.2, 0, 8, '', 'MM1', '', 0);

-- Dispatch lines: stock movements by lot and warehouse, and a template row of each kind the transfers copy
CREATE TABLE FINSAT601.FINSAT601.STI (EvrakNo VARCHAR(20), IslemTur INT, IslemTip INT, IrsFat INT, KynkEvrakTip INT, Tarih INT, SiraNo INT, Chk VARCHAR(30), TeslimChk VARCHAR(30), Vasita VARCHAR(50), SeriNo VARCHAR(30),
    MalKodu VARCHAR(30), Miktar DECIMAL(18,4) DEFAULT 0, Miktar2 DECIMAL(18,4) DEFAULT 0, BirimMiktar DECIMAL(18,4) DEFAULT 0, Tutar DECIMAL(18,4) DEFAULT 0, Fiyat DECIMAL(18,4) DEFAULT 0,
    SevkTarih INT DEFAULT 0, VadeTarih INT DEFAULT 0, EvrakTarih INT DEFAULT 0, Aciklama VARCHAR(100),
    ErekIFEvrakNo VARCHAR(20), ErekIFKEvrakTip INT DEFAULT -1, ErekIFMiktar DECIMAL(18,4) DEFAULT 0, ErekIIFEvrakNo VARCHAR(20), ErekIIFKEvrakTip INT DEFAULT -1, ErekIIFMiktar DECIMAL(18,4) DEFAULT 0,
    SiparisSiraNo INT DEFAULT 0, KaynakSiparisNo VARCHAR(20), KaynakSiparisTarih INT DEFAULT 0,
    Kod1 VARCHAR(20), Kod2 VARCHAR(20), Kod3 VARCHAR(20), Kod4 VARCHAR(20), Kod5 VARCHAR(20), Kod6 VARCHAR(20), Kod7 VARCHAR(20), Kod8 VARCHAR(20), Kod9 VARCHAR(20), Kod10 VARCHAR(20),
    Depo VARCHAR(10), Birim VARCHAR(10), BirimFiyat DECIMAL(18,4) DEFAULT 0, Katsayi DECIMAL(18,4) DEFAULT 1,
    DovizCinsi VARCHAR(5), DovizKuru DECIMAL(18,4) DEFAULT 0, DvzBirimFiyat DECIMAL(18,4) DEFAULT 0, DovizTutar DECIMAL(18,4) DEFAULT 0, DvzTL INT DEFAULT 0,
    Iskonto DECIMAL(18,4) DEFAULT 0, IskontoOran DECIMAL(18,4) DEFAULT 0, ToplamIskonto DECIMAL(18,4) DEFAULT 0, KDV DECIMAL(18,4) DEFAULT 0, KDVOran DECIMAL(18,4) DEFAULT 0, KDVDahilHaric INT DEFAULT 0,
    IskontoOran1 DECIMAL(18,4) DEFAULT 0, IskOran1Net DECIMAL(18,4) DEFAULT 0, IskontoOran2 DECIMAL(18,4) DEFAULT 0, IskOran2Net DECIMAL(18,4) DEFAULT 0,
    IskontoOran3 DECIMAL(18,4) DEFAULT 0, IskOran3Net DECIMAL(18,4) DEFAULT 0, IskontoOran4 DECIMAL(18,4) DEFAULT 0, IskOran4Net DECIMAL(18,4) DEFAULT 0, IskontoOran5 DECIMAL(18,4) DEFAULT 0, IskOran5Net DECIMAL(18,4) DEFAULT 0,
    KlmTutarIskNet DECIMAL(18,4) DEFAULT 0, FytListeNo INT DEFAULT 0, TesTemMalKod VARCHAR(30), BarkodNo VARCHAR(30), Operator INT DEFAULT 0, ValorGun INT DEFAULT 0, MasrafMerkezi VARCHAR(20), Kaydeden VARCHAR(20));
INSERT INTO FINSAT601.FINSAT601.STI (EvrakNo, IslemTur, IslemTip, IrsFat, KynkEvrakTip, Tarih, Chk, SeriNo, MalKodu, Miktar, Miktar2, BirimMiktar, Depo, Birim, Katsayi, Kod2, Kod3, Kod4, Kod5) VALUES
    ('AL000001', 0, 1, 0, 3, 46310, '320.01', 'L1', 'M001', 30, 3, 30, '00', 'AD', 1, '', '', '', ''),
    ('UR000001', 0, 4, 0, 58, 46310, '', 'L1', 'M001', 5, 1, 5, '00', 'KT', 5, 'MET', 'C', 'V', 'V1'),
    ('IR000099', 1, 1, 0, 0, 46329, '120.01', 'L1', 'M001', 8, 1, 8, '00', 'AD', 1, '', '', '', ''),
    ('DT000001', 0, 6, -1, 53, 46329, '', 'L2', 'M002', 12, 1, 12, '01', 'AD', 1, '', '', '', ''),
    ('SY000001', 0, 18, -1, 95, 46329, '', 'L2', 'M002', 40, 40, 40, '00', 'AD', 1, '', '', '', '');

-- Document headers: the orders' (IslemTip 4, BA 0) and a purchase dispatch's (IslemTip 2, BA 1)
CREATE TABLE FINSAT601.FINSAT601.FTD (EvrakNo VARCHAR(20), IslemTip INT, BA INT, Tarih INT, HesapKodu VARCHAR(30), TeslimChk VARCHAR(30), SiraNo INT DEFAULT 0, SatirTip INT DEFAULT 0,
    Aciklama VARCHAR(100), Iskonto DECIMAL(18,4) DEFAULT 0, DvzTL INT DEFAULT 0, DovizCinsi VARCHAR(5), Printed INT DEFAULT 0, KynkEvrakTip INT DEFAULT 0, AnaEvrakTip INT DEFAULT 0);
INSERT INTO FINSAT601.FINSAT601.FTD VALUES
    ('SP0001', 4, 0, 46346, '120.01', '120.01', 0, 0, 'Mal Bedeli', 0, 0, '', 0, 62, 62),
    ('SP0002', 4, 0, 46361, '120.02', '120.02', 0, 0, 'Mal Bedeli', 0, 1, 'USD', 0, 62, 62),
    ('AL000001', 2, 1, 46310, '320.01', '', 0, 0, 'Mal Bedeli', 0, 0, '', 0, 3, 3);

-- Reservations of orders taken by the sales reps
CREATE TABLE FINSAT601.FINSAT601.RZI (IslemTur INT, EvrakNo VARCHAR(20), Kod5 VARCHAR(20), Tarih INT, Chk VARCHAR(30), TeslimChk VARCHAR(30), SiraNo INT DEFAULT 0, MalKodu VARCHAR(30),
    Miktar DECIMAL(18,4) DEFAULT 0, BirimMiktar DECIMAL(18,4) DEFAULT 0, Katsayi DECIMAL(18,4) DEFAULT 1, Fiyat DECIMAL(18,4) DEFAULT 0, BirimFiyat DECIMAL(18,4) DEFAULT 0, Tutar DECIMAL(18,4) DEFAULT 0,
    IskontoOran DECIMAL(18,4) DEFAULT 0, KdvOran DECIMAL(18,4) DEFAULT 0, SiparisNo VARCHAR(20), SiparisTarih INT DEFAULT 0, SiparisSiraNo INT DEFAULT 0, Depo VARCHAR(10), Birim VARCHAR(10),
    MasrafMerkez VARCHAR(20), DovizCinsi VARCHAR(5), DvzTL INT DEFAULT 0, EvrakTarih INT DEFAULT 0, Aciklama VARCHAR(100), Aciklama2 VARCHAR(100), TahTeslimTarih INT DEFAULT 0,
    RezervasyonDurumu INT DEFAULT 0, KapatilanMiktar DECIMAL(18,4) DEFAULT 0, BlkMiktar DECIMAL(18,4) DEFAULT 0, TeslimMiktar DECIMAL(18,4) DEFAULT 0, PromosyonMiktar DECIMAL(18,4) DEFAULT 0,
    Operator INT DEFAULT 0, Kaydeden VARCHAR(20));
INSERT INTO FINSAT601.FINSAT601.RZI (IslemTur, EvrakNo, Kod5, Tarih, Chk, TeslimChk, MalKodu, Miktar, BirimMiktar, Katsayi, Fiyat, BirimFiyat, Tutar, Depo, Birim, TeslimMiktar, Kaydeden) VALUES
    (1, 'RZ0001', 'RZ', 46346, '120.01', '120.01', 'M001', 100, 100, 1, 2.5, 2.5, 250, '01', 'AD', 40, 'Nokta');

-- Document number counters: sales dispatch 2120, order 3100, warehouse transfer 7100
CREATE TABLE FINSAT601.FINSAT601.INI (MySection INT, MyEntry INT, MyValue VARCHAR(30));
INSERT INTO FINSAT601.FINSAT601.INI VALUES (1, 2120, 'IR000100'), (1, 3100, 'DT000200'), (1, 7100, 'SY000300');

-- Customer ledger that DORVINIX_CariEkstre reads (BA 0 debit, 1 credit)
CREATE TABLE FINSAT601.FINSAT601.CHH (HesapKodu VARCHAR(30), Tarih INT, EvrakNo VARCHAR(20), IslemTip VARCHAR(20), VadeTarih INT, Aciklama VARCHAR(60), BA INT, Tutar DECIMAL(18,4));
INSERT INTO FINSAT601.FINSAT601.CHH VALUES
    ('120.01', 46310, 'FT000010', 'Fatura', 46340, 'Ekim faturasi', 0, 1000),
    ('120.01', 46327, 'FT000011', 'Fatura', 46357, 'Kasim faturasi', 0, 500),
    ('120.01', 46336, 'TH000005', 'Tahsilat', 46336, 'Nakit tahsilat', 1, 800),
    ('120.01', 46346, 'FT000012', 'Fatura', 46376, 'Kasim faturasi 2', 0, 250.5),
    ('120.01', 46361, 'FT000013', 'Fatura', 46391, 'Aralik faturasi', 0, 300),
    ('120.02', 46336, 'FT000020', 'Fatura', 46366, 'Kasim faturasi', 0, 700);
