/*
 * Static helpers for SQL Server queries and app settings. GetDBInfo lists company codes, and
 * RZIStateControl uses them to build one query across per-company databases whose names come from
 * getTableName. DateToInt and IntToDate convert between DateTime and an integer day number in
 * which 2005/09/05 is 38600. FindMaxEvrakNo and UpdateMaxEvrakNo read and write a document counter
 * in the INI table, with the entry chosen by IslemTip.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;

using Services.DataLayer;

namespace Services.BusiLayer
{
	public class Common
	{
        public static DataTable GetDBInfo()
        {
            string strSql = "";

            // One row per distinct code, short name and group code, kept only where a KTK row with
            // SayKod 111 and Tip 15 matches the trimmed SDK code; code 'ZZ' is excluded.
            strSql += " SELECT  SDK.Kod, SIR.KisaAdi , KTK.Kod GrupKod";
            strSql += " FROM dbo.SIR ";
            strSql += "    LEFT OUTER JOIN SDK ON SIR.Kod=SDK.SirketKod ";
            strSql += "    INNER JOIN ";
            strSql += "         (SELECT  Kod,\tRTRIM(GrupKod) GrupKod";
            strSql += "             FROM dbo.KTK ";
            strSql += "             WHERE SayKod = 111.0 AND Tip = 15 ";
            strSql += "         ) KTK ON KTK.GrupKod = RTRIM(SDK.Kod) ";
            strSql += " WHERE SDK.Kod<>'ZZ' ";
            strSql += " GROUP BY SDK.Kod, SIR.KisaAdi, KTK.Kod ";

            SqlDataAdapter da = new SqlDataAdapter(strSql, ConnectionString());
            DataSet ds = new DataSet();
            da.Fill(ds,"SirketListe");
            return ds.Tables[0];
        }

		public static string SetDBName(string strSQL)
		{
			// Every occurrence of the DBNAME token is replaced.
			strSQL = strSQL.Replace("DBNAME",SolarDBName());
			return strSQL;
		}

		#region Ayarlar

		/// <summary>
		/// A missing key makes AppSettings return null, so ToString throws; the same holds for each
		/// getter below.
		/// </summary>
		public static string ConnectionString()
		{
			return ConfigurationManager.AppSettings["ConnectionString"].ToString();
		}

		public static string SolarVersion()
		{
			return ConfigurationManager.AppSettings["SolarVersion"].ToString();
		}

		public static string SolarDBName()
		{
			return ConfigurationManager.AppSettings["SolarDatabaseName"].ToString();
		}

		public static string SMTPServer()
		{
			return ConfigurationManager.AppSettings["SMTPServer"].ToString();
		}

		public static string MailFrom()
		{
			return ConfigurationManager.AppSettings["MailFrom"].ToString();
		}

		public static string DepoCode()
		{
			return ConfigurationManager.AppSettings["Depo"].ToString();
		}	
		#endregion
		#region Utility

        public static double DovizKuru(string DvzCinsi, DateTime Tarih,int KurNo)
        {
            string strSQL = "";

            // The rate column is built from KurNo padded to two digits, so 1 reads Kur01, and the
            // date is matched as its DateToInt number.
            strSQL = @"SELECT Kur" + KurNo.ToString("00") + " FROM DVZ WHERE DovizCinsi=@DovizCinsi AND Tarih=" + DateToInt(Tarih).ToString();

            SqlCommand cmd = new SqlCommand(strSQL);
            cmd.Parameters.AddWithValue("@DovizCinsi", DvzCinsi ?? "");

            DataTable dt = DBUtil.GetDataTable(cmd, "DOVIZ", Common.ConnectionString());
            // If no rate exists for that currency and date, Rows[0] throws.
            return double.Parse(dt.Rows[0].ItemArray[0].ToString());
        }

        static public bool RZIStateControl(string EvrakNo, int Tarih)
        {
            string strSQL = "";
            string compName = "";
            // Adds one SELECT per company returned by GetDBInfo and joins them with UNION ALL. The
            // outer ISNULL sum then turns an empty result into 0.
            foreach (DataRow dr in GetDBInfo().Rows)
            {
                if (strSQL != "")
                {
                    strSQL += " UNION ALL ";
                }
                compName = dr["Kod"].ToString();

                strSQL += " SELECT SUM(TeslimMiktar) TeslimMiktar FROM\t";
                strSQL += getTableName("FINSAT", compName, "RZI");
                strSQL += " WHERE IslemTur = 1 AND EvrakNO=@EvrakNo AND Tarih = " + Tarih.ToString();
            }
            strSQL = " SELECT ISNULL(SUM(TeslimMiktar),0) TeslimMiktar FROM ( " + strSQL + " ) A ";

            SqlCommand cmd = new SqlCommand(strSQL);
            cmd.Parameters.AddWithValue("@EvrakNo", EvrakNo ?? "");

            DataTable dt = DBUtil.GetDataTable(cmd, "DOVIZ", Common.ConnectionString());
            if (dt.Rows.Count == 0) return false;
            // Returns true only when some quantity has been delivered for that document number and
            // date.
            if (double.Parse(dt.Rows[0].ItemArray[0].ToString()) != 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        public static double DovizKuru(string DvzCinsi, DateTime Tarih)
        {
            // Uses rate column Kur01.
            return DovizKuru(DvzCinsi,Tarih,1);
        }

		public static void AddSQLParam(ref SqlCommand cmd, string ParamName, SqlDbType ParamType, ParameterDirection ParamDirection, object ParamValue)
		{
			SqlParameter param = null;

			param = new SqlParameter(ParamName, ParamType);

			param.Direction = ParamDirection;
			// Setting the direction lets the same helper add output or return-value parameters.
			param.Value = ParamValue;

			cmd.Parameters.Add(param);
		}

		public static int DateToInt(DateTime inputDate)
		{
			DateTime minDate = System.DateTime.Parse("2005/09/05");

			// Round-tripping through the short date string drops the time of day.
			DateTime inputDay = Convert.ToDateTime(inputDate.ToShortDateString());

			int val = Convert.ToInt32(dateDiff(0, minDate, inputDay));

			// For example, 2005/09/10 is 5 days after the anchor, so it gives 38605, and
			// IntToDate(38605) turns it back into that date.
			int dateNumber = 38600 + val;

			return dateNumber;
		}

		public static DateTime IntToDate(int number)
		{
			DateTime minDate = System.DateTime.Parse("2005/09/05");
			int difDateNumber = number - 38600;

			DateTime theDate = minDate.AddDays(difDateNumber);

			return theDate;
		}

		public static double dateDiff(int interval, DateTime date1, DateTime date2)
		{
			TimeSpan ts = date2 - date1;
			// Interval 0 gives whole days, since TimeSpan.Days truncates; 1 gives months as
			// days/365*12 and 2 gives years as days/365, so 730 days gives 24 and 2.0. Any other
			// interval gives 0.
			if (interval == 0)//day
				return ts.Days;
			else if (interval == 1)//month
				return Convert.ToDouble(ts.Days) / 365 * 12;
			else if (interval == 2)//year
				return Convert.ToDouble(ts.Days) / 365;
			return 0;
		}

		public static string getTableName(string systemName, string sirketKodu, string tabloAdi)
		{
			string veritabani = "";
			string database = "";
			string tablo = "";

			// A two-character company code gets the configured version inserted. With version 6,
			// ("FINSAT","AB","RZI") gives FINSAT6AB.FINSAT6AB.RZI, a three-part name whose middle
			// part repeats the database name.
			if (sirketKodu.Length == 2)
				veritabani = systemName + Common.SolarVersion() + sirketKodu;
			else
				veritabani = systemName + sirketKodu;

			database = veritabani;
			tablo = veritabani + "." + database + "." + tabloAdi;

			return tablo;
		}

		public static string ToSqlString(string input)
		{
			string ret;

			// Doubles each apostrophe and wraps the text in quotes, so it's becomes 'it''s';
			// RemoveApostrophe below doubles the apostrophes without adding quotes.
			ret = "'" + input.Replace("'", "''") + "'";
			return ret;
		}

		public static string RemoveApostrophe(string input)
		{
			string ret;

			ret = input.Replace("'", "''");

			return ret;
		}

		/// <summary>
		/// An empty, one-character or null counter gives an empty series and 0. The first two
		/// characters are the series and the rest is the number, so AB123 gives AB and 123.
		/// </summary>
		public static void FindMaxEvrakNo(int IslemTip, out string SeriNo, out int LastEvrakNo)
		{
			string sql = "SELECT MyValue as MaxEvrakNo ";
			sql = sql + " FROM " + Common.getTableName("FINSAT", Common.SolarDBName(), "INI");
			sql += " WHERE MySection = 1 ";

			// IslemTip 1, 3 and 5 select entries 2120, 3100 and 7100; any other value adds no
			// MyEntry filter.
			if (IslemTip == 1) //SATIS
				sql += "     AND MyEntry = 2120 ";
			else if (IslemTip == 3) //SIPARIS
				sql += "     AND MyEntry = 3100 ";
			else if (IslemTip == 5) //DEPO TRANSFER
				sql += "     AND MyEntry = 7100 ";

			object obj = DBUtil.GetScalar(sql);
			if (obj == null || obj==DBNull.Value || obj.ToString().Length < 2)
			{
				SeriNo = "";
				LastEvrakNo = 0;
				return;
			}

			SeriNo = obj.ToString().Substring(0, 2);
			try
			{
				// A value of exactly two characters leaves an empty tail, and Convert.ToInt32
				// throws on it, so that case and any non-numeric tail both end as 0.
				LastEvrakNo = Convert.ToInt32(obj.ToString().Substring(2));
			}
			catch (Exception)
			{

				LastEvrakNo = 0;
			}




		}

		/// <summary>
		/// Writes the full counter value, series plus number, back to the same INI entry that
		/// FindMaxEvrakNo reads. A failing update is thrown back to the caller.
		/// </summary>
		public static void UpdateMaxEvrakNo(int IslemTip, string EvrakNoToReplace)
		{
			string sql = " UPDATE " + Common.getTableName("FINSAT", Common.SolarDBName(), "INI");
			sql = sql + " SET MyValue = @MyValue ";
			sql += " WHERE MySection = 1 ";

			if (IslemTip == 1) //SATIS
				sql += "     AND MyEntry = 2120 ";
			else if (IslemTip == 3) //SIPARIS
				sql += "     AND MyEntry = 3100 ";
			else if (IslemTip == 5) //DEPO TRANSFER
				sql += "     AND MyEntry = 7100 ";

			SqlConnection conn = null;
			SqlCommand cmd = null;

			try
			{
				conn = new SqlConnection(Common.ConnectionString());

				conn.Open();

				cmd = new SqlCommand(sql, conn);
				cmd.CommandType = CommandType.Text;
				// The new value is passed as a parameter, not spliced into the SQL text.
				cmd.Parameters.AddWithValue("@MyValue", EvrakNoToReplace);
				cmd.ExecuteNonQuery();
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				if (cmd != null)
					cmd.Dispose();

				// The connection is closed whether or not the update succeeds.
				if (conn != null)
					conn.Close();
			}
		}
		#endregion
	}
}
