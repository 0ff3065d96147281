/*
 * Exposes delivery-note and order-picking operations as ASMX SOAP methods. Each method forwards
 * its arguments in the same order to a static method of Services.BusiLayer.Irsaliye, or to Barkod
 * for barcode images, and returns the result unchanged. The class keeps no state, so calls can
 * come in any order; any sequencing between listing, saving, deleting and sending is left to the
 * business layer. Two web methods map onto overloads under distinct names, because ASMX operations
 * cannot share a name without a MessageName.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.Services;

using Services.BusiLayer;
using System.Drawing.Printing;

namespace Services
{
    /// <summary>
    /// Summary description for Irsaliye
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class Irsaliye : System.Web.Services.WebService
    {
        [WebMethod]
        public DataSet GetIrsaliyeList(int TerminalNo, int IslemTip)
        {
            return Services.BusiLayer.Irsaliye.GetIrsaliyeList(TerminalNo, IslemTip);
        }

        /// <summary>
        /// Tarih travels as an integer, not a DateTime, and is passed through without conversion.
        /// The same five-value key of terminal, type, document number, date and account code recurs
        /// in the delete and send methods.
        /// </summary>
        [WebMethod]
        public DataSet GetIrsaliyeDetayList(int TerminalNo, int IslemTip, string EvrakNo, int Tarih, string Chk)
        {
            return Services.BusiLayer.Irsaliye.GetIrsaliyeDetayList(TerminalNo, IslemTip, EvrakNo, Tarih, Chk);
        }

        [WebMethod]
        public DataSet GetSiparisList(int TerminalNo, string MustUnvan, DateTime TeslimTar, string PlasiyerKodu)
        {
            return Services.BusiLayer.Irsaliye.GetSiparisList(TerminalNo, MustUnvan, TeslimTar, PlasiyerKodu);
        }


        [WebMethod]
        public DataSet GetPlasiyerList()
        {
            return Services.BusiLayer.Irsaliye.GetPlasiyerList();
        }

        [WebMethod]
        public DataSet GetSiparisChk(string SiparisNo)
        {
            return Services.BusiLayer.Irsaliye.GetSiparisChk(SiparisNo);
        }

        [WebMethod]
        public DataSet GetSiparisInfo(bool  EditMode, string MalKodu, string SiparisNo, string Chk)
        {
            return Services.BusiLayer.Irsaliye.GetSiparisInfo(EditMode, MalKodu, SiparisNo, Chk);
        }
        [WebMethod]
        public DataSet GetSTKInfobyBarcode(string BarcodeNo)
        {
            return Services.BusiLayer.Irsaliye.GetSTKInfobyBarcode(BarcodeNo);
        }
        [WebMethod]
        public DataSet GetSTKPartiInfobyBarcode(string BarcodeNo, string PartiNo)
        {
            return Services.BusiLayer.Irsaliye.GetSTKPartiInfobyBarcode(BarcodeNo, PartiNo);
        }

        /// <summary>
        /// Calls the four-argument overload of GetSTKPartiInfobyBarcode, adding warehouse and
        /// quality filters to the two-argument version above.
        /// </summary>
        [WebMethod]
        public DataSet GetSTKPartiInfobyBarcodeDepoKalite(string BarcodeNo, string PartiNo, string Depo, string Kalite)
        {
            return Services.BusiLayer.Irsaliye.GetSTKPartiInfobyBarcode(BarcodeNo, PartiNo, Depo, Kalite);
        }

        [WebMethod]
        public DataSet GetIrsaliyeDetay(int TerminalNo, int IslemTip, string EvrakNo, string MalKodu, string PartiNo)
        {
            return Services.BusiLayer.Irsaliye.GetIrsaliyeDetay(TerminalNo, IslemTip, EvrakNo, MalKodu, PartiNo);
        }
        

        /// <summary>
        /// Fourteen positional arguments are forwarded in the exact order received. Adding or
        /// reordering a parameter here must match the business-layer signature, or values will
        /// shift silently between same-typed fields such as the two quantities.
        /// </summary>
        [WebMethod]
        public int SaveIrsaliyeDetay(int TerminalNo, int LID, int IslemTip, string EvrakNo, string BarkodNo, int Tarih, string Chk, string MalKodu, decimal SevkMiktar, decimal SevkMiktar2, string Aciklama, string Vasita, string PartiNo, bool Transfered)
        {
            return Services.BusiLayer.Irsaliye.SaveIrsaliyeDetay(TerminalNo, LID, IslemTip,  EvrakNo, BarkodNo, Tarih, Chk, MalKodu, SevkMiktar, SevkMiktar2,Aciklama,Vasita,PartiNo,Transfered);
        }


        [WebMethod]
        public int DeleteIrsaliyeDetay(int TerminalNo, int IslemTip, string EvrakNo, int Tarih, string Chk, string MalKodu)
        {
            return Services.BusiLayer.Irsaliye.DeleteIrsaliyeDetay(TerminalNo, IslemTip, EvrakNo, Tarih, Chk, MalKodu);
        }

        /// <summary>
        /// Deletes by the single LID key through the one-argument overload of DeleteIrsaliyeDetay,
        /// unlike the five-value key used above.
        /// </summary>
        [WebMethod]
        public int DeleteIrsaliyeDetaySingle(int LID)
        {
            return Services.BusiLayer.Irsaliye.DeleteIrsaliyeDetay(LID);
        }

        /// <summary>
        /// The table name and criteria strings are passed through unchanged; this method applies no
        /// filtering of its own.
        /// </summary>
        [WebMethod]
        public DataSet GetTableSet(string TableName, string Criteria)
        {
            return Services.BusiLayer.Irsaliye.GetTableSet(TableName, Criteria);
        }

        [WebMethod]
        public DataSet GetSiparisSet(string SiparisNo)
        {
            return Services.BusiLayer.Irsaliye.GetSiparisSet(SiparisNo);
        }

        [WebMethod]
        public DataSet GetDepoList()
        {
            return Services.BusiLayer.Irsaliye.GetDepoList();
        }

        [WebMethod]
        public int SendToSolar(int TerminalNo, int IslemTip, string EvrakNo, int Tarih, string Chk)
        {
            return Services.BusiLayer.Irsaliye.SendToSolar(TerminalNo, IslemTip, EvrakNo, Tarih, Chk);
        }


        /// <summary>
        /// The returned byte array is serialized as base64 in the SOAP response.
        /// </summary>
        [WebMethod]
        public byte[] GenerateBarkod(string BarkodNo, string[] strTitles)
        {
            return Services.BusiLayer.Barkod.GenerateBarkod(BarkodNo, strTitles);
        }


    }
}
