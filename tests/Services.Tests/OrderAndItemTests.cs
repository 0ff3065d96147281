/*
 * Checks the read-only calls of Services.Irsaliye on orders, salespeople, items, lots, barcodes,
 * table sets and warehouses against fixed rows in the shared database. Most checks go through
 * Column, which turns one column into strings so that expected values can be written as plain
 * string arrays whatever the database type is.
 */
using System.Data;
using System.Linq;
using Xunit;

/// <summary>Irsaliye.asmx's reading jobs on the ERP's orders, items and tables.</summary>
public class OrderAndItemTests
{
    readonly Services.Irsaliye service = new Services.Irsaliye();

    /// <summary>
    /// Each value goes through ToString, so DBNull turns into an empty string.
    /// </summary>
    static string[] Column(DataSet set, string name, int table = 0)
        => set.Tables[table].Rows.Cast<DataRow>().Select(r => r[name].ToString()).ToArray();

    [Fact]
    public void OrderListKeepsOpenOrdersOfCustomersWhoseNameStartsSoAndOfTheSalesperson()
    {
        // A fixed date is passed in, so the result does not depend on the clock.
        var today = new System.DateTime(2026, 12, 14);
        // EvrakDesc is the order number and the customer name joined by a space.
        Assert.Equal(new[] { "SP0001 Anadolu Yapi Ltd" }, Column(service.GetSiparisList(7, "Ana", today, ""), "EvrakDesc"));
        Assert.Equal(new[] { "SP0002" }, Column(service.GetSiparisList(7, "", today, "P02"), "EvrakNo"));
        // The name filter and the salesperson filter apply together, and no order meets both.
        Assert.Empty(service.GetSiparisList(7, "Ana", today, "P02").Tables[0].Rows);
    }

    [Fact]
    public void SalespeopleAreTheType116Codes()
        => Assert.Equal(new[] { "Ahmet Yilmaz", "Ayse Demir" }, Column(service.GetPlasiyerList(), "Plasiyer"));

    [Fact]
    public void OrderCustomerIsGivenForAnOpenOrderOnly()
    {
        Assert.Equal(new[] { "120.02" }, Column(service.GetSiparisChk("SP0002"), "Chk"));
        // This order is not open, so no customer row comes back.
        Assert.Empty(service.GetSiparisChk("SP0003").Tables[0].Rows);
    }

    [Fact]
    public void OpenQuantityIsOfTheOrderInEditModeElseOfTheCustomersOpenOrders()
    {
        DataRow edit = service.GetSiparisInfo(true, "M002", "SP0001", "").Tables[0].Rows.Cast<DataRow>().Single();
        Assert.Equal(36m, edit["AcikSiparis"]);
        Assert.Equal(new[] { "SP0001" }, Column(service.GetSiparisInfo(false, "M001", "", "120.01"), "EvrakNo"));
        // The customer has no open order line for this item, so the result is empty.
        Assert.Empty(service.GetSiparisInfo(false, "M003", "", "120.01").Tables[0].Rows);
    }

    [Fact]
    public void BarcodeGivesItemUnitAndFactor()
    {
        DataRow row = service.GetSTKInfobyBarcode("8690000000111").Tables[0].Rows.Cast<DataRow>().Single();
        // The row holds exactly four columns, in the order item code, unit, factor and name.
        Assert.Equal(new object[] { "M001", "KT", 10m, "Vida 5mm" }, row.ItemArray);
    }

    [Fact]
    public void LotStockIsCountedInTheGivenWarehouse()
    {
        Assert.Equal(27m, service.GetSTKPartiInfobyBarcode("8690000000012", "L1").Tables[0].Rows[0]["BirimMiktar"]);
        Assert.Equal(12m, service.GetSTKPartiInfobyBarcodeDepoKalite("8690000000029", "L2", "01", "1").Tables[0].Rows[0]["BirimMiktar"]);
        // In warehouse 02 the lot count is zero. Convert.ToDecimal accepts whatever numeric type
        // the column comes back as.
        Assert.Equal(0m, System.Convert.ToDecimal(service.GetSTKPartiInfobyBarcodeDepoKalite("8690000000029", "L2", "02", "1").Tables[0].Rows[0]["BirimMiktar"]));
    }

    [Fact]
    public void TableSetGivesItemsCustomersAndBarcodesWithTheCriteria()
    {
        // The table is named after the requested kind, and it can hold one row for each item and
        // lot pair.
        DataRow lot = service.GetTableSet("STK", "").Tables["STK"].Select("MalKodu = 'M001' AND PartiNo = 'L1'").Single();
        Assert.Equal("C-Vida 5mm", lot["MalAdi"]);
        Assert.Equal(new[] { "120.02-Bogazici Hirdavat AS" }, Column(service.GetTableSet("CHK", " AND Kod1 = 'B'"), "Unvan2"));
        // The criteria must use the alias STK for MalKodu. The item has two barcodes.
        Assert.Equal(new[] { "8690000000012", "8690000000111" }, Column(service.GetTableSet("BKD", " AND STK.MalKodu = 'M001'"), "BarkodeNo"));
        // An unknown kind gives null, not an empty set.
        Assert.Null(service.GetTableSet("XYZ", ""));
    }

    [Fact]
    public void OrderSetHoldsTheOrderItsLinesCustomerItemsAndBarcodes()
    {
        DataSet set = service.GetSiparisSet("SP0001");
        // There are five tables; table 1 holds the lines, 2 the customer and 4 the barcodes, while
        // tables 0 and 3 are only counted.
        Assert.Equal(5, set.Tables.Count);
        Assert.Equal(new[] { "M001", "M002" }, Column(set, "MalKodu", 1));
        Assert.Equal(new[] { "120.01" }, Column(set, "HesapKodu", 2));
        Assert.Equal(new[] { "8690000000012", "8690000000111", "8690000000029" }, Column(set, "BarkodeNo", 4));
    }

    [Fact]
    public void WarehousesAreListed()
        => Assert.Equal(new[] { "00", "01", "02" }, Column(service.GetDepoList(), "DepoKodu"));
}
