/*
 * Tests connectivity by opening the URL from the internet_check_url app setting, or a fixed
 * fallback; any exception yields false.
 */
using System.Configuration;
using System.Net;

namespace TelraVex.Helpers
{
    public class InternetHelper
    {
        public static bool CheckForInternetConnection()
        {
            try
            {
                // The stream is disposed at once and never read; reaching the server is enough.
                using (var client = new WebClient())
                using (client.OpenRead(ConfigurationManager.AppSettings["internet_check_url"] ?? "http://google.com/generate_204"))
                    return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
