/*
 * Exception with a fixed message asking the user to check the SMTP host, port, username and
 * password settings.
 */
using System;

namespace TelraVex.Helpers
{
    public class MailHelperException : Exception
    {
        private static string exceptionMsg = "Email sending failed, please check the ‘smtp_host’, ‘smtp_port’, ‘smtp_username’ and ‘smtp_password’ are correct.";
        public MailHelperException() : base(exceptionMsg)
        {
        }

    }
}
