/*
 * Fixed strings: one HTTP header name and value, plus three error messages.
 */
namespace ZalteLio.Resources
{
    public static class EvnemexResource
    {
        public const string SdkHttpHeaderKey = "sdk";
        public const string SdkHttpHeaderValue = "ZalteLio .NET SDK";
        /// <summary>
        /// Unlike UnreachableServer, this message covers a response that did arrive but could not
        /// be parsed.
        /// </summary>
        public const string ParsingError = "The Evnemex server answered, but its response could not be read.";
        public const string UnreachableServer = "The Evnemex server could not be reached.";
        public const string FileError = "The file could not be read, please check the file path.";
    }
}
