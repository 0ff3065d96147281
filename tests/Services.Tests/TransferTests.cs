/*
 * Checks the transfers from terminal lines into the ERP tables: SendToSolar handles sales
 * dispatches, purchase dispatches, warehouse transfers, workbench tracking and count slips, and
 * SetSiparisData turns order rows into reservations. A transfer test first saves lines on its own
 * terminal, then reads the counter that will give the new document number, calls SendToSolar, and
 * finally checks the written STI, FTD, SPI and DST rows directly through Db. Stock values are read
 * before the call and compared by difference, because other tests share the database. The counter
 * must be read before the transfer, because a successful transfer advances it.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

/// <summary>Transfers into the ERP's tables: SendToSolar's five kinds and SetSiparisData.</summary>
public class TransferTests
{
    readonly Services.Irsaliye irsaliye = new Services.Irsaliye();

    /// <summary>
    /// Every insert must return a positive LID. Later tests pack two warehouses, people or shifts
    /// into aciklama, vasita and chk, separated by '@'.
    /// </summary>
    void Save(int terminal, int islemTip, string evrakNo, string chk, string malKodu, decimal miktar, decimal miktar2, string partiNo, string aciklama, string vasita = "")
        => Assert.True(irsaliye.SaveIrsaliyeDetay(terminal, 0, islemTip, evrakNo, "869", 46370, chk, malKodu, miktar, miktar2, aciklama, vasita, partiNo, false) > 0);

    static string Counter(int entry) => (string)Db.Scalar("SELECT MyValue FROM FINSAT601.FINSAT601.INI WHERE MySection = 1 AND MyEntry = @p0", entry);

    /// <summary>
    /// Sorting by IslemTur in descending order puts the out line (1) before the in line (0) of a
    /// transfer.
    /// </summary>
    static DataRow[] Sti(string evrakNo) => Db.Table("SELECT * FROM FINSAT601.FINSAT601.STI WHERE EvrakNo = @p0 ORDER BY IslemTur DESC", evrakNo).Rows.Cast<DataRow>().ToArray();

    /// <summary>
    /// A missing DST row counts as zero, so before-values also work for an item that is new to the
    /// warehouse.
    /// </summary>
    static decimal Dst(string malKodu, string depo, string column)
        => Convert.ToDecimal(Db.Scalar("SELECT " + column + " FROM FINSAT601.FINSAT601.DST WHERE MalKodu = @p0 AND Depo = @p1", malKodu, depo) ?? 0m);

    [Fact]
    public void SalesDispatchOfAnOrderWritesLinesHeaderDeliveryStockAndCounter()
    {
        Save(31, 1, "SP0002", "120.02", "M001", 8, 8, "S9", "");
        Save(31, 1, "SP0002", "120.02", "M001", 12, 12, "S9", "");
        // The document number that SendToSolar will give this dispatch is the counter value read
        // before the call.
        string evrakNo = Counter(2120);
        decimal out00 = Dst("M001", "00", "CikMiktar");

        // SendToSolar answers 1 on success.
        Assert.Equal(1, irsaliye.SendToSolar(31, 1, "SP0002", 46370, "120.02"));

        DataRow line = Sti(evrakNo).Single();
        // The saves of 8 and 12 become one line of 20 from warehouse 00, linked to the source
        // order.
        Assert.Equal(new object[] { 1, 1, "SP0002", 20m, "120.02", "00" }, new[] { "IslemTur", "IslemTip", "KaynakSiparisNo", "Miktar", "Chk", "Depo" }.Select(c => line[c]).ToArray());
        Assert.Equal(46m, line["Tutar"]);
        Assert.Equal(1, Db.Table("SELECT * FROM FINSAT601.FINSAT601.FTD WHERE EvrakNo = @p0 AND IslemTip = 2 AND HesapKodu = '120.02'", evrakNo).Rows.Count);
        Assert.Equal(20m, Db.Scalar("SELECT TeslimMiktar FROM FINSAT601.FINSAT601.SPI WHERE EvrakNo = 'SP0002'"));
        Assert.Equal(out00 + 20, Dst("M001", "00", "CikMiktar"));
        // The counter keeps its two-character prefix and adds one to the six-digit, zero-padded
        // number after it.
        Assert.Equal(evrakNo.Substring(0, 2) + (int.Parse(evrakNo.Substring(2)) + 1).ToString("000000"), Counter(2120));
        // The sent lines no longer appear in the terminal list.
        Assert.Empty(irsaliye.GetIrsaliyeList(31, 1).Tables[0].Rows);

        // An item that the order lacks goes under the order's header without its order line.
        Save(31, 1, "SP0001", "120.01", "M003", 3, 3, "P1", "");
        evrakNo = Counter(2120);
        Assert.Equal(1, irsaliye.SendToSolar(31, 1, "SP0001", 46370, "120.01"));
        line = Sti(evrakNo).Single();
        Assert.Equal(new object[] { "M003", 3m, "SP0001" }, new[] { "MalKodu", "Miktar", "KaynakSiparisNo" }.Select(c => line[c]).ToArray());
        // Only one type-2 header is written for the new document.
        Assert.Single(Db.Table("SELECT * FROM FINSAT601.FINSAT601.FTD WHERE EvrakNo = @p0 AND IslemTip = 2", evrakNo).Rows);
    }

    [Fact]
    public void PurchaseDispatchWritesItsLinesWithTheSuppliersHeaderIntoTheWarehouse()
    {
        // For a purchase, aciklama carries the receiving warehouse, and the given document number
        // is used as it is, with no counter.
        Save(32, 2, "AL000900", "320.01", "M003", 200, 2, "P9", "00");
        decimal in00 = Dst("M003", "00", "GirMiktar");

        Assert.Equal(1, irsaliye.SendToSolar(32, 2, "AL000900", 46370, "320.01"));

        DataRow line = Sti("AL000900").Single();
        // A purchase writes an in line (IslemTur 0), and the lot number goes to SeriNo.
        Assert.Equal(new object[] { 0, 3, 200m, "00", "P9" }, new[] { "IslemTur", "KynkEvrakTip", "Miktar", "Depo", "SeriNo" }.Select(c => line[c]).ToArray());
        Assert.Equal("320.01", Db.Scalar("SELECT HesapKodu FROM FINSAT601.FINSAT601.FTD WHERE EvrakNo = 'AL000900' AND IslemTip = 2 AND BA = 1"));
        Assert.Equal(in00 + 200, Dst("M003", "00", "GirMiktar"));
    }

    [Fact]
    public void WarehouseTransferWritesAnOutAndAnInLineBetweenTheTwoWarehouses()
    {
        // aciklama "00@02" gives the source warehouse and then the target warehouse, and vasita
        // goes to Kod10.
        Save(33, 3, "", "", "M001", 5, 1, "T9", "00@02", "34XY99");
        string evrakNo = Counter(3100);

        Assert.Equal(1, irsaliye.SendToSolar(33, 3, "", 46370, ""));

        DataRow[] lines = Sti(evrakNo);
        Assert.Equal(new object[] { 1, "00", 0, "02" }, new object[] { lines[0]["IslemTur"], lines[0]["Depo"], lines[1]["IslemTur"], lines[1]["Depo"] });
        Assert.All(lines, l => Assert.Equal(new object[] { 6, 53, "34XY99", 5m }, new[] { "IslemTip", "KynkEvrakTip", "Kod10", "Miktar" }.Select(c => l[c]).ToArray()));
        // These values are compared as absolutes, so the check expects M001 to have had no earlier
        // DST movement in warehouse 02.
        Assert.Equal(new[] { 0m, 5m, 0m }, new[] { "DvrMiktar", "GirMiktar", "CikMiktar" }.Select(c => Dst("M001", "02", c)).ToArray());
    }

    [Fact]
    public void WorkbenchTrackingSplitsShiftPersonAndWarehouseAndCountsInTheSecondUnit()
    {
        // The first part of each '@' pair goes to the out line, and the second part goes to the in
        // line.
        Save(34, 4, "", "V1@V2", "M002", 24, 2, "W9", "00@02", "P1@P2");
        string evrakNo = Counter(3100);

        Assert.Equal(1, irsaliye.SendToSolar(34, 4, "", 46370, ""));

        DataRow[] lines = Sti(evrakNo);
        Assert.Equal(new object[] { 59, "P1", "V1", "00" }, new[] { "KynkEvrakTip", "Kod1", "Kod5", "Depo" }.Select(c => lines[0][c]).ToArray());
        Assert.Equal(new object[] { 58, "P2", "V2", "02" }, new[] { "KynkEvrakTip", "Kod1", "Kod5", "Depo" }.Select(c => lines[1][c]).ToArray());
        // Both lines keep the quantity of 24 in the unit KT, and the customer field is cleared.
        Assert.All(lines, l => Assert.Equal(new object[] { 24m, "KT", "" }, new[] { "Miktar", "Birim", "Chk" }.Select(c => l[c]).ToArray()));
    }

    [Fact]
    public void CountSlipWritesItsLinesUnderTheCountCounter()
    {
        // For a count slip, aciklama is the warehouse and vasita goes to Kod1.
        Save(35, 5, "", "", "M002", 40, 40, "C9", "01", "SAYAN");
        string evrakNo = Counter(7100);

        Assert.Equal(1, irsaliye.SendToSolar(35, 5, "", 46370, ""));

        DataRow line = Sti(evrakNo).Single();
        Assert.Equal(new object[] { 18, 95, "01", "SAYAN", "SayımFişi", 40m }, new[] { "IslemTip", "KynkEvrakTip", "Depo", "Kod1", "Aciklama", "Miktar" }.Select(c => line[c]).ToArray());
        // The terminal row is kept and marked as transferred. COUNT(*) comes back as an int, which
        // matches the boxed int 1.
        Assert.Equal(1, Db.Scalar("SELECT COUNT(*) FROM Nokta_Irsaliye_Terminal WHERE TerminalNo = 35 AND Transfered = 1"));
    }

    [Fact]
    public void NothingToSendAnswersMinusOneAndAFailingTransferZeroWithItsErrorLogged()
    {
        // With no lines saved for this terminal and kind, the call answers −1.
        Assert.Equal(-1, irsaliye.SendToSolar(36, 5, "", 46370, ""));

        Save(36, 1, "NOORDER", "120.01", "M001", 1, 1, "L1", "");
        // Log rows are counted before the call, so that exactly one new error row can be checked.
        int logged = Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM Nokta_Error_Log WHERE Proc_Name = 'SendToSolar'"));
        Assert.Equal(0, irsaliye.SendToSolar(36, 1, "NOORDER", 46370, "120.01"));
        Assert.Equal(logged + 1, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM Nokta_Error_Log WHERE Proc_Name = 'SendToSolar'")));
        // After the failure, the line stays on the terminal.
        Assert.Single(irsaliye.GetIrsaliyeDetayList(36, 1, "NOORDER", 0, "").Tables[0].Rows);

        // The second line has no target warehouse: the first one, already written, is not sent again.
        Save(36, 3, "", "", "M003", 5, 1, "T1", "00@02", "A");
        Save(36, 3, "", "", "M002", 7, 1, "T2", "02", "B");
        // The second line lacks a target warehouse, so the call answers 0. The first line is
        // written and removed, and only T2 remains.
        Assert.Equal(0, irsaliye.SendToSolar(36, 3, "", 46370, ""));
        Assert.Equal(new object[] { "T2" }, irsaliye.GetIrsaliyeList(36, 3).Tables[0].Rows.Cast<DataRow>().Select(r => r["PartiNo"]).ToArray());
    }

    /// <summary>
    /// Columns.Add with only a name makes string columns, so every value is stored as text.
    /// firstQuantity sets the M001 quantity in both orders.
    /// </summary>
    static DataSet Orders(decimal firstQuantity)
    {
        var table = new DataTable("Siparis");
        foreach (var c in new[] { "Sirket", "EvrakNo", "Tarih", "Chk", "MalKodu", "Miktar", "Fiyat", "Tutar", "IskontoOranStk", "Aciklama", "Transfered" })
            table.Columns.Add(c);
        table.Rows.Add("01", "SR0001", 0, "120.01", "M001", firstQuantity, 2.5, 25, 5, "", 0);
        table.Rows.Add("01", "SR0001", 0, "120.01", "M003", 100, 0.01, 1, 0, "", 0);
        table.Rows.Add("01", "SR0002", 0, "120.02", "M001", firstQuantity, 0.1, 0.5, 0, "", 0);
        table.Rows.Add("01", "SR0002", 0, "120.02", "M003", 4, 0.2, 0.8, 0, "", 0);
        var set = new DataSet();
        set.Tables.Add(table);
        return set;
    }

    static object[] Reserved(string evrakNo)
        => Db.Table("SELECT Miktar FROM FINSAT601.FINSAT601.RZI WHERE EvrakNo = @p0 AND Tarih = @p1 ORDER BY SiraNo", evrakNo, Services.BusiLayer.Common.DateToInt(DateTime.Today)).Rows.Cast<DataRow>().Select(r => r[0]).ToArray();

    [Fact]
    public void OrdersBecomeReservationsWithHeadersAndReplaceOnlyUndeliveredOnes()
    {
        var siparis = new Services.Siparis();
        Func<object[]> stock = () => Db.Table("SELECT CikRezervasyon, TahminiStok FROM FINSAT601.FINSAT601.STK WHERE MalKodu = 'M003'").Rows[0].ItemArray;
        object[] before = stock();
        Assert.True(siparis.SetSiparisData(Orders(10)));
        Assert.Equal(new object[] { 10m, 100m }, Reserved("SR0001"));
        Assert.Equal(new object[] { 10m, 4m }, Reserved("SR0002"));
        DataRow header = Db.Table("SELECT * FROM FINSAT601.FINSAT601.FTD WHERE EvrakNo = 'SR0002' AND IslemTip = 8").Rows.Cast<DataRow>().Single();
        // The header (IslemTip 8) takes the account, the currency flag and the currency code from
        // the customer.
        Assert.Equal(new object[] { "120.02", 1, "USD" }, new[] { "HesapKodu", "DvzTL", "DovizCinsi" }.Select(c => header[c]).ToArray());
        Assert.Equal("MM1", Db.Scalar("SELECT MasrafMerkez FROM FINSAT601.FINSAT601.RZI WHERE EvrakNo = 'SR0001' AND SiraNo = 0"));

        // Db has no non-query call, so this update goes through Table. It marks the first line of
        // SR0002 as partly delivered.
        Db.Table("UPDATE FINSAT601.FINSAT601.RZI SET TeslimMiktar = 1 WHERE EvrakNo = 'SR0002' AND SiraNo = 0; SELECT 1");
        Assert.True(siparis.SetSiparisData(Orders(7)));
        Assert.Equal(new object[] { 7m, 100m }, Reserved("SR0001"));
        // SR0002 now has a delivered line, so the resend leaves it unchanged at 10 and 4, while
        // SR0001 is replaced with 7 and 100.
        Assert.Equal(new object[] { 10m, 4m }, Reserved("SR0002"));
        // Replacing SR0001 does not add a second header.
        Assert.Single(Db.Table("SELECT * FROM FINSAT601.FINSAT601.FTD WHERE EvrakNo = 'SR0001' AND IslemTip = 8").Rows);
        // Across both sends, M003 gains 100 + 4 = 104 reserved and loses 104 estimated, so
        // replacing SR0001 does not count its 100 twice.
        Assert.Equal(new object[] { (decimal)before[0] + 104, (decimal)before[1] - 104 }, stock());
    }
}
