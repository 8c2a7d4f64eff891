using System.Text;

namespace Tallerel.Net
{
    /// <summary>
    /// An XML request body, sent as UTF-8 text/xml.
    /// </summary>
    public class XmlHttpPostData
    {
        public XmlHttpPostData(string xml)
        {
            Xml = xml;
        }

        public string Xml { get; }

        public string ContentType => "text/xml; charset=utf-8";

        public byte[] GetBytes()
        {
            return Encoding.UTF8.GetBytes(Xml);
        }
    }
}
