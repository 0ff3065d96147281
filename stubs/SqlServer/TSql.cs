// Part of the SQL Server stand-in: the in-memory SQLite database behind it, and the rewriting of the
// T-SQL that the project's queries use and SQLite lacks (shared/STANDIN.md lists it).
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

/// <summary>
/// Runs all statements on a single in-memory SQLite connection, so all data is lost when the
/// process ends, including the databases made by CREATE DATABASE, unlike SQL Server, which keeps
/// them. Result column types are inferred from SQLite's declared types and from the values, not
/// taken from the table definitions.
/// </summary>
class Database
{
    readonly SqliteConnection connection = new("Data Source=:memory:");
    readonly HashSet<string> attached = new(StringComparer.OrdinalIgnoreCase);
    readonly object gate = new();
    bool inTransaction;

    public Database() => connection.Open();

    public void RunScript(string script)
    {
        foreach (var batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            foreach (var statement in TSql.SplitStatements(batch))
                Run(statement, new Dictionary<string, object>());
    }

    public bool BeginTransaction()
    {
        lock (gate)
        {
            if (inTransaction) return false;
            NonQuery("BEGIN");
            return inTransaction = true;
        }
    }

    public void EndTransaction(bool commit)
    {
        lock (gate)
        {
            NonQuery(commit ? "COMMIT" : "ROLLBACK");
            inTransaction = false;
        }
    }

    void NonQuery(string sql)
    {
        using var command = new SqliteCommand(sql, connection);
        command.ExecuteNonQuery();
    }

    /// <summary>Runs one T-SQL statement and answers its result set (Names null when it has none).</summary>
    public Result Run(string statement, Dictionary<string, object> parameters)
    {
        lock (gate)
        {
            var call = Regex.Match(statement, @"^\s*(?:EXEC(?:UTE)?\s+)?(DORVINIX_CariEkstre)\s+'(\w+)'\s*,\s*'(\w+)'\s*$", RegexOptions.IgnoreCase);
            if (call.Success)
            {
                CariEkstre(call.Groups[2].Value, call.Groups[3].Value);
                return new Result();
            }
            var create = Regex.Match(statement, @"^\s*CREATE\s+DATABASE\s+\[?(\w+)\]?\s*$", RegexOptions.IgnoreCase);
            if (create.Success)
            {
                attached.Add(create.Groups[1].Value);
                NonQuery("ATTACH DATABASE ':memory:' AS " + create.Groups[1].Value);
                return new Result();
            }

            string sql = TSql.Translate(statement, attached, out var dateColumns);
            using var command = new SqliteCommand(sql, connection);
            foreach (var p in parameters)
                if (Regex.IsMatch(sql, Regex.Escape(p.Key) + @"\b", RegexOptions.IgnoreCase))
                    command.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
            using var reader = command.ExecuteReader();
            var result = new Result();
            if (reader.FieldCount == 0)
            {
                result.Count = reader.RecordsAffected;
                return result;
            }
            int n = reader.FieldCount;
            var declared = new string[n];
            result.Names = new string[n];
            for (int i = 0; i < n; i++)
            {
                result.Names[i] = reader.GetName(i);
                declared[i] = reader.GetDataTypeName(i).ToUpperInvariant();
            }
            while (reader.Read())
            {
                var row = new object[n];
                for (int i = 0; i < n; i++) row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                result.Rows.Add(row);
            }
            result.Count = result.Rows.Count;
            result.Types = new ColType[n];
            result.Scales = new int[n];
            for (int i = 0; i < n; i++)
            {
                result.Types[i] = TypeOf(declared[i], dateColumns.Contains(result.Names[i]), result.Rows.Select(r => r[i]).Where(v => v != null).ToList());
                // A declared decimal column keeps the scale of the scripts' DECIMAL(18,4); a computed one the scale of its values.
                if (result.Types[i] == ColType.Decimal)
                    result.Scales[i] = declared[i] == "FLOAT" || result.Rows.Count == 0 ? 4 : result.Rows.Max(r => r[i] == null ? 0 : Math.Min(10, (int)((decimal.GetBits(ToDecimal(r[i]) / 1.000000000000000000000000000000000m)[3] >> 16) & 0xFF)));
            }
            var from = Regex.Match(statement, @"^\s*SELECT\s.*?\sFROM\s+([\[\]\w\.]+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (from.Success)
                result.BaseTable = from.Groups[1].Value.Replace("[", "").Replace("]", "").Split('.');
            return result;
        }
    }

    /// <summary>
    /// The type of a result column: from the declared type of a table column, else from the values
    /// (any text: nvarchar; any fraction: decimal; whole numbers: int); CONVERT/CAST to DATETIME: datetime.
    /// </summary>
    static ColType TypeOf(string declared, bool isDate, List<object> values)
    {
        if (isDate) return ColType.DateTime;
        // Without a declared type, SQLite names the storage class of the first value: look at them all.
        if (declared == "INTEGER" || declared == "REAL" || declared == "TEXT" || declared == "BLOB") declared = "";
        if (declared == "BIT") return ColType.Bit;
        if (declared == "BIGINT") return ColType.BigInt;
        if (declared.Contains("INT")) return ColType.Int;
        if (declared == "FLOAT") return ColType.Decimal;
        if (declared.Contains("CHAR")) return ColType.NVarChar;
        if (values.Count == 0 || values.Any(v => v is string)) return ColType.NVarChar;
        if (values.Any(v => v is double)) return ColType.Decimal;
        return values.Any(v => (long)v > int.MaxValue || (long)v < int.MinValue) ? ColType.BigInt : ColType.Int;
    }

    public static decimal ToDecimal(object v) => v is string s
        ? decimal.Parse(s.Trim() == "" ? "0" : s, NumberStyles.Float, CultureInfo.InvariantCulture)
        : Convert.ToDecimal(v, CultureInfo.InvariantCulture);

    public static decimal Pow10(int n)
    {
        decimal p = 1;
        for (int i = 0; i < n; i++) p *= 10;
        return p;
    }

    /// <summary>
    /// The ERP's procedure DORVINIX_CariEkstre version, company: rebuilds the account statement table
    /// Dorvinix3_CariEkstre_company from that company's ledger CHH, debit (BA 0) and credit (BA 1) apart.
    /// </summary>
    void CariEkstre(string version, string company)
    {
        string table = "Dorvinix3_CariEkstre_" + company;
        NonQuery("DROP TABLE IF EXISTS " + table);
        NonQuery("CREATE TABLE " + table + " (HesapKodu NVARCHAR(20) COLLATE NOCASE, Tarih INT, EvrakNo NVARCHAR(20), IslemTip NVARCHAR(20), VadeTarih INT, Aciklama NVARCHAR(60), Borc FLOAT, Alacak FLOAT)");
        NonQuery("INSERT INTO " + table + " SELECT HesapKodu, Tarih, EvrakNo, IslemTip, VadeTarih, Aciklama,"
            + " CASE WHEN BA = 0 THEN Tutar ELSE 0.0 END, CASE WHEN BA = 1 THEN Tutar ELSE 0.0 END FROM FINSAT" + version + company + ".CHH");
    }
}

static class TSql
{
    const char Open = '\u0001', Close = '\u0002';

    /// <summary>Splits a batch at the semicolons that stand outside literals, brackets and comments.</summary>
    public static List<string> SplitStatements(string batch)
    {
        var statements = new List<string>();
        var current = new StringBuilder();
        for (int i = 0; i < batch.Length; i++)
        {
            char c = batch[i];
            if (c == '\'' || c == '[')
            {
                char end = c == '[' ? ']' : '\'';
                int j = i + 1;
                while (j < batch.Length && !(batch[j] == end && !(end == '\'' && j + 1 < batch.Length && batch[j + 1] == '\''))) j += batch[j] == '\'' && end == '\'' ? 2 : 1;
                current.Append(batch, i, Math.Min(j + 1, batch.Length) - i);
                i = j;
            }
            else if (c == '-' && i + 1 < batch.Length && batch[i + 1] == '-')
            {
                while (i < batch.Length && batch[i] != '\n') i++;
                current.Append('\n');
            }
            else if (c == '/' && i + 1 < batch.Length && batch[i + 1] == '*')
            {
                int end = batch.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = end < 0 ? batch.Length : end + 1;
                current.Append(' ');
            }
            else if (c == ';')
            {
                statements.Add(current.ToString());
                current.Clear();
            }
            else current.Append(c);
        }
        statements.Add(current.ToString());
        return statements.Where(s => s.Trim() != "").ToList();
    }

    /// <summary>Rewrites one T-SQL statement (comments already gone) into SQLite's dialect.</summary>
    public static string Translate(string statement, ISet<string> databases, out HashSet<string> dateColumns)
    {
        var literals = new List<string>();
        string sql = Regex.Replace(statement, @"N?'(?:[^']|'')*'", m =>
        {
            literals.Add(m.Value.TrimStart('N', 'n'));
            return Open + (literals.Count - 1).ToString() + Close;
        });
        var dates = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        const RegexOptions I = RegexOptions.IgnoreCase;
        sql = Regex.Replace(sql, @"\bWITH\s*\(\s*NOLOCK\s*\)", "", I);
        sql = Regex.Replace(sql, @"\[?\bdbo\b\]?\.(?=\[?\w)", "", I);
        // A three-part name whose database was not made by CREATE DATABASE keeps only its table
        // name, so it resolves in the main database.
        sql = Regex.Replace(sql, @"\[?(\w+)\]?\.\[?(\w+)\]?\.(\[?\w+\]?)", m =>
            databases.Contains(m.Groups[1].Value) ? m.Groups[1].Value + "." + m.Groups[3].Value : m.Groups[3].Value);
        sql = Regex.Replace(sql, @"@@IDENTITY", "last_insert_rowid()", I);
        sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", I);
        // TOP is rewritten only when it comes right after a leading SELECT. TOP in a subquery, or
        // written as TOP (n), reaches SQLite unchanged.
        var top = Regex.Match(sql, @"^(\s*SELECT\s+)TOP\s+(\d+)\s", I);
        if (top.Success)
            sql = top.Groups[1].Value + sql.Substring(top.Length - 1) + " LIMIT " + top.Groups[2].Value;
        sql = Regex.Replace(sql, Close + @"\s*\+", Close + " ||");
        sql = Regex.Replace(sql, @"\+(\s*)" + Open, "||$1" + Open);

        if (Regex.IsMatch(sql, @"^\s*CREATE\s+TABLE", I))
        {
            sql = Regex.Replace(sql, @"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)(\s+NOT\s+NULL)?\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", I);
            // These columns are stored as binary floating point, unlike SQL Server's exact
            // decimals, so sums can carry rounding error.
            sql = Regex.Replace(sql, @"\b(DECIMAL|NUMERIC|MONEY)\b(\s*\(\s*\d+\s*(,\s*\d+\s*)?\))?", "FLOAT", I);
            // NOCASE folds only ASCII letters, unlike SQL Server's case-insensitive collations,
            // which also fold letters outside ASCII.
            sql = Regex.Replace(sql, @"\bN?(VAR)?CHAR\s*\(\s*\d+\s*\)", "$0 COLLATE NOCASE", I);
        }

        sql = RewriteCalls(sql, "LEFT", args => "SUBSTR(" + args[0] + ", 1, " + args[1] + ")");
        // The style argument of CONVERT is ignored, unlike SQL Server, which uses it to set the
        // text format of dates and numbers.
        sql = RewriteCalls(sql, "CONVERT", args => Cast(args[1], args[0]));
        sql = RewriteCalls(sql, "CAST", args =>
        {
            var asType = Regex.Match(args[0], @"^(.*)\sAS\s+(\w+(\s*\([\d\s,]*\))?)\s*$", I | RegexOptions.Singleline);
            return Cast(asType.Groups[1].Value, asType.Groups[2].Value);
        });
        // CONVERT and CAST to DATETIME leave the day number (days from 1900-01-01, as SQL Server counts):
        // the column that carries their alias is answered as datetime.
        foreach (Match m in Regex.Matches(sql, @"\u0003\)\s+(?:AS\s+)?(\w+)", I))
            dates.Add(m.Groups[1].Value);
        sql = sql.Replace("\u0003", "");

        dateColumns = dates;
        return Regex.Replace(sql, Open + @"(\d+)" + Close, m => literals[int.Parse(m.Groups[1].Value)]);
    }

    static string Cast(string value, string type)
    {
        var t = Regex.Match(type.Trim(), @"^(\w+)\s*(?:\(\s*(\d+)\s*(?:,\s*(\d+)\s*)?\))?$");
        string name = t.Groups[1].Value.ToUpperInvariant();
        if (name == "DATETIME") return "(" + value + "\u0003)";
        if (name == "NUMERIC" || name == "DECIMAL")
            return "ROUND(CAST((" + value + ") AS REAL), " + (t.Groups[3].Success ? t.Groups[3].Value : "0") + ")";
        if (name.Contains("CHAR")) return "CAST((" + value + ") AS TEXT)";
        if (name.Contains("INT")) return "CAST((" + value + ") AS INTEGER)";
        return "CAST((" + value + ") AS REAL)";
    }

    /// <summary>Replaces each call NAME(a, b, ...) with what rewrite makes of its arguments, inner calls first.</summary>
    static string RewriteCalls(string sql, string name, Func<List<string>, string> rewrite)
    {
        var calls = Regex.Matches(sql, @"\b" + name + @"\s*\(", RegexOptions.IgnoreCase);
        for (int k = calls.Count - 1; k >= 0; k--)
        {
            int start = calls[k].Index, i = start + calls[k].Length, depth = 1, argStart = i;
            var args = new List<string>();
            for (; depth > 0; i++)
            {
                if (sql[i] == '(') depth++;
                else if (sql[i] == ')') depth--;
                if ((sql[i] == ',' && depth == 1) || depth == 0)
                {
                    args.Add(sql.Substring(argStart, i - argStart).Trim());
                    argStart = i + 1;
                }
            }
            sql = sql.Substring(0, start) + rewrite(args) + sql.Substring(i);
        }
        return sql;
    }
}
