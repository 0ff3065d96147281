/*
 * Checks how Services.Irsaliye keeps terminal lines: SaveIrsaliyeDetay inserts or updates them,
 * DeleteIrsaliyeDetay and DeleteIrsaliyeDetaySingle remove them, and the list calls read them.
 * Each test uses its own terminal numbers, so rows left by other tests in the shared database
 * never reach its lists. Save fixes the prefix "869", the value 46370 and the last flag, leaving
 * only the fields each test varies.
 */
using System.Data;
using System.Linq;
using Xunit;

/// <summary>Terminal lines: Irsaliye.asmx's jobs on Nokta_Irsaliye_Terminal.</summary>
public class TerminalTests
{
    readonly Services.Irsaliye service = new Services.Irsaliye();

    /// <summary>
    /// A lid of 0 inserts a new row and returns its LID, while a nonzero lid updates that row.
    /// </summary>
    int Save(int terminal, int lid, int islemTip, string evrakNo, string chk, string malKodu, decimal miktar, decimal miktar2, string partiNo, string aciklama = "", string vasita = "")
        => service.SaveIrsaliyeDetay(terminal, lid, islemTip, evrakNo, "869", 46370, chk, malKodu, miktar, miktar2, aciklama, vasita, partiNo, false);

    [Fact]
    public void SaveInsertsWithLidZeroAndUpdatesAGivenLid()
    {
        int lid = Save(11, 0, 5, "S11", "", "M001", 12.5m, 1, "L1");
        Assert.True(lid > 0);
        // The next insert gets the next LID, one higher.
        Assert.Equal(lid + 1, Save(11, 0, 5, "S11", "", "M002", 3, 1, "L2"));

        DataRow row = service.GetIrsaliyeDetay(11, 5, "S11", "M001", "L1").Tables[0].Rows.Cast<DataRow>().Single();
        Assert.Equal(lid, (int)row["LID"]);
        Assert.Equal(12.5m, (decimal)row["SevkMiktar"]);

        // Saving with an existing LID updates that row and returns the same LID, so the list still
        // holds two rows.
        Assert.Equal(lid, Save(11, lid, 5, "S11", "", "M001", 20, 2, "L1"));
        row = service.GetIrsaliyeDetay(11, 5, "S11", "M001", "L1").Tables[0].Rows[0];
        Assert.Equal(20m, (decimal)row["SevkMiktar"]);
        Assert.Equal(2, service.GetIrsaliyeList(11, 5).Tables[0].Rows.Count);
    }

    [Fact]
    public void DeleteByKeysAndByLidAnswerOneAndRemoveTheLines()
    {
        Save(12, 0, 2, "AL12", "320.01", "M001", 5, 1, "L1");
        int other = Save(12, 0, 2, "AL12", "320.01", "M002", 6, 1, "L2");

        // Deleting by terminal, type, document, value and customer removes only the M001 line; the
        // call answers 1.
        Assert.Equal(1, service.DeleteIrsaliyeDetay(12, 2, "AL12", 46370, "320.01", "M001"));
        Assert.Equal(new object[] { other }, service.GetIrsaliyeList(12, 2).Tables[0].Rows.Cast<DataRow>().Select(r => r["LID"]).ToArray());

        Assert.Equal(1, service.DeleteIrsaliyeDetaySingle(other));
        Assert.Empty(service.GetIrsaliyeList(12, 2).Tables[0].Rows);

        // A count slip has no document number: only its own line goes.
        Save(12, 0, 5, "", "", "M002", 4, 1, "C1");
        Save(12, 0, 5, "", "", "M003", 4, 1, "C2");
        Save(15, 0, 5, "", "", "M002", 6, 1, "C3");
        // With an empty document number, only the line for this item goes, and the C2 line stays.
        Assert.Equal(1, service.DeleteIrsaliyeDetay(12, 5, "", 46370, "", "M002"));
        Assert.Equal(new object[] { "C2" }, service.GetIrsaliyeList(12, 5).Tables[0].Rows.Cast<DataRow>().Select(r => r["PartiNo"]).ToArray());
        Assert.Single(service.GetIrsaliyeList(15, 5).Tables[0].Rows);
    }

    [Fact]
    public void ListJoinsTheOrderForSalesTheCustomerForOthersAndNothingForCounts()
    {
        Save(13, 0, 1, "SP0001", "120.01", "M001", 20, 2, "L1");
        Save(13, 0, 1, "SP0001", "120.01", "M001", 10, 1, "L1");
        // Two saves for the same order, item and lot appear as one list row. The order quantity
        // and the open quantity are taken from the order.
        DataRow sales = service.GetIrsaliyeList(13, 1).Tables[0].Rows.Cast<DataRow>().Single();
        Assert.Equal("Anadolu Yapi Ltd", sales["Unvan"]);
        Assert.Equal(10m, sales["SiparisMiktar"]);
        Assert.Equal(7m, sales["AcikSiparis"]);

        Save(13, 0, 2, "AL13", "320.01", "M003", 5, 1, "P1");
        // For purchases, the name comes from the customer code.
        Assert.Equal("Celik Tedarik", service.GetIrsaliyeList(13, 2).Tables[0].Rows[0]["Unvan"]);

        Save(13, 0, 5, "", "320.01", "M003", 5, 1, "P1");
        DataRow count = service.GetIrsaliyeList(13, 5).Tables[0].Rows[0];
        Assert.Equal("", count["Unvan"]);
        // Although the column is named TarihString, it holds a DateTime value.
        Assert.Equal(new System.DateTime(2026, 12, 14), count["TarihString"]);
    }

    [Fact]
    public void DetailListKeepsTheGivenDocumentAndCustomer()
    {
        Save(14, 0, 2, "AL14", "320.01", "M001", 5, 1, "L1");
        Save(14, 0, 2, "AL15", "320.01", "M002", 6, 1, "L2");
        DataRow row = service.GetIrsaliyeDetayList(14, 2, "AL15", 46370, "320.01").Tables[0].Rows.Cast<DataRow>().Single();
        Assert.Equal("Somun 5mm", row["MalAdi"]);
        // The same document with a different customer gives nothing.
        Assert.Empty(service.GetIrsaliyeDetayList(14, 2, "AL15", 46370, "120.01").Tables[0].Rows);
        // An empty document, a value of 0 and an empty customer apply no filter, so both lines of
        // the terminal come back.
        Assert.Equal(2, service.GetIrsaliyeDetayList(14, 2, "", 0, "").Tables[0].Rows.Count);
    }
}
