/*
 * StringWriter that reports UTF-8, so XmlSerializer declares utf-8 rather than utf-16.
 */
using System.IO;
using System.Text;

namespace TelraVex.Helpers
{
    public sealed class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding => Encoding.UTF8;
    }
}
