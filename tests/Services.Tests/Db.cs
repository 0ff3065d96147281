using System.Data;
using System.Data.SqlClient;

// The tests share one database: they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Reads and sets the stand-in's tables, to check what a job wrote; values go as @p0, @p1...</summary>
static class Db
{
    public static DataTable Table(string sql, params object[] values)
    {
        var command = new SqlCommand(sql, new SqlConnection(Services.BusiLayer.Common.ConnectionString()));
        for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
        var table = new DataTable();
        new SqlDataAdapter(command).Fill(table);
        return table;
    }

    public static object Scalar(string sql, params object[] values)
    {
        var table = Table(sql, values);
        return table.Rows.Count == 0 ? null : table.Rows[0][0];
    }
}
