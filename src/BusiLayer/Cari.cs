/*
 * Builds account statements and single-field account lookups against per-company SQL tables chosen
 * from the company code. GetCariExtre first runs a stored procedure through DBUtil.GetScalar with
 * two slices of the company code. It then reads a table whose name comes from the same slice of
 * that code, joined to the company's account table. GetCariInfo reads one column of one account
 * row from that account table and turns every failure into an empty string.
 */
using System;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Services.DataLayer;

namespace Services.BusiLayer
{
    /// <summary>
    /// Summary description for Cari
    /// </summary>
    public class Cari
    {

        public static DataSet GetCariExtre(DateTime _Bastar, DateTime _Bittar, string _HesapKodu, string _Sirket)
        {
            string query;
            SqlCommand cmd;

            // _Sirket must have at least three characters: Substring(0, 1) and Substring(1, 2)
            // throw otherwise, and a null code throws before any query runs. For "ABC" the
            // procedure gets 'A' and 'BC', with any quote doubled.
            DBUtil.GetScalar("DORVINIX_CariEkstre '" + _Sirket.Substring(0, 1).Replace("'", "''") + "','" + _Sirket.Substring(1, 2).Replace("'", "''")  + "'" );

            // For "ABC" this yields [Dorvinix3_CariEkstre_BC]; doubling "]" keeps the slice inside
            // the brackets.
            string ekstreTablo = "[Dorvinix3_CariEkstre_" + _Sirket.Substring(1, 2).Replace("]", "]]") + "]";
            
            query = "SELECT * ";
            query += " From ";
            // Detail rows inside the date range convert the integer Tarih and VadeTarih to
            // DATETIME after subtracting 2. Bakiye is 0 on these rows.
            query += " (SELECT CONVERT(DATETIME, E.Tarih -2) Tarih,E.EvrakNo,E.IslemTip,CONVERT(DATETIME, E.VadeTarih - 2) VadeTarih,E.Aciklama";
            query += " , E.Borc Borc, E.Alacak Alacak , 0 Bakiye ";
            query += " From " + ekstreTablo + " E ";
            query += " INNER JOIN " + Common.getTableName("FINSAT", _Sirket, "CHK") + " CHK  ON CHK.HesapKodu = E.HesapKodu ";
            query += " WHERE E.HesapKodu=@HesapKodu";
            query += "      AND E.Tarih>=" + Common.DateToInt(_Bastar).ToString() + "";
            query += "   AND E.Tarih<=" + Common.DateToInt(_Bittar).ToString() + "";
            query += " ";
            query += " Union All";
            query += " ";
            // The carried-forward row sums all entries before the start date. Its dates are
            // DateToInt minus 2 as plain numbers, which UNION ALL converts to the DATETIME type of
            // the first branch, so they line up with the detail rows. Its empty EvrakNo sorts
            // ahead of other rows on that date. GROUP BY yields no row at all when the account has
            // no earlier entries.
            query += " SELECT " + (Common.DateToInt(_Bastar) - 2).ToString() + " as Tarih,'' as EvrakNo,'Devir' as IslemTip,";
            query += "" + (Common.DateToInt(_Bastar) - 2).ToString() + " AS VadeTarih,'DEVIR' AS Aciklama,";
            query += "     sum(E.Borc ) as Borc,sum(E.Alacak ) as Alacak , 0 Bakiye ";
            query += " From " + ekstreTablo + " E ";
            query += " INNER JOIN " + Common.getTableName("FINSAT", _Sirket, "CHK") + " CHK  ON CHK.HesapKodu = E.HesapKodu ";
            query += " WHERE E.HesapKodu=@HesapKodu AND E.Tarih<" + Common.DateToInt(_Bastar).ToString() + "";
            query += " GROUP BY E.HesapKodu";
            query += " ";
            query += " Union All";
            query += " ";
            // The closing row sums every entry up to the end date, not just the range. Its Bakiye
            // is Borc minus Alacak: for example, 500 and 200 give 300. EvrakNo 'zz' places it
            // after rows with lower document numbers on the same date.
            query += " SELECT " + (Common.DateToInt(_Bittar) - 2).ToString() + " as Tarih,'zz' as EvrakNo,'Bakiye' as IslemTip,";
            query += "" + (Common.DateToInt(_Bittar) - 2).ToString() + " AS VadeTarih,'Bakiye' AS Aciklama,";
            query += "     sum(E.Borc ) as Borc,sum(E.Alacak ) as Alacak , sum(E.Borc ) - sum(E.Alacak ) as Bakiye ";
            query += " From " + ekstreTablo + " E ";
            query += " INNER JOIN " + Common.getTableName("FINSAT", _Sirket, "CHK") + " CHK  ON CHK.HesapKodu = E.HesapKodu ";
            query += " WHERE E.HesapKodu=@HesapKodu AND E.Tarih<=" + Common.DateToInt(_Bittar).ToString();
            query += " GROUP BY E.HesapKodu";
            query += " ) AS  Eks ";
            query += " ORDER BY Tarih,EvrakNo";
            cmd = new SqlCommand(query);
            // A null account code becomes an empty string, which matches no rows rather than
            // failing.
            cmd.Parameters.AddWithValue("@HesapKodu", _HesapKodu ?? "");

            return DBUtil.GetDataSet(cmd, "CariEkstre", Common.ConnectionString());
        }

        /// <summary>
        /// Returns the column value of the first matching row as text. It returns "" when no row
        /// matches or the value is DB null. Any exception, such as an unknown or null column name,
        /// is caught and also gives "".
        /// </summary>
        public static string GetCariInfo(string FieldName, string HesapKodu, string Sirket)
        {
            string query = "SELECT [" + (FieldName ?? "").Replace("]", "]]") + "] ";
            query = query + " From " + Common.getTableName("FINSAT", Sirket, "CHK") + " ";
            query = query + " Where HesapKodu=@HesapKodu";
            SqlCommand cmd = new SqlCommand(query);
            cmd.Parameters.AddWithValue("@HesapKodu", HesapKodu ?? "");
            try
            {
                DataTable dt =DBUtil.GetDataTable(cmd, "CariEkstre", Common.ConnectionString());
                if (dt.Rows.Count == 0)
                {
                    return "";
                }

                if (dt.Rows[0].IsNull(FieldName))
                {
                    return "";
                }
                else
                {
                    return dt.Rows[0][FieldName].ToString();
                }
            }
            catch
            {
                return "";
            }
            
        }

    }
}
