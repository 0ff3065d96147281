/*
 * Checks the read-only calls of Services.Siparis against fixed rows in the shared database: synced
 * tables, item stock, account statements, open order lines and single customer fields. Each test
 * calls the service with literal codes and compares the returned DataSet columns, or the returned
 * string, with expected values. Expected numbers are written as decimals because the columns come
 * back as boxed decimals.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

/// <summary>Siparis.asmx's reading jobs: offline tables, stock, statements, open orders, customer fields.</summary>
public class AccountTests
{
    /// <summary>
    /// xUnit creates a new instance of the class for each test, so every test gets its own service
    /// object.
    /// </summary>
    readonly Services.Siparis service = new Services.Siparis();

    [Fact]
    public void TableSetGivesTheSyncedItemsWithWarehouseStockCustomersWithTheFilterAndBarcodes()
    {
        DataTable items = service.GetTableSet("STK", "").Tables[0];
        Assert.Equal(new[] { "M001", "M002" }, items.Rows.Cast<DataRow>().Select(r => r["MalKodu"]).ToArray());
        // The expected array holds 110m rather than 110 because object arrays compare by Equals,
        // and a boxed int never equals a boxed decimal.
        Assert.Equal(new object[] { 110m, 70m }, items.Rows.Cast<DataRow>().Select(r => r["StokMiktar"]).ToArray());
        Assert.Equal("01", items.Rows[0]["Sirket"]);
        Assert.Equal(new object[] { "120.02" }, service.GetTableSet("CHK", " AND Kod1 = 'B'").Tables[0].Rows.Cast<DataRow>().Select(r => r["HesapKodu"]).ToArray());
        Assert.Equal(3, service.GetTableSet("BKD", "").Tables[0].Rows.Count);
    }

    [Fact]
    public void ItemStockIsOfTheConfiguredWarehouseBesideTheEstimate()
    {
        DataRow row = service.GetSTKInfo("M002", "01").Tables[0].Rows.Cast<DataRow>().Single();
        Assert.Equal(70m, row["StokMiktar"]);
        Assert.Equal(300m, row["TahminiStok"]);
        // Convert.ToInt32 lets this check pass whatever numeric type the column has.
        Assert.Equal(0, Convert.ToInt32(service.GetSTKInfo("M003", "601").Tables[0].Rows[0]["StokMiktar"]));
    }

    [Fact]
    public void StatementHasTheCarryOverTheMonthsMovementsInDateOrderAndTheBalance()
    {
        DataRow[] rows = service.GetCariExtre(new DateTime(2026, 11, 1), new DateTime(2026, 11, 30), "120.01", "601").Tables[0].Rows.Cast<DataRow>().ToArray();
        // The carry-over row comes first, then the movements in date order, then one closing
        // balance row.
        Assert.Equal(new[] { "Devir", "Fatura", "Tahsilat", "Fatura", "Bakiye" }, rows.Select(r => r["IslemTip"]).ToArray());
        Assert.Equal(new DateTime(2026, 11, 1), rows[0]["Tarih"]);
        Assert.Equal(1000m, rows[0]["Borc"]);
        Assert.Equal(new DateTime(2026, 11, 20), rows[3]["Tarih"]);
        Assert.Equal(new DateTime(2026, 11, 30), rows[4]["Tarih"]);
        Assert.Equal(1750.5m, rows[4]["Borc"]);
        Assert.Equal(800m, rows[4]["Alacak"]);
        // The balance row's Bakiye is its Borc minus its Alacak: 1750.5 − 800 = 950.5.
        Assert.Equal(950.5m, rows[4]["Bakiye"]);
    }

    [Fact]
    public void StatementWithoutEarlierMovementsHasNoCarryOver()
    {
        // This account has no movements before the range, so the statement has no carry-over row.
        var types = service.GetCariExtre(new DateTime(2026, 11, 1), new DateTime(2026, 11, 30), "120.02", "601").Tables[0].Rows.Cast<DataRow>().Select(r => r["IslemTip"]);
        Assert.Equal(new[] { "Fatura", "Bakiye" }, types.ToArray());
    }

    [Fact]
    public void OpenOrdersAreTheCustomersOpenLinesOfTheUserInTheRange()
    {
        DataRow[] rows = service.GetAcikSiparisList(new DateTime(2026, 11, 1), new DateTime(2026, 11, 30), "120.01", "601", "5").Tables[0].Rows.Cast<DataRow>().ToArray();
        Assert.Equal(new object[] { 100m, 36m }, rows.Select(r => r["Miktar"]).ToArray());
        Assert.Equal(240m, rows[0]["NetTutar"]);
        Assert.Equal(new DateTime(2026, 11, 20), rows[0]["Tarih"]);
        // Only the user code changes from the call above, yet the result is empty, so lines are
        // limited to the given user.
        Assert.Empty(service.GetAcikSiparisList(new DateTime(2026, 11, 1), new DateTime(2026, 11, 30), "120.01", "601", "6").Tables[0].Rows);
    }

    [Fact]
    public void CustomerFieldIsItsValueOrEmpty()
    {
        Assert.Equal("MM2", service.GetCariInfo("MasrafMerkezi", "120.02", "601"));
        // An unknown account and an unknown field name both give an empty string, not null or an
        // exception.
        Assert.Equal("", service.GetCariInfo("MasrafMerkezi", "999.99", "601"));
        Assert.Equal("", service.GetCariInfo("NoSuchField", "120.02", "601"));
    }
}
