/*
 * Serializes any object to an indented XML string without an XML declaration, as an extension
 * method called as obj.SerializeObjecttoXml().
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace FacturaElectronicaCR_CS.Clases
{
    public static class structuresUtility
    {
        /*Método para generar xml desde instancia */

        public static string SerializeObjecttoXml<T>(this T toSerialize)
        {
            // The empty namespace set keeps the xmlns:xsi and xmlns:xsd attributes off the root
            // element.
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
            // The runtime type is used, so a derived instance is written with its own members; a
            // null argument throws here.
            XmlSerializer xsSubmit = new XmlSerializer(toSerialize.GetType());
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;

            using (var sww = new StringWriter())
            {
                using (XmlWriter writer = XmlWriter.Create(sww, settings))
                {
                    xsSubmit.Serialize(writer, toSerialize, ns);

                    return sww.ToString();
                }
            }


        }/*Fin método*/

       
    }
}
