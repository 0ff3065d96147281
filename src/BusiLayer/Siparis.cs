/*
 * Reads item, account and barcode data for one company database, and writes incoming order lines
 * into that company's RZI table with a matching FTD header row, reserving stock as it goes.
 * SetSiparisData walks the source rows grouped by document number and company. It creates one
 * header per document through CreateFTDRow, fills each line through SetSiparisRowData and its
 * lookup helpers, and calls UpdateStk once a line is committed. DeleteRZI undoes a document: it
 * gives back the document's reservations and deletes its lines and header. It runs before a
 * document is written again on the same day, and when a document's first line fails. The header
 * insert, the line insert and the stock update run on separate connections from
 * Common.ConnectionString(), so they are not committed together.
 */
using System;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using Services.DataLayer;

namespace Services.BusiLayer
{
    /// <summary>
    /// Sipariş ile ilgili metodlar
    /// 
    /// </summary>
    public class Siparis
    {
        #region GetSet
            /// <summary>
            /// Senkrotan yapılacak tablolara ait Dataset i getirir.
            /// </summary>
            /// <param name="TableName">Senkron yapılacak tablo adı.</param>
            /// <param name="_filter">Parametrik olarak verilen filtre. CHK sorgusuna eklenir</param>
            /// <returns>Senkron yapılacak tablonun Dataseti</returns>
            public static DataSet GetTableSet(string TableName, string _filter)
            {
                DataSet returnSet = null;
                // Returns null for any table name other than STK, CHK or BKD; the filter is passed
                // on only for CHK.
                switch (TableName)
                {
                    case "STK":
                        returnSet = GetSTKSet();
                        break;
                    case "CHK":
                        returnSet = GetCHKSet(_filter);
                        break;
                    case "BKD":
                        returnSet = GetBKDSet();
                        break;
                }

                return returnSet;
            }

            /// <summary>
            /// Loads items of the company named by Common.SolarDBName() whose Kod3 is 'C' and that
            /// have at least one BKD row, with the company name repeated in a Sirket column.
            /// StokMiktar is DvrMiktar + GirMiktar - CikMiktar from the item's DST row for the
            /// depot Common.DepoCode(), for example 100 + 20 - 35 = 85, and is 0 when no such row
            /// exists.
            /// </summary>
            private static DataSet GetSTKSet()
            {
                DataSet stkSet = new DataSet();

                string _strQuery = "";

                _strQuery = _strQuery + "  SELECT '" + Common.SolarDBName() + "' as Sirket, MalKodu, MalAdi, Kod9, ";
                _strQuery += "        IsNull((Select DvrMiktar+GirMiktar-CikMiktar As StokMiktar FROM " + Common.getTableName("FINSAT", Common.SolarDBName(), "DST") + " WHERE MalKodu = STK.MalKodu AND Depo = '" + Common.DepoCode() + "'),0) As StokMiktar, ";
                _strQuery += "        TahminiStok, KdvOran, SatisFiyat1, SatisFiyat2, SatisFiyat6, DovizSatisFiyat1 ";
                _strQuery = _strQuery + " FROM " + Common.getTableName("FINSAT", Common.SolarDBName(), "STK") + " STK ";
                _strQuery += " WHERE MalKodu IN (Select MalKodu From " + Common.getTableName("FINSAT", Common.SolarDBName(), "BKD") + " ) ";
                _strQuery +=" AND Kod3 = 'C' ";

                SqlCommand sqlCommand = new SqlCommand(_strQuery);

                DataTable stkTable = DBUtil.GetDataTable(sqlCommand, "STK", Common.ConnectionString());
                // The caller receives a DataSet holding one copy of the table, which GetDataTable
                // names STK.
                stkSet.Tables.Add(stkTable.Copy());


                return stkSet;
            }

            /// <summary>
            /// Loads accounts of the same company whose Kod8 lies between '0' and 'ZZ' under the
            /// column's collation. The filter text is appended exactly as given after that
            /// condition, so it must begin with a connector such as AND to form valid SQL. A null
            /// filter throws on Trim, so callers without a filter pass an empty string.
            /// </summary>
            private static DataSet GetCHKSet(string _filter)
            {
                DataSet chkSet = new DataSet();

                string _strQuery = "";

                _strQuery += " Select '" + Common.SolarDBName() + "' as Sirket, HesapKodu, Unvan1, Unvan2, FaturaAdres1, FaturaAdres2, FaturaAdres3, Kod1, IskontoOran ,  KulSatisFiyat ";
                _strQuery += " From " + Common.getTableName("FINSAT", Common.SolarDBName(), "CHK") + " CHK ";
                _strQuery += " Where  Kod8 Between '0' AND 'ZZ' ";

                if (_filter.Trim() != "")
                {
                _strQuery += _filter;
                }

                SqlCommand sqlCommand = new SqlCommand(_strQuery);

                DataTable chkTable = DBUtil.GetDataTable(sqlCommand, "CHK", Common.ConnectionString());
                chkSet.Tables.Add(chkTable.Copy());


                return chkSet ;
            }

            /// <summary>
            /// Loads barcode rows for items whose STK Kod3 is 'C'. This mirrors the item filter in
            /// GetSTKSet, so the two sets cover the same items. BarkodeNo is returned twice, the
            /// second time as BarkodeNo2.
            /// </summary>
            private static DataSet GetBKDSet()
            {
                DataSet bkdSet = new DataSet();

                string _strQuery = "";

                _strQuery += " Select '" + Common.SolarDBName() + "' as Sirket, BKD.BarkodeNo, BKD.MalKodu, BKD.Birimi, BKD.Katsayi , BKD.BarkodeNo AS BarkodeNo2 ";
                _strQuery += " From " + Common.getTableName("FINSAT", Common.SolarDBName(), "BKD") + " AS BKD ";
                _strQuery +=" WHERE MalKodu IN (Select MalKodu From " + Common.getTableName("FINSAT", Common.SolarDBName(), "STK") + " WHERE Kod3 = 'C' ) ";

                SqlCommand sqlCommand = new SqlCommand(_strQuery);

                DataTable bkdTable = DBUtil.GetDataTable(sqlCommand, "BKD", Common.ConnectionString());
                bkdSet.Tables.Add(bkdTable.Copy());

                return bkdSet;
            }

            /// <summary>
            /// Malkoduna ait miktar ve tahmini stok.
            /// </summary>
            public static DataSet GetSTKInfo(string Malkodu,string versSirket)
            {
                // Returns one item's stock figure in the given company, computed as in GetSTKSet
                // but always against the depot from Common.DepoCode(), together with TahminiStok.
                // The item code is passed as a parameter; a null code becomes DBNull, and since
                // MalKodu = NULL is never true, the table then comes back empty.
                DataSet stkSet = new DataSet();

                string _strQuery = "";

                _strQuery += "  SELECT MalKodu, ";
                _strQuery += "        IsNull((Select DvrMiktar+GirMiktar-CikMiktar As StokMiktar FROM " + Common.getTableName("FINSAT", versSirket, "DST") + " WHERE MalKodu = STK.MalKodu AND Depo = '" + Common.DepoCode() + "'),0) As StokMiktar, ";
                _strQuery += "        TahminiStok ";
                _strQuery += " FROM " + Common.getTableName("FINSAT", versSirket, "STK") + " STK ";
                _strQuery += " WHERE MalKodu = @MalKodu ";


                SqlCommand sqlCommand = new SqlCommand(_strQuery);
                sqlCommand.Parameters.AddWithValue("@MalKodu", (object)Malkodu ?? DBNull.Value);

                DataTable stkTable = DBUtil.GetDataTable(sqlCommand, "STK", Common.ConnectionString());
                stkSet.Tables.Add(stkTable.Copy());

                return stkSet;
            }

            /// <summary>
            /// Uses the company from Common.SolarDBName(), the same one the STK, CHK and BKD sets
            /// are built from.
            /// </summary>
            public static DataSet GetSTKInfo(string Malkodu)
            {
                return GetSTKInfo(Malkodu, Common.SolarDBName());
            }
        #endregion

        #region SetSiparis
            /// <summary>
            /// Siparişleri RZI a aktarır.
            /// </summary>
            /// <param name="siparisData">İşlenecek datanın dataseti.</param>
            /// <returns></returns>
            public static bool SetSiparisData(DataSet siparisData)
            {
                // Source rows need Sirket, EvrakNo, Chk, MalKodu, Miktar, Fiyat, Tutar,
                // IskontoOranStk, Aciklama, Tarih and Transfered columns; Aciklama2 is optional.
                // The method returns true or throws, and a throw stops the loop, leaving later
                // rows unwritten.
                string versSirket  = "";
                // _siraNo is the line number inside the current document. previousRow and
                // previousVers show when a new document starts. _currentEvrakNo is the document
                // whose lines are being written, and _deletedEvrakNo is a document skipped as a
                // whole.
                int _siraNo = 0;
                DataRow previousRow = null;
                string previousVers = "";
                string _currentEvrakNo = "" ,_deletedEvrakNo = "";

                // Sorting by EvrakNo then Sirket puts all lines of a document next to each other,
                // which the header, numbering and delete-once logic below rely on. The rows belong
                // to the caller's table and are changed in place.
                foreach (DataRow sourceRow in siparisData.Tables[0].Select(""," EvrakNo ,Sirket "))
                {
                    versSirket = sourceRow["Sirket"].ToString();
                    // Each row's Tarih is replaced with today's date as Common.DateToInt encodes
                    // it, and the header, the lines and the delete all use that value.
                    sourceRow["Tarih"] = Common.DateToInt(System.DateTime.Today);

                    DataSet destinationSet = new DataSet();

                    SqlConnection sqlConnection = new SqlConnection(Common.ConnectionString());
                    // The adapter reads one existing RZI row to learn the column layout and to
                    // serve as a template. Fill opens the connection and closes it again until the
                    // insert below.
                    SqlDataAdapter sqlAdapter = new SqlDataAdapter("select top 1 * from " + Common.getTableName("FINSAT", versSirket, "RZI"), sqlConnection);
                    sqlAdapter.Fill(destinationSet);
                    try
                    {
                        // Without a template row no new line can be built, so an empty RZI table
                        // stops the whole transfer; the outer catch rewraps this exception as a
                        // plain Exception with the same message.
                        if (destinationSet.Tables[0].Rows.Count == 0)
                        {
                            throw new ApplicationException(Common.getTableName("FINSAT", versSirket, "RZI") + " tablosunda hiç kayıt yok. Aktarımın tamamlanabilmesi için bu tabloda en az bir kayıt bulunmalıdır.");
                        }

                        //Evrakno silinir
                        if ((sourceRow["EvrakNo"].ToString() != _deletedEvrakNo) && (sourceRow["EvrakNo"].ToString() != _currentEvrakNo))
                        {
                            //Stok hareketi oluşmuşmu kontrol edilir
                            if (Common.RZIStateControl(sourceRow["EvrakNo"].ToString(), Convert.ToInt32(sourceRow["Tarih"].ToString())))
                            {
                                // When Common.RZIStateControl returns true for the document and
                                // today's date, the document is remembered as skipped and none of
                                // its rows are written.
                                _deletedEvrakNo = sourceRow["EvrakNo"].ToString();
                            }

                            else
                            {
                                // Otherwise the lines and header stored for this document on
                                // today's date are deleted and their reservations returned, so a
                                // document sent again on the same day replaces its earlier lines.
                                // This runs only on the first row of each document number, because
                                // afterwards the number is held in _currentEvrakNo; the check is
                                // keyed by number alone, not by company.
                                DeleteRZI(versSirket, sourceRow["EvrakNo"].ToString(), Convert.ToInt32(sourceRow["Tarih"].ToString()));
                            }
                        }

                        if (sourceRow["EvrakNo"].ToString() != _deletedEvrakNo)
                        {
                            _currentEvrakNo = sourceRow["EvrakNo"].ToString();
                            bool rowAdded = false;

                            // The incoming Chk is matched against CHK.FaturaChk to find the
                            // account that carries it; when no account does, the incoming code
                            // itself is used as the account.
                            string ChkHesap = FindChk(versSirket, sourceRow["Chk"].ToString());
                            if (ChkHesap == "")
                            {
                                ChkHesap = sourceRow["Chk"].ToString();
                            }

                            //yeni gelen evrakta olmayan sipariş satırları rzi ye aktarılır
                            if (! SameRowExists(versSirket, sourceRow["EvrakNo"].ToString(), Convert.ToInt32(sourceRow["Tarih"].ToString()), ChkHesap, sourceRow["MalKodu"].ToString()))
                            {
                                // A line is written only when RZI has no line yet with this
                                // document, account and item. The first written line, or a change
                                // of document or company from the previous row, restarts numbering
                                // at 0 and creates the FTD header; each further line adds one. For
                                // lines A, B and C where B already exists, A gets 0 and the
                                // header, B is skipped, and C gets 1, because previousRow was
                                // still set from B.
                                if (((previousRow == null) || (previousRow["EvrakNo"].ToString() != sourceRow["EvrakNo"].ToString())) || (previousVers != versSirket))
                                {
                                    _siraNo = 0;
                                    CreateFTDRow(sourceRow, versSirket);
                                }
                                else
                                {
                                    _siraNo += 1;
                                }

                                // The new row starts as a copy of the template's values, so every
                                // column that SetSiparisRowData does not set keeps the template's
                                // content. The template stays unchanged and Update does not send
                                // it; only this added row is inserted.
                                DataRow newRow = destinationSet.Tables[0].Rows.Add(destinationSet.Tables[0].Rows[0].ItemArray);
                                newRow = SetSiparisRowData(newRow, sourceRow, ChkHesap, _siraNo, versSirket);
                                rowAdded = true;
                            }

                            // The previous-row markers advance even when the line was skipped as
                            // already existing, so later lines of the same document are numbered
                            // on from it.
                            previousRow = sourceRow;
                            previousVers = versSirket;

                            // The insert command is derived from the adapter's single-table
                            // select.
                            SqlCommandBuilder builder = new SqlCommandBuilder(sqlAdapter);
                            sqlAdapter.InsertCommand = builder.GetInsertCommand();

                            SqlTransaction transaction = null;
                            try
                            {
                                // The insert runs in its own transaction on this row's connection;
                                // the FTD header written by CreateFTDRow is not part of that
                                // transaction.
                                sqlConnection.Open();
                                transaction = sqlConnection.BeginTransaction();
                                sqlAdapter.InsertCommand.Transaction = transaction;

                                sqlAdapter.ContinueUpdateOnError = false;
                                sqlAdapter.Update(destinationSet);

                                transaction.Commit();
                                // Transfered is set only after a commit. It is also set for rows
                                // whose line already existed, since Update then has nothing to
                                // send. The stock reservation that follows uses its own
                                // connection, so a failure there leaves the committed line in
                                // place.
                                sourceRow["Transfered"] = 1;

                            }
                            catch (Exception er)
                            {
                                // The rollback undoes only this line's insert. When it was the
                                // first line of its document (rowAdded with _siraNo 0), the header
                                // already committed by CreateFTDRow is then removed through
                                // DeleteRZI. Later failures leave the header and earlier lines in
                                // place.
                                if (transaction != null)
                                    transaction.Rollback();

                                //satırı yazılamayan evrağın bu turda açılan başlığı silinir
                                if (rowAdded && _siraNo == 0)
                                    DeleteRZI(versSirket, sourceRow["EvrakNo"].ToString(), Convert.ToInt32(sourceRow["Tarih"].ToString()));

                                // The FTD prefix is added to every failure here, including RZI
                                // insert errors, and the outer catch wraps the exception again,
                                // keeping only the message.
                                throw new Exception("FTD - " + er.Message);
                            }
                            finally
                            {
                                if (transaction != null)
                                    transaction.Dispose();

                                // The connection is closed and disposed after each written row, so
                                // the next row builds a new one.
                                if (sqlConnection != null)
                                {
                                    sqlConnection.Close();
                                    sqlConnection.Dispose();
                                }
                            }

                            //stok rezervasyonu satır yazıldıktan sonra yapılır
                            if (rowAdded)
                                UpdateStk(versSirket, Convert.ToString(sourceRow["MalKodu"]), Convert.ToDecimal(sourceRow["Miktar"]));

                            destinationSet.Dispose();
                            sqlAdapter.Dispose();
                        }
                    }
                    catch (Exception e)
                    {
                        // Failures inside this try, including the empty-template
                        // ApplicationException, leave here as a plain Exception carrying only the
                        // original message.
                        throw new Exception(e.Message);
                    }
                }

                // Reached only when every row has been handled; there is no false result.
                return true;
            }

            /// <summary>
            /// Fills a line copied from the RZI template and returns the same row it was given. Chk
            /// is stored as the FaturaChk of ChkFatura when one is set, and as ChkFatura itself
            /// otherwise.
            /// </summary>
            private static DataRow SetSiparisRowData(DataRow newRow, DataRow sourceRow, string ChkFatura, int SiraNo, string versSirket)
            {
                newRow["IslemTur"] = 1;
                newRow["EvrakNo"] = sourceRow["EvrakNo"];
                // Kod5 takes the first two characters of the document number, so a number shorter
                // than two characters throws ArgumentOutOfRangeException and aborts the transfer.
                newRow["Kod5"] = sourceRow["EvrakNo"].ToString().Substring(0, 2);

                newRow["Tarih"] = sourceRow["Tarih"];

                newRow["Chk"] = FindFaturaChk(versSirket, ChkFatura);
                newRow["Chk"] = (newRow["Chk"].ToString() == "") ? ChkFatura : newRow["Chk"].ToString();

                newRow["SiraNo"] = SiraNo;
                newRow["MalKodu"] = sourceRow["MalKodu"];
                newRow["Fiyat"] = sourceRow["Fiyat"];
                newRow["Tutar"] = sourceRow["Tutar"];
                newRow["IskontoOran"] = sourceRow["IskontoOranStk"];

                // The order reference fields are cleared rather than kept from the template.
                newRow["SiparisNo"] = "";
                newRow["SiparisTarih"] = 0;
                newRow["SiparisSiraNo"] = 0;

                newRow["Depo"] = Common.DepoCode();
                // This is Birim1 of the item, or an empty string when the item is missing.
                newRow["Birim"] = FindStkBirim(versSirket, sourceRow["MalKodu"].ToString());

                // A non-zero KulSatisFiyat on the account sets DvzTL to 1 and looks up DovizCinsi.
                // With zero, DvzTL is 0 and DovizCinsi keeps the template row's value.
                int kulSatisFiyat = FindKulSatisFiyat(versSirket, ChkFatura);

                // Cari.GetCariInfo supplies MasrafMerkezi of the account for this company.
                newRow["MasrafMerkez"] = Cari.GetCariInfo("MasrafMerkezi", ChkFatura, versSirket);

                if (kulSatisFiyat != 0) //Döviz
                {
                    newRow["DovizCinsi"] = findDovizCinsi(versSirket, ChkFatura);
                }

                newRow["EvrakTarih"] = sourceRow["Tarih"];

                if (kulSatisFiyat == 0)
                    newRow["DvzTL"] = 0;
                else
                    newRow["DvzTL"] = 1;


                // The factor comes from the BKD row whose unit equals the item's Birim1.
                newRow["Katsayi"] = getKatsayi(versSirket, sourceRow["MalKodu"].ToString());

                // BirimMiktar converts the quantity by that factor: Miktar 12 with Katsayi 6 gives
                // 2. getKatsayi returns 0 when no barcode row matches, and double division then
                // yields infinity (or NaN for a zero quantity) instead of throwing. Both values
                // are parsed under the current culture.
                newRow["BirimMiktar"] = double.Parse(sourceRow["Miktar"].ToString()) / double.Parse(newRow["Katsayi"].ToString());
                newRow["Miktar"] = sourceRow["Miktar"];
                newRow["BirimFiyat"] = sourceRow["Fiyat"];
                newRow["Tutar"] = sourceRow["Tutar"];
                newRow["KdvOran"] = getKdvOran(versSirket, sourceRow["MalKodu"].ToString());

                newRow["Aciklama"] = sourceRow["Aciklama"];
                // Aciklama2 is optional in the source table; a missing column throws inside the
                // try and the template's value is kept.
                try
                {
                    newRow["Aciklama2"] = sourceRow["Aciklama2"];
                }
                catch (Exception) { }

                newRow["TahTeslimTarih"] = 0;

                newRow["RezervasyonDurumu"] = 0;

                // TeslimChk keeps the code exactly as it arrived, not the resolved account.
                newRow["TeslimChk"] = sourceRow["Chk"];

                // These counters start at zero for a new line.
                newRow["KapatilanMiktar"] = 0;
                newRow["BlkMiktar"] = 0;
                newRow["TeslimMiktar"] = 0;
                newRow["PromosyonMiktar"] = 0;

                newRow["Operator"] = 1;
                newRow["Kaydeden"] = "Nokta";

                return newRow;
            }

            /// <summary>
            /// Writes a document's header row into FTD, built from a copy of the first FTD row in
            /// the same way as the RZI lines. It is called before a document's first line and
            /// commits on its own, so it is not rolled back with the line; that is why
            /// SetSiparisData deletes it when the first line fails.
            /// </summary>
            private static void CreateFTDRow(DataRow siparisRow , string sirketNo)
            {

                DataSet destinationSet = new DataSet();

                // The adapter opens and closes its own connection from the connection string for
                // both Fill and Update.
                SqlDataAdapter sqlAdapter = new SqlDataAdapter("select top 1 * from " + Common.getTableName("FINSAT", sirketNo, "FTD"), Common.ConnectionString());
                sqlAdapter.Fill(destinationSet);

                if (destinationSet.Tables[0].Rows.Count == 0)
                {
                    throw new ApplicationException(Common.getTableName("FINSAT", sirketNo, "FTD") + " tablosunda hiç kayıt yok. Aktarımın tamamlanabilmesi için bu tabloda en az bir kayıt bulunmalıdır.");
                }

                var newRow = destinationSet.Tables[0].Rows.Add(destinationSet.Tables[0].Rows[0].ItemArray);

                // This repeats the account resolution in SetSiparisData, so the header's HesapKodu
                // matches the Chk written on the lines.
                string ChkHesap = FindChk(sirketNo, siparisRow["Chk"].ToString());
                if (ChkHesap == "")
                {
                    ChkHesap = siparisRow["Chk"].ToString();
                }

                // IslemTip 8 and BA 0 are the values DeleteRZI uses to find and remove this
                // header, so they must change together.
                newRow["IslemTip"] = 8;
                newRow["BA"] = 0;
                newRow["EvrakNo"] = siparisRow["EvrakNo"];
                newRow["Iskonto"] = 0;
                newRow["Tarih"] = siparisRow["Tarih"];
                newRow["HesapKodu"] = FindFaturaChk(sirketNo, ChkHesap);
                newRow["HesapKodu"] = (newRow["HesapKodu"].ToString() == "") ? ChkHesap : newRow["HesapKodu"].ToString();

                newRow["SiraNo"] = 0;
                newRow["SatirTip"] = 0;
                newRow["Aciklama"] = "Mal Bedeli";

                int kulSatisFiyat = FindKulSatisFiyat(sirketNo, ChkHesap);

                if (kulSatisFiyat == 0)
                    newRow["DvzTL"] =  0;
                else
                {
                    newRow["DvzTL"] = 1;
                    newRow["DovizCinsi"] = findDovizCinsi(sirketNo, ChkHesap);
                }

                newRow["Printed"] = 0;
                // The lines' TeslimChk holds the incoming code, but the header stores the resolved
                // account here.
                newRow["TeslimChk"] = ChkHesap;

                newRow["KynkEvrakTip"] = 67;
                newRow["AnaEvrakTip"] = 67;

                SqlCommandBuilder builder = new SqlCommandBuilder(sqlAdapter);
                sqlAdapter.InsertCommand = builder.GetInsertCommand();
                try
                {
                    // There is no explicit transaction here; only SqlException is rewrapped, and
                    // other errors pass through unchanged.
                    sqlAdapter.Update(destinationSet);
                }
                catch (SqlException e)
                {
                    throw new Exception ("FTD - " + e.Message);
                }
            }

            /// <summary>
            /// Counts RZI lines with IslemTur 1 and the same document, account and item, and
            /// returns true for one or more. The tarih argument is not part of the query, so a
            /// match on any date counts.
            /// </summary>
            private static bool SameRowExists(string sirketNo, string evrakNo , int tarih ,string chk , string malKodu)
            {
                string _strQuery = " SELECT Count(EvrakNo) ";
                _strQuery += " FROM  " + Common.getTableName("FINSAT", sirketNo, "RZI");
                _strQuery += " WHERE IslemTur = 1 ";
                _strQuery += "      AND EvrakNo = " + Common.ToSqlString(evrakNo);
                _strQuery += "      AND Chk = " + Common.ToSqlString(chk);
                _strQuery += "      AND  MalKodu= " + Common.ToSqlString(malKodu);
                int count = Convert.ToInt32(DBUtil.GetScalar(_strQuery));
                if (count >= 1)
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Reverse of FindFaturaChk: returns the HesapKodu of an account whose FaturaChk equals
            /// the given code, or an empty string when no account has it. With several matches
            /// ExecuteScalar yields the first row's value. A NULL HesapKodu also comes back empty,
            /// because Convert.ToString turns DBNull into an empty string.
            /// </summary>
            public static string FindChk(string sirketNo, string FaturaChk)
            {
                string _strQuery = "Select HesapKodu From " + Common.getTableName("FINSAT", sirketNo, "CHK") + " Where FaturaChk = " + Common.ToSqlString(FaturaChk);

                object scalar = DBUtil.GetScalar(_strQuery);

                if (scalar == null)
                {
                    return "";
                }
                else
                {
                    return Convert.ToString(scalar);
                }
            }

            /// <summary>
            /// Returns the account's FaturaChk, or an empty string when the account is missing or
            /// has none set; callers then fall back to the account itself.
            /// </summary>
            public static string FindFaturaChk(string sirketNo ,string Chk)
            {
                string _strQuery = "Select FaturaChk From " + Common.getTableName("FINSAT", sirketNo, "CHK") + " Where HesapKodu = " + Common.ToSqlString(Chk);

                object scalar = DBUtil.GetScalar(_strQuery);
                if (scalar == null)
                {
                    return "";
                }
                else
                {
                    return Convert.ToString(scalar);
                }
            }

            /// <summary>
            /// Returns the item's Birim1, or an empty string when the item is missing.
            /// </summary>
            private static string FindStkBirim(string sirketNo ,string MalKodu)
            {
                string _strQuery = "Select Birim1 From " + Common.getTableName("FINSAT", sirketNo, "STK") + " Where MalKodu = " + Common.ToSqlString(MalKodu);

                object scalar = DBUtil.GetScalar(_strQuery);
                if (scalar == null)
                {
                    return "";
                }
                else
                {
                    return Convert.ToString(scalar);
                }
            }

            /// <summary>
            /// Same lookup pattern, reading MalAdi.
            /// </summary>
            public static string FindStkMalAdi(string sirketNo, string MalKodu)
            {
                string _strQuery = "Select MalAdi From " + Common.getTableName("FINSAT", sirketNo, "STK") + " Where MalKodu = " + Common.ToSqlString(MalKodu);

                object scalar = DBUtil.GetScalar(_strQuery);
                if (scalar == null)
                {
                    return "";
                }
                else
                {
                    return Convert.ToString(scalar);
                }
            }

            /// <summary>
            /// A missing account yields 0, which callers handle like a zero value: DvzTL 0 and no
            /// DovizCinsi lookup. A NULL KulSatisFiyat throws InvalidCastException from
            /// Convert.ToInt32.
            /// </summary>
            private static int FindKulSatisFiyat(string sirketNo, string HesapKodu)
            {
                string _strQuery = "Select KulSatisFiyat From " + Common.getTableName("FINSAT", sirketNo, "CHK") + " Where HesapKodu = " + Common.ToSqlString(HesapKodu);

                object scalar = DBUtil.GetScalar(_strQuery);
                if (scalar == null)
                {
                    return 0;
                }
                else
                {
                    return Convert.ToInt32(scalar);
                }
            }

            /// <summary>
            /// Returns the account's DovizCinsi, or an empty string when the account is missing.
            /// </summary>
            public static string findDovizCinsi(string sirketNo, string HesapKodu)
            {
                string _strQuery = "Select DovizCinsi From " + Common.getTableName("FINSAT", sirketNo, "CHK") + " Where HesapKodu = " + Common.ToSqlString(HesapKodu);

                object scalar = DBUtil.GetScalar(_strQuery);
                if (scalar == null)
                {
                    return "";
                }
                else
                {
                    return Convert.ToString(scalar);
                }
            }

            public static double getKdvOran(string sirketNo, string malKodu)
            {
                string _strQuery = "Select KdvOran From " + Common.getTableName("FINSAT", sirketNo, "STK") + " Where MalKodu = " + Common.ToSqlString(malKodu);

                object scalar = DBUtil.GetScalar(_strQuery);

                if (scalar == null)
                    return 0;
                else
                    return Convert.ToDouble(scalar);
            }

            /// <summary>
            /// Reads the factor of the BKD row whose unit is the item's Birim1. With several such
            /// rows the first one returned is used, and with none the result is 0.
            /// </summary>
            public static double getKatsayi(string sirketNo, string malKodu)
            {
                string _strQuery = "Select BKD.Katsayi From ";
                _strQuery += Common.getTableName("FINSAT", sirketNo, "STK") + " STK ";
                _strQuery += " INNER JOIN " + Common.getTableName("FINSAT", sirketNo, "BKD") + " BKD ON STK.Malkodu=BKD.Malkodu AND STK.Birim1=BKD.Birimi ";
                _strQuery += " Where STK.MalKodu = " + Common.ToSqlString(malKodu);

                object scalar = DBUtil.GetScalar(_strQuery);

                if (scalar == null)
                    return 0;
                else
                    return Convert.ToDouble(scalar);
            }

            /// <summary>
            /// Moves a quantity into reservation: for miktar 5, CikRezervasyon rises by 5 and
            /// TahminiStok falls by 5. DeleteRZI passes a negative quantity, giving CikRezervasyon
            /// + -5 and TahminiStok - -5, which reverses the change.
            /// </summary>
            private static void UpdateStk(string sirketNo, string malKodu, decimal miktar)
            {
                string _strQuery = "";

                // Tahmin stoğa dahil edilecekse miktar A modulu sonucu gelen rakam +dan çıkarılacak aksi halde
                // Tahmin stoğa dahil edilmeyecekse miktar eklenecek.
                _strQuery += " UPDATE " + Common.getTableName("FINSAT", sirketNo, "STK");
                // decimal.ToString follows the current culture, so a comma decimal separator is
                // replaced to give SQL a dot; for example, 2,5 becomes 2.5.
                _strQuery += " SET CikRezervasyon = CikRezervasyon + " + miktar.ToString().Replace(",", ".");
                _strQuery += "     , TahminiStok = TahminiStok - " + miktar.ToString().Replace(",", ".");
                _strQuery += " WHERE MalKodu = " + Common.ToSqlString(malKodu);

                // GetScalar also executes the UPDATE, and its result is ignored.
                DBUtil.GetScalar(_strQuery);
            }

            /// <summary>
            /// Removes a document's IslemTur 1 lines for one date from RZI, and its IslemTip 8, BA
            /// 0 header from FTD. Reservations are reversed first, because the quantities can only
            /// be read before the lines are deleted. The three steps run on separate connections
            /// without a shared transaction, and any failure is rethrown with the text of the
            /// running statement in front of the message.
            /// </summary>
            private static void DeleteRZI(string sirketNo, string EvrakNo, int Tarih)
            {
                string _strQuery = "";
                try
                {
                    //Silinen satırların stok rezervasyonu geri alınır
                    _strQuery = " SELECT MalKodu, Miktar FROM " + Common.getTableName("FINSAT", sirketNo, "RZI") + " WHERE IslemTur = 1 AND EvrakNO=@EvrakNo AND Tarih = @Tarih";
                    var scmd = new SqlCommand(_strQuery);
                    scmd.Parameters.AddWithValue("@EvrakNo", (object)EvrakNo ?? DBNull.Value);
                    scmd.Parameters.AddWithValue("@Tarih", Tarih);
                    // Each stored line gives its quantity back through UpdateStk with the sign
                    // flipped.
                    foreach (DataRow rezervasyon in DBUtil.GetDataTable(scmd, "RZI", Common.ConnectionString()).Rows)
                        UpdateStk(sirketNo, rezervasyon["MalKodu"].ToString(), -Convert.ToDecimal(rezervasyon["Miktar"]));

                    // Tarih is an int, so appending it puts only digits into the statement.
                    _strQuery = " DELETE FROM	" + Common.getTableName("FINSAT", sirketNo, "RZI") + " WHERE IslemTur = 1 AND EvrakNO=@EvrakNo AND Tarih = " + Tarih;
                    scmd = new SqlCommand(_strQuery);
                    scmd.Parameters.AddWithValue("@EvrakNo", (object)EvrakNo ?? DBNull.Value);
                    DBUtil.ExecuteQuery(scmd, CommandType.Text, Common.ConnectionString());

                    _strQuery = " DELETE FROM	" + Common.getTableName("FINSAT", sirketNo, "FTD") + " WHERE IslemTip = 8	 AND BA=0 AND EvrakNO=@EvrakNo AND Tarih = " + Tarih ;
                    scmd = new SqlCommand(_strQuery);
                    scmd.Parameters.AddWithValue("@EvrakNo", (object)EvrakNo ?? DBNull.Value);
                    DBUtil.ExecuteQuery(scmd, CommandType.Text, Common.ConnectionString());
                }
                catch (Exception ex)
                {
                    throw new Exception(_strQuery + " - " + ex.Message);
                }
            }
        #endregion

        #region AcikSiparisListesi
            /// <summary>
            /// Cariyr ait açık siparişler
            /// </summary>
            /// <param name="_Bastar"></param>
            /// <param name="_Bittar"></param>
            /// <param name="_HesapKodu"></param>
            /// <param name="_KullaniciNo"></param>
            public static DataSet GetAcikSiparisList(DateTime _Bastar, DateTime _Bittar, string _HesapKodu, string _Sirket, string _KullaniciNo)
            {
                // Lists an account's SPI lines that have SiparisDurumu 0 and Kod5 equal to
                // _KullaniciNo, between the two dates inclusive, ordered by date and document.
                // Miktar is the amount left after TeslimMiktar (10 ordered and 4 delivered gives
                // 6), and NetTutar is Tutar less ToplamIskonto. The integer dates are converted to
                // DATETIME after subtracting 2, which must stay consistent with the day numbers
                // Common.DateToInt produces for the range bounds.
                string _strQuery = " SELECT S.Malkodu, STK.MalAdi, CONVERT(DATETIME, S.Tarih -2) Tarih,S.EvrakNo, (S.Miktar- S.TeslimMiktar)   Miktar ,";
                _strQuery += " (S.Tutar - S.ToplamIskonto) NetTutar, S.Aciklama , S.RezervasyonEvrakNo, CONVERT(DATETIME, S.RezervasyonTarihi -2) RezervasyonTarihi  ";
                _strQuery += " From  " + Common.getTableName("FINSAT", _Sirket, "SPI") + " S ";
                _strQuery += " INNER JOIN " + Common.getTableName("FINSAT", _Sirket, "STK") + " STK  ON STK.Malkodu= S.Malkodu ";
                // The account filter applies to S.TeslimChk through the CHK join, and lines whose
                // item or account is missing from STK or CHK drop out.
                _strQuery += " INNER JOIN " + Common.getTableName("FINSAT", _Sirket, "CHK") + " CHK  ON CHK.HesapKodu = S.TeslimChk ";
                _strQuery += " WHERE CHK.HesapKodu=@HesapKodu";
                _strQuery += "      AND S.Tarih>=" + Common.DateToInt(_Bastar).ToString();
                _strQuery += "   AND S.Tarih<=" + Common.DateToInt(_Bittar).ToString();
                _strQuery += "     AND S.SiparisDurumu=0 AND S.Kod5 = " + Common.ToSqlString(_KullaniciNo);
                _strQuery += " ORDER BY S.Tarih,S.EvrakNo";

                SqlCommand sqlCommand = new SqlCommand(_strQuery);
                sqlCommand.Parameters.AddWithValue("@HesapKodu", (object)_HesapKodu ?? DBNull.Value);

                // DBUtil.GetDataSet names the DataSet CariEkstre; the table inside gets the
                // adapter's default name, Table.
                return DBUtil.GetDataSet(sqlCommand, "CariEkstre", Common.ConnectionString());
            }
        #endregion
    }
}
