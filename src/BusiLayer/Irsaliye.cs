/*
 * Moves goods-movement lines captured by handheld terminals from the local Nokta_Irsaliye_Terminal
 * table into FINSAT tables of the Solar database, and serves the lookups terminals need while
 * capturing. Screens read and edit pending rows through the list, detail, save and delete methods,
 * and query orders, products, barcodes, accounts and depots. SendToSolar drives the transfer: it
 * loads pending rows grouped per line, dispatches on IslemTip to a Set*Data writer, then flags
 * source rows Transfered so the pending lists skip them. Each writer clones a template STI row per
 * line, fills it, adjusts order or depot balances where its type needs, and inserts it in its own
 * transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Services.DataLayer;

namespace Services.BusiLayer
{
	/// <summary>
	/// Irsaliye tablosu için sql tabanlı iş katmanı
	/// </summary>
	public class Irsaliye
	{
        /// <summary>
        /// Label passed as the module name to ErrorManager.InsertErrorLog by the logging catch
        /// blocks below, so log entries from this class can be grouped.
        /// </summary>
        private static string Module = "Irsaliye";
 
		#region İrsaliye Listesi
		/// <summary>
		/// İrsaliye tablosundaki kayıtları getirir
		/// </summary>
		/// <param name="TerminalNo"></param>
		/// <param name="IslemTip"></param>
		/// <returns></returns>
		public static DataSet GetIrsaliyeList(int TerminalNo, int IslemTip)
		{
			// Returns one DataSet with a single table named IRS holding this terminal's pending
			// (Transfered = 0) rows of the given IslemTip; the column set depends on which of the
			// three query shapes below is chosen.
			DataSet ds = new DataSet();
			string strSQL = "";
            
			try
			{
                // IslemTip 1 rolls terminal rows up per order line and joins the order line (SPI)
                // so the screen can show ordered, shipped and still-open quantities; the INNER
                // JOINs drop terminal rows whose product or order line is not found.
                if (IslemTip == 1) //SIPARIS
                {
                    strSQL += " SELECT N.EvrakNo , N.Chk, ISNULL(Chk.Unvan1,'') As Unvan, N.MalKodu, STK.MalAdi, CAST(SPI.BirimMiktar AS NUMERIC(16,0)) SiparisMiktar, ";
                    // AcikSiparis is the order line's undelivered quantity in order units minus
                    // what this terminal has already scanned. Example: Miktar 100, TeslimMiktar
                    // 40, Katsayi 10 gives 6; with SevkMiktar2 summing to 2 the result is 4. Boy
                    // and En are constant zero columns.
                    strSQL += " SUM(N.SevkMiktar2) SevkMiktar2 , CAST(((SPI.Miktar-SPI.TeslimMiktar) / SPI.Katsayi) AS NUMERIC(16,0)) - SUM(COALESCE(N.SevkMiktar2 ,0) ) AcikSiparis,0 Boy ,0 En, ";
                    // Tarih is stored as an integer; subtracting 2 and casting to DATETIME makes
                    // SQL Server read it as a day count from 1900-01-01, so Tarih 2 shows as
                    // 1900-01-01 and Tarih 3 as 1900-01-02.
                    strSQL += " CAST(N.Tarih - 2 AS DATETIME) As TarihString ,N.Tarih ";
                    strSQL += " FROM Nokta_Irsaliye_Terminal N WITH (NOLOCK)";
                    strSQL += " INNER JOIN " + Common.getTableName("FINSAT", Common.SolarDBName(), "STK") + " STK WITH (NOLOCK) ON STK.MalKodu = N.MalKodu ";
                    strSQL += " INNER JOIN " + Common.getTableName("FINSAT", Common.SolarDBName(), "SPI") + " SPI WITH (NOLOCK) ON SPI.MalKodu = N.MalKodu AND SPI.EvrakNo = N.EvrakNo ";
                    strSQL += " LEFT OUTER JOIN " + Common.getTableName("FINSAT", Common.SolarDBName(), "CHK") + " CHK WITH (NOLOCK) ON CHK.HesapKodu = N.Chk ";
                    // Both numeric arguments are formatted straight into the statement text; only
                    // rows of this terminal still waiting for transfer are listed.
                    strSQL += " WHERE N.IslemTip = " + IslemTip.ToString();
                    strSQL += " AND N.Transfered = 0 AND N.TerminalNo = " + TerminalNo.ToString();
                    strSQL += " GROUP BY N.EvrakNo , N.Chk, ISNULL(Chk.Unvan1,'') , N.MalKodu, STK.MalAdi, CAST(SPI.BirimMiktar AS NUMERIC(16,0)), ";
                    strSQL += "  SPI.Miktar, SPI.TeslimMiktar , SPI.Katsayi ,";
                    strSQL += " N.Tarih ";
                }
                else if (IslemTip == 5) //Sayim Fisi
                {
                    // This branch joins no account table, so Unvan is a constant empty string that
                    // keeps the column set equal to the default branch.
                    strSQL += " SELECT  N.* , '' As Unvan, CAST(N.Tarih - 2 AS DATETIME) As TarihString  ";
                    strSQL += " FROM Nokta_Irsaliye_Terminal N WITH (NOLOCK)";
                    strSQL += " WHERE N.IslemTip = " + IslemTip.ToString();
                    strSQL += " AND N.Transfered = 0 AND N.TerminalNo = " + TerminalNo.ToString();
                }
                else
                {
                    // Any other IslemTip returns raw terminal rows with the account title looked
                    // up by Chk; the LEFT JOIN keeps rows whose Chk has no CHK record, with Unvan
                    // set to an empty string.
                    strSQL += " SELECT  N.* , ISNULL(Chk.Unvan1,'') As Unvan, CAST(N.Tarih - 2 AS DATETIME) As TarihString  ";
                    strSQL += " FROM Nokta_Irsaliye_Terminal N WITH (NOLOCK)";
                    strSQL += " LEFT OUTER JOIN " + Common.getTableName("FINSAT", Common.SolarDBName(), "CHK") + " CHK WITH (NOLOCK) ON CHK.HesapKodu = N.Chk ";
                    strSQL += " WHERE N.IslemTip = " + IslemTip.ToString();
                    strSQL += " AND N.Transfered = 0 AND N.TerminalNo = " + TerminalNo.ToString();
                }

				SqlCommand sqlComm = new SqlCommand(strSQL);
				// Runs the command through DBUtil.GetDataTable against Common.ConnectionString();
				// the command carries no parameters because every value is already in the text.
				DataTable dt = DBUtil.GetDataTable(sqlComm, "IRS", Common.ConnectionString());
				// Copy gives a table with no owning DataSet, which DataTableCollection.Add
				// requires; the same pattern wraps every DataSet-returning query in this class.
				ds.Tables.Add(dt.Copy());
				return ds;
			}
			catch (Exception err)
			{
				// Failures are logged with the method name and the exception is passed on to the
				// caller.
				ErrorManager.InsertErrorLog(Module, "GetIrsaliyeList", err.Message.ToString());
                throw (err);
			}
		}

		/// <summary>
		/// İrsaliye tablosündan detay kayıtları getirir
		/// </summary>
		/// <param name="EvrakNo"></param>
		/// <returns></returns>
        public static DataSet GetIrsaliyeDetayList(int TerminalNo, int IslemTip, string EvrakNo, int Tarih, string Chk)
		{
			// Returns the individual pending terminal rows for one terminal and IslemTip,
			// optionally narrowed by document, date and account, each with product name and
			// account title.
			DataSet ds = new DataSet();
			string strSQL = "";
			
            try
			{
                // Terminal columns are listed one by one; SevkMiktar2 is cast to four decimals and
                // Boy/En are constant zeros as in GetIrsaliyeList.
                strSQL += " SELECT  N.LID, N.IslemTip, N.EvrakNo, N.BarkodNo, N.Tarih, N.Chk, N.MalKodu, STK.MalAdi ,N.SevkMiktar, CAST(N.SevkMiktar2 AS decimal(16,4)) SevkMiktar2, N.Aciklama, N.Vasita, N.PartiNo, N.Transfered, N.TerminalNo , ISNULL(Chk.Unvan1,'') As Unvan, CAST(N.Tarih - 2 AS DATETIME) As TarihString ,0 Boy,0 En";
                strSQL += " FROM Nokta_Irsaliye_Terminal N WITH (NOLOCK)";
                strSQL += " LEFT OUTER JOIN  " + Common.getTableName("FINSAT", Common.SolarDBName(), "STK") + " STK WITH (NOLOCK) ON STK.MalKodu = N.MalKodu ";
                strSQL += " LEFT OUTER JOIN  " + Common.getTableName("FINSAT", Common.SolarDBName(), "SPI") + " SPI WITH (NOLOCK) ON SPI.EvrakNo = N.EvrakNo AND SPI.MalKodu = N.MalKodu ";
                // The order line is joined only when some stock movement (STI) with Irsfat other
                // than 2 exists for the product with a matching lot. When N.PartiNo is NULL the
                // COALESCE falls back to STI.SeriNo itself, so any lot matches; a NULL SeriNo is
                // compared as 0 on both sides.
                strSQL += "   AND EXISTS ( SELECT 1 FROM  " + Common.getTableName("FINSAT", Common.SolarDBName(), "STI") + " STI ";
                strSQL += "              WHERE Irsfat<>2 AND /*Depo='01' AND*/ SPI.MalKodu = STI.MalKodu ";
                strSQL += "              AND ISNULL(STI.SeriNo,0) = COALESCE(N.PartiNo,STI.SeriNo,0) )";
                strSQL += " LEFT OUTER JOIN " + Common.getTableName("FINSAT", Common.SolarDBName(), "CHK") + " CHK WITH (NOLOCK) ON CHK.HesapKodu = N.Chk ";
                strSQL += " WHERE N.Transfered = 0 AND N.TerminalNo= " + TerminalNo.ToString() + " AND N.IslemTip = " + IslemTip.ToString() + " ";
                // Each optional filter is skipped on an empty value: EvrakNo or Chk empty after
                // Trim, or Tarih 0. A null EvrakNo or Chk throws NullReferenceException at Trim,
                // which the catch logs and rethrows.
                if (EvrakNo.Trim() != "")
                {
                    strSQL += " AND N.EvrakNo =" + Common.ToSqlString(EvrakNo);
                }
                if (Tarih != 0)
                {
                    strSQL += " AND N.Tarih=" + Tarih.ToString();
                }
                if (Chk.Trim() != "")
                {
                    strSQL += " AND N.Chk=" + Common.ToSqlString(Chk);
                }
				SqlCommand sqlComm = new SqlCommand(strSQL);
				DataTable dt = DBUtil.GetDataTable(sqlComm, "IRS", Common.ConnectionString());
				ds.Tables.Add(dt.Copy());
				return ds;
			}
			catch (Exception err)
			{
				ErrorManager.InsertErrorLog(Module, "GetIrsaliyeDetayList", err.Message.ToString());
                throw (err);
			}
        }
        
        /// <summary>
        /// İrsaliye tablosundan detay kayıtları getirir
        /// </summary>
        /// <param name="EvrakNo"></param>
        /// <returns></returns>
        public static DataSet GetIrsaliyeDetayListforSendSolar(int TerminalNo, int IslemTip, string EvrakNo, int Tarih, string Chk)
        {
            // Same filters and joins as GetIrsaliyeDetayList, but rows are grouped so each
            // distinct combination of document, barcode, date, account and product becomes one
            // line to post; this is the table SendToSolar hands to the Set*Data writers.
            DataSet ds = new DataSet();
            string strSQL = "";

            try
            {
                // Quantities are summed, the lowest LID and PartiNo are kept, Aciklama and Vasita
                // take the highest value, and SatirSayi counts the terminal rows merged. Example:
                // three scans of one barcode with SevkMiktar 2, 3 and 5 become one row with
                // SevkMiktar 10 and SatirSayi 3.
                strSQL += " SELECT  MIN(N.LID) LID, N.IslemTip, N.EvrakNo, N.BarkodNo, N.Tarih, N.Chk, N.MalKodu, STK.MalAdi ,SUM(N.SevkMiktar) SevkMiktar, SUM(CAST(N.SevkMiktar2 AS decimal(16,4))) SevkMiktar2, MAX(N.Aciklama) Aciklama, MAX(N.Vasita) Vasita, MIN(N.PartiNo) PartiNo, N.Transfered, N.TerminalNo,COUNT(N.TerminalNo) SatirSayi ";
                strSQL += " FROM Nokta_Irsaliye_Terminal N WITH (NOLOCK)";
                strSQL += " LEFT OUTER JOIN  " + Common.getTableName("FINSAT", Common.SolarDBName(), "STK") + " STK WITH (NOLOCK) ON STK.MalKodu = N.MalKodu ";
                strSQL += " LEFT OUTER JOIN  " + Common.getTableName("FINSAT", Common.SolarDBName(), "SPI") + " SPI WITH (NOLOCK) ON SPI.EvrakNo = N.EvrakNo AND SPI.MalKodu = N.MalKodu ";
                strSQL += "   AND EXISTS ( SELECT 1 FROM  " + Common.getTableName("FINSAT", Common.SolarDBName(), "STI") + " STI ";
                strSQL += "              WHERE Irsfat<>2 AND /*Depo='01' AND*/ SPI.MalKodu = STI.MalKodu ";
                strSQL += "              AND ISNULL(STI.SeriNo,0) = COALESCE(N.PartiNo,STI.SeriNo,0) )";
                strSQL += " LEFT OUTER JOIN " + Common.getTableName("FINSAT", Common.SolarDBName(), "CHK") + " CHK WITH (NOLOCK) ON CHK.HesapKodu = N.Chk ";
                strSQL += " WHERE N.Transfered = 0 AND N.TerminalNo= " + TerminalNo.ToString() + " AND N.IslemTip = " + IslemTip.ToString() + " ";
                if (EvrakNo.Trim() != "")
                {
                    strSQL += " AND N.EvrakNo =" + Common.ToSqlString(EvrakNo);
                }
                if (Tarih != 0)
                {
                    strSQL += " AND N.Tarih=" + Tarih.ToString();
                }
                if (Chk.Trim() != "")
                {
                    strSQL += " AND N.Chk=" + Common.ToSqlString(Chk);
                }
                // The grouping key (IslemTip, EvrakNo, BarkodNo, Tarih, Chk, MalKodu, plus
                // TerminalNo) is the column set SendToSolar's catch block uses to flag the
                // underlying terminal rows once a grouped row is posted.
                strSQL += " GROUP BY  N.IslemTip, N.EvrakNo, N.BarkodNo, N.Tarih, N.Chk, N.MalKodu, STK.MalAdi ,N.Transfered, N.TerminalNo ";
                SqlCommand sqlComm = new SqlCommand(strSQL);
                DataTable dt = DBUtil.GetDataTable(sqlComm, "IRS", Common.ConnectionString());
                ds.Tables.Add(dt.Copy());
                return ds;
            }
            catch (Exception err)
            {
                // Errors here are logged under the GetIrsaliyeDetayList label, so log entries from
                // both detail queries share one name.
                ErrorManager.InsertErrorLog(Module, "GetIrsaliyeDetayList", err.Message.ToString());
                throw (err);
            }
        }


		/// <summary>
		/// Sevk edilecek ilgili siparişe ait detay kayıtları getirir
		/// </summary>
		/// <returns></returns>
		public static System.Data.DataTable GetSipDetayList(string EvrakNo, string Chk)
		{
			// Returns the order lines of one order (SPI joined to STK) with ordered and open
			// quantities in order units; the table is named SPI and GetSiparisSet embeds it as its
			// second table.
			string strSQL = "";
			
			try
			{
                // MalAdi is prefixed with STK.Kod3 and a dash. AcikSiparis uses the same formula
                // as GetIrsaliyeList but keeps four decimals: Miktar 100, TeslimMiktar 45, Katsayi
                // 10 gives 5.5000. Kalite comes from SPI.Kod1, or an empty string when NULL.
                strSQL += " SELECT  SPI.MalKodu , STK.Kod3 +'-'+STK.MalAdi MalAdi , CAST(SPI.BirimMiktar AS NUMERIC(16,4)) SiparisMiktar , CAST(((SPI.Miktar-SPI.TeslimMiktar) / SPI.Katsayi) AS NUMERIC(16,4)) AS AcikSiparis , 0 Boy ,0 En, /*ISNULL(SPI.Kod3,'0') Boy, ISNULL(SPI.Kod4,'0') En,*/ ISNULL(SPI.Kod1,'')  Kalite, SPI.Katsayi ";
                strSQL += " FROM  " + Common.getTableName("FINSAT", Common.SolarDBName(), "SPI") + " SPI WITH (NOLOCK)  ";
                strSQL += " INNER JOIN " + Common.getTableName("FINSAT", Common.SolarDBName(), "STK") + " STK WITH (NOLOCK) ON STK.MalKodu = SPI.MalKodu ";
                // The always-true 1=1 lets both optional filters be appended with a leading AND;
                // with EvrakNo and Chk both empty, every order line in SPI is returned.
                strSQL += " WHERE  1=1 ";
                if (EvrakNo.Trim() != "")
                {
                    strSQL += " AND SPI.EvrakNo =" + Common.ToSqlString(EvrakNo);
                }
                if (Chk.Trim() != "")
                {
                    // The account filter is on TeslimChk, the same column GetSiparisSet reads as
                    // Chk before calling this method.
                    strSQL += " AND SPI.TeslimChk=" + Common.ToSqlString(Chk);
                }
				SqlCommand sqlComm = new SqlCommand(strSQL);
				DataTable dt = DBUtil.GetDataTable(sqlComm, "SPI", Common.ConnectionString());
				return dt;
			}
			catch (Exception err)
			{
				ErrorManager.InsertErrorLog(Module, "GetSipDetayList", err.Message.ToString());
                throw(err);
			}
        }
        # endregion

        #region İrsaliye Güncelleme ve Solar'a Aktarım
        /// <summary>
		/// Aktarım yapılmış kayıt işaretlenir
		/// </summary>
		public static void UpdateTransferedRow(int TerminalNo, int IslemTip, string EvrakNo, int Tarih, string Chk)
		{			
			// Sets Transfered = 1 on every terminal row matching the terminal, IslemTip and the
			// optional filters, whatever its current value. Empty EvrakNo or Chk, or Tarih 0, drop
			// that condition, so with all three empty every row of the terminal and type is
			// flagged.
			string strSQL = "";

			try
            {
                strSQL += " UPDATE  Nokta_Irsaliye_Terminal SET Transfered = 1 ";
                strSQL += " WHERE TerminalNo= " + TerminalNo.ToString() + " AND IslemTip = " + IslemTip.ToString() + " ";
                if (EvrakNo.Trim() != "")
                {
                    strSQL += " AND EvrakNo =" + Common.ToSqlString(EvrakNo);
                }
                if (Tarih != 0)
                {
                    strSQL += " AND Tarih=" + Tarih.ToString();
                }
                if (Chk.Trim() != "")
                {
                    strSQL += " AND Chk=" + Common.ToSqlString(Chk);
                }
                // GetScalar is used here only to run the statement; its return value is ignored.
                DBUtil.GetScalar(strSQL);
			}
			catch (Exception err)
			{
				ErrorManager.InsertErrorLog(Module, "UpdateTransferRow", err.Message.ToString());
				throw (err);
			}
		}

		/// <summary>
		/// İlgili kayda ait detaylar Solar tablolarına aktarılır.
		/// </summary>
		/// <param name="EvrakNo"></param>
		/// <param name="Tarih"></param>
		/// <param name="Chk"></param>
        public static int SendToSolar(int TerminalNo, int IslemTip, string EvrakNo, int Tarih, string Chk)
		{
            // Posts one terminal/type batch and returns -1 when nothing is pending, 1 when the
            // writer and the final flagging both succeed, and 0 when anything fails; failures are
            // logged and not rethrown. dtIrsaliyeDetay is declared outside the try so the catch
            // can read which grouped rows were already posted.
            DataTable dtIrsaliyeDetay = null;
            try
            {
               
                dtIrsaliyeDetay = GetIrsaliyeDetayListforSendSolar(TerminalNo, IslemTip, EvrakNo, Tarih, Chk).Tables[0];

                // Returning before any writer runs leaves the database untouched when the filters
                // match no pending rows.
                if (dtIrsaliyeDetay.Rows.Count == 0)
                {
                    return -1;
                }  
           
                // Each writer inserts STI rows and sets Transfered on each grouped row it commits.
                // An IslemTip outside 1 to 5 runs no writer but still reaches UpdateTransferedRow
                // below, which flags its rows.
                if (IslemTip == 1)
                {
                    SetIrsaliyeData(dtIrsaliyeDetay);
                }
                else if (IslemTip == 2) //SetAlimIrsaliyeData
                {
                    SetAlimIrsaliyeData(dtIrsaliyeDetay);
                }
                 else if (IslemTip == 3) //SetDepoTransferData
                {
                    SetDepoTransferData(dtIrsaliyeDetay);
                }
                else if (IslemTip == 4) //SetTezgahTakipData
                {
                    SetTezgahTakipData(dtIrsaliyeDetay);
                }
                else if (IslemTip == 5) //Sayim Fisi
                {
                    SetSayimFisiData(dtIrsaliyeDetay);
                }
                // Reached only when the writer returned without throwing; it flags every matching
                // terminal row in one statement using the same filters as the load.
                UpdateTransferedRow(TerminalNo, IslemTip, EvrakNo, Tarih, Chk);
            }
			catch (Exception err)
			{
				// When a writer throws, the lines before the failing one are already committed and
				// their grouped rows carry Transfered = 1 in memory. The loop below flags just
				// their terminal rows, so a later SendToSolar reloads only lines that were not
				// posted.
				ErrorManager.InsertErrorLog(Module, "SendToSolar", err.Message.ToString());
                //Aktarımı tamamlanan satırlar işaretlenir
                if (dtIrsaliyeDetay != null)
                    foreach (DataRow row in dtIrsaliyeDetay.Select("Transfered = true"))
                    {
                        // The seven parameters are the grouping columns of
                        // GetIrsaliyeDetayListforSendSolar, so one grouped row flags all terminal
                        // rows merged into it; a grouped row built from three scans updates those
                        // three rows. Transfered = 0 in the WHERE skips rows already flagged.
                        SqlCommand cmd = new SqlCommand("UPDATE Nokta_Irsaliye_Terminal SET Transfered = 1 WHERE Transfered = 0 AND TerminalNo = @TerminalNo AND IslemTip = @IslemTip AND EvrakNo = @EvrakNo AND BarkodNo = @BarkodNo AND Tarih = @Tarih AND Chk = @Chk AND MalKodu = @MalKodu");
                        foreach (string column in new string[] { "TerminalNo", "IslemTip", "EvrakNo", "BarkodNo", "Tarih", "Chk", "MalKodu" })
                            cmd.Parameters.AddWithValue("@" + column, row[column]);
                        DBUtil.ExecuteQuery(cmd, CommandType.Text, Common.ConnectionString());
                    }
				// 0 tells the caller the batch was only partly posted; the error text reaches only
				// the error log.
				return 0;
			}
			return 1;
		}

        /// <summary>
        /// Satis Irsaliyesi Aktarimi
        /// </summary>
        /// <param name="tableIrsaliye"></param>
        /// <returns></returns>
        private static int SetIrsaliyeData(DataTable tableIrsaliye)
        {
            // Posts sales lines (IslemTip 1). Returns 1 once the loop has committed a line and 0
            // for an empty table; failures surface as exceptions. stepNo holds the last step
            // reached and is prefixed to thrown messages so a log entry shows where posting
            // stopped.
            string stepNo = "0";
            int returnCode = 0;
            int SiraNo = 0;
            DataRow dr = null;
            string STIEvrakNo = "";
            string STISeriNo = "";
            int maxSTISira = 0;
            stepNo = "11-";

            DataSet ds = new DataSet();
            SqlConnection sqlConn = new SqlConnection(Common.ConnectionString());
            // One existing STI row matching these IslemTur/IslemTip/IrsFat values is loaded as a
            // template: each new row starts as a copy of its values, and the adapter's select text
            // lets SqlCommandBuilder derive the INSERT. Fill opens and closes sqlConn on its own.
            SqlDataAdapter adapter = new SqlDataAdapter("select top 1 * from " + Common.getTableName("FINSAT", Common.SolarDBName(), "STI") + " WHERE IslemTur=1 AND IslemTip = 1 And IrsFat=0 ", sqlConn);
            stepNo = "12-";
            adapter.Fill(ds);
            stepNo = "13-";
            // With no template row there is nothing to copy, so posting stops before any change is
            // made.
            if (ds.Tables[0].Rows.Count == 0)
                throw new System.ApplicationException(Common.getTableName("FINSAT", Common.SolarDBName(), "STI") + " tablosunda hiç kayıt yok. Aktarımın tamamlanabilmesi için bu tabloda en az bir kayıt bulunmalıdır.");

            stepNo = "14-";
            // Reads the document series prefix and the sequence number for counter 1; the loop
            // builds document numbers from these and writes the advanced number back after each
            // commit.
            Common.FindMaxEvrakNo(1, out STISeriNo, out maxSTISira);

            stepNo = "15-";
            string ChkIrsaliye = "";
            DataTable dtSiparis = null;
            // Sorting by Tarih, EvrakNo, Chk then MalKodu puts all lines of one delivery next to
            // each other, which the header-break test below relies on.
            foreach (DataRow row in tableIrsaliye.Select("", " Tarih , EvrakNo , Chk ,  MalKodu "))
            {
                try
                {
                    stepNo = "16-";
                    string Siparis = row["EvrakNo"].ToString();
                    stepNo = "17-";
                    // Loads the order line for this order number and product; an empty table means
                    // the line gets the defaults in SetIrsaliyeRowData and no order codes.
                    dtSiparis = FindSiparisDetails(Siparis, row["MalKodu"].ToString(), row["PartiNo"].ToString());
                    stepNo = "18-";
                    // A new delivery starts on the first row or whenever EvrakNo, Chk or Tarih
                    // differs from the previous row dr. Example: rows (T1,E1,C1,M1),
                    // (T1,E1,C1,M2), (T1,E2,C1,M1) get SiraNo 0 and 1 under one number, then 0
                    // under the next.
                    if (dr == null || row["EvrakNo"].ToString() != dr["EvrakNo"].ToString() || row["Chk"].ToString() != dr["Chk"].ToString()
                        || row["Tarih"].ToString() != dr["Tarih"].ToString())
                    {
                        stepNo = "19-";
                        ChkIrsaliye = row["Chk"].ToString();
                        stepNo = "20-";
                        // The number is the series prefix plus the counter padded to six digits:
                        // with prefix X and counter 42 this yields X000042, and the counter then
                        // moves to 43.
                        STIEvrakNo = STISeriNo + maxSTISira.ToString("000000");
                        maxSTISira++;
                        SiraNo = 0;

                        stepNo = "21-";
                        // CreateFTDRow writes the delivery's header rows and returns its own last
                        // step, which replaces stepNo here.
                        stepNo = CreateFTDRow(row, STIEvrakNo, dtSiparis);
                        stepNo = "22-";
                    }
                    else
                    {
                        SiraNo++;
                    }
                    stepNo = "31-";
                    // New rows are appended after the template, so Rows[0] stays the template in
                    // every iteration; ItemArray copies its values and only the columns set
                    // afterwards differ.
                    DataRow newRow = ds.Tables[0].Rows.Add(ds.Tables[0].Rows[0].ItemArray);
                    stepNo = "32-";
                    newRow["EvrakNo"] = STIEvrakNo;
                    stepNo = "33-";
                    newRow = SetIrsaliyeRowData(newRow, row, ChkIrsaliye, SiraNo, dtSiparis);
                    stepNo = "34-";
                    // Adds the shipped quantities to the order line's delivered totals. The order
                    // row's Kod3 and Kod4 go in as Boy and En, or empty strings when no order line
                    // was found. The casts need SevkMiktar and SevkMiktar2 to be decimal columns.
                    UpdateSiparisTeslimMiktar(row["EvrakNo"].ToString(), row["MalKodu"].ToString(), dtSiparis.Rows.Count > 0 ? dtSiparis.Rows[0]["Kod3"].ToString() : "", dtSiparis.Rows.Count > 0 ? dtSiparis.Rows[0]["Kod4"].ToString() : "", (decimal)row["SevkMiktar"], (decimal)row["SevkMiktar2"]);
                    stepNo = "35-";
                    // Books the quantity as an exit on the product's depot balance. These two
                    // updates get no part in the transaction below, which starts only afterwards,
                    // so rolling it back does not reverse them.
                    UpdateDst(newRow["MalKodu"].ToString(), newRow["Depo"].ToString(), (decimal)newRow["Miktar"]);
                    stepNo = "36-";
                    // Remembers this row so the next iteration can detect a header break.
                    dr = row;
                    stepNo = "37-";
                    // The builder derives the INSERT from the template SELECT. Update inserts only
                    // rows in the Added state, and accepts changes on success, so rows committed
                    // in earlier iterations are Unchanged and are not inserted again.
                    SqlCommandBuilder builder = new SqlCommandBuilder(adapter);
                    adapter.InsertCommand = builder.GetInsertCommand();
                    SqlTransaction sqlTrans = null;
                    try
                    {
                        // The connection is opened per line and closed in finally, which lets the
                        // next iteration open it again; opening a SqlConnection that is already
                        // open throws.
                        sqlConn.Open();
                        sqlTrans = sqlConn.BeginTransaction();
                        adapter.InsertCommand.Transaction = sqlTrans;
                        adapter.ContinueUpdateOnError = false;
                        adapter.Update(ds);
                        sqlTrans.Commit();
                        // The grouped row is flagged in memory only after commit; SendToSolar's
                        // catch uses this flag to mark the terminal rows of lines that reached
                        // STI.
                        row["Transfered"] = 1;
                        // Passes the already-incremented counter: after using X000042 it stores
                        // X000043 for counter 1.
                        Common.UpdateMaxEvrakNo(1, STISeriNo + maxSTISira.ToString("000000"));
                    }
                    catch (Exception err)
                    {
                        if (sqlTrans != null)
                        {
                            sqlTrans.Rollback();
                        }
                        // The wrapped message starts with stepNo, and the outer catch prefixes
                        // stepNo again, so a failed insert surfaces as 37-37-STI - followed by the
                        // SQL error text.
                        throw new Exception(stepNo + "STI - " + err.Message);
                    }
                    finally
                    {
                        if (sqlTrans != null)
                        {
                            sqlTrans.Dispose();
                        }
                        if (sqlConn != null)
                        {
                            sqlConn.Close();
                        }
                    }

                    returnCode = 1;
                }
                catch (Exception exS)
                {
                    returnCode = 0;
                    throw new Exception(stepNo + exS.Message);
                }
            }
            // Reached only after every line was posted; an exception leaves the loop before this
            // cleanup.
            if (adapter != null)
            {
                ds.Dispose();
                adapter.Dispose();
            }
            if (sqlConn != null)
            {
                sqlConn.Dispose();
            }
            return returnCode;
        }

        /// <summary>
        /// Alis Irsaliyesi Aktarimi
        /// </summary>
        /// <param name="tableIrsaliye"></param>
        /// <returns></returns>
        private static int SetAlimIrsaliyeData(DataTable tableIrsaliye)
        {
            // Posts purchase receipt lines (IslemTip 2). It draws no number from a counter: each
            // receipt keeps the terminal's EvrakNo as its STI document number.
            int returnCode = 0;
            int SiraNo = 0;
            DataRow dr = null;
            string STIEvrakNo = "";

            DataSet ds = new DataSet();
            SqlConnection sqlConn = new SqlConnection(Common.ConnectionString());
            // The template is an existing entry-type STI row; each copy is reset below to the same
            // IslemTur, KynkEvrakTip, IrsFat and IslemTip the filter uses.
            SqlDataAdapter adapter = new SqlDataAdapter("select top 1 * from " + Common.getTableName("FINSAT", Common.SolarDBName(), "STI") + " WHERE IslemTur=0 AND IslemTip = 1 And IrsFat=0 And KynkEvrakTip = 3 ", sqlConn);
            adapter.Fill(ds);
            if (ds.Tables[0].Rows.Count == 0)
                throw new System.ApplicationException(Common.getTableName("FINSAT", Common.SolarDBName(), "STI") + " tablosunda hiç kayıt yok. Aktarımın tamamlanabilmesi için bu tabloda en az bir kayıt bulunmalıdır.");
            string ChkIrsaliye = "";
 
            foreach (DataRow row in tableIrsaliye.Select("", " Tarih , EvrakNo , Chk ,  MalKodu "))
            {
                try
                {
                    // Same header-break rule as sales: a change of EvrakNo, Chk or Tarih starts a
                    // new receipt, creates its FTD header and restarts SiraNo at 0.
                    if (dr == null || row["EvrakNo"].ToString() != dr["EvrakNo"].ToString() || row["Chk"].ToString() != dr["Chk"].ToString()
                            || row["Tarih"].ToString() != dr["Tarih"].ToString())
                    {
                        ChkIrsaliye = row["Chk"].ToString();
                        STIEvrakNo = row["EvrakNo"].ToString();
                        SiraNo = 0;
                        CreateAlimIrsaliyeFTDRow(row, STIEvrakNo);
                    }
                    else
                    {
                        SiraNo++;
                    }

                    DataRow newRow = ds.Tables[0].Rows.Add(ds.Tables[0].Rows[0].ItemArray);
                    newRow["EvrakNo"] = STIEvrakNo;
                    // SetRowData fills the line from the grouped terminal row; the fixed values
                    // below then override its defaults, and Depo is taken from the terminal's
                    // Aciklama field instead of the default 01.
                    newRow = SetRowData(newRow, row, ChkIrsaliye, SiraNo);
                    newRow["Depo"] = row["Aciklama"];
                    newRow["IslemTur"] = 0;     //Giris
                    newRow["KynkEvrakTip"] = 3; // 3-Alış Faturası
                    newRow["IrsFat"] = 0;       //İrsaliye Kullanilacak
                    newRow["IslemTip"] = 1;
                    // The negated quantity makes UpdateDst add to GirMiktar: Miktar 5 is passed as
                    // -5 and GirMiktar grows by 5.
                    UpdateDst(newRow["MalKodu"].ToString(), newRow["Depo"].ToString(), (decimal)newRow["Miktar"] * -1);

                    dr = row;
                    // Same per-line insert and transaction as in SetIrsaliyeData; the flag is set
                    // only after commit.
                    SqlCommandBuilder builder = new SqlCommandBuilder(adapter);
                    adapter.InsertCommand = builder.GetInsertCommand();
                    SqlTransaction sqlTrans = null;
                    try
                    {
                        sqlConn.Open();
                        sqlTrans = sqlConn.BeginTransaction();
                        adapter.InsertCommand.Transaction = sqlTrans;
                        adapter.ContinueUpdateOnError = false;
                        adapter.Update(ds);
                        sqlTrans.Commit();
                        row["Transfered"] = 1;
                    }
                    catch (Exception err1)
                    {
                        if (sqlTrans != null)
                        {
                            sqlTrans.Rollback();
                        }
                        throw new Exception("STI - " + err1.Message);
                    }
                    finally
                    {
                        if (sqlTrans != null)
                        {
                            sqlTrans.Dispose();
                        }
                        if (sqlConn != null)
                        {
                            sqlConn.Close();
                        }
                    }
                    returnCode = 1;
                }
                catch (Exception exS)
                {
                    returnCode = 0;
                    throw new Exception(exS.Message);
                }
            }
            if (adapter != null)
            {
                ds.Dispose();
                adapter.Dispose();
            }
            if (sqlConn != null)
            {
                sqlConn.Dispose();
            }
            return returnCode;
        }

        /// <summary>
        /// Depo Transferleri Kayit Islemleri
        /// </summary>
        /// <param name="tableIrsaliye"></param>
        /// <returns></returns>
        private static int SetDepoTransferData(DataTable tableIrsaliye)
        {
            // Posts depot transfers (IslemTip 3) as pairs of STI rows, an exit from the source
            // depot and an entry into the target depot, under one document per date. Numbers come
            // from counter 3, the same counter id SetTezgahTakipData reads.
            int returnCode = 0;
            int SiraNo = 0;
            DataRow dr = null;
            string STIEvrakNo = "";
            string STISeriNo = "";
            int maxSTISira = 0;

            DataSet ds = new DataSet();
            SqlConnection sqlConn = new SqlConnection(Common.ConnectionString());
            SqlDataAdapter adapter = new SqlDataAdapter("select top 1 * from " + Common.getTableName("FINSAT", Common.SolarDBName(), "STI") + " WHERE IslemTur=0 AND IslemTip = 6 And IrsFat=-1 And KynkEvrakTip = 53 ", sqlConn);
            adapter.Fill(ds);
            if (ds.Tables[0].Rows.Count == 0)
                throw new System.ApplicationException(Common.getTableName("FINSAT", Common.SolarDBName(), "STI") + " tablosunda hiç kayıt yok. Aktarımın tamamlanabilmesi için bu tabloda en az bir kayıt bulunmalıdır.");

            string Chk = "";
            Common.FindMaxEvrakNo(3, out STISeriNo, out maxSTISira);

            // Only Tarih decides the header break here, so all lines of one date share a document
            // number whatever their account; the sort by Vasita orders lines within the date.
            foreach (DataRow row in tableIrsaliye.Select("", " Tarih , Vasita "))
            {
                try
                {
                    if (dr == null || row["Tarih"].ToString() != dr["Tarih"].ToString())
                    {
                        Chk = row["Chk"].ToString();
                        STIEvrakNo = STISeriNo + maxSTISira.ToString("000000");
                        maxSTISira++;
                        SiraNo = 0;
                    }
                    else
                    {
                        SiraNo++;
                    }

                    // Aciklama holds two depot codes separated by @, source first: 01@02 moves
                    // goods out of 01 into 02. A value without @ gives a one-element array, and
                    // DepoKodlari[1] throws IndexOutOfRangeException after the exit row's depot
                    // update has run.
                    string[] DepoKodlari = row["Aciklama"].ToString().Split('@');

                    // Çıkış Hareketi
                    DataRow newRow = ds.Tables[0].Rows.Add(ds.Tables[0].Rows[0].ItemArray);
                    newRow["EvrakNo"] = STIEvrakNo;
                    // Both rows of a pair get the same SiraNo and quantities; SetUretimData may
                    // then replace codes, unit, factor and Miktar with those of a matching
                    // production entry.
                    newRow = SetRowData(newRow, row, Chk, SiraNo);
                    newRow["Kod10"] = row["Vasita"];
                    newRow = SetUretimData(newRow, row);
                    newRow["Depo"] = DepoKodlari[0];
                    newRow["IslemTur"] = 1;     //Cikis
                    newRow["KynkEvrakTip"] = 53;
                    newRow["IrsFat"] = -1;
                    newRow["IslemTip"] = 6;
                    // A positive quantity books an exit on the source depot; the entry row below
                    // passes it negated so the target depot's GirMiktar grows.
                    UpdateDst(newRow["MalKodu"].ToString(), newRow["Depo"].ToString(), (decimal)newRow["Miktar"]);

                    // Giris Hareketi
                    newRow = ds.Tables[0].Rows.Add(ds.Tables[0].Rows[0].ItemArray);
                    newRow["EvrakNo"] = STIEvrakNo;
                    newRow = SetRowData(newRow, row, Chk, SiraNo);
                    newRow["Kod10"] = row["Vasita"];
                    newRow = SetUretimData(newRow, row);
                    newRow["Depo"] = DepoKodlari[1];
                    newRow["IslemTur"] = 0;     //Giris
                    newRow["KynkEvrakTip"] = 53;
                    newRow["IrsFat"] = -1;
                    newRow["IslemTip"] = 6;
                    UpdateDst(newRow["MalKodu"].ToString(), newRow["Depo"].ToString(), (decimal)newRow["Miktar"] * -1);

                    dr = row;
                    SqlCommandBuilder builder = new SqlCommandBuilder(adapter);
                    adapter.InsertCommand = builder.GetInsertCommand();
                    SqlTransaction sqlTrans = null;
                    try
                    {
                        sqlConn.Open();
                        sqlTrans = sqlConn.BeginTransaction();
                        adapter.InsertCommand.Transaction = sqlTrans;
                        adapter.ContinueUpdateOnError = false;
                        adapter.Update(ds);
                        sqlTrans.Commit();
                        row["Transfered"] = 1;
                        // Stores the advanced counter 3 only after the pair is committed.
                        Common.UpdateMaxEvrakNo(3, STISeriNo + maxSTISira.ToString("000000"));
                    }
                    catch (Exception err1)
                    {
                        if (sqlTrans != null)
                        {
                            sqlTrans.Rollback();
                        }
                        throw new Exception("STI - " + err1.Message);
                    }
                    finally
                    {
                        if (sqlTrans != null)
                        {
                            sqlTrans.Dispose();
                        }
                        if (sqlConn != null)
                        {
                            sqlConn.Close();
                        }
                    }
                    returnCode = 1;
                }
                catch (Exception exS)
                {
                    returnCode = 0;
                    throw new Exception(exS.Message);
                }
            }
            if (adapter != null)
            {
                ds.Dispose();
                adapter.Dispose();
            }
            if (sqlConn != null)
            {
                sqlConn.Dispose();
            }
            return returnCode;
        }

        /// <summary>
        /// Tezgah Takip Kayit Islemleri
        /// </summary>
        /// <param name="tableIrsaliye"></param>
        /// <returns></returns>
        private static int SetTezgahTakipData(DataTable tableIrsaliye)
        {
            // Posts IslemTip 4 lines as exit/entry pairs like depot transfers, but three terminal
            // fields each carry two @-separated values: Chk feeds VardiyaKodlari (written to
            // Kod5), Vasita feeds PersonelKodlari (Kod1) and Aciklama feeds DepoKodlari (Depo).
            // Index 0 goes to the exit row and index 1 to the entry row.
            int returnCode = 0;
            int SiraNo = 0;
            DataRow dr = null;
            string STIEvrakNo = "";
            string STISeriNo = "";
            int maxSTISira = 0;

            DataSet ds = new DataSet();
            SqlConnection sqlConn = new SqlConnection(Common.ConnectionString());
            SqlDataAdapter adapter = new SqlDataAdapter("select top 1 * from " + Common.getTableName("FINSAT", Common.SolarDBName(), "STI") + " WHERE IslemTur=0 AND IslemTip = 4 And IrsFat=0 And KynkEvrakTip = 58 ", sqlConn);
            adapter.Fill(ds);
            if (ds.Tables[0].Rows.Count == 0)
                throw new System.ApplicationException(Common.getTableName("FINSAT", Common.SolarDBName(), "STI") + " tablosunda hiç kayıt yok. Aktarımın tamamlanabilmesi için bu tabloda en az bir kayıt bulunmalıdır.");

            string Chk = "";
            // Uses counter id 3, the same one SetDepoTransferData uses.
            Common.FindMaxEvrakNo(3, out STISeriNo, out maxSTISira);

            foreach (DataRow row in tableIrsaliye.Select("", " Tarih , Vasita "))
            {
                try
                {
                    if (dr == null || row["Tarih"].ToString() != dr["Tarih"].ToString())
                    {
                        Chk = row["Chk"].ToString();
                        STIEvrakNo = STISeriNo + maxSTISira.ToString("000000");
                        maxSTISira++;
                        SiraNo = 0;
                    }
                    else
                    {
                        SiraNo++;
                    }

                    // Each of the three values needs an @; otherwise index 1 throws
                    // IndexOutOfRangeException while the entry row is built, after the exit row's
                    // depot update has already run.
                    string[] VardiyaKodlari = row["Chk"].ToString().Split('@');

                    string[] PersonelKodlari = row["Vasita"].ToString().Split('@');

                    string[] DepoKodlari = row["Aciklama"].ToString().Split('@');

                    // Çıkış Hareketi
                    DataRow newRow = ds.Tables[0].Rows.Add(ds.Tables[0].Rows[0].ItemArray);
                    newRow["EvrakNo"] = STIEvrakNo;
                    newRow = SetRowData(newRow, row, Chk, SiraNo);
                    newRow["Kod1"] = PersonelKodlari[0];
                    // The product's second unit and its factor replace the values SetRowData set;
                    // FindStkInfo throws when MalKodu has no STK row. Miktar is then recomputed
                    // from Miktar2: 3 units with Katsayi2 2.5 give 7.5.
                    DataRow drStk = FindStkInfo(row["MalKodu"].ToString());
                    newRow["Kod2"] = drStk["Kod2"];
                    newRow["Kod3"] = drStk["Kod3"];
                    newRow["Kod4"] = drStk["Kod4"];
                    newRow["Katsayi"] = drStk["Katsayi2"];
                    newRow["Birim"] = drStk["Birim2"];
                    newRow["Miktar"] = double.Parse(newRow["Miktar2"].ToString()) * double.Parse(newRow["Katsayi"].ToString());

                    // The account is cleared on both rows; the raw Chk text is used here only
                    // through VardiyaKodlari.
                    newRow["Chk"] = "";
                    newRow["Depo"] = DepoKodlari[0];
                    newRow["Kod5"] = VardiyaKodlari[0];
                    newRow["IslemTur"] = 1;     //Cikis
                    // The exit row carries KynkEvrakTip 59 and the entry row 58; SetUretimData
                    // looks up entry rows with 58 when it fills depot transfer lines.
                    newRow["KynkEvrakTip"] = 59;
                    newRow["IrsFat"] = 0;       //İrsaliye Kullanilacak
                    newRow["IslemTip"] = 4;
                    UpdateDst(newRow["MalKodu"].ToString(), newRow["Depo"].ToString(), (decimal)newRow["Miktar"]);

                    // Giris Hareketi
                    newRow = ds.Tables[0].Rows.Add(ds.Tables[0].Rows[0].ItemArray);
                    newRow["EvrakNo"] = STIEvrakNo;
                    newRow = SetRowData(newRow, row, Chk, SiraNo);
                    newRow["Kod1"] = PersonelKodlari[1];
                    newRow["Kod2"] = drStk["Kod2"];
                    newRow["Kod3"] = drStk["Kod3"];
                    newRow["Kod4"] = drStk["Kod4"];
                    newRow["Katsayi"] = drStk["Katsayi2"];
                    newRow["Birim"] = drStk["Birim2"];
                    newRow["Miktar"] = double.Parse(newRow["Miktar2"].ToString()) * double.Parse(newRow["Katsayi"].ToString());

                    newRow["Chk"] = "";
                    newRow["Depo"] = DepoKodlari[1];
                    newRow["Kod5"] = VardiyaKodlari[1];
                    newRow["IslemTur"] = 0;     //Giris
                    newRow["KynkEvrakTip"] = 58;
                    newRow["IrsFat"] = 0;       //İrsaliye Kullanilacak
                    newRow["IslemTip"] = 4;
                    UpdateDst(newRow["MalKodu"].ToString(), newRow["Depo"].ToString(), (decimal)newRow["Miktar"] * -1);

                    dr = row;
                    SqlCommandBuilder builder = new SqlCommandBuilder(adapter);
                    adapter.InsertCommand = builder.GetInsertCommand();
                    SqlTransaction sqlTrans = null;
                    try
                    {
                        sqlConn.Open();
                        sqlTrans = sqlConn.BeginTransaction();
                        adapter.InsertCommand.Transaction = sqlTrans;
                        adapter.ContinueUpdateOnError = false;
                        adapter.Update(ds);
                        sqlTrans.Commit();
                        row["Transfered"] = 1;
                        Common.UpdateMaxEvrakNo(3, STISeriNo + maxSTISira.ToString("000000"));
                    }
                    catch (Exception err1)
                    {
                        if (sqlTrans != null)
                        {
                            sqlTrans.Rollback();
                        }
                        throw new Exception("STI - " + err1.Message);
                    }
                    finally
                    {
                        if (sqlTrans != null)
                        {
                            sqlTrans.Dispose();
                        }
                        if (sqlConn != null)
                        {
                            sqlConn.Close();
                        }
                    }
                    returnCode = 1;
                }
                catch (Exception exS)
                {
                    returnCode = 0;
                    throw new Exception(exS.Message);
                }
            }
            if (adapter != null)
            {
                ds.Dispose();
                adapter.Dispose();
            }
            if (sqlConn != null)
            {
                sqlConn.Dispose();
            }
            return returnCode;
        }

        /// <summary>
        /// Sayim Fisi Aktarimi
        /// </summary>
        /// <param name="tableIrsaliye"></param>
        /// <returns></returns>
        private static int SetSayimFisiData(DataTable tableIrsaliye)
        {
            // Posts stock-count lines (IslemTip 5) as one entry row each, grouped into one
            // document per date with numbers from counter 5. This writer does not call UpdateDst,
            // so depot balances stay as they are.
            int returnCode = 0;
            int SiraNo = 0;
            DataRow dr = null;
            string STIEvrakNo = "";
            string STISeriNo = "";
            int maxSTISira = 0;

            DataSet ds = new DataSet();
            SqlConnection sqlConn = new SqlConnection(Common.ConnectionString());
            SqlDataAdapter adapter = new SqlDataAdapter("select top 1 * from " + Common.getTableName("FINSAT", Common.SolarDBName(), "STI") + " WHERE IslemTur=0 AND IslemTip = 18 And IrsFat=-1 And KynkEvrakTip = 95 ", sqlConn);
            adapter.Fill(ds);
            if (ds.Tables[0].Rows.Count == 0)
                throw new System.ApplicationException(Common.getTableName("FINSAT", Common.SolarDBName(), "STI") + " tablosunda hiç kayıt yok. Aktarımın tamamlanabilmesi için bu tabloda en az bir kayıt bulunmalıdır.");

            string Chk = "";
            Common.FindMaxEvrakNo(5, out STISeriNo, out maxSTISira);

            foreach (DataRow row in tableIrsaliye.Select("", " Tarih , Vasita "))
            {
                try
                {
                    if (dr == null || row["Tarih"].ToString() != dr["Tarih"].ToString())
                    {
                        // The account is always empty for these lines, both in the header value
                        // and in what SetRowData writes to Chk.
                        Chk = "";
                        STIEvrakNo = STISeriNo + maxSTISira.ToString("000000");
                        maxSTISira++;
                        SiraNo = 0;
                    }
                    else
                    {
                        SiraNo++;
                    }

                    // Giris Hareketi
                    DataRow newRow = ds.Tables[0].Rows.Add(ds.Tables[0].Rows[0].ItemArray);
                    newRow["EvrakNo"] = STIEvrakNo;
                    newRow = SetRowData(newRow, row, Chk, SiraNo);
                    // Vasita goes to Kod1 and Aciklama to Depo; the line's description is then
                    // replaced by a fixed text.
                    newRow["Kod1"] = row["Vasita"];
                    newRow["Depo"] = row["Aciklama"];
                    newRow["Aciklama"] = "SayımFişi";

                    newRow["IslemTur"] = 0;     //Giris
                    newRow["KynkEvrakTip"] = 95;
                    newRow["IrsFat"] = -1;
                    newRow["IslemTip"] = 18;

                    dr = row;
                    SqlCommandBuilder builder = new SqlCommandBuilder(adapter);
                    adapter.InsertCommand = builder.GetInsertCommand();
                    SqlTransaction sqlTrans = null;
                    try
                    {
                        sqlConn.Open();
                        sqlTrans = sqlConn.BeginTransaction();
                        adapter.InsertCommand.Transaction = sqlTrans;
                        adapter.ContinueUpdateOnError = false;
                        adapter.Update(ds);
                        sqlTrans.Commit();
                        row["Transfered"] = 1;
                        Common.UpdateMaxEvrakNo(5, STISeriNo + maxSTISira.ToString("000000"));
                    }
                    catch (Exception err1)
                    {
                        if (sqlTrans != null)
                        {
                            sqlTrans.Rollback();
                        }
                        throw new Exception("STI - " + err1.Message);
                    }
                    finally
                    {
                        if (sqlTrans != null)
                        {
                            sqlTrans.Dispose();
                        }
                        if (sqlConn != null)
                        {
                            sqlConn.Close();
                        }
                    }
                    returnCode = 1;
                }
                catch (Exception exS)
                {
                    returnCode = 0;
                    throw new Exception(exS.Message);
                }
            }
            if (adapter != null)
            {
                ds.Dispose();
                adapter.Dispose();
            }
            if (sqlConn != null)
            {
                sqlConn.Dispose();
            }
            return returnCode;
        }

		/// <summary>
		/// Removes the STI sales lines whose KaynakSiparisNo, Tarih and Chk match, then the FTD
		/// rows of that number, date and account, as two separate statements. On failure the error
		/// is logged and a new exception carrying the last SQL text as its message is thrown.
		/// </summary>
		private static void DeleteSTI(string EvrakNo, int Tarih, string Chk)
		{
			string strSQL = "";
			try
			{
                strSQL = " DELETE FROM\t" + Common.getTableName("FINSAT", Common.SolarDBName(), "STI") + " WHERE IslemTur = 1 AND IslemTip = 1 AND KaynakSiparisNo=" + Common.ToSqlString(EvrakNo) + " AND Tarih = " + Tarih + " AND Chk=" + Common.ToSqlString(Chk) + " ";
				SqlCommand cmd = new SqlCommand(strSQL);
				DBUtil.ExecuteQuery(cmd, System.Data.CommandType.Text, Common.ConnectionString());

                strSQL = " DELETE FROM\t" + Common.getTableName("FINSAT", Common.SolarDBName(), "FTD") + " WHERE IslemTip = 2\t AND BA=0 AND EvrakNo=" + Common.ToSqlString(EvrakNo) + " AND Tarih = " + Tarih + " AND HesapKodu=" + Common.ToSqlString(Chk);
				cmd = new SqlCommand(strSQL);
				DBUtil.ExecuteQuery(cmd, System.Data.CommandType.Text, Common.ConnectionString());
			}		
			catch (Exception err)
			{
				ErrorManager.InsertErrorLog(Module, "DeleteSTI", err.Message.ToString());
				throw new Exception(strSQL);
			}
        }

        /// <summary>
        /// Copies codes, unit and factor from the first STI entry row matching these filters for
        /// the product and lot, and recomputes Miktar as Miktar2 times that factor: Miktar2 4 with
        /// Katsayi 1.5 gives 6. When nothing matches, newRow is returned unchanged.
        /// </summary>
        private static DataRow SetUretimData(DataRow newRow, DataRow sourceRow)
        {
            string uretimSQL = " Select  Kod2, Kod3, Kod4, Kod5, Katsayi, Birim ";
            uretimSQL += " From " + Common.getTableName("FINSAT", Common.SolarDBName(), "STI");
            uretimSQL += " Where IslemTur = 0 AND KynkEvrakTip = 58 AND IslemTip = 4 AND Depo='00' ";
            uretimSQL += "   AND MalKodu = " + Common.ToSqlString(sourceRow["MalKodu"].ToString());
            // A NULL SeriNo counts as lot 0 in this comparison.
            uretimSQL += "   AND ISNULL(SeriNo,0) = " + Common.ToSqlString(sourceRow["PartiNo"].ToString());
            SqlCommand cmd = new SqlCommand(uretimSQL);
            DataTable dTable = DBUtil.GetDataTable(cmd, "STI", Common.ConnectionString());
            if (dTable.Rows.Count > 0)
            {
                newRow["Kod2"] = dTable.Rows[0]["Kod2"];
                newRow["Kod3"] = dTable.Rows[0]["Kod3"];
                newRow["Kod4"] = dTable.Rows[0]["Kod4"];
                newRow["Kod5"] = dTable.Rows[0]["Kod5"];
                newRow["Katsayi"] = dTable.Rows[0]["Katsayi"];
                newRow["Birim"] = dTable.Rows[0]["Birim"];
                newRow["Miktar"] = double.Parse(newRow["Miktar2"].ToString()) * double.Parse(newRow["Katsayi"].ToString());
            }
            return newRow;
        }

        /// <summary>
        /// Fills a sales STI row in two layers: first from the grouped terminal row, then, when an
        /// order line was found, from the first order row, which overrides Chk, Miktar2, Aciklama
        /// and other values set earlier. Without an order line, neutral defaults fill the
        /// order-related columns.
        /// </summary>
        private static DataRow SetIrsaliyeRowData(DataRow newRow, DataRow sourceRow, string ChkFatura, int SiraNo, DataTable tblSip)
        {
            newRow["IslemTur"] = 1;     //Cikis
            newRow["Tarih"] = sourceRow["Tarih"];
            newRow["Chk"] = ChkFatura;
            newRow["KynkEvrakTip"] = 0; // 0-Diger
            newRow["SiraNo"] = SiraNo;
            newRow["Vasita"] = sourceRow["Vasita"];
            newRow["SeriNo"] = sourceRow["PartiNo"];
            newRow["IrsFat"] = 0;       //İrsaliye Kullanilacak
            newRow["IslemTip"] = 1;    //Satis

            newRow["MalKodu"] = sourceRow["MalKodu"];
            newRow["Miktar"] = sourceRow["SevkMiktar"];
            // Miktar2 keeps SatirSayi, the number of merged scans, only when no order row exists;
            // otherwise the order's Miktar2 replaces it below.
            newRow["Miktar2"] = sourceRow["SatirSayi"];
            newRow["Tutar"] = 0;
            newRow["Fiyat"] = 0;
            newRow["BirimMiktar"] = sourceRow["SevkMiktar2"];
            newRow["SevkTarih"] = sourceRow["Tarih"];
            newRow["VadeTarih"] = sourceRow["Tarih"];
            newRow["EvrakTarih"] = sourceRow["Tarih"];
            newRow["Aciklama"] = sourceRow["Aciklama"];
            newRow["ErekIFEvrakNo"] = "";
            newRow["ErekIFKEvrakTip"] = -1;
            newRow["ErekIFMiktar"] = 0;
            newRow["ErekIIFEvrakNo"] = "";
            newRow["ErekIIFKEvrakTip"] = -1;
            newRow["ErekIIFMiktar"] = 0;

            if (tblSip.Rows.Count > 0)
            {
                newRow["Chk"] = tblSip.Rows[0]["Chk"];
                newRow["SiparisSiraNo"] = int.Parse(tblSip.Rows[0]["SiraNo"].ToString());
                newRow["KaynakSiparisTarih"] = int.Parse(tblSip.Rows[0]["Tarih"].ToString());
                newRow["Kod1"] = tblSip.Rows[0]["Kod1"];
                newRow["Kod2"] = tblSip.Rows[0]["Kod2"];
                newRow["Kod3"] = tblSip.Rows[0]["Kod3"];
                newRow["Kod4"] = tblSip.Rows[0]["Kod4"];
                newRow["Kod5"] = tblSip.Rows[0]["Kod5"];
                newRow["Kod6"] = tblSip.Rows[0]["Kod6"];

                newRow["Kod7"] = tblSip.Rows[0]["Kod7"];
                newRow["Kod8"] = tblSip.Rows[0]["Kod8"];
                newRow["Kod9"] = tblSip.Rows[0]["Kod9"];
                newRow["Kod10"] = tblSip.Rows[0]["Kod10"];

                newRow["Depo"] = tblSip.Rows[0]["Depo"];
                newRow["Fiyat"] = tblSip.Rows[0]["Fiyat"];
                // Amounts are recomputed from the shipped quantity, not copied: Miktar 5 at Fiyat
                // 12.4 gives Tutar 62. DovizTutar is computed the same way from DvzBirimFiyat.
                newRow["Tutar"] = double.Parse(newRow["Miktar"].ToString()) * double.Parse(newRow["Fiyat"].ToString());
                newRow["Birim"] = tblSip.Rows[0]["Birim"];
                newRow["BirimFiyat"] = tblSip.Rows[0]["BirimFiyat"];
                newRow["IskontoOran"] = tblSip.Rows[0]["IskontoOran"];
                newRow["Iskonto"] = tblSip.Rows[0]["Iskonto"];
                newRow["ToplamIskonto"] = tblSip.Rows[0]["ToplamIskonto"];
                newRow["Katsayi"] = tblSip.Rows[0]["Katsayi"];
                newRow["DovizCinsi"] = tblSip.Rows[0]["DovizCinsi"];
                newRow["DovizKuru"] = tblSip.Rows[0]["DovizKuru"];
                newRow["DvzBirimFiyat"] = tblSip.Rows[0]["DvzBirimFiyat"];
                newRow["DovizTutar"] = double.Parse(newRow["Miktar"].ToString()) * double.Parse(newRow["DvzBirimFiyat"].ToString());
                newRow["DvzTL"] = tblSip.Rows[0]["DvzTL"];
                newRow["TeslimChk"] = tblSip.Rows[0]["TeslimChk"];
                newRow["Miktar2"] = tblSip.Rows[0]["Miktar2"];
                newRow["KDV"] = tblSip.Rows[0]["KDV"];
                newRow["KDVOran"] = tblSip.Rows[0]["KDVOran"];
                newRow["KDVDahilHaric"] = tblSip.Rows[0]["KDVDahilHaric"];
                newRow["Aciklama"] = tblSip.Rows[0]["Aciklama"];
                newRow["IskontoOran1"] = tblSip.Rows[0]["IskontoOran1"];
                newRow["IskOran1Net"] = tblSip.Rows[0]["IskOran1Net"];
                newRow["IskontoOran2"] = tblSip.Rows[0]["IskontoOran2"];
                newRow["IskOran2Net"] = tblSip.Rows[0]["IskOran2Net"];
                newRow["IskontoOran3"] = tblSip.Rows[0]["IskontoOran3"];
                newRow["IskOran3Net"] = tblSip.Rows[0]["IskOran3Net"];
                newRow["IskontoOran4"] = tblSip.Rows[0]["IskontoOran4"];
                newRow["IskOran4Net"] = tblSip.Rows[0]["IskOran4Net"];
                newRow["IskontoOran5"] = tblSip.Rows[0]["IskontoOran5"];
                newRow["IskOran5Net"] = tblSip.Rows[0]["IskOran5Net"];
                newRow["KlmTutarIskNet"] = tblSip.Rows[0]["KlmTutarIskNet"];
                newRow["FytListeNo"] = tblSip.Rows[0]["FytListeNo"];
                newRow["TesTemMalKod"] = tblSip.Rows[0]["TesTemMalKod"];
                newRow["BarkodNo"] = tblSip.Rows[0]["BarkodNo"];
                newRow["Katsayi"] = tblSip.Rows[0]["Katsayi"];
                newRow["Operator"] = tblSip.Rows[0]["Operator"];
                newRow["ValorGun"] = tblSip.Rows[0]["ValorGun"];
                // The source column is MasrafMerkez; the STI column is MasrafMerkezi.
                newRow["MasrafMerkezi"] = tblSip.Rows[0]["MasrafMerkez"];
            }
            else
            {
                // Defaults for lines with no matching order: no order link, empty codes and depot,
                // zero prices and amounts, Katsayi 1 and DvzTL 1.
                newRow["SiparisSiraNo"] = 0;
                newRow["KaynakSiparisTarih"] = 0;
                newRow["Kod1"] = "";
                newRow["Kod2"] = "";
                newRow["Kod3"] = "";
                newRow["Kod4"] = "";
                newRow["Kod5"] = "";
                newRow["Kod6"] = "";
                newRow["Kod7"] = "";
                newRow["Depo"] = "";
                newRow["Fiyat"] = 0;
                newRow["Tutar"] = 0;
                newRow["Birim"] = "";
                newRow["BirimFiyat"] = 0;
                newRow["IskontoOran"] = 0;
                newRow["Iskonto"] = 0;
                newRow["ToplamIskonto"] = 0;
                newRow["Katsayi"] = 1;
                newRow["DovizCinsi"] = "";
                newRow["DovizKuru"] = 0;
                newRow["DvzBirimFiyat"] = 0;
                newRow["DovizTutar"] = 0;
                newRow["DvzTL"] = 1;
                newRow["TeslimChk"] = "";
                newRow["KDVOran"] = "0";
                newRow["MasrafMerkezi"] = "";
            }

            // Set last so they hold in both branches: KaynakSiparisNo links the line to the
            // terminal's order number, and Operator 1 replaces the order's value copied above.
            newRow["KaynakSiparisNo"] = sourceRow["EvrakNo"].ToString();
            newRow["Operator"] = 1;
            newRow["Kaydeden"] = "Nokta";
            return newRow;
        }

        /// <summary>
        /// Fills the columns shared by the non-sales writers from a grouped terminal row, with
        /// neutral defaults for order links and codes; callers then override Depo, IslemTur,
        /// IslemTip and others. Each call runs three single-value lookups: the account's currency
        /// and the product's Birim1 and KDVOran.
        /// </summary>
        private static DataRow SetRowData(DataRow newRow, DataRow sourceRow, string ChkFatura, int SiraNo)
        {
            newRow["Tarih"] = sourceRow["Tarih"];
            newRow["Chk"] = ChkFatura;
            newRow["SiraNo"] = SiraNo;
            newRow["Vasita"] = sourceRow["Vasita"];
            newRow["SeriNo"] = sourceRow["PartiNo"];

            newRow["MalKodu"] = sourceRow["MalKodu"];
            newRow["Miktar"] = sourceRow["SevkMiktar"];
            newRow["Miktar2"] = sourceRow["SevkMiktar2"];
            newRow["Tutar"] = 0;
            newRow["Fiyat"] = 0;
            newRow["DovizCinsi"] = ChkDovizCinsiBul(Common.SolarDBName(), sourceRow["Chk"].ToString());
            newRow["Birim"] = FindStkBirim(Common.SolarDBName(), sourceRow["MalKodu"].ToString());
            newRow["BirimMiktar"] = sourceRow["SevkMiktar2"];
            newRow["KDVOran"] = FindStkKdvOran(Common.SolarDBName(), sourceRow["MalKodu"].ToString());
            newRow["SevkTarih"] = sourceRow["Tarih"];
            newRow["VadeTarih"] = sourceRow["Tarih"];
            newRow["EvrakTarih"] = sourceRow["Tarih"];
            newRow["Aciklama"] = sourceRow["Aciklama"];
            newRow["TeslimChk"] = sourceRow["Chk"];
            newRow["ErekIFEvrakNo"] = "";
            newRow["ErekIFKEvrakTip"] = -1;
            newRow["ErekIFMiktar"] = 0;
            newRow["ErekIIFEvrakNo"] = "";
            newRow["ErekIIFKEvrakTip"] = -1;
            newRow["ErekIIFMiktar"] = 0;

            // Default depot; each of the four calling writers replaces it with a depot taken from
            // the terminal row.
            newRow["Depo"] = "01";
            newRow["SiparisSiraNo"] = 0;
            newRow["KaynakSiparisTarih"] = 0;
            newRow["Kod1"] = "";
            newRow["Kod2"] = "";
            newRow["Kod3"] = "";
            newRow["Kod4"] = "";
            newRow["TeslimChk"] = sourceRow["Chk"];
            newRow["DvzTL"] = 1;
            newRow["BarkodNo"] = sourceRow["BarkodNo"];
            newRow["KaynakSiparisNo"] = "";
            return newRow;
        }
        #endregion

        #region Siparis_Bilgileri
        /// <summary>
		/// Sipariş listesi getirir
		/// </summary>
        /// <param name="TerminalNo"></param>
		/// <param name="MustUnvan"></param>
		/// <returns></returns>
        public static DataSet GetSiparisList(int TerminalNo, string MustUnvan, DateTime TeslimTar, string PlasiyerKodu)
		{
			// Lists open orders (SiparisDurumu 0) with this KynkEvrakTip whose delivery account
			// title starts with MustUnvan, one row per order number and title, sorted by order
			// number. EvrakDesc joins number and title for display.
			DataSet ds = new DataSet();
			string strSQL = "";
			
			try
			{
                strSQL += " SELECT SPI.EvrakNo  , SPI.EvrakNo + ' ' + CHK.Unvan1 AS EvrakDesc ";
                strSQL += " FROM " + Common.getTableName("FINSAT", Common.SolarDBName(), "SPI") + " SPI WITH (NOLOCK)";
                strSQL += " INNER JOIN " + Common.getTableName("FINSAT", Common.SolarDBName(), "CHK") + " CHK WITH (NOLOCK) ON SPI.TeslimChk = CHK.HesapKodu ";
                strSQL += " INNER JOIN " + Common.getTableName("FINSAT", Common.SolarDBName(), "STK") + " STK WITH (NOLOCK) ON SPI.MalKodu = STK.MalKodu ";
                strSQL += " WHERE SiparisDurumu = 0 and KynkEvrakTip=62 ";
                // An empty PlasiyerKodu skips the SPI.Kod8 filter; an empty MustUnvan turns the
                // pattern into % and matches every non-NULL title.
                if(PlasiyerKodu != "") strSQL += " AND SPI.Kod8 = " + Common.ToSqlString(PlasiyerKodu);
                strSQL += " AND CHK.Unvan1 LIKE " + Common.ToSqlString( MustUnvan + "%");
                strSQL += " GROUP BY SPI.EvrakNo , CHK.Unvan1 ORDER BY SPI.EvrakNo ";

				SqlCommand sqlComm = new SqlCommand(strSQL);
				DataTable dt = DBUtil.GetDataTable(sqlComm, "IRS", Common.ConnectionString());
				
				ds.Tables.Add(dt.Copy());
				return ds;
			}
			catch (Exception err)
			{
				ErrorManager.InsertErrorLog(Module, "GetSiparisList", err.Message.ToString());
                throw (err);
			}
		}

        /// <summary>
		/// Plasiyer listesi getirir
		/// </summary>
		/// <returns></returns>
        public static DataSet GetPlasiyerList()
        {
            // Reads code/description pairs of KTK rows with Tip 116, renamed PlasiyerKodu and
            // Plasiyer; failures are logged under the GetSiparisList label.
            DataSet ds = new DataSet();
            string strSQL = "";

            try
            {
                strSQL = "SELECT Kod PlasiyerKodu, Aciklama Plasiyer ";
                strSQL+= " FROM " + Common.getTableName("FINSAT", Common.SolarDBName(), "KTK") + " AS KTK ";
                strSQL += " WHERE KTK.Tip = 116 ";

                SqlCommand sqlComm = new SqlCommand(strSQL);
                DataTable dt = DBUtil.GetDataTable(sqlComm, "Press", Common.ConnectionString());

                ds.Tables.Add(dt.Copy());
                return ds;
            }
            catch (Exception err)
            {
                ErrorManager.InsertErrorLog(Module, "GetSiparisList", err.Message.ToString());
                throw (err);
            }
        }

        /// <summary>
        /// Depo listesi getirir
        /// </summary>
        /// <returns></returns>
        public static DataSet GetDepoList()
        {
            // Returns every depot code and name from DEP in a table named Depo.
            DataSet ds = new DataSet();
            string strSQL = "";

            try
            {
                strSQL = "SELECT Depo DepoKodu, DepoAdi ";
                strSQL += " FROM " + Common.getTableName("FINSAT", Common.SolarDBName(), "DEP") + " AS DEP ";

                SqlCommand sqlComm = new SqlCommand(strSQL);
                DataTable dt = DBUtil.GetDataTable(sqlComm, "Depo", Common.ConnectionString());

                ds.Tables.Add(dt.Copy());
                return ds;
            }
            catch (Exception err)
            {
                ErrorManager.InsertErrorLog(Module, "GetDepoList", err.Message.ToString());
                throw (err);
            }
        }

        /// <summary>
        /// Sipariş bilgilerini getirir
        /// </summary>
        /// <param name="SiparisNo"></param>
        /// <returns></returns>
        public static DataSet GetSiparisSet(string SiparisNo)
        {
            // Builds everything a terminal needs for one open order as five tables in fixed order:
            // order header (Chk, EvrakNo), order lines, the delivery account, the order's products
            // with stock and open quantities, and their barcodes. Callers address them by index.
            DataSet ds = new DataSet();
            string strSQL = "";
            strSQL = "Select TeslimChk Chk , EvrakNo ";
            strSQL += " FROM " + Common.getTableName("FINSAT", Common.SolarDBName(), "SPI") + " IRS WITH (NOLOCK)";
            strSQL += " WHERE SiparisDurumu = 0 and KynkEvrakTip = 62 AND EvrakNo = " + Common.ToSqlString(SiparisNo);
            try
            {
                SqlCommand sqlComm = new SqlCommand(strSQL);
                DataTable dtSIP = DBUtil.GetDataTable(sqlComm, "IRS", Common.ConnectionString());

                ds.Tables.Add(dtSIP.Copy());
                // The header's first row supplies the account; when no open order has this number,
                // Rows[0] throws, and the error is logged and rethrown.
                ds.Tables.Add(GetSipDetayList(SiparisNo, dtSIP.Rows[0]["Chk"].ToString()).Copy());

                ds.Tables.Add(GetCHKSet("", dtSIP.Rows[0]["Chk"].ToString()).Copy());
                ds.Tables.Add(GetSTKSet("", SiparisNo).Copy());
                ds.Tables.Add(GetBKDSet("", SiparisNo).Copy());
                return ds;

            }
            catch (Exception err)
            {
                ErrorManager.InsertErrorLog(Module, "GetSiparisSet", err.Message.ToString());
                throw (err);
            }
        }

        /// <summary>
        /// Siparis Musteri Kodunu verir
        /// </summary>
        /// <param name="SiparisNo"></param>
        /// <returns></returns>
        public static DataSet GetSiparisChk(string SiparisNo)
        {
            // Returns Chk (not TeslimChk as in GetSiparisSet) and EvrakNo for each open line of
            // the order; there is no try/catch, so errors reach the caller unlogged.
            DataSet ds = new DataSet();
            string strSQL = "";
            strSQL = "Select Chk , EvrakNo ";
            strSQL += " FROM " + Common.getTableName("FINSAT", Common.SolarDBName(), "SPI") + " SPI WITH (NOLOCK)";
            strSQL += " WHERE SiparisDurumu = 0 AND EvrakNo = " + Common.ToSqlString(SiparisNo);
            SqlCommand sqlComm = new SqlCommand(strSQL);
            DataTable dt = DBUtil.GetDataTable(sqlComm, "IRS", Common.ConnectionString());
            
            ds.Tables.Add(dt.Copy());
            return ds;
        }

        public static DataSet GetSiparisInfo(bool EditMode, string MalKodu, string SiparisNo, string Chk)
        {
            // Returns open order lines for one product with their remaining quantity Miktar -
            // TeslimMiktar.
            DataSet ds = new DataSet();
            string strSQL = "";
            strSQL = " Select EvrakNo , Miktar-TeslimMiktar AS AcikSiparis ";
            strSQL += " FROM " + Common.getTableName("FINSAT", Common.SolarDBName(), "SPI") + " SPI WITH (NOLOCK)";
            strSQL += " WHERE 1=1  AND SiparisDurumu = 0 ";
            strSQL += " AND MalKodu = " + Common.ToSqlString(MalKodu);

            // In edit mode with an order number, the lines of that order are returned even when
            // fully delivered; otherwise only lines with a positive remainder for the given
            // account. Example: Miktar 10, TeslimMiktar 10 is listed only in edit mode.
            if (EditMode && SiparisNo.Length > 0)
            {
                strSQL += " AND EvrakNo = " + Common.ToSqlString(SiparisNo);
            }
            else
            {
                strSQL += " AND Miktar-TeslimMiktar>0 ";
                strSQL += " AND CHK = " + Common.ToSqlString(Chk);
            }

            SqlCommand sqlComm = new SqlCommand(strSQL);
            DataTable dt = DBUtil.GetDataTable(sqlComm, "IRS", Common.ConnectionString());

            ds.Tables.Add(dt.Copy());
            return ds;
        }
        #endregion

        #region STK_Bilgileri
        public static DataSet GetSTKInfobyBarcode(string BarcodeNo)
        {
            // Resolves a barcode to product code, unit, factor and name; an unknown barcode yields
            // an empty table.
            DataSet ds = new DataSet();
            string strSQL = "";
            strSQL = " Select BKD.MalKodu, BKD.Birimi, BKD.Katsayi, STK.MalAdi ";
            strSQL += " FROM " + Common.getTableName("FINSAT", Common.SolarDBName(), "BKD") + " BKD WITH (NOLOCK)";
            strSQL += " INNER JOIN  " + Common.getTableName("FINSAT", Common.SolarDBName(), "STK") + " STK WITH (NOLOCK) ON BKD.MalKodu = STK.MalKodu ";
            strSQL += " WHERE BKD.BarkodeNo = " + Common.ToSqlString(BarcodeNo);
            SqlCommand sqlComm = new SqlCommand(strSQL);
            DataTable dt = DBUtil.GetDataTable(sqlComm, "IRS", Common.ConnectionString());
            ds.Tables.Add(dt.Copy());
            return ds;
        }
        public static DataSet GetSTKPartiInfobyBarcode(string BarcodeNo, string PartiNo)
        {
            // Defaults Depo to 00 and Kalite to 1.
            return GetSTKPartiInfobyBarcode(BarcodeNo, PartiNo, "00", "1");
        }
        public static DataSet GetSTKPartiInfobyBarcode(string BarcodeNo, string PartiNo, string Depo, string Kalite)
        {
            DataSet ds = new DataSet();
            string strSQL = "";
            // The balance adds entry movements (IslemTur 0) and subtracts all others: 10 in and 3
            // out give 7. The depot and lot filters sit in the ON clause, so a barcode whose
            // product has no matching movement still returns one row with BirimMiktar 0.
            strSQL = " Select BKD.MalKodu, BKD.Birimi, BKD.Katsayi, STK.MalAdi, ISNULL(SUM(CASE WHEN STI.IslemTur=0 THEN STI.BirimMiktar ELSE STI.BirimMiktar * -1.00 END),0) AS BirimMiktar ";
            strSQL += " FROM " + Common.getTableName("FINSAT", Common.SolarDBName(), "BKD") + " BKD WITH (NOLOCK)";
            strSQL += " INNER JOIN  " + Common.getTableName("FINSAT", Common.SolarDBName(), "STK") + " STK WITH (NOLOCK) ON BKD.MalKodu = STK.MalKodu ";
            strSQL += " LEFT OUTER JOIN " + Common.getTableName("FINSAT", Common.SolarDBName(), "STI") + " STI WITH (NOLOCK) ON  ";
            strSQL += " STI.Irsfat<>2 ";
            // An empty Depo omits the depot condition and sums movements of all depots.
            if (Depo.Trim() != "")
            {
                strSQL += " AND STI.Depo=" + Common.ToSqlString(Depo) + " ";
            }
            strSQL += " AND STI.MalKodu = STK.MalKodu ";
            strSQL += " AND ISNULL(STI.SeriNo,0) = " + Common.ToSqlString(PartiNo);
            strSQL += " WHERE BKD.BarkodeNo = " + Common.ToSqlString(BarcodeNo);
            strSQL += " GROUP BY BKD.MalKodu, BKD.Birimi, BKD.Katsayi, STK.MalAdi ";
            SqlCommand sqlComm = new SqlCommand(strSQL);
            DataTable dt = DBUtil.GetDataTable(sqlComm, "IRS", Common.ConnectionString());
            ds.Tables.Add(dt.Copy());
            return ds;
        }

		/// <summary>
		/// İrsaliye tablosundan detay kayıtları getirir
		/// </summary>
		/// <param name="EvrakNo"></param>
		/// <returns></returns>
		public static DataSet GetIrsaliyeDetay(int TerminalNo, int IslemTip, string EvrakNo, string MalKodu, string PartiNo)
		{
			// Returns terminal rows for one document, product and lot whatever their Transfered
			// flag, unlike the pending lists above.
			string strSQL = "";
			try
			{
				strSQL = "SELECT * FROM Nokta_Irsaliye_Terminal ";
				strSQL += " WHERE TerminalNo = " + TerminalNo.ToString() + " AND IslemTip = " + IslemTip.ToString() + " AND EvrakNo =" + Common.ToSqlString(EvrakNo) 
                    + " AND MalKodu=" + Common.ToSqlString(MalKodu) + " AND PartiNo = "  + Common.ToSqlString(PartiNo) + "; ";
				
				SqlCommand sqlComm = new SqlCommand(strSQL);
				DataTable dt = DBUtil.GetDataTable(sqlComm, "IRS", Common.ConnectionString());
				
				DataSet ds = new DataSet();
				ds.Tables.Add(dt.Copy());
				return ds;
			}
			catch(Exception err)
			{
				ErrorManager.InsertErrorLog(Module, "GetIrsaliyeDetay", err.Message.ToString());
				throw (err);
			}
		}

		/// <summary>
		/// İrsaliye tablosundan detay kayıt siler
		/// </summary>
		/// <returns></returns>
        public static int DeleteIrsaliyeDetay(int TerminalNo, int IslemTip, string EvrakNo, int Tarih, string Chk, string MalKodu)
		{
			string strSQL = "";
			try
			{
				// Deletes only untransferred rows for the full key; returns 1 even when nothing
				// matched and 0 on any exception, which is not logged.
				strSQL = " DELETE FROM Nokta_Irsaliye_Terminal ";
                strSQL += " WHERE Transfered= 0 AND TerminalNo = " + TerminalNo.ToString() + " AND EvrakNo =" + Common.ToSqlString(EvrakNo) + " AND Tarih=" + Tarih.ToString() + " AND Chk=" + Common.ToSqlString(Chk) + " AND MalKodu=" + Common.ToSqlString(MalKodu) + " AND IslemTip = " + IslemTip.ToString() + "; ";

				DBUtil.GetScalar(strSQL);

			return 1;
			}
			catch(Exception)
			{
				return 0;
			}
        }

        /// <summary>
		/// İrsaliye tablosundan detay kayıt siler
		/// </summary>
		/// <returns></returns>
        public static int DeleteIrsaliyeDetay(int LID)
        {
            string strSQL = "";
            try
            {
                // Deletes the row by LID whatever its Transfered flag; returns 1 on success and 0
                // on any exception.
                strSQL = " DELETE FROM Nokta_Irsaliye_Terminal ";
                strSQL += " WHERE LID = " + LID.ToString();


                DBUtil.GetScalar(strSQL);

                return 1;
            }
            catch (Exception)
            {
                return 0;
            }
        }

		/// <summary>
        /// İrsaliye tablosuna kayıt girer / Günceller
		/// </summary>
		public static int SaveIrsaliyeDetay(int TerminalNo, int LID, int IslemTip, string EvrakNo, string BarkodNo, int Tarih
            ,string Chk, string MalKodu, decimal SevkMiktar, decimal SevkMiktar2, string Aciklama, string Vasita, string PartiNo, bool Transfered)
		{
			// Updates the row when LID is non-zero, otherwise inserts one; either way the batch
			// ends with a SELECT whose value is returned, so the caller receives the row's LID.
			// After logging any failure it returns 0.
			string strSQL = "";
			try
			{
				if(LID != 0)
				{
					strSQL = "UPDATE Nokta_Irsaliye_Terminal SET ";
                    strSQL += " EvrakNo= " + Common.ToSqlString(EvrakNo) + " ,";
                    strSQL += " BarkodNo= " + Common.ToSqlString(BarkodNo) + " ,";
                    strSQL += " Tarih= " + Tarih.ToString() + " ,";
                    strSQL += " Chk= " + Common.ToSqlString(Chk) + " ,";
                    strSQL += " MalKodu= " + Common.ToSqlString(MalKodu) + " ,";
					// decimal.ToString follows the current culture, so a comma separator is turned
					// into a dot for the SQL literal: 12,5 becomes 12.5.
					strSQL += " SevkMiktar = " + SevkMiktar.ToString().Replace(",",".") + " ,";
					strSQL += " SevkMiktar2 = " + SevkMiktar2.ToString().Replace(",",".") + " ,";
                    strSQL += " Aciklama= " + Common.ToSqlString(Aciklama) + " , ";
                    strSQL += " Vasita = " + Common.ToSqlString(Vasita) + " , ";
                    strSQL += " PartiNo= " + Common.ToSqlString(PartiNo) + " , ";
                    // Transfered is written only on update; the INSERT column list leaves it out,
                    // as it does LID.
                    strSQL += " Transfered= " + (Transfered ? "1" : "0") + " , ";
					strSQL += " TerminalNo= " + TerminalNo.ToString() + " ";
					strSQL += " WHERE LID = " + LID.ToString() + ";";
					strSQL += " SELECT " + LID.ToString() + " ; ";
				}
				else
				{
                    strSQL = "INSERT INTO Nokta_Irsaliye_Terminal ";
                    strSQL += " (IslemTip, EvrakNo, BarkodNo, Tarih, Chk, MalKodu, SevkMiktar, SevkMiktar2, Aciklama , Vasita , PartiNo , TerminalNo)";
                    strSQL += " VALUES (";
                    strSQL += " " + IslemTip.ToString() + " ,";
					strSQL += " " + Common.ToSqlString(EvrakNo) + " ,";
                    strSQL += " " + Common.ToSqlString(BarkodNo) + " ,";
                    strSQL += " " + Tarih.ToString() + " ,";
                    strSQL += " " + Common.ToSqlString(Chk) + " ,";
                    strSQL += " " + Common.ToSqlString(MalKodu) + " ,";
                    strSQL += " " + SevkMiktar.ToString().Replace(",", ".") + " ,";
					strSQL += " " + SevkMiktar2.ToString().Replace(",", ".") + " ,";
                    strSQL += " " + Common.ToSqlString(Aciklama) + " ,";
                    strSQL += " " + Common.ToSqlString(Vasita) + " ,";
                    strSQL += " " + Common.ToSqlString(PartiNo) + " ,";
                    strSQL += " " + TerminalNo.ToString() + " ";

                    strSQL += " ) ; ";

					// @@IDENTITY gives the last identity value generated on the session; int.Parse
					// reads it from its text, for example 57.
					strSQL += " SELECT @@IDENTITY ;";
				}

				return int.Parse(DBUtil.GetScalar(strSQL).ToString());
			}
			catch (Exception err)
			{
				ErrorManager.InsertErrorLog(Module, "SaveIrsaliyeDetay", err.Message.ToString());
				return 0;
			}
		}
        #endregion

        #region Gets DataSet
        /// <summary>
        /// Maps a table name to its query; names other than STK, CHK and BKD return null. Criteria
        /// is appended as raw SQL after each query's conditions, so it has to start with AND or
        /// another continuation of the WHERE clause.
        /// </summary>
        public static DataSet GetTableSet(string TableName, string Criteria)
        {
            DataSet returnDataSet = null;

            switch (TableName)
            {
                case "STK": returnDataSet = GetSTKSet(Criteria); break;
                case "CHK": returnDataSet = GetCHKSet(Criteria); break;
                case "BKD": returnDataSet = GetBKDSet(Criteria); break;
            }
            return returnDataSet;
        }

        /// <summary>
        /// Satış Siparişi Detaylarını Verir
        /// </summary>
        /// <param name="Criteria"></param>
        /// <returns></returns>
        private static DataTable GetSTKSet(string Criteria, string SiparisNo)
        {
            // Lists products on open orders that have a barcode, one row per product and lot, with
            // stock on hand, open order quantity, and quantities already scanned on terminals but
            // not yet transferred. MalAdi is cut to 50 characters.
            string strSQL = "";
            // StokMiktar sums STI BirimMiktar with entries positive and other movements negative;
            // the LEFT JOIN keeps products with no movement, whose NULL lot and amounts count as
            // lot 0 and 0.
            strSQL += "  SELECT STK.MalKodu, LEFT(STK.Kod3 +'-'+ STK.MalAdi,50) MalAdi , ISNULL(STI.SeriNo,0) PartiNo ,0 Boy ,0 En,/*ISNULL(STI.Kod3,'0') Boy, ISNULL(STI.Kod4,'0') En,*/ SUM(CASE WHEN ISNULL(STI.IslemTur,0)=0 THEN ISNULL(STI.BirimMiktar,0) ELSE ISNULL(STI.BirimMiktar,0) * -1.00 END) AS StokMiktar ";
            // AcikSiparis subtracts Kod13 from BirimMiktar; UpdateSiparisTeslimMiktar adds each
            // shipped unit quantity to Kod13, so this value shrinks as sales lines are posted.
            strSQL += "\t\t\t\t, ISNULL((Select SUM(BirimMiktar-Kod13) AS AcikSiparis ";
            strSQL += "\t\t\t\t\t\t\t\t\tFROM " + Common.getTableName("FINSAT", Common.SolarDBName(), "SPI") + " S WITH (NOLOCK)";
            strSQL += "\t\t\t\t\t\t\t\t\tWHERE 1=1  AND S.SiparisDurumu = 0 ";
            strSQL += "\t\t\t\t\t\t\t\t\t\t\t\t\t\tAND S.MalKodu = STK.MalKodu ";
            strSQL += "\t\t\t\t\t\t\t\t\t\t\t\t\t\tAND S.EvrakNo = " + Common.ToSqlString(SiparisNo);
            strSQL += "\t\t\t\t\t\t\t\t),0)  AS AcikSiparis, ";
            // Sevkiyatta and Sevkiyatta2 sum pending IslemTip 1 terminal rows for this order and
            // product; a terminal row with an empty PartiNo counts toward every lot of the
            // product.
            strSQL += "\t\t\t\t ISNULL((Select SUM(SevkMiktar) AS TeslimdeOlan ";
            strSQL += "\t\t\t\t\t\t\t\t\tFROM Nokta_Irsaliye_Terminal I WITH (NOLOCK)";
            strSQL += "\t\t\t\t\t\t\t\t\tWHERE 1=1 AND I.IslemTip = 1 AND I.Transfered = 0"; // SATIS SIPARIS
            strSQL += "\t\t\t\t\t\t\t\t\t\t\t\t\t\tAND I.MalKodu = STK.MalKodu ";
            strSQL += "\t\t\t\t\t\t\t\t\t\t\t\t\t\tAND (I.PartiNo = '' OR I.PartiNo = ISNULL(STI.SeriNo,0)) ";
            strSQL += "\t\t\t\t\t\t\t\t\t\t\t\t\t\tAND I.EvrakNo = " + Common.ToSqlString(SiparisNo);
            strSQL += "\t\t\t\t\t\t\t\t),0) AS Sevkiyatta, ";
            strSQL += "\t\t\t\t ISNULL((Select SUM(SevkMiktar2) AS TeslimdeOlan ";
            strSQL += "\t\t\t\t\t\t\t\t\tFROM Nokta_Irsaliye_Terminal I WITH (NOLOCK)";
            strSQL += "\t\t\t\t\t\t\t\t\tWHERE 1=1 AND I.IslemTip = 1 AND I.Transfered = 0"; // SATIS SIPARIS
            strSQL += "\t\t\t\t\t\t\t\t\t\t\t\t\t\tAND I.MalKodu = STK.MalKodu ";
            strSQL += "\t\t\t\t\t\t\t\t\t\t\t\t\t\tAND (I.PartiNo = '' OR I.PartiNo = ISNULL(STI.SeriNo,0)) ";
            strSQL += "\t\t\t\t\t\t\t\t\t\t\t\t\t\tAND I.EvrakNo = " + Common.ToSqlString(SiparisNo);
            strSQL += "\t\t\t\t\t\t\t\t),0) AS Sevkiyatta2 ";
            strSQL += "  FROM " + Common.getTableName("FINSAT", Common.SolarDBName(), "STK") + " AS STK ";
            strSQL += "  LEFT JOIN " + Common.getTableName("FINSAT", Common.SolarDBName(), "STI") + " AS STI ON STK.MalKodu = STI.MalKodu";
            strSQL += "  WHERE 1=1 ";
            strSQL += "  AND EXISTS ( ";
            strSQL += "                   SELECT 1 ";
            strSQL += "                   FROM " + Common.getTableName("FINSAT", Common.SolarDBName(), "SPI") + " AS SPI ";
            strSQL += "                   WHERE SPI.SiparisDurumu = 0 AND STK.MalKodu = SPI.MalKodu ";
            strSQL += "                     AND SPI.MalKodu IN (SELECT MalKodu FROM " + Common.getTableName("FINSAT", Common.SolarDBName(), "BKD") + " ) ";
            if (SiparisNo.Trim() != "")
            {
                strSQL += "                     AND SPI.EvrakNo = " + Common.ToSqlString(SiparisNo);
            }
            strSQL += "                   )";
            if (Criteria.Trim() != "")
            {
                // Criteria lands after the EXISTS test and before GROUP BY.
                strSQL += " " + Criteria;
            }
            strSQL += "  GROUP BY STK.MalKodu, LEFT(STK.Kod3 +'-'+ STK.MalAdi,50), ISNULL(STI.SeriNo,0)";

            SqlCommand sqlComm = new SqlCommand(strSQL);
            DataTable dt = DBUtil.GetDataTable(sqlComm, "STK", Common.ConnectionString());
            return dt;
        }

        /// <summary>
        /// Overload used by GetTableSet: with an empty order number the EXISTS test accepts any
        /// open order line.
        /// </summary>
        private static DataSet GetSTKSet(string Criteria)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add(GetSTKSet(Criteria, "").Copy());
            return ds;
        }

        /// <summary>
        /// Gets CHK Set
        /// </summary>
        /// <param name="Criteria"></param>
        /// <returns></returns>
        private static DataTable GetCHKSet(string Criteria, string HesapKodu)
        {
            // Reads account code, title, a 50-character code-title label and the three delivery
            // address lines renamed as invoice addresses; an empty HesapKodu returns all accounts.
            string strSQL = "";
            strSQL += " Select HesapKodu, Unvan1,LEFT(HesapKodu + '-'+ Unvan1 ,50) Unvan2, TeslimAdres1 FaturaAdres1,TeslimAdres2 FaturaAdres2, TeslimAdres3 FaturaAdres3 ";
            strSQL += " From " + Common.getTableName("FINSAT", Common.SolarDBName(), "CHK") + " CHK ";
            strSQL += " Where 1=1 ";
            if (HesapKodu.Trim() != "")
            {
                strSQL += " AND HesapKodu = " + Common.ToSqlString(HesapKodu);
            }
            if (Criteria.Trim() != "")
            {
                strSQL += Criteria;
            }
            SqlCommand sqlComm = new SqlCommand(strSQL);
            DataTable dt = DBUtil.GetDataTable(sqlComm, "CHK", Common.ConnectionString());
            return dt;
        }

        /// <summary>
        /// Overload used by GetTableSet: no account code filter, only Criteria.
        /// </summary>
        private static DataSet GetCHKSet(string Criteria)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add(GetCHKSet(Criteria, "").Copy());
            return ds;
        }

        /// <summary>
        /// Gets BKD Set
        /// </summary>
        /// <param name="Criteria"></param>
        /// <returns></returns>
        private static DataTable GetBKDSet(string Criteria, string SiparisNo)
        {
            // Lists barcodes of products that appear on open order lines, optionally restricted to
            // one order number.
            string strSQL = "";
            strSQL += " Select BKD.BarkodeNo, STK.MalKodu, BKD.Birimi, BKD.Katsayi  ";
            strSQL += " From " + Common.getTableName("FINSAT", Common.SolarDBName(), "BKD") + " AS BKD ";
            strSQL += " INNER JOIN " + Common.getTableName("FINSAT", Common.SolarDBName(), "STK") + " AS STK ON ";
            strSQL += "  STK.MalKodu = BKD.MalKodu  ";
            strSQL += "  WHERE STK.MalKodu IN (  ";
            strSQL += "                   SELECT MalKodu ";
            strSQL += "                   FROM " + Common.getTableName("FINSAT", Common.SolarDBName(), "SPI");
            strSQL += "                   WHERE SiparisDurumu = 0 ";
            if (SiparisNo.Trim() != "")
            {
                strSQL += "                     AND EvrakNo = " + Common.ToSqlString(SiparisNo);
            }
            strSQL += "                   )";
            if (Criteria.Trim() != "")
            {
                strSQL += " " + Criteria;
            }
            SqlCommand sqlComm = new SqlCommand(strSQL);
            DataTable dt = DBUtil.GetDataTable(sqlComm, "BKD", Common.ConnectionString());
            return dt;
        }

        /// <summary>
        /// Overload used by GetTableSet: barcodes for every product on any open order line,
        /// narrowed only by Criteria.
        /// </summary>
        private static DataSet GetBKDSet(string Criteria)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add(GetBKDSet(Criteria, "").Copy());
            return ds;
        }
        #endregion

        #region Update Satış Siparişleri
        /// <summary>
        /// Adds a shipment to an order line: TeslimMiktar grows by SevkMiktar, Kod13 by the unit
        /// quantity, and the line closes when either remainder is used up. It then lowers the
        /// product's TahminiStok and SatisSiparis and raises its CikMiktar by the same SevkMiktar.
        /// </summary>
        private static void UpdateSiparisTeslimMiktar(string SiparisEvrakNo, string MalKodu, string Boy, string En, decimal SevkMiktar, decimal BirimSevkMiktar)
		{
            string strSQL = " SELECT (Miktar - TeslimMiktar) As AcikMiktar , (BirimMiktar - Kod13 ) AcikBirimMiktar";
            strSQL += " FROM " + Common.getTableName("FINSAT", Common.SolarDBName(), "SPI");
            strSQL += " WHERE EvrakNo = " + Common.ToSqlString(SiparisEvrakNo);
            strSQL += "     AND MalKodu = " + Common.ToSqlString(MalKodu);

            decimal AcikMiktar, BirimAcikMiktar;
            SqlCommand sqlComm = new SqlCommand(strSQL);
            DataTable dt = DBUtil.GetDataTable(sqlComm, "TeslimMiktar", Common.ConnectionString());
            // With no matching order line both remainders are 0, so any non-negative shipment
            // takes the closing branch, and the UPDATE matches no rows.
            if (dt.Rows.Count == 0)
            {
                AcikMiktar = 0;
                BirimAcikMiktar = 0;
            }
            else
            {
                // The casts need the computed columns to be non-NULL decimals; a NULL would throw
                // InvalidCastException.
                AcikMiktar = (decimal) dt.Rows[0]["AcikMiktar"] ;
                BirimAcikMiktar = (decimal)dt.Rows[0]["AcikBirimMiktar"];
            }

            strSQL = " UPDATE " + Common.getTableName("FINSAT", Common.SolarDBName(), "SPI");
            strSQL += " SET TeslimMiktar = TeslimMiktar + " + SevkMiktar.ToString().Replace(",", ".");
            strSQL += " , Kod13 = Kod13 + " + BirimSevkMiktar.ToString().Replace(",", ".");
            // Example: remainder 10 and shipment 4, with unit remainder 5 and unit shipment 2,
            // keep the line open with KapatilanMiktar 6; a shipment of 10, or a unit shipment of
            // 5, sets SiparisDurumu 1.
            if (AcikMiktar <= SevkMiktar || BirimAcikMiktar<=BirimSevkMiktar)
            {
                strSQL += " ,SiparisDurumu = 1 ";
            }
            else if (AcikMiktar > SevkMiktar || BirimAcikMiktar>BirimSevkMiktar)
            {
                strSQL += " ,SiparisDurumu = 0 ";
                strSQL += " ,KapatilanMiktar =  " + (AcikMiktar - SevkMiktar).ToString().Replace(",", ".");
            }
            strSQL += " WHERE EvrakNo = " + Common.ToSqlString(SiparisEvrakNo);
            strSQL += "     AND MalKodu = " + Common.ToSqlString(MalKodu);

            // Both updates share one connection, opened before the try and closed in finally, but
            // no transaction: if the STK update fails, the SPI update stays applied.
            SqlConnection sqlConn = new SqlConnection(Common.ConnectionString());
            sqlConn.Open();
            try
            {
                sqlComm = new SqlCommand(strSQL, sqlConn);
                sqlComm.CommandType = CommandType.Text;
                sqlComm.ExecuteNonQuery();

                strSQL = " UPDATE " + Common.getTableName("FINSAT", Common.SolarDBName(), "STK");
                strSQL += " SET TahminiStok = TahminiStok - " + SevkMiktar.ToString().Replace(",", ".");
                strSQL += " , CikMiktar = CikMiktar + " + SevkMiktar.ToString().Replace(",", ".");
                strSQL += " , SatisSiparis = SatisSiparis - " + SevkMiktar.ToString().Replace(",", ".");
                strSQL += " WHERE MalKodu = " + Common.ToSqlString(MalKodu);
                sqlComm.CommandText = strSQL;
                sqlComm.ExecuteNonQuery();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (sqlConn != null)
                    sqlConn.Close();
            }
		}

        /// <summary>
        /// Adjusts a product's depot balance row: a positive quantity is added to CikMiktar and a
        /// negative one, sign reversed, to GirMiktar. When the product has no row for the depot,
        /// one is created from a copy of an existing DST row.
        /// </summary>
        private static void UpdateDst(string malKodu, string depo, decimal sevkMiktar)
		{
			string strSQL = " SELECT Count(MalKodu) ";
			strSQL += " FROM " + Common.getTableName("FINSAT",Common.SolarDBName() , "DST");
            strSQL += " WHERE MalKodu = " + Common.ToSqlString(malKodu);
			strSQL += "      AND Depo = " + Common.ToSqlString(depo);

		    string stkCount = Convert.ToString(DBUtil.GetScalar(strSQL));
			if (stkCount == "0")
			{
				DataSet ds = new DataSet();
                SqlConnection sqlConn = new SqlConnection(Common.ConnectionString());
                SqlDataAdapter adapter = new SqlDataAdapter("select top 1 * from " + Common.getTableName("FINSAT", Common.SolarDBName(), "DST"), sqlConn);
				adapter.Fill(ds);
                DataTable tbl = ds.Tables[0];

                // With an empty DST table there is no row to copy and the movement is not
                // recorded.
                if (tbl.Rows.Count == 0)
                    return;

                DataRow newRow = tbl.Rows.Add(tbl.Rows[0].ItemArray);
				newRow["MalKodu"]  = malKodu;
				newRow["Depo"]  = depo;
                newRow["DvrMiktar"] = 0;
                newRow["GirMiktar"] = 0;
                newRow["CikMiktar"] = 0;
                // Example: -5 gives GirMiktar 5 and CikMiktar 0; a zero quantity takes the else
                // branch and records GirMiktar 0.
                if (sevkMiktar > 0) { newRow["CikMiktar"] = sevkMiktar;}
                else { newRow["GirMiktar"] = sevkMiktar * -1; }

				SqlCommandBuilder builder = new SqlCommandBuilder(adapter);
				adapter.InsertCommand = builder.GetInsertCommand();
				adapter.Update(ds);
				return;
			}

            strSQL = " UPDATE " + Common.getTableName("FINSAT", Common.SolarDBName(), "DST");
            if (sevkMiktar > 0)
            {
                strSQL += " SET CikMiktar = CikMiktar + " + sevkMiktar.ToString().Replace(",", ".");
            }
            else
            {
                // Subtracting a negative value adds: sevkMiktar -5 produces GirMiktar - -5, an
                // increase of 5. Zero also lands here and leaves the balance as it was.
                strSQL += " SET GirMiktar = GirMiktar - " + sevkMiktar.ToString().Replace(",", ".");
            }

            strSQL += " WHERE MalKodu = " + Common.ToSqlString(malKodu);
            strSQL += "     AND Depo = " + Common.ToSqlString(depo);

            DBUtil.GetScalar(strSQL);
        }
        #endregion

        #region Temel_Bilgiler_Bulma
        /// <summary>
        /// Returns the product's primary unit (Birim1), or an empty string when the query returns
        /// null.
        /// </summary>
        private static string FindStkBirim(string sirketNo, string MalKodu)
        {
            string sqlString = "Select Birim1 From " + Common.getTableName("FINSAT", Common.SolarDBName(), "STK") + " Where MalKodu = " + Common.ToSqlString(MalKodu);
            object scalar = DBUtil.GetScalar(sqlString);
            if (scalar == null)
                return "";
            else
                return Convert.ToString(scalar);
        }

        /// <summary>
        /// Same lookup as FindStkBirim for the product's second unit, Birim2.
        /// </summary>
        private static string FindStkBirim2(string sirketNo, string MalKodu)
        {
            string sqlString = "Select Birim2 From " + Common.getTableName("FINSAT", Common.SolarDBName(), "STK") + " Where MalKodu = " + Common.ToSqlString(MalKodu);
            object scalar = DBUtil.GetScalar(sqlString);
            if (scalar == null)
                return "";
            else
                return Convert.ToString(scalar);
        }

        /// <summary>
        /// Returns the product's KDV rate as text, or "0" when the query returns null; SetRowData
        /// stores it in KDVOran.
        /// </summary>
        private static string FindStkKdvOran(string sirketNo, string MalKodu)
        {
            string sqlString = "Select KDVOran From " + Common.getTableName("FINSAT", Common.SolarDBName(), "STK") + " Where MalKodu = " + Common.ToSqlString(MalKodu);
            object scalar = DBUtil.GetScalar(sqlString);
            if (scalar == null)
                return "0";
            else
                return Convert.ToString(scalar);
        }

        /// <summary>
        /// Returns the product's full STK row; Rows[0] throws IndexOutOfRangeException when MalKodu
        /// is not found.
        /// </summary>
        private static DataRow FindStkInfo(string MalKodu)
        {
            string sqlString = "Select * From " + Common.getTableName("FINSAT", Common.SolarDBName(), "STK") + " Where MalKodu = " + Common.ToSqlString(MalKodu);
            SqlCommand sqlComm = new SqlCommand(sqlString);
            DataTable dt = DBUtil.GetDataTable(sqlComm, "SPI", Common.ConnectionString());
            return dt.Rows[0];
        }

        /// <summary>
        /// Returns the account's currency, or an empty string when the query returns null;
        /// SetRowData stores it in DovizCinsi.
        /// </summary>
        private static string ChkDovizCinsiBul(string sirketNo, string chk)
        {
            string sqlString = "Select DovizCinsi From " + Common.getTableName("FINSAT", Common.SolarDBName(), "CHK") + " Where HesapKodu = " + Common.ToSqlString(chk);
            object scalar = DBUtil.GetScalar(sqlString);
            if (scalar == null)
                return "";
            else
                return Convert.ToString(scalar);
        }
        #endregion

        #region Sipariş ve Fatura Detayları
        /// <summary>
        /// Loads the order line fields SetIrsaliyeRowData copies into a sales STI row, for one
        /// order number and product; callers read only the first row.
        /// </summary>
        private static DataTable FindSiparisDetails(string siparisEvrakNo, string siparisMalKodu, string PartiNo)
		{
            string strSQL = " Select Chk, EvrakNo, Tarih, SiraNo, Kod1, Kod2, Kod3, Kod4, Kod5, Kod6, Kod7, Kod8,  Kod9, Kod10, Miktar2, Depo, Fiyat, Birim, BirimFiyat, DovizCinsi, DovizKuru, DvzBirimFiyat, DvzTL ,TeslimChk, Iskonto, IskontoOran, ToplamIskonto, Katsayi,KDV, KDVOran,KDVDahilHaric, Aciklama, ";
            strSQL += " IskontoOran1, IskOran1Net, IskontoOran2, IskOran2Net, IskontoOran3, IskOran3Net, IskontoOran4, IskOran4Net, IskontoOran5, IskOran5Net, KlmTutarIskNet, FytListeNo, TesTemMalKod, BarkodNo, Katsayi, Operator, ValorGun, MasrafMerkez ";
            strSQL += " From " + Common.getTableName("FINSAT", Common.SolarDBName(), "SPI") + " SPI ";
            strSQL += " Where EvrakNo = " + Common.ToSqlString(siparisEvrakNo);
            strSQL += "   AND MalKodu = " + Common.ToSqlString(siparisMalKodu);
            SqlCommand sqlComm = new SqlCommand(strSQL);
            DataTable dt = DBUtil.GetDataTable(sqlComm, "SPI", Common.ConnectionString());
            return dt;
        }

		/// <summary>
		/// Returns the account's FaturaChk, or an empty string when the query returns null.
		/// </summary>
		private static string FindFaturaChk(string Chk)
		{
			string strSQL = " Select FaturaChk ";
			strSQL += " From " + Common.getTableName("FINSAT",Common.SolarDBName() , "CHK");
			strSQL += " Where HesapKodu = " + Common.ToSqlString(Chk);

			object scalar = DBUtil.GetScalar(strSQL);
			if(scalar == null)
				return "";
			else
				return Convert.ToString(scalar);
		}

		/// <summary>
		/// İrsaliyenin Main i
		/// </summary>
		private static string CreateFTDRow(DataRow IrsaliyeRow, string STIEvrakNo, DataTable tblSip)
		{
			// Creates the header rows of a sales delivery by copying the order's FTD rows
			// (Islemtip 4, BA 0) under the new STI number with IslemTip 2 and the delivery date;
			// returns its last step, which SetIrsaliyeData keeps as stepNo.
			string stepNo ="0";
			DataSet ds;
			SqlDataAdapter adapter;
			
			try
			{
				ds = new DataSet();
                adapter = new SqlDataAdapter("select  * from " + Common.getTableName("FINSAT",
                      Common.SolarDBName(),
                       "FTD") + " WHERE EvrakNo=" + Common.ToSqlString(IrsaliyeRow["EvrakNo"].ToString()) + " AND Islemtip=4 AND BA=0 ", Common.ConnectionString());
				adapter.Fill(ds);
				stepNo = "1";

				// An order with no matching FTD rows aborts the delivery; the message is logged
				// and rethrown prefixed with step 1.
				if (ds.Tables[0].Rows.Count == 0)
                    throw new System.ApplicationException(Common.getTableName("FINSAT",
                        Common.SolarDBName(),
                        "FTD") + " tablosunda hiç kayıt yok. Aktarımın tamamlanabilmesi için bu tabloda en az bir kayıt bulunmalıdır.");
				stepNo = "2";

				// Rows are copied to an array first because adding rows to the table while
				// enumerating its Rows collection throws InvalidOperationException.
				DataRow[] drArr = new DataRow[ds.Tables[0].Rows.Count];
				stepNo = "3";
				ds.Tables[0].Rows.CopyTo(drArr, 0);
				stepNo = "4";
				foreach(DataRow orjRow in drArr) 
				{
					stepNo = "5";
					DataRow newRow = ds.Tables[0].Rows.Add(orjRow.ItemArray);
					stepNo = "6";
					newRow["IslemTip"] = 2;
					newRow["BA"] = 0;
					newRow["EvrakNo"] = STIEvrakNo;
					newRow["Tarih"] = IrsaliyeRow["Tarih"];
					newRow["Iskonto"] = 0 ;
					newRow["KynkEvrakTip"] = 0;
					newRow["AnaEvrakTip"] = 0 ;
				}
				stepNo = "7";
				SqlCommandBuilder builder = new SqlCommandBuilder(adapter);
				adapter.InsertCommand = builder.GetInsertCommand();
                try
                {
				    adapter.Update(ds);
                }
                catch (Exception)
                {
                    return stepNo;
                }
			}
			catch(Exception err)
			{
				ErrorManager.InsertErrorLog(Module,"CreateFTDRow", stepNo + "-" + err.Message.ToString());
				throw new Exception(stepNo + "-" + err.Message);
			}
			return stepNo;
        }

		private static void CreateAlimIrsaliyeFTDRow(DataRow IrsaliyeRow, string STIEvrakNo)
		{
            // Creates the FTD header of a purchase receipt by copying one existing FTD row with
            // IslemTip 2 and BA 1 and setting number, date, account and a fixed description;
            // throws ApplicationException when no such row exists.
            DataSet ds = new DataSet();
            SqlDataAdapter adapter = new SqlDataAdapter("select top 1 * from " + Common.getTableName("FINSAT",
                    Common.SolarDBName(),
                    "FTD") + " WHERE IslemTip=2 AND BA = 1 ", Common.ConnectionString());
            adapter.Fill(ds);

            if (ds.Tables[0].Rows.Count == 0)
                throw new System.ApplicationException(Common.getTableName("FINSAT",
                    Common.SolarDBName(),
                    "FTD") + " tablosunda hiç kayıt yok. Aktarımın tamamlanabilmesi için bu tabloda en az bir kayıt bulunmalıdır.");

            DataRow newRow = ds.Tables[0].Rows.Add(ds.Tables[0].Rows[0].ItemArray);
            string Chk = IrsaliyeRow["Chk"].ToString();
            newRow["IslemTip"] = 2;
            newRow["BA"] = 1;
            newRow["EvrakNo"] = STIEvrakNo;
            newRow["Iskonto"] = 0;
            newRow["Tarih"] = IrsaliyeRow["Tarih"];
            newRow["HesapKodu"] = Chk;
            newRow["SiraNo"] = 0;
            newRow["SatirTip"] = 0;
            newRow["Aciklama"] = "Mal Bedeli";

            // An account whose KulSatisFiyat is 0 gets DvzTL 0; any other value gives DvzTL 1 and
            // the account's currency.
            int SatisFiyatNo = FindKulSatisFiyat(Chk);
            if (SatisFiyatNo == 0)
                newRow["DvzTL"] = 0;
            else
            {
                newRow["DvzTL"] = 1;
                newRow["DovizCinsi"] = findDovizCinsi(Common.SolarDBName(), Chk);
            }

            newRow["Printed"] = 0;
            newRow["TeslimChk"] = "";

            SqlCommandBuilder builder = new SqlCommandBuilder(adapter);
            adapter.InsertCommand = builder.GetInsertCommand();
            try
            {
                // Only a SqlException from the insert is caught here; any other exception reaches
                // SetAlimIrsaliyeData.
                adapter.Update(ds);
            }
            catch (SqlException)
            {
            }
        }

        /// <summary>
        /// Returns the account's KulSatisFiyat as an int, or 0 when the query returns null.
        /// </summary>
        private static int FindKulSatisFiyat(string HesapKodu)
        {
            string sqlString = "Select KulSatisFiyat From " + Common.getTableName("FINSAT", Common.SolarDBName(), "CHK") + " Where HesapKodu = " + Common.ToSqlString(HesapKodu);
            object scalar = DBUtil.GetScalar(sqlString);
            if (scalar == null)
                return 0;
            else
                return Convert.ToInt32(scalar);
        }

		/// <summary>
		/// Same currency lookup as ChkDovizCinsiBul, but public.
		/// </summary>
		public static string findDovizCinsi(string sirketNo, string HesapKodu)
		{
			string strSQL = "Select DovizCinsi From " + Common.getTableName("FINSAT",Common.SolarDBName() , "CHK") + " Where HesapKodu = " + Common.ToSqlString(HesapKodu);
			object scalar = DBUtil.GetScalar(strSQL);
			if(scalar == null)
				return "";
			else
				return Convert.ToString(scalar);
		}
		#endregion

        /// <summary>
        /// Every other member is static; this constructor creates an instance with no state.
        /// </summary>
        public Irsaliye()
        {
        }
	}
}
