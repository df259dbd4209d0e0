/*
 * Converts between text and Base64 using UTF-8 in both directions and can parse the decoded text
 * as an XML document; EncodeStrToBase64("abc") gives "YWJj", and DecodeBase64ToString("YWJj")
 * gives "abc".
 */
using System;
using System.Text;
using System.Xml;

namespace FacturaElectronicaCR_CS
{
    class Funciones
    {
        public static XmlDocument DecodeBase64ToXML(string valor)
        {
            // Input that is not valid Base64 throws FormatException here, and malformed XML throws
            // XmlException at LoadXml.
            byte[] buffer = Convert.FromBase64String(valor);
            string content = Encoding.UTF8.GetString(buffer);
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(content);
            return xml;
        }
        public static string DecodeBase64ToString(string valor)
        {
            byte[] buffer = Convert.FromBase64String(valor);
            string content = Encoding.UTF8.GetString(buffer);
            return content;
        }

        public static string EncodeStrToBase64(string valor)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(valor);
            string content = Convert.ToBase64String(buffer);
            return content;
        }
    }
}
