/*
 * Sends HTML notification emails over SMTP, using server, credential and address settings taken
 * once from the app settings object in the constructor. Send builds the message, adds each
 * recipient, optionally authenticates, and delivers it. The test, success and failure helpers only
 * supply a subject and body to Send. Any failure during sending surfaces as a MailHelperException.
 */
using System;
using System.Net;
using System.Net.Mail;

namespace TelraVex.Helpers
{
    public class MailHelper
    {
        #region Constants
        private const int Timeout = 180000; //Default is 100k (100 sec).  3 min seems fair.
        #endregion Constants

        #region Private Members
        private readonly string _host;
        private readonly int? _port;
        private readonly string _user;
        private readonly string _pass;
        private readonly bool _ssl;
        private string _from;
        private System.Collections.Generic.List<string> _to;
        #endregion Private Members

        #region Constructors

        /// <summary>
        /// The settings are read once here, and _to keeps a reference to the settings' recipient
        /// list.
        /// </summary>
        public MailHelper(EvnemexAppSettings evnemexAppSettings)
        {
            this._host = evnemexAppSettings.SmtpHost;
            this._port = evnemexAppSettings.SmtpPort;
            this._user = evnemexAppSettings.SmtpUsername;
            this._pass = evnemexAppSettings.SmtpPassword;
            this._from = evnemexAppSettings.SmtpFromAddress;
            this._to = evnemexAppSettings.SmtpToAddress;
            // SSL is fixed on here, but Send applies it only when both a username and a password
            // are present.
            _ssl = true;
        }
        #endregion Constructors

        #region Public Methods...
        public void Send(string subject, string body)
        {
            try
            {
                MailMessage mail = new MailMessage { IsBodyHtml = true };

                // The same address serves as both From and Sender.
                mail.From = new MailAddress(this._from);
                mail.Sender = new MailAddress(this._from);
                foreach (string toAddress in this._to)
                {
                    mail.To.Add(toAddress);
                }

                SmtpClient smtpServer = new SmtpClient(this._host)
                {
                    Port = this._port.GetValueOrDefault()
                };
                // Credentials and SSL are set only when both the username and the password are
                // non-empty; otherwise the client keeps its default credential behaviour.
                if (this._user.Length > 0 && this._pass.Length > 0)
                {
                    smtpServer.UseDefaultCredentials = false;
                    smtpServer.Credentials = new NetworkCredential(this._user, this._pass);
                    smtpServer.EnableSsl = this._ssl;
                }

                mail.Subject = subject;
                mail.Body = body;

                smtpServer.Send(mail);

                mail.Dispose();
                smtpServer.Dispose();
            }
            catch (Exception)
            {
                // The original exception is not passed on, so callers see only
                // MailHelperException.
                throw new MailHelperException();
            }
        }

        public void SendTest()
        {
            string subject = "[TelraVex] TEST";
            string body = "This is a test email.";
            Send(subject, body);
        }

        public void SendSuccess(string filename)
        {
            string subject = "[TelraVex] SUCCESS – Your file was uploaded";
            // The filename is bolded in the HTML body; for example, report.csv becomes
            // <b>report.csv</b>.
            string body = "Your file <b>" + filename + "</b> has been converted and uploaded.";
            Send(subject, body);
        }

        public void SendFailure(string filename)
        {
            string subject = "[TelraVex] FAIL – Your file was not uploaded";
            // Uses <br> line breaks because the body is sent as HTML.
            string body = "There was a problem converting file <b>" + filename + "</b>, it has not been uploaded.<br><br>Please review the error file in the appropriate directory.";
            Send(subject, body);

        }

        #endregion Public Methods...
    }
}
