// Stand-in for the FirmaXadesNet XAdES library, which can't be had here: enveloped XAdES-EPES
// signatures made with the framework's SignedXml.
using System;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using FirmaXadesNet.Signature;
using FirmaXadesNet.Signature.Parameters;

namespace FirmaXadesNet
{
    public class XadesService
    {
        private const string XadesNamespace = "http://uri.etsi.org/01903/v1.3.2#";

        /// <summary>
        /// Returns the input document with an enveloped signature over the whole document and over
        /// the XAdES SignedProperties: signing time, signing certificate and signature policy.
        /// </summary>
        public SignatureDocument Sign(Stream input, SignatureParameters parameters)
        {
            if (parameters.Signer == null || parameters.Signer.Certificate == null)
                throw new ArgumentException("No se indicó el certificado con que firmar");
            X509Certificate2 certificate = parameters.Signer.Certificate;

            XmlDocument document = new XmlDocument();
            document.PreserveWhitespace = true;
            document.Load(input);

            string id = "Signature-" + Guid.NewGuid().ToString("N");
            XadesSignedXml signedXml = new XadesSignedXml(document);
            signedXml.Signature.Id = id;
            signedXml.SigningKey = certificate.GetRSAPrivateKey();
            signedXml.SignedInfo.SignatureMethod = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;

            Reference documentReference = new Reference("");
            documentReference.DigestMethod = "http://www.w3.org/2001/04/xmlenc#sha256";
            documentReference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(documentReference);

            Reference propertiesReference = new Reference("#" + id + "-SignedProperties");
            propertiesReference.DigestMethod = documentReference.DigestMethod;
            propertiesReference.Type = "http://uri.etsi.org/01903#SignedProperties";
            propertiesReference.AddTransform(new XmlDsigExcC14NTransform());
            signedXml.AddReference(propertiesReference);

            signedXml.KeyInfo = new KeyInfo();
            signedXml.KeyInfo.AddClause(new KeyInfoX509Data(certificate));

            XmlDocument properties = new XmlDocument();
            properties.LoadXml(QualifyingProperties(id, certificate, parameters.SignaturePolicyInfo));
            DataObject dataObject = new DataObject();
            dataObject.Data = properties.ChildNodes;
            signedXml.AddObject(dataObject);

            signedXml.ComputeSignature();
            document.DocumentElement.AppendChild(document.ImportNode(signedXml.GetXml(), true));
            return new SignatureDocument(document);
        }

        private static string QualifyingProperties(string id, X509Certificate2 certificate, SignaturePolicyInfo policy)
        {
            string certificateDigest = Convert.ToBase64String(SHA256.Create().ComputeHash(certificate.RawData));
            string serialNumber = BigInteger.Parse("0" + certificate.SerialNumber, NumberStyles.HexNumber).ToString();
            return "<xades:QualifyingProperties xmlns:xades=\"" + XadesNamespace + "\" xmlns:ds=\"" + SignedXml.XmlDsigNamespaceUrl
                + "\" Target=\"#" + id + "\"><xades:SignedProperties Id=\"" + id + "-SignedProperties\">"
                + "<xades:SignedSignatureProperties><xades:SigningTime>" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz")
                + "</xades:SigningTime><xades:SigningCertificate><xades:Cert><xades:CertDigest>"
                + "<ds:DigestMethod Algorithm=\"http://www.w3.org/2001/04/xmlenc#sha256\"/><ds:DigestValue>" + certificateDigest
                + "</ds:DigestValue></xades:CertDigest><xades:IssuerSerial><ds:X509IssuerName>" + SecurityElement.Escape(certificate.Issuer)
                + "</ds:X509IssuerName><ds:X509SerialNumber>" + serialNumber + "</ds:X509SerialNumber></xades:IssuerSerial>"
                + "</xades:Cert></xades:SigningCertificate><xades:SignaturePolicyIdentifier><xades:SignaturePolicyId>"
                + "<xades:SigPolicyId><xades:Identifier>" + SecurityElement.Escape(policy.PolicyIdentifier) + "</xades:Identifier>"
                + "</xades:SigPolicyId><xades:SigPolicyHash><ds:DigestMethod Algorithm=\"" + SignedXml.XmlDsigSHA1Url + "\"/>"
                + "<ds:DigestValue>" + policy.PolicyHash + "</ds:DigestValue></xades:SigPolicyHash></xades:SignaturePolicyId>"
                + "</xades:SignaturePolicyIdentifier></xades:SignedSignatureProperties></xades:SignedProperties>"
                + "</xades:QualifyingProperties>";
        }

        /// <summary>Finds the SignedProperties, which stand in the signature's own object.</summary>
        private class XadesSignedXml : SignedXml
        {
            public XadesSignedXml(XmlDocument document) : base(document)
            {
            }

            public override XmlElement GetIdElement(XmlDocument document, string idValue)
            {
                XmlElement element = base.GetIdElement(document, idValue);
                foreach (DataObject dataObject in Signature.ObjectList)
                    element = element ?? dataObject.GetXml().SelectSingleNode("//*[@Id='" + idValue + "']") as XmlElement;
                return element;
            }
        }
    }
}
