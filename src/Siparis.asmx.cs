/*
 * Exposes order-entry operations as ASMX SOAP methods. Most forward to Services.BusiLayer.Siparis,
 * while the statement and account-field methods forward to Cari. SendMail builds and sends an HTML
 * mail itself from configured server and sender settings.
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

namespace Services
{
    /// <summary>
    /// Summary description for Siparis
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class Siparis : System.Web.Services.WebService
    {
        [WebMethod]
        public DataSet GetTableSet(string TableName, string Filter)
        {
            return Services.BusiLayer.Siparis.GetTableSet(TableName, Filter);
        }

        [WebMethod]
        public bool SetSiparisData(DataSet siparisData)
        {
            // Exceptions from the business layer propagate and reach the client as a SOAP fault
            // rather than a false result.
            try
            {
                return Services.BusiLayer.Siparis.SetSiparisData(siparisData);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        [WebMethod]
        public DataSet GetSTKInfo(string Malkodu, string versSirket)
        {
            return Services.BusiLayer.Siparis.GetSTKInfo(Malkodu, versSirket);
        }

        [WebMethod]
        public DataSet GetCariExtre(DateTime Bastar, DateTime Bittar, string HesapKodu, string Sirket)
        {
            return Services.BusiLayer.Cari.GetCariExtre(Bastar, Bittar, HesapKodu, Sirket);
        }

        [WebMethod]
        public DataSet GetAcikSiparisList(DateTime Bastar, DateTime Bittar, string HesapKodu, string Sirket, string KullaniciNo)
        {
            return Services.BusiLayer.Siparis.GetAcikSiparisList(Bastar, Bittar, HesapKodu, Sirket, KullaniciNo);
        }

        [WebMethod]
        public string GetCariInfo(string FieldName, string HesapKodu, string Sirket)
        {
            return Services.BusiLayer.Cari.GetCariInfo(FieldName, HesapKodu, Sirket);
        }



        /// <summary>
        /// Returns false on any exception instead of faulting, so callers learn only success or
        /// failure.
        /// </summary>
        [WebMethod]
        public bool SendMail(string strTo, string strCC, string strSubject, string strBody)
        {
            try
            {
                // SmtpMail.SmtpServer is a static setting shared by the whole process, so it is
                // assigned again on every call before sending.
                System.Web.Mail.SmtpMail.SmtpServer = Services.BusiLayer.Common.SMTPServer();
                System.Web.Mail.MailMessage msg = new System.Web.Mail.MailMessage();
                msg.From = Services.BusiLayer.Common.MailFrom();
                // The body is sent as HTML, so plain-text callers must escape markup themselves.
                msg.BodyFormat = System.Web.Mail.MailFormat.Html;
                msg.To = strTo;
                msg.Cc = strCC;
                msg.Subject = strSubject;
                msg.Body = strBody;
                System.Web.Mail.SmtpMail.Send(msg);


                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
